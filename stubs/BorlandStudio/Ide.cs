// Stand-in for the Delphi IDE behind the Open Tools API: splash screen, about box, wizard and gallery
// services, the main menu, file notifications and module services that keep a project group and write
// the projects and units they create to disk. Start: BorlandStudio.exe (Start/Program.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Borland.Studio.ToolsAPI;

namespace BorlandStudio
{
	public class Ide
	{
		public static Ide Current { get; private set; }

		public readonly SplashScreen Splash = new SplashScreen();
		public readonly AboutBox About = new AboutBox();
		public readonly WizardService Wizards;
		public readonly MainMenu Menu = new MainMenu();
		public readonly IdeService Service = new IdeService();
		public readonly ModuleServices Modules;
		public readonly Gallery Gallery = new Gallery();
		public IOTAModule FrontModule;

		public Ide()
		{
			Wizards = new WizardService(this);
			Modules = new ModuleServices(this);
			Current = this;
		}

		public object GetService(Type serviceType)
		{
			foreach (object service in new object[] { Splash, About, Wizards, Menu, Service, Modules, Gallery })
			{
				if (serviceType.IsInstanceOfType(service))
					return service;
			}
			return null;
		}

		/// <summary>Loads an expert assembly as the IDE does at start-up and calls its public static IDERegister methods.</summary>
		public void LoadExpert(string path)
		{
			Assembly expert = Assembly.LoadFrom(path);
			foreach (Type type in expert.GetExportedTypes())
			{
				MethodInfo register = type.GetMethod("IDERegister", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
				if (register != null)
				{
					try { register.Invoke(null, null); }
					catch (TargetInvocationException e) { throw e.InnerException; }
				}
			}
		}

		/// <summary>File > Open Project: reads a .bdsproj written by Project.Save and makes it the active project.</summary>
		public Project OpenProject(string fileName)
		{
			fileName = Path.GetFullPath(fileName);
			XElement personality = XDocument.Load(fileName).Root.Element("Delphi.Personality");
			Project project = new Project(this, fileName, (string)personality.Attribute("Personality"));
			string dir = Path.GetDirectoryName(fileName);
			string dpr = Path.ChangeExtension(fileName, ".dpr");
			project.Source = File.Exists(dpr) ? File.ReadAllText(dpr) : "";
			foreach (XElement option in personality.Elements("Option"))
				project.Options[(string)option.Attribute("Name")] = option.Value;
			foreach (XElement file in personality.Elements("File"))
			{
				if ((string)file.Attribute("ContainerId") == "Reference")
					project.References.AddReference((string)file.Attribute("FileName"));
				else
					project.AddFile(Path.Combine(dir, (string)file.Attribute("FileName")));
			}
			Service.Notify(OTAFileNotification.ofnFileOpening, fileName);
			Modules.AddProject(project);
			Service.Notify(OTAFileNotification.ofnFileOpened, fileName);
			return project;
		}
	}

	public class PluginImage
	{
		public string Title;
		public string Description;
		/// <summary>The size of the bitmap the handle stands for; empty when no bitmap was given.</summary>
		public Size BitmapSize;

		internal PluginImage(string title, string description, IntPtr bitmap)
		{
			Title = title;
			Description = description;
			if (bitmap != IntPtr.Zero)
			{
				using (Image image = Image.FromHbitmap(bitmap))
					BitmapSize = image.Size;
			}
		}
	}

	public class SplashScreen : IOTASplashScreenService
	{
		public readonly List<string> Messages = new List<string>();
		public readonly List<PluginImage> Bitmaps = new List<PluginImage>();

		/// <summary>
		/// StatusMessage only appends the text to Messages, whereas the Delphi IDE shows the
		/// message on its splash screen during start-up.
		/// </summary>
		public void StatusMessage(string message) { Messages.Add(message); }

		/// <summary>
		/// The bitmap is only measured and stored with the caption and license status, and
		/// isUnRegistered and skuName are ignored; the Delphi IDE instead draws the plug-in's
		/// bitmap and caption on its splash screen.
		/// </summary>
		public void AddPluginBitmap(string caption, IntPtr bitmap, bool isUnRegistered, string licenseStatus, string skuName)
		{
			Bitmaps.Add(new PluginImage(caption, licenseStatus, bitmap));
		}
	}

	public class AboutBox : IOTAAboutBoxService
	{
		public readonly List<PluginImage> Entries = new List<PluginImage>();

		/// <summary>
		/// Only the title, description and bitmap size are kept, and isUnRegistered, licenseStatus
		/// and skuName are ignored; the Delphi IDE instead lists the plug-in in its About box.
		/// </summary>
		public int AddPluginInfo(string title, string description, IntPtr image, bool isUnRegistered, string licenseStatus, string skuName)
		{
			Entries.Add(new PluginImage(title, description, image));
			return Entries.Count - 1;
		}
	}

	/// <summary>One entry of File > New > Other, read from a repository wizard when it is added.</summary>
	public class GalleryItem
	{
		public int ID;
		public IOTARepositoryWizard Wizard;
		public string IDString, Name, Author, Comment, Personality, Category;
		public Size GlyphSize;
	}

	public class WizardService : IOTAWizardService
	{
		private readonly Ide FIde;
		private int FNextID = 1;
		public readonly Dictionary<int, IOTAWizard> Wizards = new Dictionary<int, IOTAWizard>();
		public readonly List<GalleryItem> Items = new List<GalleryItem>();

		internal WizardService(Ide ide) { FIde = ide; }

		public int AddWizard(IOTAWizard wizard)
		{
			int id = FNextID++;
			Wizards.Add(id, wizard);
			IOTARepositoryWizard repository = wizard as IOTARepositoryWizard;
			if (repository != null)
			{
				GalleryItem item = new GalleryItem { ID = id, Wizard = repository, IDString = repository.IDString, Name = repository.Name, Author = repository.Author, Comment = repository.Comment, Personality = repository.Personality, Category = FIde.Gallery.PathOf(repository.GalleryCategory) };
				IntPtr glyph = repository.Glyph;
				if (glyph != IntPtr.Zero)
					item.GlyphSize = Icon.FromHandle(glyph).Size;
				Items.Add(item);
			}
			return id;
		}

		public void RemoveWizard(int index)
		{
			IOTAWizard wizard;
			if (Wizards.TryGetValue(index, out wizard))
			{
				Wizards.Remove(index);
				Items.RemoveAll(i => i.ID == index);
				wizard.Destroyed();
			}
		}
	}

	public class MenuItem : IOTAMenuItem
	{
		public string Name { get; private set; }
		public string Text { get; private set; }
		public string Parent;
		public bool Enabled { get; set; }
		public event EventHandler Executed;

		internal MenuItem(string name, string text, string parent)
		{
			Name = name;
			Text = text;
			Parent = parent;
			Enabled = true;
		}

		/// <summary>A click: a disabled item does nothing and answers false.</summary>
		public bool Click()
		{
			if (!Enabled)
				return false;
			if (Executed != null)
				Executed(this, EventArgs.Empty);
			return true;
		}
	}

	public class MainMenu : IOTAMainMenuService
	{
		public readonly List<MenuItem> Items = new List<MenuItem>
		{
			new MenuItem("RunRunItem", "Run", "RunMenu"),
			new MenuItem("RunParametersItem", "Parameters...", "RunMenu"),
			new MenuItem("RunProgramResetItem", "Program Reset", "RunMenu")
		};

		public IOTAMenuItem AddMenuItem(string refItem, OTAMenuItemLocation location, string name, string text)
		{
			int index = Items.FindIndex(i => i.Name == refItem);
			if (index < 0)
				throw new ArgumentException("Menu item " + refItem + " not found.");
			MenuItem reference = Items[index];
			MenuItem item = new MenuItem(name, text, location == OTAMenuItemLocation.otamlChild ? reference.Name : reference.Parent);
			Items.Insert(location == OTAMenuItemLocation.otamlBefore ? index : index + 1, item);
			return item;
		}

		public IOTAMenuItem GetMenuItem(string name)
		{
			return Items.Find(i => i.Name == name);
		}
	}

	public class IdeService : IOTAService
	{
		public event FileNotificationHandler FileNotification;

		public void Notify(OTAFileNotification code, string fileName)
		{
			if (FileNotification != null)
				FileNotification(this, new FileNotificationEventArgs(code, fileName));
		}
	}

	public class Category : IOTAGalleryCategory
	{
		public string IDString { get; internal set; }
		public string DisplayName { get; internal set; }
		public IOTAGalleryCategory Parent { get; internal set; }
	}

	public class Gallery : IOTAGalleryCategoryManager
	{
		public readonly Dictionary<string, Category> Categories = new Dictionary<string, Category>();

		public Gallery()
		{
			AddCategory(OTAGalleryCategories.sCategoryGalileoOther, "Other", IntPtr.Zero);
		}

		public IOTAGalleryCategory FindCategory(string idString)
		{
			Category category;
			return Categories.TryGetValue(idString, out category) ? category : null;
		}

		public IOTAGalleryCategory AddCategory(string idString, string displayName, IntPtr icon)
		{
			return AddCategory(null, idString, displayName, icon);
		}

		/// <summary>An ID that exists already gives the existing category.</summary>
		public IOTAGalleryCategory AddCategory(IOTAGalleryCategory parent, string idString, string displayName, IntPtr icon)
		{
			Category category;
			if (!Categories.TryGetValue(idString, out category))
			{
				category = new Category { IDString = idString, DisplayName = displayName, Parent = parent };
				Categories.Add(idString, category);
			}
			return category;
		}

		/// <summary>The display path of a category, e.g. "Parent\Child".</summary>
		public string PathOf(IOTAGalleryCategory category)
		{
			return category == null ? "" : category.Parent == null ? category.DisplayName : PathOf(category.Parent) + "\\" + category.DisplayName;
		}
	}

	public class Module : IOTAModule
	{
		protected readonly Ide FIde;
		public string FileName { get; set; }
		public string Source;

		internal Module(Ide ide, string fileName, string source)
		{
			FIde = ide;
			FileName = fileName;
			Source = source;
		}

		public virtual bool Save(bool changeName, bool forceSave)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
			File.WriteAllText(FileName, Source);
			return true;
		}

		public virtual bool Close(bool forceClosure)
		{
			FIde.Modules.OpenModules.Remove(this);
			if (FIde.FrontModule == this)
				FIde.FrontModule = null;
			return true;
		}

		public void Show()
		{
			FIde.FrontModule = this;
		}
	}

	/// <summary>A Delphi project: its .dpr source, units, references and options (OutputDir).</summary>
	public class Project : Module, IOTAProject, IOTAProjectOptions, IOTADotNetProject, IOTAReferences
	{
		public readonly string Personality;
		public readonly Dictionary<string, string> Options = new Dictionary<string, string>();
		public readonly List<string> Files = new List<string>();
		private readonly List<string> FReferences = new List<string>();

		internal Project(Ide ide, string fileName, string personality) : base(ide, fileName, "")
		{
			Personality = personality;
		}

		public IOTAProjectOptions ProjectOptions { get { return this; } }
		public IOTAReferences References { get { return this; } }

		/// <summary>OutputDir (relative to the project) plus the project name; a "program" builds an .exe, anything else a .dll.</summary>
		public string TargetName
		{
			get
			{
				string outputDir;
				Options.TryGetValue("OutputDir", out outputDir);
				string extension = Source.TrimStart().StartsWith("program", StringComparison.OrdinalIgnoreCase) ? ".exe" : ".dll";
				return Path.Combine(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), outputDir ?? ""), Path.GetFileNameWithoutExtension(FileName) + extension);
			}
		}

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IOTADotNetProject) && Personality != OTAIDEPersonalities.sDelphiDotNetPersonality)
				return null;
			return serviceType.IsInstanceOfType(this) ? this : null;
		}

		public bool FileInProject(string fileName)
		{
			string full = Path.GetFullPath(fileName);
			return Files.Exists(f => string.Compare(f, full, StringComparison.OrdinalIgnoreCase) == 0);
		}

		public void AddFile(string fileName)
		{
			if (!FileInProject(fileName))
				Files.Add(Path.GetFullPath(fileName));
		}

		public void AddReference(string reference)
		{
			if (!FReferences.Contains(reference, StringComparer.OrdinalIgnoreCase))
				FReferences.Add(reference);
		}

		public string[] GetReferences() { return FReferences.ToArray(); }

		/// <summary>Writes the .dpr and the .bdsproj (references, units and options) next to each other.</summary>
		public override bool Save(bool changeName, bool forceSave)
		{
			string bdsproj = Path.ChangeExtension(Path.GetFullPath(FileName), ".bdsproj");
			string dir = Path.GetDirectoryName(bdsproj);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.ChangeExtension(bdsproj, ".dpr"), Source);
			XElement personality = new XElement("Delphi.Personality", new XAttribute("Personality", Personality),
				new XElement("Source", Path.GetFileName(Path.ChangeExtension(bdsproj, ".dpr"))),
				Options.Select(o => new XElement("Option", new XAttribute("Name", o.Key), o.Value)),
				FReferences.Select(r => new XElement("File", new XAttribute("FileName", r), new XAttribute("ContainerId", "Reference"))),
				Files.Select(f => new XElement("File", new XAttribute("FileName", RelativeTo(dir, f)), new XAttribute("ContainerId", "Unit"))));
			new XDocument(new XElement("BorlandProject", personality)).Save(bdsproj);
			FIde.Service.Notify(OTAFileNotification.ofnProjectDesktopSave, bdsproj);
			return true;
		}

		private static string RelativeTo(string dir, string file)
		{
			string prefix = dir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return file.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? file.Substring(prefix.Length) : file;
		}

		public override bool Close(bool forceClosure)
		{
			FIde.Service.Notify(OTAFileNotification.ofnFileClosing, FileName);
			FIde.Modules.RemoveProject(this);
			return base.Close(forceClosure);
		}
	}

	public class ProjectGroup : Module, IOTAProjectGroup
	{
		public readonly List<Project> Projects = new List<Project>();
		private Project FActiveProject;

		internal ProjectGroup(Ide ide, string fileName) : base(ide, fileName, "") { }

		public IOTAProject ActiveProject { get { return FActiveProject; } }

		public void SetActiveProject(Project project)
		{
			FActiveProject = project;
			FIde.Service.Notify(OTAFileNotification.ofnActiveProjectChanged, project == null ? "" : project.FileName);
		}
	}

	public class ModuleServices : IOTAModuleServices
	{
		private readonly Ide FIde;
		private ProjectGroup FMainProjectGroup;
		public readonly List<IOTAModule> OpenModules = new List<IOTAModule>();

		internal ModuleServices(Ide ide) { FIde = ide; }

		public IOTAProjectGroup MainProjectGroup { get { return FMainProjectGroup; } }

		/// <summary>Creates a project group, a project or a unit from the creator, as File > New does.</summary>
		public IOTAModule CreateModule(IOTACreator creator)
		{
			if (creator is IOTAProjectGroupCreator)
			{
				IOTAProjectGroupCreator group = (IOTAProjectGroupCreator)creator;
				FMainProjectGroup = new ProjectGroup(FIde, group.Unnamed || group.FileName == "" ? "ProjectGroup1.bdsgroup" : group.FileName);
				OpenModules.Add(FMainProjectGroup);
				return FMainProjectGroup;
			}
			if (creator is IOTAProjectCreator)
			{
				IOTAProjectCreator projectCreator = (IOTAProjectCreator)creator;
				Project project = new Project(FIde, Path.GetFullPath(projectCreator.FileName), projectCreator.ProjectPersonality);
				project.Source = projectCreator.NewProjectSource(Path.GetFileNameWithoutExtension(projectCreator.FileName)).Source;
				projectCreator.NewProjectResource(project);
				projectCreator.NewDefaultProjectModule(project);
				AddProject(project);
				return project;
			}
			IOTAModuleCreator unitCreator = (IOTAModuleCreator)creator;
			string fileName = Path.GetFullPath(unitCreator.ImplFileName);
			Module unit = new Module(FIde, fileName, unitCreator.NewImplSource(Path.GetFileNameWithoutExtension(fileName), unitCreator.FormName, unitCreator.AncestorName).Source);
			Project owner = unitCreator.Owner as Project;
			if (owner != null)
				owner.AddFile(fileName);
			OpenModules.Add(unit);
			if (unitCreator.ShowSource)
				unit.Show();
			return unit;
		}

		internal void AddProject(Project project)
		{
			if (FMainProjectGroup == null)
				CreateModule(new DefaultGroupCreator());
			FMainProjectGroup.Projects.Add(project);
			OpenModules.Add(project);
			FMainProjectGroup.SetActiveProject(project);
		}

		internal void RemoveProject(Project project)
		{
			if (FMainProjectGroup != null && FMainProjectGroup.Projects.Remove(project) && FMainProjectGroup.ActiveProject == project)
				FMainProjectGroup.SetActiveProject(FMainProjectGroup.Projects.LastOrDefault());
		}

		private class DefaultGroupCreator : IOTAProjectGroupCreator
		{
			public string CreatorType { get { return OTACreatorTypes.sPackage; } }
			public bool Existing { get { return false; } }
			public string FileSystem { get { return ""; } }
			public IOTAModule Owner { get { return null; } }
			public bool Unnamed { get { return true; } }
			public string FileName { get { return ""; } }
			public bool ShowSource { get { return false; } }
		}
	}
}
