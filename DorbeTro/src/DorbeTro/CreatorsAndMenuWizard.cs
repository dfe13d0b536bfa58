/*
 * Defines the objects handed to the IDE's Tools API so it can create a new unit, a new library
 * project and an unnamed project group, plus a menu wizard that shows a message box and
 * unregisters itself when destroyed. The unit and project creators carry their source text and
 * target folder from construction, and the IDE pulls file names and sources from them through the
 * interface properties and methods. Each class has a nested Meta metaclass whose static
 * constructor builds the shared Instance and then forces the outer class's static constructor.
 * That outer constructor in turn runs the DorbeTro unit's class constructor, so globals such as
 * WizardUnitNames and MenuWizardID are set before any member reads them.
 */
using Borland.Delphi;
using Borland.Delphi.System;
using Borland.Studio.ToolsAPI;
using System;
using System.ComponentModel;
namespace DorbeTro
{
	/// <summary>
	/// Creator for one new unit whose full source text is fixed at construction. ImplFileName
	/// searches for the first free file name in the active project, and NewImplSource returns the
	/// stored text as the file's contents.
	/// </summary>
	[Borland.Delphi.TUnitName("DorbeTro")]
	public class TADXUnitCreator : Borland.Studio.ToolsAPI.IOTAModuleCreator, Borland.Studio.ToolsAPI.IOTACreator
	{
		/// <summary>
		/// Delphi-style metaclass for TADXUnitCreator: Instance is the single shared object, and
		/// Create builds creators through it instead of calling the constructor directly.
		/// </summary>
		[System.CLSCompliantAttribute(false), System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public class Meta : Borland.Delphi.TClass
		{
			public static DorbeTro.TADXUnitCreator.Meta Instance;
			public Meta()
			{
				FInstanceTypeHandle = typeof(DorbeTro.TADXUnitCreator).TypeHandle;
			}
			/// <summary>
			/// Forwards the three arguments unchanged to the TADXUnitCreator constructor and
			/// returns the new creator typed as object.
			/// </summary>
			public virtual object Create(int Wizard, string UnitData, string Location)
			{
				object Result = new DorbeTro.TADXUnitCreator(Wizard, UnitData, Location);
				return Result;
			}
			static Meta()
			{
				DorbeTro.TADXUnitCreator.Meta.Instance = new DorbeTro.TADXUnitCreator.Meta();
				// Running the outer class's static constructor here means that touching
				// Meta.Instance first still initialises the DorbeTro unit globals that the creator
				// depends on.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.TADXUnitCreator).TypeHandle);
			}
		}
		/// <summary>
		/// Index into DorbeTro.Units.DorbeTro.WizardUnitNames that selects the base file name used
		/// by ImplFileName.
		/// </summary>
		internal int FWizard;
		/// <summary>
		/// Complete source text of the new unit, which NewImplSource passes to OTAFile as the file
		/// contents.
		/// </summary>
		internal string FUnitData;
		/// <summary>
		/// Numeric suffix that makes the unit file name unique. It is empty when the base name is
		/// free, and it is recomputed by ImplFileName.
		/// </summary>
		internal string FNameSuffix;
		/// <summary>
		/// Folder in which ImplFileName places the unit, joined to the file name with Path.Combine.
		/// </summary>
		internal string FLocation;
		public TADXUnitCreator(int Wizard, string UnitData, string Location)
		{
			this.FWizard = Wizard;
			this.FUnitData = UnitData;
			this.FLocation = Location;
		}

		/// <summary>
		/// BrowsableAttribute(false) keeps this property out of designer property grids, but code
		/// can still read and replace the source text before NewImplSource runs.
		/// </summary>
		[BrowsableAttribute(false)]
		public string UnitData
		{
			get
			{
				string Result = this.FUnitData;
				return Result;
			}
			set
			{
				this.FUnitData = value;
			}
		}
		/// <summary>
		/// Reports the fixed creator type string "Unit" to the IDE.
		/// </summary>
		public string CreatorType
		{
			get
			{
				string Result = "Unit";
				return Result;
			}
		}
		public string FileSystem
		{
			get
			{
				string Result = "";
				return Result;
			}
		}
		/// <summary>
		/// False means the IDE should create a new module instead of opening a file that already
		/// exists.
		/// </summary>
		public bool Existing
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		/// <summary>
		/// Adds the new unit to the active project of the main project group. When there is no
		/// project group it returns null, which leaves the unit without an owning project.
		/// </summary>
		public Borland.Studio.ToolsAPI.IOTAModule Owner
		{
			get
			{
				Borland.Studio.ToolsAPI.IOTAModule Result;
				Borland.Studio.ToolsAPI.IOTAProjectGroup projectGroup = ADXOTAUtils.Units.ADXOTAUtils.GetModuleServices().MainProjectGroup;
				if (projectGroup != null)
				{
					Result = projectGroup.ActiveProject;
				}
				else
				{
					Result = null;
				}
				return Result;
			}
		}
		public bool Unnamed
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		public string AncestorName
		{
			get
			{
				string Result = "";
				return Result;
			}
		}
		/// <summary>
		/// Builds the name from FLocation, the selected base name, FNameSuffix and ".pas", and
		/// retries with a rising counter while the active project already contains that path. For
		/// example, with base name "Addin" and a project that already holds Addin.pas and
		/// Addin1.pas, the tries go Addin.pas, Addin1.pas, Addin2.pas, and the loop stops at
		/// Addin2.pas. Only project membership is checked, not the disk. With no active project,
		/// the first candidate is returned.
		/// </summary>
		public string ImplFileName
		{
			get
			{
				string Result;
				Borland.Studio.ToolsAPI.IOTAProject project = ADXOTAUtils.Units.ADXOTAUtils.GetActiveProject();
				int counter = 0;
				string extension = ".pas";
				// The suffix is reset on every read, so each call restarts the search from the
				// base name instead of counting on from an earlier result.
				this.FNameSuffix = "";
				while (true)
				{
					Result = System.IO.Path.Combine(this.FLocation, DorbeTro.Units.DorbeTro.WizardUnitNames[this.FWizard] + this.FNameSuffix + extension);
					// The null test comes first, so the loop ends on the first pass when no
					// project is open.
					if (project == null || !project.FileInProject(Result))
					{
						break;
					}
					counter = counter + 1;
					// The counter starts at 1 on the first clash, so the base name never gets a
					// suffix of "0".
					this.FNameSuffix = counter.ToString();
				}
				return Result;
			}
		}
		/// <summary>
		/// Returns an empty string, so the creator gives the IDE no separate interface file name.
		/// </summary>
		public string IntfFileName
		{
			get
			{
				string Result = "";
				return Result;
			}
		}
		/// <summary>
		/// FormName, MainForm and ShowForm report no form, matching NewFormFile returning null.
		/// </summary>
		public string FormName
		{
			get
			{
				string Result = "";
				return Result;
			}
		}
		public bool MainForm
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		public bool ShowForm
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		/// <summary>
		/// True asks the IDE to open the new unit's source in the editor.
		/// </summary>
		public bool ShowSource
		{
			get
			{
				bool Result = true;
				return Result;
			}
		}
		/// <summary>
		/// Returning null supplies no form file for this unit.
		/// </summary>
		public Borland.Studio.ToolsAPI.IOTAFile NewFormFile(string formIdent, string ancestorIdent)
		{
			Borland.Studio.ToolsAPI.IOTAFile Result = null;
			return Result;
		}

		/// <summary>
		/// Wraps the stored unit text in an OTAFile and ignores all three identifiers, so the text
		/// must already contain the final unit name.
		/// </summary>
		public Borland.Studio.ToolsAPI.IOTAFile NewImplSource(string moduleIdent, string formIdent, string ancestorIdent)
		{
			try
			{
				return new Borland.Studio.ToolsAPI.OTAFile(this.FUnitData);
			}
			finally
			{
				// The finally block clears the suffix whether or not the OTAFile construction
				// throws.
				this.FNameSuffix = "";
			}
		}

		/// <summary>
		/// Returns null, so the new unit gets no interface source.
		/// </summary>
		public Borland.Studio.ToolsAPI.IOTAFile NewIntfSource(string moduleIdent, string formIdent, string ancestorIdent)
		{
			Borland.Studio.ToolsAPI.IOTAFile Result = null;
			return Result;
		}
		/// <summary>
		/// Free and the other instance helpers below hand the call to TObjectHelper, which gives
		/// this class the usual TObject members.
		/// </summary>
		public void Free()
		{
			Borland.Delphi.TObjectHelper.Free(this);
		}

		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public Borland.Delphi.TClass ClassType()
		{
			return Borland.Delphi.TObjectHelper.ClassType(this);
		}

		/// <summary>
		/// Class-level methods such as this one take the metaclass as an explicit Self parameter
		/// and pass it to TObjectHelper.
		/// </summary>
		[Borland.Delphi.TMethodAttribute(4u)]
		public static string ClassName(DorbeTro.TADXUnitCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassName(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool ClassNameIs(DorbeTro.TADXUnitCreator.Meta Self, [System.Runtime.InteropServices.In] string Name)
		{
			return Borland.Delphi.TObjectHelper.ClassNameIs(Self, Name);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public static Borland.Delphi.TClass ClassParent(DorbeTro.TADXUnitCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassParent(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Type ClassInfo(DorbeTro.TADXUnitCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassInfo(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool InheritsFrom(DorbeTro.TADXUnitCreator.Meta Self, [Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))] Borland.Delphi.TClass AClass)
		{
			return Borland.Delphi.TObjectHelper.InheritsFrom(Self, AClass);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Reflection.MemberInfo MethodAddress(DorbeTro.TADXUnitCreator.Meta Self, [System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.MethodAddress(Self, AName);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static string MethodName(DorbeTro.TADXUnitCreator.Meta Self, System.Reflection.MemberInfo ACode)
		{
			return Borland.Delphi.TObjectHelper.MethodName(Self, ACode);
		}
		public object FieldAddress([System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.FieldAddress(this, AName);
		}
		public void Dispatch(ref object Message)
		{
			Borland.Delphi.TObjectHelper.Dispatch(this, ref Message);
		}
		static TADXUnitCreator()
		{
			// Running the DorbeTro unit's class constructor first makes sure unit globals such as
			// WizardUnitNames and MenuWizardID are initialised before any instance reads them.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.Units.DorbeTro).TypeHandle);
		}
	}

	/// <summary>
	/// Creator for a project group that is new (Existing false) and unnamed, with no owner, no file
	/// name and no source view.
	/// </summary>
	[Borland.Delphi.TUnitName("DorbeTro")]
	public class TADXProjectGroupCreator : Borland.Studio.ToolsAPI.IOTAProjectGroupCreator, Borland.Studio.ToolsAPI.IOTACreator
	{
		/// <summary>
		/// Metaclass for TADXProjectGroupCreator. Its parameterless Create only calls the default
		/// constructor.
		/// </summary>
		[System.CLSCompliantAttribute(false), System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public class Meta : Borland.Delphi.TClass
		{
			public static DorbeTro.TADXProjectGroupCreator.Meta Instance;
			public Meta()
			{
				FInstanceTypeHandle = typeof(DorbeTro.TADXProjectGroupCreator).TypeHandle;
			}
			public virtual object Create()
			{
				object Result = new DorbeTro.TADXProjectGroupCreator();
				return Result;
			}
			static Meta()
			{
				DorbeTro.TADXProjectGroupCreator.Meta.Instance = new DorbeTro.TADXProjectGroupCreator.Meta();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.TADXProjectGroupCreator).TypeHandle);
			}
		}
		public string CreatorType
		{
			get
			{
				// Reports the Tools API constant OTACreatorTypes.sPackage as this creator's type.
				string Result = Borland.Studio.ToolsAPI.OTACreatorTypes.sPackage;
				return Result;
			}
		}
		public string FileSystem
		{
			get
			{
				string Result = "";
				return Result;
			}
		}
		public bool Existing
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		/// <summary>
		/// Returns null because the group is created with no owning module.
		/// </summary>
		public Borland.Studio.ToolsAPI.IOTAModule Owner
		{
			get
			{
				Borland.Studio.ToolsAPI.IOTAModule Result = null;
				return Result;
			}
		}
		/// <summary>
		/// True lets the IDE treat the group as unnamed, which pairs with the empty FileName below.
		/// </summary>
		public bool Unnamed
		{
			get
			{
				bool Result = true;
				return Result;
			}
		}
		public string FileName
		{
			get
			{
				string Result = "";
				return Result;
			}
		}
		/// <summary>
		/// False keeps the IDE from opening an editor for the group.
		/// </summary>
		public bool ShowSource
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		public void Free()
		{
			Borland.Delphi.TObjectHelper.Free(this);
		}

		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public Borland.Delphi.TClass ClassType()
		{
			return Borland.Delphi.TObjectHelper.ClassType(this);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static string ClassName(DorbeTro.TADXProjectGroupCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassName(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool ClassNameIs(DorbeTro.TADXProjectGroupCreator.Meta Self, [System.Runtime.InteropServices.In] string Name)
		{
			return Borland.Delphi.TObjectHelper.ClassNameIs(Self, Name);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public static Borland.Delphi.TClass ClassParent(DorbeTro.TADXProjectGroupCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassParent(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Type ClassInfo(DorbeTro.TADXProjectGroupCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassInfo(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool InheritsFrom(DorbeTro.TADXProjectGroupCreator.Meta Self, [Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))] Borland.Delphi.TClass AClass)
		{
			return Borland.Delphi.TObjectHelper.InheritsFrom(Self, AClass);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Reflection.MemberInfo MethodAddress(DorbeTro.TADXProjectGroupCreator.Meta Self, [System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.MethodAddress(Self, AName);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static string MethodName(DorbeTro.TADXProjectGroupCreator.Meta Self, System.Reflection.MemberInfo ACode)
		{
			return Borland.Delphi.TObjectHelper.MethodName(Self, ACode);
		}
		public object FieldAddress([System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.FieldAddress(this, AName);
		}
		public void Dispatch(ref object Message)
		{
			Borland.Delphi.TObjectHelper.Dispatch(this, ref Message);
		}
		/// <summary>
		/// Runs the DorbeTro unit's class constructor before this class is first used, in the same
		/// way as the unit creator.
		/// </summary>
		static TADXProjectGroupCreator()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.Units.DorbeTro).TypeHandle);
		}
	}

	/// <summary>
	/// Creator for a new library project. The project source text, target folder and base file name
	/// come from the constructor, and the project is created with no resource file and no default
	/// module.
	/// </summary>
	[Borland.Delphi.TUnitName("DorbeTro")]
	public class TADXProjectCreator : Borland.Studio.ToolsAPI.IOTAProjectCreator, Borland.Studio.ToolsAPI.IOTACreator
	{
		/// <summary>
		/// Metaclass for TADXProjectCreator. Create passes its three strings to the constructor in
		/// the same order.
		/// </summary>
		[System.CLSCompliantAttribute(false), System.Runtime.InteropServices.ComVisibleAttribute(false)]
		public class Meta : Borland.Delphi.TClass
		{
			public static DorbeTro.TADXProjectCreator.Meta Instance;
			public Meta()
			{
				FInstanceTypeHandle = typeof(DorbeTro.TADXProjectCreator).TypeHandle;
			}
			public virtual object Create(string DprFile, string Location, string FileName)
			{
				object Result = new DorbeTro.TADXProjectCreator(DprFile, Location, FileName);
				return Result;
			}
			static Meta()
			{
				DorbeTro.TADXProjectCreator.Meta.Instance = new DorbeTro.TADXProjectCreator.Meta();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.TADXProjectCreator).TypeHandle);
			}
		}
		/// <summary>
		/// Text passed to OTAFile in NewProjectSource, in the same way that NewImplSource passes
		/// unit text.
		/// </summary>
		internal string FDprFile;
		internal string FLocation;
		/// <summary>
		/// Base project name without an extension. FileName appends ".dpr".
		/// </summary>
		internal string FFileName;
		public TADXProjectCreator(string DprFile, string Location, string FileName)
		{
			this.FDprFile = DprFile;
			this.FLocation = Location;
			this.FFileName = FileName;
		}
		public string CreatorType
		{
			get
			{
				// Reports the creator type string "library".
				string Result = "library";
				return Result;
			}
		}
		public string FileSystem
		{
			get
			{
				string Result = "";
				return Result;
			}
		}
		public bool Existing
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		/// <summary>
		/// Returns null because the project is created without an owning module.
		/// </summary>
		public Borland.Studio.ToolsAPI.IOTAModule Owner
		{
			get
			{
				Borland.Studio.ToolsAPI.IOTAModule Result = null;
				return Result;
			}
		}
		public bool Unnamed
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		/// <summary>
		/// Joins the folder and base name. For example, folder "Work" and name "Addin" give
		/// "Work\Addin.dpr" on Windows. Path.Combine returns only the second part when that part is
		/// itself a rooted path.
		/// </summary>
		public string FileName
		{
			get
			{
				string Result = System.IO.Path.Combine(this.FLocation, this.FFileName + ".dpr");
				return Result;
			}
		}
		/// <summary>
		/// True asks the IDE to open the generated project source in the editor.
		/// </summary>
		public bool ShowSource
		{
			get
			{
				bool Result = true;
				return Result;
			}
		}
		/// <summary>
		/// Sets the Delphi for .NET personality for the new project.
		/// </summary>
		public string ProjectPersonality
		{
			get
			{
				string Result = Borland.Studio.ToolsAPI.OTAIDEPersonalities.sDelphiDotNetPersonality;
				return Result;
			}
		}

		/// <summary>
		/// Ignores projectName and returns the stored project text unchanged, so any name inside
		/// that text must already match FileName.
		/// </summary>
		public Borland.Studio.ToolsAPI.IOTAFile NewProjectSource(string projectName)
		{
			Borland.Studio.ToolsAPI.IOTAFile Result = new Borland.Studio.ToolsAPI.OTAFile(this.FDprFile);
			return Result;
		}
		/// <summary>
		/// Empty body, so no resource file is added to the new project.
		/// </summary>
		public void NewProjectResource(Borland.Studio.ToolsAPI.IOTAProject project)
		{
		}
		/// <summary>
		/// Empty body, so no default module is added to the new project.
		/// </summary>
		public void NewDefaultProjectModule(Borland.Studio.ToolsAPI.IOTAProject project)
		{
		}
		public void Free()
		{
			Borland.Delphi.TObjectHelper.Free(this);
		}

		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public Borland.Delphi.TClass ClassType()
		{
			return Borland.Delphi.TObjectHelper.ClassType(this);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static string ClassName(DorbeTro.TADXProjectCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassName(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool ClassNameIs(DorbeTro.TADXProjectCreator.Meta Self, [System.Runtime.InteropServices.In] string Name)
		{
			return Borland.Delphi.TObjectHelper.ClassNameIs(Self, Name);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public static Borland.Delphi.TClass ClassParent(DorbeTro.TADXProjectCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassParent(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Type ClassInfo(DorbeTro.TADXProjectCreator.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassInfo(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool InheritsFrom(DorbeTro.TADXProjectCreator.Meta Self, [Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))] Borland.Delphi.TClass AClass)
		{
			return Borland.Delphi.TObjectHelper.InheritsFrom(Self, AClass);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Reflection.MemberInfo MethodAddress(DorbeTro.TADXProjectCreator.Meta Self, [System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.MethodAddress(Self, AName);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static string MethodName(DorbeTro.TADXProjectCreator.Meta Self, System.Reflection.MemberInfo ACode)
		{
			return Borland.Delphi.TObjectHelper.MethodName(Self, ACode);
		}
		public object FieldAddress([System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.FieldAddress(this, AName);
		}
		public void Dispatch(ref object Message)
		{
			Borland.Delphi.TObjectHelper.Dispatch(this, ref Message);
		}
		/// <summary>
		/// Runs the DorbeTro unit's class constructor before this class is first used, in the same
		/// way as the unit creator.
		/// </summary>
		static TADXProjectCreator()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.Units.DorbeTro).TypeHandle);
		}
	}

	/// <summary>
	/// Menu wizard shown under MenuText. Choosing it shows a message box, and when the IDE destroys
	/// it, it removes the registration stored in MenuWizardID.
	/// </summary>
	[Borland.Delphi.TUnitName("DorbeTro")]
	public class TADXMenuWizard : Borland.Studio.ToolsAPI.IOTAMenuWizard, Borland.Studio.ToolsAPI.IOTAWizard
	{
		/// <summary>
		/// Metaclass for TADXMenuWizard. Its parameterless Create only calls the default
		/// constructor.
		/// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(false), System.CLSCompliantAttribute(false)]
		public class Meta : Borland.Delphi.TClass
		{
			public static DorbeTro.TADXMenuWizard.Meta Instance;
			public Meta()
			{
				FInstanceTypeHandle = typeof(DorbeTro.TADXMenuWizard).TypeHandle;
			}
			public virtual object Create()
			{
				object Result = new DorbeTro.TADXMenuWizard();
				return Result;
			}
			static Meta()
			{
				DorbeTro.TADXMenuWizard.Meta.Instance = new DorbeTro.TADXMenuWizard.Meta();
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.TADXMenuWizard).TypeHandle);
			}
		}
		/// <summary>
		/// Runs when the menu item is chosen and shows a modal message box with a fixed greeting.
		/// </summary>
		public void Execute()
		{
			System.Windows.Forms.MessageBox.Show("Hello World!");
		}
		/// <summary>
		/// Unregisters the wizard through the wizard service by using the ID kept in the DorbeTro
		/// unit.
		/// </summary>
		public void Destroyed()
		{
			// IDs of -1 or less count as "not registered", so RemoveWizard is called only for an
			// ID of 0 or more.
			if (DorbeTro.Units.DorbeTro.MenuWizardID > -1)
			{
				ADXOTAUtils.Units.ADXOTAUtils.GetWizardService().RemoveWizard(DorbeTro.Units.DorbeTro.MenuWizardID);
			}
		}
		/// <summary>
		/// Fixed identifier the IDE uses to tell this wizard apart from others.
		/// </summary>
		public string IDString
		{
			get
			{
				string Result = "OTA.HelloWizard";
				return Result;
			}
		}
		public string Name
		{
			get
			{
				string Result = "Hello World Wizard";
				return Result;
			}
		}
		/// <summary>
		/// Caption of the IDE menu item. It is the same text as Name.
		/// </summary>
		public string MenuText
		{
			get
			{
				string Result = "Hello World Wizard";
				return Result;
			}
		}
		/// <summary>
		/// Checked false and Enabled true keep the menu item always unchecked and always
		/// selectable.
		/// </summary>
		public bool Checked
		{
			get
			{
				bool Result = false;
				return Result;
			}
		}
		public bool Enabled
		{
			get
			{
				bool Result = true;
				return Result;
			}
		}
		public void Free()
		{
			Borland.Delphi.TObjectHelper.Free(this);
		}

		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public Borland.Delphi.TClass ClassType()
		{
			return Borland.Delphi.TObjectHelper.ClassType(this);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static string ClassName(DorbeTro.TADXMenuWizard.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassName(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool ClassNameIs(DorbeTro.TADXMenuWizard.Meta Self, [System.Runtime.InteropServices.In] string Name)
		{
			return Borland.Delphi.TObjectHelper.ClassNameIs(Self, Name);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		[return: Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))]
		public static Borland.Delphi.TClass ClassParent(DorbeTro.TADXMenuWizard.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassParent(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Type ClassInfo(DorbeTro.TADXMenuWizard.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassInfo(Self);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static bool InheritsFrom(DorbeTro.TADXMenuWizard.Meta Self, [Borland.Delphi.TAliasType(typeof(Borland.Delphi.TClass))] Borland.Delphi.TClass AClass)
		{
			return Borland.Delphi.TObjectHelper.InheritsFrom(Self, AClass);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static System.Reflection.MemberInfo MethodAddress(DorbeTro.TADXMenuWizard.Meta Self, [System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.MethodAddress(Self, AName);
		}

		[Borland.Delphi.TMethodAttribute(4u)]
		public static string MethodName(DorbeTro.TADXMenuWizard.Meta Self, System.Reflection.MemberInfo ACode)
		{
			return Borland.Delphi.TObjectHelper.MethodName(Self, ACode);
		}
		public object FieldAddress([System.Runtime.InteropServices.In] string AName)
		{
			return Borland.Delphi.TObjectHelper.FieldAddress(this, AName);
		}
		public void Dispatch(ref object Message)
		{
			Borland.Delphi.TObjectHelper.Dispatch(this, ref Message);
		}
		/// <summary>
		/// Runs the DorbeTro unit's class constructor so that MenuWizardID is set before Destroyed
		/// reads it.
		/// </summary>
		static TADXMenuWizard()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DorbeTro.Units.DorbeTro).TypeHandle);
		}
	}
}
