/*
 * Registers four IDE wizards with the tools API and, when one is run, builds a new project or unit
 * from text templates fetched from a late-bound COM template generator. IDERegister runs once at
 * IDE load: it fills in the splash screen and about box, adds one wizard per index 0 to 3, and
 * hooks menu items and file notifications to handlers in the DorbeTro unit. Each wizard's FWizard
 * index picks its name, category and icon resource from that unit's shared arrays, and picks the
 * branch taken in Execute. The class constructor runs the DorbeTro unit's class constructor first,
 * so those arrays exist before any wizard member reads them.
 */
namespace DorbeTro
{
	using System;
	using ADXModuleWizForm;
	using System.Threading;
    using System.Runtime.InteropServices;
	using System.Windows.Forms;
    using System.Drawing;
    using System.Reflection;
    using System.IO;
 	using Borland.Studio.ToolsAPI;
    using ADXOTAUtils.Units;
    using ComStandIn;
	
	/// <summary>
	/// Serves as project wizard, repository wizard and plain wizard at once; one instance per index
	/// is registered, and the IDE reads the properties below through those interfaces.
	/// </summary>
	public class TADXProjectWizard : IOTAProjectWizard, IOTARepositoryWizard, IOTAWizard
	{
		
		/// <summary>
		/// Class-reference object for the wizard, so static helpers such as GetAddinBitmap and
		/// ClassName can take a Meta as their Self argument.
		/// </summary>
		[System.CLSCompliant(false)]
		[ComVisible(false)]
		public class Meta : Borland.Delphi.TClass
		{
			/// <summary>
			/// Single shared Meta, passed as Self by IDERegister when it calls GetAddinBitmap.
			/// </summary>
			public static TADXProjectWizard.Meta Instance = new TADXProjectWizard.Meta();
			public  Meta()
			{
				// Ties this Meta to the TADXProjectWizard type handle, which the TClass base uses
				// to answer class queries.
				base.FInstanceTypeHandle = typeof(TADXProjectWizard).TypeHandle;
			}
			
			static  Meta()
			{
				// Forces the wizard's static constructor to run, and through it the DorbeTro
				// unit's, before the Meta is used.
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof (TADXProjectWizard).TypeHandle);
			}
			
			/// <summary>
			/// Makes a wizard for the given index; it returns the same kind of object IDERegister
			/// builds directly with new.
			/// </summary>
			public virtual object Create(int Wizard)
			{
				object result = new TADXProjectWizard(Wizard);
				return result;
			}
		}
		
		/// <summary>
		/// Numbers handed to the template generator's GetTemplate to choose which template text
		/// comes back; Execute uses the project template in three of its branches, each paired with
		/// its own module template.
		/// </summary>
		private const byte ProjectTemplate = 16;
		private const byte AddinModuleTemplate = 17;
		private const byte UnitTemplate = 18;
		private const byte RTDModuleTemplate = 28;
		private const byte SmartTagModuleTemplate = 46;
		private const byte SmartTagResourceTemplate = 47;
		
		/// <summary>
		/// Index from 0 to 3 for the four registered wizards; the smart tag branch also passes
		/// FWizard + 1 to the unit creator for its resource file.
		/// </summary>
		internal int FWizard;
		/// <summary>
		/// Icon built on the first Glyph read and reused afterwards.
		/// </summary>
		internal System.Drawing.Icon FGlyph;
		
		public  TADXProjectWizard(int Wizard)
		{
			FWizard = Wizard;
		}
		
		/// <summary>
		/// Called once when the IDE loads the package; a second call throws, because
		/// AddInInitialized is set to true on the first one.
		/// </summary>
		public static void IDERegister()
		{
			// Creates, without taking ownership, a named system mutex and keeps it in the shared
			// AddInMutex field.
			DorbeTro.Units.DorbeTro.AddInMutex = new Mutex(false, "ObroVikADXNETWiz_D20062.7");
			if (DorbeTro.Units.DorbeTro.AddInInitialized)
			{
				throw new System.ApplicationException("ADXNETWiz_D2006 must be setup just once.");
			}
			DorbeTro.Units.DorbeTro.AddInInitialized = true;
			// Both the splash screen and the about box get their own bitmap handle, since
			// GetAddinBitmap makes a new handle on each call.
			IOTASplashScreenService splashScreenService = ADXOTAUtils.GetSplashScreenService();
			splashScreenService.StatusMessage("Loading ObroVik .NET");
			splashScreenService.AddPluginBitmap("ObroVik .NET", GetAddinBitmap(TADXProjectWizard.Meta.Instance), false, "", "");
			IOTAAboutBoxService aboutBoxService = ADXOTAUtils.GetAboutBoxService();
			aboutBoxService.AddPluginInfo("ObroVik .NET v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(), "Copyright (C) Example Software.\r\n" + "All Rights Reserved.", GetAddinBitmap(TADXProjectWizard.Meta.Instance), false, "", "");
			IOTAWizardService wizardService = ADXOTAUtils.GetWizardService();
			int Wizard;
			Wizard = 0;
			// Adds wizards for indexes 0, 1, 2 and 3, matching the four cases in Execute; the loop
			// stops once Wizard reaches 4.
			do
			{
				wizardService.AddWizard(new TADXProjectWizard(Wizard));
				Wizard = Wizard + 1;
			}
			while(!(Wizard == 4));
			IOTAMainMenuService mainMenuService = ADXOTAUtils.GetMainMenuService();
			IOTAMenuItem menuItem;
			// The two menu items go after the IDE item named RunParametersItem and start disabled;
			// their Executed handlers live in the DorbeTro unit.
			if (mainMenuService != null)
			{
				menuItem = mainMenuService.AddMenuItem("RunParametersItem", OTAMenuItemLocation.otamlAfter, "OBDELIXUnregister", "Unregister OBDELIX project");
				menuItem.Enabled = false;
				menuItem.Executed += new EventHandler(DorbeTro.Units.DorbeTro.UnregisterMenuItem);
				menuItem = mainMenuService.AddMenuItem("RunParametersItem", OTAMenuItemLocation.otamlAfter, "OBDELIXRegister", "Register OBDELIX project");
				menuItem.Enabled = false;
				menuItem.Executed += new EventHandler(DorbeTro.Units.DorbeTro.RegisterMenuItem);
			}
			IOTAService service = ADXOTAUtils.GetService();
			// With no IDE service, no file notification handler is attached and registration still
			// completes.
			if (service != null)
			{
				service.FileNotification += new FileNotificationHandler(DorbeTro.Units.DorbeTro.FileNotificationHandler);
			}
		}
		
		/// <summary>
		/// Loads the embedded bitmap and returns a GDI bitmap handle, or IntPtr.Zero when the
		/// resource is missing; the Self argument is not read.
		/// </summary>
		public static IntPtr GetAddinBitmap(TADXProjectWizard.Meta Self)
		{
			IntPtr result = IntPtr.Zero;
			Stream wizImage = Assembly.GetExecutingAssembly().GetManifestResourceStream("ADXCOMAdd-in256.bmp");
			if (wizImage != null)
			{
				Bitmap Bitmap = new Bitmap(wizImage);
				if (Bitmap != null)
				{
					// GetHbitmap makes a separate GDI bitmap, so its handle stays valid after the
					// managed Bitmap is disposed on the next line.
					result = Bitmap.GetHbitmap();
					Bitmap.Dispose();
				}
				wizImage.Close();
			}
			return result;
		}
		
		/// <summary>
		/// Asks the COM template generator for template text by number through a late-bound call.
		/// </summary>
		private static string GetTemplate(object templateGenerator, byte template)
		{
			// The byte is boxed into the argument array, and Convert.ToString turns a null result
			// into an empty string, so the Replace calls in Execute still run on it.
			return Convert.ToString(templateGenerator.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, templateGenerator, new object[] { template }));
		}
		
		/// <summary>
		/// Runs the wizard chosen by FWizard. Cases 0, 2 and 3 ask the user for name, location,
		/// GUID and ProgID in a dialog, then create a project and its main unit; case 1 adds one
		/// unit to the active project.
		/// </summary>
		public void Execute()
		{
			TADXModuleWizForm OBDELIXModuleWizForm;
			// The generator is created fresh on every Execute and is used both for the
			// registration check and for all template reads.
			Type templateGeneratorType = Com.GetTypeFromProgID("OBDELIXUtils.TemplateGenerator");
			object templateGenerator = Activator.CreateInstance(templateGeneratorType);
			// When the generator's IsRegistered returns 2, an error box is shown and an exception
			// aborts the wizard before any dialog or file is made.
			if (Convert.ToInt32(templateGenerator.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, null, templateGenerator, null)) == 2)
			{
				MessageBox.Show("The trial period of ObroVik .NET is expired.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
				throw new System.ApplicationException("ObroVik library is not activated.");
			}
			// Any index outside 0 to 3 matches no case, so Execute does nothing further.
			switch (this.FWizard)
			{
		 		case 0: 
					OBDELIXModuleWizForm = null;
					try
					{
						OBDELIXModuleWizForm = new TADXModuleWizForm();
						OBDELIXModuleWizForm.Text = "ObroVik .NET Wizard: New Add-in Module";
						OBDELIXModuleWizForm.LbNote.Text = "This will create a COM Add-in Project based on ObroVik .NET.";
						OBDELIXModuleWizForm.DefaultName = "MyAddin";
						OBDELIXModuleWizForm.DefaultProgID = "AddinModule";
						// Nothing is created unless the dialog is closed with OK; a cancel still
						// reaches the finally block that frees the form.
						if (OBDELIXModuleWizForm.ShowDialog() == DialogResult.OK)
						{
							// The folder is made before any unit or project file is saved into it.
							if (!Directory.Exists(OBDELIXModuleWizForm.get_Location()))
							{
								Directory.CreateDirectory(OBDELIXModuleWizForm.get_Location());
							}
							string projectSource;
							string moduleSource;
							// Each [!...] placeholder is filled from the dialog's values; for
							// example, the name MyAddin turns [!Project] in the project text and
							// [!ModuleName] in the module text into MyAddin.
							projectSource = GetTemplate(templateGenerator, ProjectTemplate);
							moduleSource = GetTemplate(templateGenerator, AddinModuleTemplate);
							projectSource = projectSource.Replace("[!Project]", OBDELIXModuleWizForm.get_Name());
							moduleSource = moduleSource.Replace("[!Guid]", OBDELIXModuleWizForm.get_Guid());
							moduleSource = moduleSource.Replace("[!ModuleName]", OBDELIXModuleWizForm.get_Name());
							moduleSource = moduleSource.Replace("[!ProgID]", OBDELIXModuleWizForm.get_ProgID());
							// Without module services nothing can be created, so the wizard fails
							// with its long name in the message.
							IOTAModuleServices moduleService = ADXOTAUtils.GetModuleServices();
							if (moduleService == null)
							{
								throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to execute add-in.");
							}
							// A project group is created first when none exists, so the new
							// project has a group to join; if the group is still missing
							// afterwards, the wizard throws.
							if (moduleService.MainProjectGroup == null)
							{
								moduleService.CreateModule(new TADXProjectGroupCreator());
								if (moduleService.MainProjectGroup == null)
								{
									throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to create a default project group.");
								}
							}
							// Creates the project from the filled project template in the chosen
							// folder under the chosen name.
							moduleService.CreateModule(new TADXProjectCreator(projectSource, OBDELIXModuleWizForm.get_Location(), OBDELIXModuleWizForm.get_Name()));
							// The references and the later save act on the group's ActiveProject
							// as it stands after the project is created.
							IOTAProjectGroup projectGroup = moduleService.MainProjectGroup;
							IOTADotNetProject project;
							if (projectGroup != null)
							{
								project = ADXOTAUtils.GetDotNetProject(projectGroup.ActiveProject);
							}
							else
							{
								project = null;
							}
							if (project != null)
							{
								// If any single reference fails, the original exception is dropped
								// and an ApplicationException naming the wizard is thrown, leaving
								// the references added before it in place.
								try
								{
									project.References.AddReference("System.dll");
									project.References.AddReference("System.Design.dll");
									project.References.AddReference("System.Drawing.dll");
									project.References.AddReference("System.Windows.Forms.dll");
									project.References.AddReference("System.XML.dll");
									project.References.AddReference("System.Configuration.Install.dll");
									project.References.AddReference("Extensibility.dll");
									project.References.AddReference("ObroVik.MSO.dll");
								}
								catch (Exception)
								{
									throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to add a reference to assembly.");
								}
							}
							// The module is created and saved before the project's FileName is set
							// and saved, both in the dialog's folder.
							if (projectGroup != null)
							{
								moduleService.CreateModule(new TADXUnitCreator(this.FWizard, moduleSource, OBDELIXModuleWizForm.get_Location())).Save(false, true);
								// For example, location C:\Work and name MyAddin give
								// C:\Work\MyAddin.bdsproj.
								projectGroup.ActiveProject.FileName = Path.Combine(OBDELIXModuleWizForm.get_Location(), OBDELIXModuleWizForm.get_Name() + ".bdsproj");
								projectGroup.ActiveProject.Save(false, true);
							}
						}
					}
					finally
					{
						if (OBDELIXModuleWizForm != null)
						{
							// Runs on success, cancel or exception, so the dialog form is always
							// freed once it has been made.
							Borland.Delphi.TObjectHelper.Free(OBDELIXModuleWizForm);
						}
					}
					break;
				
				case 1: 
					{
						// Adds a unit without a dialog; its folder and ProgID are taken from the
						// active project.
						string unitTemplate = GetTemplate(templateGenerator, UnitTemplate);
						IOTAModuleServices moduleService = ADXOTAUtils.GetModuleServices();
						if (moduleService != null)
						{
							IOTAProjectGroup projectGroup = moduleService.MainProjectGroup;
							// With no project group or no active project, the template is read but
							// nothing is created.
							if (projectGroup != null && projectGroup.ActiveProject != null)
							{
								// Each run gets a new upper-case GUID for the unit.
								unitTemplate = unitTemplate.Replace("[!Guid]", Guid.NewGuid().ToString().ToUpper());
								TADXUnitCreator unitCreator = new TADXUnitCreator(this.FWizard, unitTemplate, Path.GetDirectoryName(projectGroup.ActiveProject.FileName));
								// ProgID is the target name and the unit file name, both without
								// extension; for example, target MyAddin.dll and unit file
								// Unit1.pas give MyAddin.Unit1.
								unitCreator.UnitData = unitCreator.UnitData.Replace("[!ProgID]", Path.GetFileNameWithoutExtension(projectGroup.ActiveProject.ProjectOptions.TargetName) + "." + Path.GetFileNameWithoutExtension(unitCreator.ImplFileName));
								unitCreator.UnitData = unitCreator.UnitData.Replace("[!Unit]", Path.GetFileNameWithoutExtension(unitCreator.ImplFileName));
								moduleService.CreateModule(unitCreator).Save(false, true);
							}
						}
					}
					break;
				
				case 2: 
					OBDELIXModuleWizForm = null;
					try
					{
						OBDELIXModuleWizForm = new TADXModuleWizForm();
						OBDELIXModuleWizForm.Text = "ObroVik .NET Wizard: New RTD Server Module";
						OBDELIXModuleWizForm.LbNote.Text = "This will create a Real-Time Data Server Project based on ObroVik .NET.";
						OBDELIXModuleWizForm.DefaultName = "MyRTDServer";
						OBDELIXModuleWizForm.DefaultProgID = "RTDServerModule";
						if (OBDELIXModuleWizForm.ShowDialog() == DialogResult.OK)
						{
							if (!Directory.Exists(OBDELIXModuleWizForm.get_Location()))
							{
								Directory.CreateDirectory(OBDELIXModuleWizForm.get_Location());
							}
							string projectSource;
							string moduleSource;
							projectSource = GetTemplate(templateGenerator, ProjectTemplate);
							// Same flow as case 0 with the RTD module template; the module text
							// has only [!Guid] and [!ProgID] filled, and a different list of
							// references is added.
							moduleSource = GetTemplate(templateGenerator, RTDModuleTemplate);
							projectSource = projectSource.Replace("[!Project]", OBDELIXModuleWizForm.get_Name());
							moduleSource = moduleSource.Replace("[!Guid]", OBDELIXModuleWizForm.get_Guid());
							moduleSource = moduleSource.Replace("[!ProgID]", OBDELIXModuleWizForm.get_ProgID());
							IOTAModuleServices moduleService = ADXOTAUtils.GetModuleServices();
							if (moduleService == null)
							{
								throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to execute add-in.");
							}
							if (moduleService.MainProjectGroup == null)
							{
								moduleService.CreateModule(new TADXProjectGroupCreator());
								if (moduleService.MainProjectGroup == null)
								{
									throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to create a default project group.");
								}
							}
							moduleService.CreateModule(new TADXProjectCreator(projectSource, OBDELIXModuleWizForm.get_Location(), OBDELIXModuleWizForm.get_Name()));
							IOTAProjectGroup projectGroup = moduleService.MainProjectGroup;
							IOTADotNetProject project;
							if (projectGroup != null)
							{
								project = ADXOTAUtils.GetDotNetProject(projectGroup.ActiveProject);
							}
							else
							{
								project = null;
							}
							if (project != null)
							{
								try
								{
									project.References.AddReference("System.dll");
									project.References.AddReference("System.Design.dll");
									project.References.AddReference("System.Drawing.dll");
									project.References.AddReference("System.XML.dll");
									project.References.AddReference("System.Windows.Forms.dll");
									project.References.AddReference("ObroVik.RTD.dll");
								}
								catch (Exception)
								{
									throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to add a reference to assembly.");
								}
							}
							if (projectGroup != null)
							{
								moduleService.CreateModule(new TADXUnitCreator(this.FWizard, moduleSource, OBDELIXModuleWizForm.get_Location())).Save(false, true);
								projectGroup.ActiveProject.FileName = Path.Combine(OBDELIXModuleWizForm.get_Location(), OBDELIXModuleWizForm.get_Name() + ".bdsproj");
								projectGroup.ActiveProject.Save(false, true);
							}
						}
					}
					finally
					{
						if (OBDELIXModuleWizForm != null)
						{
							Borland.Delphi.TObjectHelper.Free(OBDELIXModuleWizForm);
						}
					}
					break;
				
				case 3: 
					OBDELIXModuleWizForm = null;
					try
					{
						OBDELIXModuleWizForm = new TADXModuleWizForm();
						OBDELIXModuleWizForm.Text = "ObroVik .NET Wizard: New Smart Tag Module";
						OBDELIXModuleWizForm.LbNote.Text = "This will create a Smart Tag Library Project based on ObroVik .NET.";
						OBDELIXModuleWizForm.DefaultName = "MySmartTag";
						OBDELIXModuleWizForm.DefaultProgID = "SmartTagModule";
						if (OBDELIXModuleWizForm.ShowDialog() == DialogResult.OK)
						{
							if (!Directory.Exists(OBDELIXModuleWizForm.get_Location()))
							{
								Directory.CreateDirectory(OBDELIXModuleWizForm.get_Location());
							}
							string projectSource;
							string moduleSource;
							string resources;
							projectSource = GetTemplate(templateGenerator, ProjectTemplate);
							moduleSource = GetTemplate(templateGenerator, SmartTagModuleTemplate);
							// The smart tag project also needs a resource file, filled from its
							// own template.
							resources = GetTemplate(templateGenerator, SmartTagResourceTemplate);
							projectSource = projectSource.Replace("[!Project]", OBDELIXModuleWizForm.get_Name());
							moduleSource = moduleSource.Replace("[!Guid]", OBDELIXModuleWizForm.get_Guid());
							moduleSource = moduleSource.Replace("[!ProgID]", OBDELIXModuleWizForm.get_ProgID());
							moduleSource = moduleSource.Replace("[!ProjectNameToLower]", OBDELIXModuleWizForm.get_Name().ToLower());
							moduleSource = moduleSource.Replace("[!ProjectName]", OBDELIXModuleWizForm.get_Name());
							// Two separate new upper-case GUIDs fill the two resource
							// placeholders.
							resources = resources.Replace("[!Guid1]", Guid.NewGuid().ToString().ToUpper());
							resources = resources.Replace("[!Guid2]", Guid.NewGuid().ToString().ToUpper());
							IOTAModuleServices moduleService = ADXOTAUtils.GetModuleServices();
							if (moduleService == null)
							{
								throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to execute add-in.");
							}
							if (moduleService.MainProjectGroup == null)
							{
								moduleService.CreateModule(new TADXProjectGroupCreator());
								if (moduleService.MainProjectGroup == null)
								{
									throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to create a default project group.");
								}
							}
							moduleService.CreateModule(new TADXProjectCreator(projectSource, OBDELIXModuleWizForm.get_Location(), OBDELIXModuleWizForm.get_Name()));
							IOTAProjectGroup projectGroup = moduleService.MainProjectGroup;
							IOTADotNetProject project;
							if (projectGroup != null)
							{
								project = ADXOTAUtils.GetDotNetProject(projectGroup.ActiveProject);
							}
							else
							{
								project = null;
							}
							if (project != null)
							{
								try
								{
									project.References.AddReference("System.dll");
									project.References.AddReference("System.Design.dll");
									project.References.AddReference("System.Drawing.dll");
									project.References.AddReference("System.Windows.Forms.dll");
									project.References.AddReference("System.XML.dll");
									project.References.AddReference("ObroVik.SmartTag.dll");
								}
								catch (Exception)
								{
									throw new System.ApplicationException(DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard] + " error. Failed to add a reference to assembly.");
								}
							}
							if (projectGroup != null)
							{
								// The resource unit uses index FWizard + 1, and it is saved and
								// closed before the main unit is created.
								IOTAModule resourceModule = moduleService.CreateModule(new TADXUnitCreator(this.FWizard + 1, resources, OBDELIXModuleWizForm.get_Location()));
								resourceModule.Save(false, true);
								resourceModule.Close(true);
								IOTAModule unitModule = moduleService.CreateModule(new TADXUnitCreator(this.FWizard, moduleSource, OBDELIXModuleWizForm.get_Location()));
								unitModule.Save(false, true);
								projectGroup.ActiveProject.FileName = Path.Combine(OBDELIXModuleWizForm.get_Location(), OBDELIXModuleWizForm.get_Name() + ".bdsproj");
								projectGroup.ActiveProject.Save(false, true);
								// Only this branch opens the new unit in the editor after the
								// project is saved.
								unitModule.Show();
							}
						}
					}
					finally
					{
						if (OBDELIXModuleWizForm != null)
						{
							Borland.Delphi.TObjectHelper.Free(OBDELIXModuleWizForm);
						}
					}
					break;
			}
		}
		
		/// <summary>
		/// Nothing to release when the IDE destroys the wizard.
		/// </summary>
		public void Destroyed()
		{
		}
		
		public string IDString
		{
			get
			{
				string result;
				// For example, a WizardNames entry "Addin" gives "ObroVik.Addin.2.7".
				result = "ObroVik." + DorbeTro.Units.DorbeTro.WizardNames[this.FWizard] + ".2.7";
				return result;
			}
		}
		
		public string Name
		{
			get
			{
				string result;
				// Name and Comment both return the same long name from the shared array, indexed
				// by FWizard.
				result = DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard];
				return result;
			}
		}
		
		public string Author
		{
			get
			{
				string result;
				// Fixed author text shown by the IDE for every wizard.
				result = "Example Software";
				return result;
			}
		}
		
		public string Comment
		{
			get
			{
				string result;
				result = DorbeTro.Units.DorbeTro.WizardLongNames[this.FWizard];
				return result;
			}
		}
		
		/// <summary>
		/// Returns IntPtr.Zero when the icon resource for this index is missing. Otherwise it
		/// returns the handle of the Icon made on the first read, which the wizard keeps in FGlyph
		/// so that the handle stays valid.
		/// </summary>
		public IntPtr Glyph
		{
			get
			{
				IntPtr result;
				IntPtr handle = IntPtr.Zero;
				Stream wizImage = Assembly.GetExecutingAssembly().GetManifestResourceStream(DorbeTro.Units.DorbeTro.AddInWizBitmapsResource[this.FWizard]);
				if (wizImage != null)
				{
					// The resource stream is still opened on each read and closed at once; after
					// the first read it only decides whether a handle is returned, and the cached
					// icon is reused.
					System.Drawing.Icon icon = FGlyph ?? (FGlyph = new System.Drawing.Icon(wizImage));
					wizImage.Close();
					if (icon != null)
					{
						handle = icon.Handle;
					}
				}
				result = handle;
				return result;
			}
		}
		
		public string Designer
		{
			get
			{
				string result;
				// Accepts any designer type.
				result = OTADesignerTypes.dAny;
				return result;
			}
		}
		
		/// <summary>
		/// Finds or adds the gallery category path for this wizard, one level at a time, and
		/// returns the category of the last level reached.
		/// </summary>
		public IOTAGalleryCategory GalleryCategory
		{
			get
			{
				IOTAGalleryCategory result;
				int level;
				string key;
				result = null;
				IOTAGalleryCategoryManager categoryManager = ADXOTAUtils.GetGalleryCategoryManager();
				if (categoryManager != null)
				{
					// The category string is split on backslashes; Split always yields at least
					// one element, so the loop below runs at least once.
					string[] levels = DorbeTro.Units.DorbeTro.WizardCategories[this.FWizard].Split('\\');
					key = "";
					int _iend = (levels != null?levels.Length:0) - 1;
					level = 0;
					if (_iend >= level)
					{
						_iend = _iend + 1;
						do
						{
							// Keys are joined with no separator; for example, the path A\B gives
							// the keys A and then AB.
							key += levels[level];
							// At the first level with no existing category, a top-level category
							// is added; at later levels the new one is added under the category
							// returned for the level before.
							IOTAGalleryCategory existing = categoryManager.FindCategory(key);
							if(existing == null)	
							{
								if (result == null)
								{
									result = categoryManager.AddCategory(key, levels[level], IntPtr.Zero);
								}
								else
								{
									result = categoryManager.AddCategory(result, key, levels[level], IntPtr.Zero);
								}
							}
							else
							{
								// When a category with this key already exists, AddCategory is
								// still called, with the existing category passed as the parent.
								result = categoryManager.AddCategory(existing, key, levels[level], IntPtr.Zero);
							}
							// If any level yields no category, the loop stops and the IDE's Other
							// category is returned instead.
							if (result == null)
							{
								result = categoryManager.FindCategory(OTAGalleryCategories.sCategoryGalileoOther);
								break;
							}
							level = level + 1;
						}
						while(!(level == _iend));
					}
				}
				return result;
			}
		}
		
		public string Personality
		{
			get
			{
				string result;
				// Shows the wizards only in the Delphi for .NET personality.
				result = OTAIDEPersonalities.sDelphiDotNetPersonality;
				return result;
			}
		}
		
		/// <summary>
		/// These members forward to TObjectHelper, passing either this instance or the Meta given
		/// as Self.
		/// </summary>
		public void Free()
		{
			Borland.Delphi.TObjectHelper.Free(this);
		}
		
		public Borland.Delphi.TClass ClassType()
		{
			return Borland.Delphi.TObjectHelper.ClassType(this);
		}
		
		public static string ClassName(TADXProjectWizard.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassName(Self);
		}
		
		public static bool ClassNameIs(TADXProjectWizard.Meta Self, [In] string Name)
		{
			return Borland.Delphi.TObjectHelper.ClassNameIs(Self, Name);
		}
		
		public static Borland.Delphi.TClass ClassParent(TADXProjectWizard.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassParent(Self);
		}
		
		public static System.Type ClassInfo(TADXProjectWizard.Meta Self)
		{
			return Borland.Delphi.TObjectHelper.ClassInfo(Self);
		}
		
		public static bool InheritsFrom(TADXProjectWizard.Meta Self, Borland.Delphi.TClass AClass)
		{
			return Borland.Delphi.TObjectHelper.InheritsFrom(Self, AClass);
		}
		
		public static MemberInfo MethodAddress(TADXProjectWizard.Meta Self, [In] string AName)
		{
			return Borland.Delphi.TObjectHelper.MethodAddress(Self, AName);
		}
		
		public static string MethodName(TADXProjectWizard.Meta Self, MemberInfo ACode)
		{
			return Borland.Delphi.TObjectHelper.MethodName(Self, ACode);
		}
		
		public object FieldAddress([In] string AName)
		{
			return Borland.Delphi.TObjectHelper.FieldAddress(this, AName);
		}
		
		public void Dispatch(ref object Message)
		{
			Borland.Delphi.TObjectHelper.Dispatch(this, ref Message);
		}
		
		/// <summary>
		/// Runs the DorbeTro unit's class constructor first, so the shared name, category and
		/// resource arrays and the flags used above are set up before any wizard member reads them.
		/// </summary>
		static  TADXProjectWizard()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof (DorbeTro.Units.DorbeTro).TypeHandle);
		}
	}
}
