// Stand-in for the Delphi IDE's Open Tools API (Borland.Studio.ToolsAPI): the interfaces and types the
// Delphi IDE expert (003) calls or implements, in property form. BorlandIDE.GetService asks the IDE
// stand-in (Ide.cs) for its services.
using System;

namespace Borland.Studio.ToolsAPI
{
	public interface IOTAWizard
	{
		string IDString { get; }
		string Name { get; }
		void Execute();
		void Destroyed();
	}

	public interface IOTARepositoryWizard : IOTAWizard
	{
		string Author { get; }
		string Comment { get; }
		IntPtr Glyph { get; }
		string Designer { get; }
		IOTAGalleryCategory GalleryCategory { get; }
		string Personality { get; }
	}

	public interface IOTAProjectWizard : IOTARepositoryWizard
	{
	}

	public interface IOTAMenuWizard : IOTAWizard
	{
		string MenuText { get; }
		bool Checked { get; }
		bool Enabled { get; }
	}

	public interface IOTAFile
	{
		string Source { get; }
		DateTime Age { get; }
	}

	public class OTAFile : IOTAFile
	{
		private readonly string FSource;
		private readonly DateTime FAge;

		public OTAFile(string source)
		{
			FSource = source;
			FAge = DateTime.Now;
		}

		public string Source { get { return FSource; } }
		public DateTime Age { get { return FAge; } }
	}

	public interface IOTACreator
	{
		string CreatorType { get; }
		bool Existing { get; }
		string FileSystem { get; }
		IOTAModule Owner { get; }
		bool Unnamed { get; }
	}

	public interface IOTAModuleCreator : IOTACreator
	{
		string AncestorName { get; }
		string ImplFileName { get; }
		string IntfFileName { get; }
		string FormName { get; }
		bool MainForm { get; }
		bool ShowForm { get; }
		bool ShowSource { get; }
		IOTAFile NewFormFile(string formIdent, string ancestorIdent);
		IOTAFile NewImplSource(string moduleIdent, string formIdent, string ancestorIdent);
		IOTAFile NewIntfSource(string moduleIdent, string formIdent, string ancestorIdent);
	}

	public interface IOTAProjectCreator : IOTACreator
	{
		string FileName { get; }
		bool ShowSource { get; }
		string ProjectPersonality { get; }
		IOTAFile NewProjectSource(string projectName);
		void NewProjectResource(IOTAProject project);
		void NewDefaultProjectModule(IOTAProject project);
	}

	public interface IOTAProjectGroupCreator : IOTACreator
	{
		string FileName { get; }
		bool ShowSource { get; }
	}

	public interface IOTAModule
	{
		string FileName { get; set; }
		bool Save(bool changeName, bool forceSave);
		bool Close(bool forceClosure);
		void Show();
	}

	/// <summary>
	/// This stub declares only TargetName, while the IDE's IOTAProjectOptions also reads and writes
	/// named option values, so code written against this interface sees the target path and nothing
	/// else.
	/// </summary>
	public interface IOTAProjectOptions
	{
		/// <summary>The full path of the file the project builds.</summary>
		string TargetName { get; }
	}

	public interface IOTAProject : IOTAModule
	{
		IOTAProjectOptions ProjectOptions { get; }
		bool FileInProject(string fileName);
		object GetService(Type serviceType);
	}

	public interface IOTAReferences
	{
		void AddReference(string reference);
		string[] GetReferences();
	}

	public interface IOTADotNetProject
	{
		IOTAReferences References { get; }
	}

	public interface IOTAProjectGroup : IOTAModule
	{
		IOTAProject ActiveProject { get; }
	}

	public interface IOTAModuleServices
	{
		IOTAProjectGroup MainProjectGroup { get; }
		IOTAModule CreateModule(IOTACreator creator);
	}

	public interface IOTASplashScreenService
	{
		void StatusMessage(string message);
		void AddPluginBitmap(string caption, IntPtr bitmap, bool isUnRegistered, string licenseStatus, string skuName);
	}

	public interface IOTAAboutBoxService
	{
		int AddPluginInfo(string title, string description, IntPtr image, bool isUnRegistered, string licenseStatus, string skuName);
	}

	public interface IOTAWizardService
	{
		int AddWizard(IOTAWizard wizard);
		void RemoveWizard(int index);
	}

	public enum OTAMenuItemLocation
	{
		otamlBefore,
		otamlAfter,
		otamlChild
	}

	public interface IOTAMenuItem
	{
		string Name { get; }
		string Text { get; }
		bool Enabled { get; set; }
		event EventHandler Executed;
	}

	public interface IOTAMainMenuService
	{
		IOTAMenuItem AddMenuItem(string refItem, OTAMenuItemLocation location, string name, string text);
		IOTAMenuItem GetMenuItem(string name);
	}

	public enum OTAFileNotification
	{
		ofnFileOpening,
		ofnFileOpened,
		ofnFileClosing,
		ofnDefaultDesktopLoad,
		ofnDefaultDesktopSave,
		ofnProjectDesktopLoad,
		ofnProjectDesktopSave,
		ofnPackageInstalled,
		ofnPackageUninstalled,
		ofnActiveProjectChanged
	}

	public class FileNotificationEventArgs : EventArgs
	{
		public FileNotificationEventArgs(OTAFileNotification notifyCode, string fileName)
		{
			NotifyCode = notifyCode;
			FileName = fileName;
		}

		public OTAFileNotification NotifyCode { get; private set; }
		public string FileName { get; private set; }
	}

	public delegate void FileNotificationHandler(object sender, FileNotificationEventArgs e);

	public interface IOTAService
	{
		event FileNotificationHandler FileNotification;
	}

	public interface IOTAGalleryCategory
	{
		string IDString { get; }
		string DisplayName { get; }
		IOTAGalleryCategory Parent { get; }
	}

	public interface IOTAGalleryCategoryManager
	{
		IOTAGalleryCategory FindCategory(string idString);
		IOTAGalleryCategory AddCategory(string idString, string displayName, IntPtr icon);
		IOTAGalleryCategory AddCategory(IOTAGalleryCategory parent, string idString, string displayName, IntPtr icon);
	}

	public static class OTACreatorTypes
	{
		public const string sPackage = "Package";
	}

	public static class OTAIDEPersonalities
	{
		public const string sDelphiDotNetPersonality = "Delphi.Net.Personality";
	}

	public static class OTADesignerTypes
	{
		public const string dAny = "Any";
	}

	public static class OTAGalleryCategories
	{
		public const string sCategoryGalileoOther = "Borland.Galileo.Other";
	}

	/// <summary>The expert's way into the IDE: every service comes from the running IDE.</summary>
	public static class BorlandIDE
	{
		public static object GetService(Type serviceType)
		{
			BorlandStudio.Ide ide = BorlandStudio.Ide.Current;
			return ide == null ? null : ide.GetService(serviceType);
		}
	}
}
