/*
 * Adds one generated wizard item to an open C++, J# or Chrome project through the Visual Studio
 * automation model. Each of the three language entry points takes a three-character version string
 * from the IDE registry root and tries to add assembly references through late-bound reflection
 * calls. It then matches the trimmed first custom parameter against a fixed set of wizard names.
 * The matching branch renders the item from templates and passes the resulting file paths to
 * AddVCProjectItem, AddProjectItem or AddChromeProjectItem, which add the files, open one in the
 * code view and save the project. An unmatched name, or an exception caught while adding files,
 * gives wizardResultFailure, while reference failures are discarded and do not stop item creation.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.Win32;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;

namespace ObroVik.Wizard
{
	///<summary>An ObroVik .NET Wizard that replaces the standard Add-in project item wizard. </summary>
	///<remarks>Generates the infrastructure code for Outlook, Excel, Word and MSO add-ins.</remarks>
	public partial class DorbeTro :IDTWizard, IWin32Window
	{
		#region Private Methods
		
		/// <summary>
		/// Entry point for C++ projects. Unlike the J# and Chrome paths, references are attempted
		/// only when the version string is 7.1 or 8.0. Each wizard branch renders two files, a
		/// header and an implementation, before passing both to AddVCProjectItem. The active
		/// configuration's ManagedExtensions value decides which of two sets of integer arguments
		/// the render calls get.
		/// </summary>
		private wizardResult AddItemToCppProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, object[] customParams, string sdkRoot)
		{
			#region Add Extensibility to a project
			string vsVersion = ((_DTE)application).RegistryRoot;
			// Remove(0, Length-3) keeps only the last three characters of the registry root, so a
			// root ending in \8.0 leaves "8.0" and one ending in \7.1 leaves "7.1". This string is
			// used in the comparisons below and is passed on to every render and add helper.
			vsVersion = vsVersion.Remove(0, vsVersion.Length-3);
			// For any other version string the reference block is skipped entirely and the method
			// goes straight to reading the wizard name.
			if(NativeMethods.CompareADXStrings(vsVersion, "7.1") ||
				NativeMethods.CompareADXStrings(vsVersion, "8.0"))
			{
				// The project object is reached only through reflection here. Any exception from
				// these late-bound calls is discarded by the empty catch, so one failed Add skips
				// the Adds after it but does not stop item creation.
				try
				{
					//Add references to a project
					object prjObject = projectItems.ContainingProject.Object;
									 
					object references =	prjObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, prjObject, null);
					// Each Add here is unconditional; unlike the J# path, no Find check is made
					// before adding.
					references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"Extensibility.dll"});
					references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"System.Configuration.Install.dll"});
					// Only the reference returned for ObroVik.MSO.2005.dll is kept, so that
					// CopyLocal can be set to false on it; the other two references keep their
					// default settings.
					object objMsoRef = references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"ObroVik.MSO.2005.dll"});
					objMsoRef.GetType().InvokeMember("CopyLocal", System.Reflection.BindingFlags.SetProperty, null, objMsoRef, new object[]{false});
				}
				catch{}
			}
			#endregion Add Extensibility to a project

			// The first custom parameter holds the wizard name line. Trim removes surrounding
			// whitespace before it is compared with the fixed "WIZARD_NAME = ..." strings below.
			string wizardName = ((string)customParams[0]).Trim();
			object activeConfig = projectItems.ContainingProject.ConfigurationManager.ActiveConfiguration.Object;
			// ManagedExtensions is read by reflection from the active configuration object and
			// converted to int. Every branch below picks its render arguments by whether this
			// value equals 4.
			int managedExtensions = System.Convert.ToInt32(activeConfig.GetType().InvokeMember("ManagedExtensions", System.Reflection.BindingFlags.GetProperty, null, activeConfig, null));

			#region OLPROPERTYPAGEWIZ
			// The branches are tried in order and the first match returns, so at most one item is
			// rendered per call. Strings are compared with NativeMethods.CompareADXStrings.
			if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
			{
				// Called with the C++ language flag before the templates are rendered. Among the
				// C++ branches, only the property page wizard calls it.
				SetGACParameter(ADXProjectLang.CPP, projectName, projectItems, vsVersion);

				// The render arguments differ between the two cases. Here the header gets 0 and
				// 152 and the implementation 0 and 39 when the value is not 4, and 12 and 21 with
				// 22 and 39 when it is 4.
				if(managedExtensions != 4)
				{
					// RenderTemplateCpp supplies the header path and RenderImplTemplateCpp the
					// implementation path. Both render calls finish before AddVCProjectItem runs,
					// and designSupport is true for this wizard.
					return AddVCProjectItem(RenderTemplateCpp(0, 152, "WIZARD_NAME = OLPROPERTYPAGEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 39, "WIZARD_NAME = OLPROPERTYPAGEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, true);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(12, 21, "WIZARD_NAME = OLPROPERTYPAGEWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(22, 39, "WIZARD_NAME = OLPROPERTYPAGEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, true);
				}
			}
			#endregion OLPROPERTYPAGEWIZ

			#region ADDINMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADDINMODULEWIZ"))
			{
				// Ask for VC++ Shim
				bool addShim = false;
				// In the C++ path the shim question is asked with no IsVCInstalled check. The
				// dialog is owned by this wizard, which implements IWin32Window, and the answer
				// goes to both render calls as addShim.
				if(DialogResult.Yes == MessageBox.Show(this, "Would you like to add a new Visual C++ Shim Project?", 
					"ObroVik .NET Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
					addShim = true;
				if(managedExtensions != 4)
				{
					// addShim is passed to both the header and the implementation render so the
					// two files are generated from the same choice.
					return AddVCProjectItem(RenderTemplateCpp(0, 133, "WIZARD_NAME = ADDINMODULEWIZ", 
						newItemName, newItemLocation, projectName, addShim, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 132, "WIZARD_NAME = ADDINMODULEWIZ", 
						newItemName, newItemLocation, projectName, addShim, sdkRoot, vsVersion), 
						projectItems, vsVersion, true);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(7, 19, "WIZARD_NAME = ADDINMODULEWIZ",
						newItemName, newItemLocation, projectName, addShim, sdkRoot, vsVersion),
						RenderImplTemplateCpp(9, 20, "WIZARD_NAME = ADDINMODULEWIZ", 
						newItemName, newItemLocation, projectName, addShim, sdkRoot, vsVersion), 
						projectItems, vsVersion, true);
				}
			}
			#endregion ADDINMODULEWIZ

			#region ADDINADDITIONALMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
			{
				// The additional module wizard never asks about a shim: it passes false for
				// addShim and true for designSupport.
				if(managedExtensions != 4)
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 140, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 141, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), 
						projectItems, vsVersion, true);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(89, 91, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(90, 92, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), 
						projectItems, vsVersion, true);
				}
			}
			#endregion ADDINADDITIONALMODULEWIZ

			#region EXCELADDINMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
			{
				if(managedExtensions != 4)
				{
					// The Excel add-in module and all event class branches pass false as
					// designSupport, so AddVCProjectItem leaves FileType unchanged on their
					// headers.
					return AddVCProjectItem(RenderTemplateCpp(0, 142, "WIZARD_NAME = EXCELADDINMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 143, "WIZARD_NAME = EXCELADDINMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 96, "WIZARD_NAME = EXCELADDINMODULEWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 97, "WIZARD_NAME = EXCELADDINMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
			}
			#endregion EXCELADDINMODULEWIZ

			#region OLITEMSEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
			{
				if(managedExtensions != 4)
				{
					// Same pattern as above; only the integer arguments and the wizard name string
					// differ.
					return AddVCProjectItem(RenderTemplateCpp(0, 151, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 150, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 104, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 103, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
			}
			#endregion OLITEMSEVENTSCLASSWIZ

			#region OLFOLDERSEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
			{
				if(managedExtensions != 4)
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 147, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 146, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 106, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 105, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
			}
			#endregion OLFOLDERSEVENTSCLASSWIZ

			#region OLITEMEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
			{
				if(managedExtensions != 4)
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 148, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 149, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 110, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 109, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
			}
			#endregion OLITEMEVENTSCLASSWIZ

			#region XLWORKSHEETEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
			{
				if(managedExtensions != 4)
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 144, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 145, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 117, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 116, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, false);
				}
			}
			#endregion XLWORKSHEETEVENTSCLASSWIZ

			#region XLWORKSHEETMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
			{
				if(managedExtensions != 4)
				{
					// The worksheet and document module branches, like the property page, add-in
					// module and additional module ones, pass true for designSupport.
					return AddVCProjectItem(RenderTemplateCpp(0, 153, "WIZARD_NAME = XLWORKSHEETMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 154, "WIZARD_NAME = XLWORKSHEETMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, true);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 121, "WIZARD_NAME = XLWORKSHEETMODULEWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 122, "WIZARD_NAME = XLWORKSHEETMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, true);
				}
			}
			#endregion XLWORKSHEETMODULEWIZ

			#region WDDOCUMENTMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
			{
				if(managedExtensions != 4)
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 155, "WIZARD_NAME = WDDOCUMENTMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 156, "WIZARD_NAME = WDDOCUMENTMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, true);
				}
				else
				{
					return AddVCProjectItem(RenderTemplateCpp(0, 129, "WIZARD_NAME = WDDOCUMENTMODULEWIZ",
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
						RenderImplTemplateCpp(0, 130, "WIZARD_NAME = WDDOCUMENTMODULEWIZ", 
						newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems, vsVersion, true);
				}
			}
			#endregion WDDOCUMENTMODULEWIZ

			// Reached only when no wizard name matched. No file is rendered or added, although
			// references may already have been added above.
			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Entry point for J# projects, with one rendered file per wizard. References are attempted
		/// for every version, each guarded by a Find call so an existing reference is not added
		/// again. RenderTemplateJSharp takes one integer rather than the C++ pair, and the result
		/// goes to AddProjectItem.
		/// </summary>
		private wizardResult AddItemToJSharpProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent,  object[] customParams, string sdkRoot)
		{
			#region Add Extensibility to a project
			string vsVersion = ((_DTE)application).RegistryRoot;
			vsVersion = vsVersion.Remove(0, vsVersion.Length-3);
			// As in the C++ path, any exception in this block is discarded. A failure part way
			// through leaves the later Find and Add steps unrun.
			try
			{
				//Add references to a project
				object prjObject = projectItems.ContainingProject.Object;
									 
				object references =	prjObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, prjObject, null);
				// A null result from Find means the reference is absent, so Add runs only then;
				// running the wizard again on the same project adds no duplicate references.
				if(references.GetType().InvokeMember("Find", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"Extensibility.dll"}) == null)
					references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"Extensibility.dll"});
				if(references.GetType().InvokeMember("Find", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"System.Configuration.Install.dll"}) == null)
					references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"System.Configuration.Install.dll"});
				if(references.GetType().InvokeMember("Find", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"ObroVik.MSO.2005.dll"}) == null)
				{
					// A newly added MSO reference gets both CopyLocal and SpecificVersion set to
					// false. A reference that already exists keeps its current settings.
					object objMsoRef = references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"ObroVik.MSO.2005.dll"});
					objMsoRef.GetType().InvokeMember("CopyLocal", System.Reflection.BindingFlags.SetProperty, null, objMsoRef, new object[]{false});
					objMsoRef.GetType().InvokeMember("SpecificVersion", System.Reflection.BindingFlags.SetProperty, null, objMsoRef, new object[]{false});
				}
			}
			catch{}
			#endregion Add Extensibility to a project

			string wizardName = ((string)customParams[0]).Trim();
			
			#region OLPROPERTYPAGEWIZ
			if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
			{
				// Uses the J# language flag and runs before the template is rendered. No other J#
				// branch calls it.
				SetGACParameter(ADXProjectLang.JSharp, projectName, projectItems, vsVersion);
				return AddProjectItem(RenderTemplateJSharp(15, 
					"WIZARD_NAME = OLPROPERTYPAGEWIZ",
					newItemName,
					newItemLocation, 
					projectName,
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion OLPROPERTYPAGEWIZ

			#region ADDINMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADDINMODULEWIZ"))
			{				
				// Ask for VC++ Shim
				bool addShim = false;
				// The && short-circuits, so the question appears only when IsVCInstalled returns
				// true for this version string. Otherwise addShim stays false without any prompt.
				if(IsVCInstalled(vsVersion) && DialogResult.Yes == MessageBox.Show(this, "Would you like to add a new Visual C++ Shim Project?", 
					"ObroVik .NET Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
					addShim = true;

				// The rendered file path goes straight to AddProjectItem, which adds, opens and
				// saves it.
				return AddProjectItem(RenderTemplateJSharp(14, "WIZARD_NAME = ADDINMODULEWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					addShim, sdkRoot, vsVersion), projectItems);
			}
			#endregion ADDINMODULEWIZ

			#region ADDINADDITIONALMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(93, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion ADDINADDITIONALMODULEWIZ

			#region EXCELADDINMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(98, "WIZARD_NAME = EXCELADDINMODULEWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion EXCELADDINMODULEWIZ

			#region OLITEMSEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(111, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion OLITEMSEVENTSCLASSWIZ

			#region OLFOLDERSEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(112, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion OLFOLDERSEVENTSCLASSWIZ

			#region OLITEMEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(113, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion OLITEMEVENTSCLASSWIZ

			#region XLWORKSHEETEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(118, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion XLWORKSHEETEVENTSCLASSWIZ

			#region XLWORKSHEETMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(124, "WIZARD_NAME = XLWORKSHEETMODULEWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion XLWORKSHEETMODULEWIZ

			#region WDDOCUMENTMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
			{
				return AddProjectItem(RenderTemplateJSharp(131, "WIZARD_NAME = WDDOCUMENTMODULEWIZ",
					newItemName,
					newItemLocation, 
					projectName, 
					false, sdkRoot, vsVersion), projectItems);
			}
			#endregion WDDOCUMENTMODULEWIZ

			// Reached only when no wizard name matched. References may already have been added,
			// but no item is created.
			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Entry point for Chrome projects. The flow matches the J# method, with two differences.
		/// References are added without a Find check and without changing CopyLocal or
		/// SpecificVersion. The rendered file goes to AddChromeProjectItem, which finds the project
		/// to save through Parent.
		/// </summary>
		private wizardResult AddItemToChromeProject(string projectName, ProjectItems projectItems, string newItemLocation, string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
		{
			#region Add Extensibility to a project
			string vsVersion = ((_DTE)application).RegistryRoot;
			vsVersion = vsVersion.Remove(0, vsVersion.Length-3);
			try
			{
				//Add references to a project
				object prjObject = projectItems.ContainingProject.Object;
				object references =	prjObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, prjObject, null);
				// No Find check is made before these Adds. An exception from any of them skips the
				// rest and is discarded by the catch below.
				references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"Extensibility.dll"});
				references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"System.Configuration.Install.dll"});
				references.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, references, new object[]{"ObroVik.MSO.2005.dll"});
			}
			catch{}
			#endregion Add Extensibility to a project

			string wizardName = ((string)customParams[0]).Trim();
			
			#region OLPROPERTYPAGEWIZ
			if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
			{
				// Uses the Chrome language flag and runs before rendering, as in the other two
				// language paths.
				SetGACParameter(ADXProjectLang.Chrome, projectName, projectItems, vsVersion);

				return AddChromeProjectItem(
					RenderTemplateChrome(166, "WIZARD_NAME = OLPROPERTYPAGEWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion),
					projectItems);
			}
			#endregion OLPROPERTYPAGEWIZ

			#region ADDINMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADDINMODULEWIZ"))
			{
				// Ask for VC++ Shim
				bool addShim = false;
				// Same short-circuit as the J# path: without Visual C++ the user is never asked
				// and addShim stays false.
				if(IsVCInstalled(vsVersion) && DialogResult.Yes == MessageBox.Show(this, "Would you like to add a new Visual C++ Shim Project?", 
					"ObroVik .NET Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
					addShim = true;

				// One file is rendered per wizard, and the integer passed to RenderTemplateChrome
				// differs for each wizard name.
				return AddChromeProjectItem(RenderTemplateChrome(158, "WIZARD_NAME = ADDINMODULEWIZ", 
					newItemName, newItemLocation, projectName, addShim, sdkRoot, vsVersion),
					projectItems);
			}
			#endregion ADDINMODULEWIZ

			#region ADDINADDITIONALMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(162, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ",
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion ADDINADDITIONALMODULEWIZ

			#region EXCELADDINMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(163, "WIZARD_NAME = EXCELADDINMODULEWIZ",
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion EXCELADDINMODULEWIZ

			#region OLITEMSEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(169, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion OLITEMSEVENTSCLASSWIZ

			#region OLFOLDERSEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(168, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion OLFOLDERSEVENTSCLASSWIZ

			#region OLITEMEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(170, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion OLITEMEVENTSCLASSWIZ

			#region XLWORKSHEETEVENTSCLASSWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(167, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion XLWORKSHEETEVENTSCLASSWIZ

			#region XLWORKSHEETMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(164, "WIZARD_NAME = XLWORKSHEETMODULEWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion XLWORKSHEETMODULEWIZ

			#region WDDOCUMENTMODULEWIZ
			else if(NativeMethods.CompareADXStrings(wizardName, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
			{
				return AddChromeProjectItem(RenderTemplateChrome(165, "WIZARD_NAME = WDDOCUMENTMODULEWIZ", 
					newItemName, newItemLocation, projectName, false, sdkRoot, vsVersion), projectItems);
			}
			#endregion WDDOCUMENTMODULEWIZ

			// Reached only when no wizard name matched.
			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Adds a single rendered file for the J# path. AddFromFile adds the file to the given
		/// collection, the new item is opened in the code view and activated, and then the
		/// containing project is saved. An exception from any step is reported through
		/// NativeMethods.DoError with this wizard as owner and turns into wizardResultFailure.
		/// Steps already done are not undone.
		/// </summary>
		private wizardResult AddProjectItem(string fileName, ProjectItems projectItems)
		{
			try
			{
				EnvDTE.ProjectItem newProjectItem = projectItems.AddFromFile(fileName);
				newProjectItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
				// Saving to the project's own FullName writes the project file in place, so the
				// new item is stored with it.
				projectItems.ContainingProject.Save(projectItems.ContainingProject.FullName);

				return wizardResult.wizardResultSuccess;
			}
			catch(Exception exc)
			{
				NativeMethods.DoError(this, exc);
			}

			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Does the same as AddProjectItem, but finds the project to save differently: it casts
		/// projectItems.Parent to Project instead of using ContainingProject.
		/// </summary>
		private wizardResult AddChromeProjectItem(string fileName, ProjectItems projectItems)
		{
			try
			{
				EnvDTE.ProjectItem newProjectItem = projectItems.AddFromFile(fileName);
				newProjectItem.Open(EnvDTE.Constants.vsViewKindCode).Activate();
				EnvDTE.Project prj = projectItems.Parent as EnvDTE.Project;
				// The project is saved to its own FullName, as in AddProjectItem.
				prj.Save(prj.FullName);

				return wizardResult.wizardResultSuccess;
			}
			catch(Exception exc)
			{
				NativeMethods.DoError(this, exc);
			}

			return wizardResult.wizardResultFailure;
		}

		/// <summary>
		/// Adds the implementation file first and then the header to the same collection. For 7.1
		/// and 8.0 with designSupport set, it sets the header object's FileType property to 1 by
		/// reflection; other versions skip this. Only the header is opened. The project is saved
		/// through a late-bound Save on the project's automation object. Exceptions are reported
		/// through DoError and return failure, and a file already added stays in the project.
		/// </summary>
		private wizardResult AddVCProjectItem(string fileNameH, string fileNameCpp, ProjectItems projectItems, string vsVersion, bool designSupport)
		{
			try
			{
				//add source code with design support
				EnvDTE.ProjectItem newProjectItemCpp = projectItems.AddFromFile(fileNameCpp);
				EnvDTE.ProjectItem newProjectItemH = projectItems.AddFromFile(fileNameH);

				// The version check repeats the one used for references, so FileType is never
				// touched for other version strings even when designSupport is true.
				if(NativeMethods.CompareADXStrings(vsVersion, "7.1") ||
					NativeMethods.CompareADXStrings(vsVersion, "8.0"))
				{
					if(designSupport)
						newProjectItemH.Object.GetType().InvokeMember("FileType", System.Reflection.BindingFlags.SetProperty, null, newProjectItemH.Object, new object[]{1});
				}
				// The header, not the implementation file, is the one opened in the code view and
				// activated.
				newProjectItemH.Open(EnvDTE.Constants.vsViewKindCode).Activate();

				object prjObject = projectItems.ContainingProject.Object;
				// Save is invoked by reflection on ContainingProject.Object rather than through
				// Project.Save, with no arguments.
				prjObject.GetType().InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, prjObject, null);
				return wizardResult.wizardResultSuccess;
			}
			catch(Exception exc)
			{
				NativeMethods.DoError(this, exc);
			}

			return wizardResult.wizardResultFailure;
		}
		#endregion Private Methods
	}
}
