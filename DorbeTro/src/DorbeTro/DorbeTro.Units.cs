using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Borland.Studio.ToolsAPI;

namespace DorbeTro.Units
{
	/// <summary>
	/// The DorbeTro unit: state shared by the wizards, their names, gallery categories, icons and
	/// unit names by wizard index, and the handlers of the register/unregister menu items.
	/// </summary>
	public class DorbeTro
	{
		public static Mutex AddInMutex;
		public static bool AddInInitialized;
		public static string[] WizardNames;
		public static string[] WizardLongNames;
		/// <summary>Gallery paths, levels separated by '\'.</summary>
		public static string[] WizardCategories;
		public static string[] AddInWizBitmapsResource;
		/// <summary>Unit file names by wizard index; index 4 is the smart tag wizard's resource unit.</summary>
		public static string[] WizardUnitNames;
		public static int MenuWizardID;

		private static readonly string[] RuntimeReferences = new string[] { "ObroVik.MSO.dll", "ObroVik.RTD.dll", "ObroVik.SmartTag.dll" };

		static DorbeTro()
		{
			AddInInitialized = false;
			WizardNames = new string[] { "AddinWizard", "UnitWizard", "RTDServerWizard", "SmartTagWizard" };
			WizardLongNames = new string[] { "ObroVik .NET COM Add-in", "ObroVik .NET Module", "ObroVik .NET RTD Server", "ObroVik .NET Smart Tag" };
			WizardCategories = new string[] { "Delphi for .NET Projects\\ObroVik .NET", "Delphi for .NET Projects\\ObroVik .NET", "Delphi for .NET Projects\\ObroVik .NET", "Delphi for .NET Projects\\ObroVik .NET" };
			AddInWizBitmapsResource = new string[] { "ADXCOMAddin.ico", "ADXModule.ico", "ADXRTDServer.ico", "ADXSmartTag.ico" };
			WizardUnitNames = new string[] { "AddinModule", "Unit", "RTDServerModule", "SmartTagModule", "SmartTagResources" };
			MenuWizardID = -1;
		}

		/// <summary>"Register OBDELIX project": registers the active project's output for COM, then as an add-in of its hosts.</summary>
		public static void RegisterMenuItem(object sender, EventArgs e)
		{
			RunRegistration("Registering", "/r \"{0}\" \"{1}\"", "/regasm \"{0}\" 1");
		}

		/// <summary>"Unregister OBDELIX project": removes the host keys first, then the COM registration.</summary>
		public static void UnregisterMenuItem(object sender, EventArgs e)
		{
			RunRegistration("Unregistering", "/regasm \"{0}\" 2", "/u \"{0}\" \"{1}\"");
		}

		/// <summary>Enables the two menu items whenever the active project references an ObroVik runtime, and disables them otherwise.</summary>
		public static void FileNotificationHandler(object sender, FileNotificationEventArgs e)
		{
			IOTAMainMenuService mainMenuService = ADXOTAUtils.Units.ADXOTAUtils.GetMainMenuService();
			if (mainMenuService == null)
			{
				return;
			}
			bool applies = IsObroVikProject(ADXOTAUtils.Units.ADXOTAUtils.GetActiveProject());
			foreach (string name in new string[] { "OBDELIXRegister", "OBDELIXUnregister" })
			{
				IOTAMenuItem item = mainMenuService.GetMenuItem(name);
				if (item != null)
				{
					item.Enabled = applies;
				}
			}
		}

		private static bool IsObroVikProject(IOTAProject project)
		{
			IOTADotNetProject dotNetProject = ADXOTAUtils.Units.ADXOTAUtils.GetDotNetProject(project);
			if (dotNetProject == null)
			{
				return false;
			}
			foreach (string reference in dotNetProject.References.GetReferences())
			{
				if (Array.IndexOf(RuntimeReferences, Path.GetFileName(reference)) >= 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs the registration tool twice on the active project's output and its type library, with
		/// the "please wait" form shown meanwhile. Any text the tool prints is its error.
		/// </summary>
		private static void RunRegistration(string action, string firstArguments, string secondArguments)
		{
			IOTAProject project = ADXOTAUtils.Units.ADXOTAUtils.GetActiveProject();
			if (project == null)
			{
				return;
			}
			string target = project.ProjectOptions.TargetName;
			string typeLib = Path.ChangeExtension(target, ".tlb");
			WaitForm.TWaitForm waitForm = new WaitForm.TWaitForm();
			waitForm.Text = "ObroVik .NET";
			waitForm.MsgLabel.Text = action + " " + Path.GetFileName(target) + "...";
			waitForm.Show();
			waitForm.Refresh();
			try
			{
				RunTool(string.Format(firstArguments, target, typeLib));
				RunTool(string.Format(secondArguments, target, typeLib));
			}
			finally
			{
				waitForm.CanClose = true;
				waitForm.Close();
			}
		}

		private static void RunTool(string arguments)
		{
			Process tool = new Process();
			tool.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ObroVik.RegAddin.2005.exe");
			tool.StartInfo.Arguments = arguments;
			tool.StartInfo.UseShellExecute = false;
			tool.StartInfo.CreateNoWindow = true;
			tool.StartInfo.RedirectStandardOutput = true;
			tool.Start();
			string output = tool.StandardOutput.ReadToEnd();
			tool.WaitForExit();
			if (output.Trim() != "")
			{
				throw new ApplicationException("ObroVik .NET error. " + output.Trim());
			}
		}
	}
}
