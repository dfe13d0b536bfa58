using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.Win32;
using ComStandIn;
using ObroVik.RegAddin;
using ADXOfficeHostApp = ObroVik.Wizard.ADXPrimaryOutput.ADXOfficeHostApp;

namespace ObroVik.Wizard
{
	public partial class DorbeTro : IDTWizard, IWin32Window
	{
		#region New Project

		/// <summary>
		/// Creates the add-in, RTD server or smart-tag project in the language asked for (C# when
		/// none) from the host's class library template of that language, launched as AddShim
		/// launches its template. It adds the ObroVik library and the Office interop assemblies of
		/// the target applications, renders the kind's module and, when asked, the C++ shim. The context values are the host's
		/// LocalDirectory, InstallationDirectory, FExclusive, SolutionName and Silent.
		/// </summary>
		private wizardResult NewProject(ADXNewProjectType prjType, string projectName, string localDirectory, string installationDirectory,
			bool exclusive, string solutionName, bool silent, object[] customParams, string assemblyFolderPath, string sdkRoot)
		{
			string vsVer = ((_DTE)application).RegistryRoot;
			vsVer = vsVer.Remove(0, vsVer.Length - 3);

			object tGen = null;
			try
			{
				// The language: its project kind and the extension of the module.
				ADXProjectLang lang = ADXProjectLang.CSharp;
				string kind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
				string ext = ".cs";
				switch (wizard_Language)
				{
					case "VB":
						lang = ADXProjectLang.VB; kind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"; ext = ".vb";
						break;
					case "VC":
						lang = ADXProjectLang.CPP; kind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"; ext = ".cpp";
						break;
					case "VJ#":
						lang = ADXProjectLang.JSharp; kind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}"; ext = ".jsl";
						break;
					case "Chrome":
						lang = ADXProjectLang.Chrome; kind = "{656346D9-4656-40DA-A068-22D5425D4639}"; ext = ".pas";
						break;
				}
				bool installed;
				if (lang == ADXProjectLang.CPP)
					installed = IsVCInstalled(vsVer);
				else if (lang == ADXProjectLang.Chrome)
					installed = IsChromeInstalled(vsVer);
				else
					installed = IsLanguageInstalled(vsVer, kind);
				if (!installed)
					throw new Exception("The language of the project (" + (wizard_Language == "" ? "VC#" : wizard_Language) + ") is not installed.");

				// The licence is checked before anything is created.
				Type TemplateGen = Com.GetTypeFromProgID("OBDELIXUtils.TemplateGenerator");
				if (TemplateGen == null)
					throw new Exception("Class TemplateGenerator is not registered.");
				tGen = Activator.CreateInstance(TemplateGen);
				if (Convert.ToInt32(tGen.GetType().InvokeMember("IsRegistered", BindingFlags.InvokeMethod, null, tGen, null)) == 2)
					throw new Exception("ObroVik library is not activated!");

				// The target applications: an RTD server runs in Excel, smart tags in Excel and
				// Word; an add-in in the hosts chosen, all of them without the UI.
				ADXOfficeHostApp targetApps;
				if (prjType == ADXNewProjectType.RTDServer)
					targetApps = ADXOfficeHostApp.ohaExcel;
				else if (prjType == ADXNewProjectType.SmartTags)
					targetApps = ADXOfficeHostApp.ohaExcel | ADXOfficeHostApp.ohaWord;
				else
					targetApps = (ADXOfficeHostApp)((1 << (obdelixOfficeAppNames.Length - 1)) - 1);
				bool addShim = false;
				if (wizard_UI)
				{
					if (prjType == ADXNewProjectType.Addin && !ChooseHostApplications(ref targetApps))
						return wizardResult.wizardResultCancel;
					if ((lang == ADXProjectLang.CPP || IsVCInstalled(vsVer)) && DialogResult.Yes == MessageBox.Show(this, "Would you like to add a new Visual C++ Shim Project?",
						"ObroVik .NET Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
						addShim = true;
				}
				WriteToLog("New project " + projectName + " (" + prjType.ToString() + ", " + lang.ToString() + ") in " + localDirectory + ", Office " + GetOfficeVersion().ToString() + ", hosts: " + targetApps.ToString());

				// Create the project through the host, as AddShim does for the shim.
				string wizFile = Path.Combine(application.Solution.get_TemplatePath(kind), (lang == ADXProjectLang.CPP) ? "MC++ClassLibrary.vsz" : "ClassLibrary.vsz");
				if (!File.Exists(wizFile))
					throw new Exception("The project template '" + wizFile + "' does not exist.");
				object[] contextParams = new object[] { activeContext[0], projectName, localDirectory, installationDirectory, exclusive, solutionName, silent };
				if (application.LaunchWizard(wizFile, ref contextParams) != wizardResult.wizardResultSuccess)
					return wizardResult.wizardResultFailure;
				Project prj = null;
				for (int i = 1; i <= application.Solution.Projects.Count; i++)
				{
					if (NativeMethods.CompareADXStrings(application.Solution.Projects.Item(i).Name, projectName))
					{
						prj = application.Solution.Projects.Item(i);
						break;
					}
				}
				if (prj == null)
					throw new Exception("The project '" + projectName + "' was not created.");
				projectItems = prj.ProjectItems;
				string projectPath = Path.GetDirectoryName(prj.FullName);

				// The references the package looks for, and the Office interop assemblies.
				object prjObject = prj.Object;
				object references = prjObject.GetType().InvokeMember("References", BindingFlags.GetProperty, null, prjObject, null);
				if (prjType == ADXNewProjectType.Addin)
				{
					references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] { "Extensibility.dll" });
					references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] { "System.Configuration.Install.dll" });
				}
				string library = (prjType == ADXNewProjectType.Addin) ? "ObroVik.MSO.2005.dll" : (prjType == ADXNewProjectType.RTDServer) ? "ObroVik.RTD.2005.dll" : "ObroVik.SmartTag.2005.dll";
				object libRef = references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] { Path.Combine(assemblyFolderPath, library) });
				libRef.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, libRef, new object[] { false });
				if (lang != ADXProjectLang.CPP)
					libRef.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, libRef, new object[] { false });
				// A shimmed assembly is strong-named, so the interop assemblies it references are signed too.
				SortedList pias = AddPIAs(lang, targetApps, references, Path.Combine(sdkRoot, @"Bin\sn.exe"), addShim);
				foreach (DictionaryEntry pia in pias)
					WriteToLog("PIA " + pia.Key + ": " + pia.Value);

				// The module of the kind.
				string nameSpace = projectName;
				if (lang != ADXProjectLang.CPP)
				{
					for (int i = 1; i <= prj.Properties.Count; i++)
					{
						if (prj.Properties.Item(i).Name == "DefaultNamespace")
						{
							nameSpace = (string)prj.Properties.Item(i).Value;
							break;
						}
					}
				}
				string moduleName = (prjType == ADXNewProjectType.Addin) ? "AddinModule" : (prjType == ADXNewProjectType.RTDServer) ? "RTDServerModule" : "SmartTagModule";
				int[] templates = NewProjectTemplates(prjType, lang, prj);
				string moduleFile = RenderNewProjectModule(tGen, templates[0], lang, moduleName + ((lang == ADXProjectLang.CPP) ? ".h" : ext), projectPath, projectName, nameSpace, prjType, targetApps, addShim);
				wizardResult result;
				if (lang == ADXProjectLang.CPP)
					result = AddVCProjectItem(moduleFile, RenderNewProjectModule(tGen, templates[1], lang, moduleName + ext, projectPath, projectName, nameSpace, prjType, targetApps, addShim), projectItems, vsVer, true);
				else if (lang == ADXProjectLang.Chrome)
					result = AddChromeProjectItem(moduleFile, projectItems);
				else
					result = AddProjectItem(moduleFile, projectItems);
				if (result != wizardResult.wizardResultSuccess)
					return result;

				if (addShim)
				{
					// InsertShimProject hands the shim its own context; the new project's context is kept for SaveSolution.
					object[] context = activeContext;
					InsertShimProject(prjType, lang, projectName, projectItems, string.Empty, vsVer, sdkRoot, tGen);
					activeContext = context;
					if (lang == ADXProjectLang.CPP)
						prjObject.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, prjObject, null);
					else
						prj.Save(prj.FullName);
				}
				return wizardResult.wizardResultSuccess;
			}
			catch (Exception ex)
			{
				NativeMethods.DoError(this, ex);
			}
			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// The module template(s) of a kind and language; C++ gives the header and the
		/// implementation, the old managed syntax (ManagedExtensions 4) its own pair for an add-in.
		/// </summary>
		private int[] NewProjectTemplates(ADXNewProjectType prjType, ADXProjectLang lang, Project prj)
		{
			if (lang == ADXProjectLang.CPP)
			{
				if (prjType == ADXNewProjectType.RTDServer)
					return new int[] { 8, 10 };
				if (prjType == ADXNewProjectType.SmartTags)
					return new int[] { 25, 26 };
				object cfg = prj.ConfigurationManager.ActiveConfiguration.Object;
				if (Convert.ToInt32(cfg.GetType().InvokeMember("ManagedExtensions", BindingFlags.GetProperty, null, cfg, null)) == 4)
					return new int[] { 19, 20 };
				return new int[] { 133, 132 };
			}
			// C#, VB, (C++), J#, Chrome
			int[][] numbers = new int[][] { new int[] { 1, 2, 0, 14, 158 }, new int[] { 5, 6, 0, 11, 159 }, new int[] { 23, 24, 0, 27, 160 } };
			return new int[] { numbers[(int)prjType][(int)lang] };
		}

		/// <summary>
		/// Writes one module file from a template and returns its path. Lines are split on ';' for
		/// VB, '^' for Chrome and the apostrophe otherwise, as the item renderers do.
		/// </summary>
		private string RenderNewProjectModule(object tGen, int template, ADXProjectLang lang, string fileName, string destdir, string projectName,
			string nameSpace, ADXNewProjectType prjType, ADXOfficeHostApp targetApps, bool addShim)
		{
			string className = Path.GetFileNameWithoutExtension(fileName);
			char separator = (lang == ADXProjectLang.VB) ? ';' : (lang == ADXProjectLang.Chrome) ? '^' : '\'';
			string[] arr = Convert.ToString(tGen.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, tGen, new object[] { template })).Split(separator);

			// The add-in names its shim's ProgID; a smart-tag module says it is loaded by a shim.
			string shimLine = string.Empty;
			if (addShim && prjType == ADXNewProjectType.Addin)
			{
				string shimProgID = projectName + "Shim.Proxy";
				shimLine = new string[] { "this.ShimProgID = \"" + shimProgID + "\";", "Me.ShimProgID = \"" + shimProgID + "\"",
					"this->ShimProgID = S\"" + shimProgID + "\";", "this.set_ShimProgID(\"" + shimProgID + "\");", "self.ShimProgID := '" + shimProgID + "';" }[(int)lang];
			}
			else if (addShim && prjType == ADXNewProjectType.SmartTags)
				shimLine = new string[] { "this.UseShim = true;", "Me.UseShim = True", "this->UseShim = true;", "this.set_UseShim(true);", "self.UseShim := true;" }[(int)lang];

			for (int i = 0; i < arr.Length; i++)
			{
				arr[i] = arr[i].Replace("%SAFE_NAMESPACE_NAME%", nameSpace);
				arr[i] = arr[i].Replace("%SAFE_PACKAGE_NAME%", nameSpace);
				arr[i] = arr[i].Replace("%SAFE_CLASS_NAME%", className);
				arr[i] = arr[i].Replace("%SAFE_MODULE_NAME%", projectName);
				arr[i] = arr[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
				arr[i] = arr[i].Replace("%SAFE_PROGID%", projectName + "." + className);
				arr[i] = arr[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", shimLine);
				arr[i] = arr[i].Replace("%SAFE_SUPPORTEDAPPS%", (prjType == ADXNewProjectType.Addin) ? GenerateSupportedApps(lang, targetApps) : string.Empty);
				arr[i] = arr[i].Replace("%SAFE_HOST_NAMESPACE%", (lang == ADXProjectLang.Chrome) ? ";" : string.Empty);
				arr[i] = arr[i].Replace("%SAFE_HOST_ACCESS%", string.Empty);
			}
			WriteStrings(Path.Combine(destdir, fileName), arr);
			return Path.Combine(destdir, fileName);
		}

		/// <summary>
		/// Lets the user pick the add-in's host applications from obdelixOfficeAppNames (the
		/// flags follow the list order after "(None)"). False when the user cancels.
		/// </summary>
		private bool ChooseHostApplications(ref ADXOfficeHostApp targetApps)
		{
			using (Form form = new Form())
			{
				form.Text = "ObroVik .NET Wizard";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.StartPosition = FormStartPosition.CenterParent;
				form.ClientSize = new Size(300, 290);
				Label label = new Label();
				label.Text = "Select the host applications of the add-in:";
				label.SetBounds(10, 10, 280, 20);
				CheckedListBox list = new CheckedListBox();
				list.CheckOnClick = true;
				list.SetBounds(10, 35, 280, 205);
				for (int i = 1; i < obdelixOfficeAppNames.Length; i++)
					list.Items.Add(obdelixOfficeAppNames[i], ((int)targetApps & (1 << (i - 1))) != 0);
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(130, 255, 75, 25);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(215, 255, 75, 25);
				form.Controls.AddRange(new Control[] { label, list, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog(this) != DialogResult.OK)
					return false;
				targetApps = ADXOfficeHostApp.ohaUnknown;
				foreach (int index in list.CheckedIndices)
					targetApps |= (ADXOfficeHostApp)(1 << index);
				return true;
			}
		}

		#endregion

		#region Solution

		/// <summary>
		/// Saves the solution to its file; a solution not saved yet goes to
		/// &lt;LocalDirectory&gt;\&lt;SolutionName&gt;.sln of the new-project context.
		/// </summary>
		private void SaveSolution()
		{
			string fileName = application.Solution.FileName;
			if (fileName == null || fileName == string.Empty)
				fileName = Path.Combine((string)activeContext[2], (string)activeContext[5] + ".sln");
			application.Solution.SaveAs(fileName);
		}

		#endregion

		#region PIA

		/// <summary>
		/// Reads the type library registered under HKCR\TypeLib\{libid}: its highest version
		/// (the "major.minor" key in hex), the first locale under it that has a win32 path, and
		/// the name of its primary interop assembly ("" when there is none). False when the
		/// library is not registered.
		/// </summary>
		private bool FindPIA(string libid, out string tlbFullPath, out string tlbID, out int major, out int minor, out int lcid, out string piaFullName)
		{
			tlbFullPath = string.Empty;
			tlbID = string.Empty;
			piaFullName = string.Empty;
			major = 0;
			minor = 0;
			lcid = 0;
			using (ADXRegistry rk = ADXRegistry.ClassesRoot.OpenKey(@"TypeLib\" + libid, false))
			{
				if (rk.CurrentKey == null)
					return false;
				string version = null;
				foreach (string name in rk.CurrentKey.GetSubKeyNames())
				{
					string[] parts = name.Split('.');
					int ma, mi;
					if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.HexNumber, null, out ma) && int.TryParse(parts[1], NumberStyles.HexNumber, null, out mi)
						&& (version == null || ma > major || (ma == major && mi > minor)))
					{
						version = name;
						major = ma;
						minor = mi;
					}
				}
				if (version == null)
					return false;
				using (RegistryKey verKey = rk.CurrentKey.OpenSubKey(version))
				{
					foreach (string name in verKey.GetSubKeyNames())
					{
						int id;
						if (!int.TryParse(name, NumberStyles.HexNumber, null, out id))
							continue;
						using (RegistryKey win32 = verKey.OpenSubKey(name + @"\win32"))
						{
							if (win32 == null)
								continue;
							tlbFullPath = (string)win32.GetValue("", string.Empty);
							tlbID = libid;
							lcid = id;
							piaFullName = (string)verKey.GetValue("PrimaryInteropAssemblyName", string.Empty);
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion

		#region GAC

		/// <summary>
		/// Outlook creates a property page in its own process, where the ObroVik library is found
		/// only in the GAC; so the project takes the library from there and does not copy it to
		/// its output folder.
		/// </summary>
		private void SetGACParameter(ADXProjectLang lang, string projectName, ProjectItems projectItems, string vsVersion)
		{
			try
			{
				Project prj = (lang == ADXProjectLang.Chrome) ? projectItems.Parent as Project : projectItems.ContainingProject;
				object prjObject = prj.Object;
				object references = prjObject.GetType().InvokeMember("References", BindingFlags.GetProperty, null, prjObject, null);
				int count = Convert.ToInt32(references.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, references, null));
				for (int i = 1; i <= count; i++)
				{
					object reference = references.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, references, new object[] { i });
					if (NativeMethods.CompareADXStrings(Convert.ToString(reference.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, reference, null)), "ObroVik.MSO.2005"))
						reference.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, reference, new object[] { false });
				}
			}
			catch (Exception ex)
			{
				NativeMethods.DoError(this, ex);
			}
		}

		#endregion
	}
}
