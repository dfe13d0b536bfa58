/*
 * Generates source files for new project items by fetching template text from a COM
 * TemplateGenerator object, replacing placeholder tokens and writing the result to disk. The four
 * renderers share one sequence: create the generator, abort if its activation check fails, split
 * the fetched template into lines, apply the replacements chosen by the wizard name, write each
 * line, optionally insert a shim project, then release the generator. The two C++ renderers work
 * as a pair: RenderTemplateCpp writes a header named after the item, and RenderImplTemplateCpp
 * writes the item itself with its include renamed to that header. Each renderer returns the
 * written path on success, or an empty string after reporting an error.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Configuration.Install;
using EnvDTE;
using Microsoft.Win32;
using ComStandIn;

namespace ObroVik.Wizard
{
	public partial class DorbeTro : IDTWizard, IWin32Window
	{
		/// <summary>
		/// Renders a C# item. The template is split on apostrophes, so each apostrophe in the
		/// generator's text becomes a line break in the output; for example, "namespace X'{'}" is
		/// written as three lines. The namespace comes from the containing project's
		/// DefaultNamespace property, and GetTemplate receives template as its only argument.
		/// Returns destdir combined with newItemName, or an empty string when anything throws.
		/// </summary>
		private string RenderTemplateCSharp(int template, string templateName, string newItemName,
			string destdir, string projectName, bool addShim, string sdkRoot, string vsVersion, object[] parameters)
		{
			// Declared outside the try so the catch block can close whichever stream was opened
			// before a failure.
			FileStream fsOutput = null;
			StreamWriter srOutput = null;
			// Held as object and driven through late-bound InvokeMember calls, so member names
			// such as GetTemplate and IsRegistered are resolved only at run time.
			object TemplateGenerator = null;

			try
			{
				// A null type means nothing is registered under the ProgID. Throwing sends this
				// case through the same catch-block reporting as every other failure in the try.
				Type generatorType = Com.GetTypeFromProgID("OBDELIXUtils.TemplateGenerator");
				if (generatorType == null) throw new Exception("Class TemplateGenerator is not registered.");

				// The generator is created before the activation check, so when IsRegistered
				// returns 2 and the exception below is thrown, the catch block is what releases
				// it.
				TemplateGenerator = Activator.CreateInstance(generatorType);
				// check activation
				if (Convert.ToInt32(TemplateGenerator.GetType().InvokeMember("IsRegistered",
					BindingFlags.InvokeMethod, null, TemplateGenerator, null)) == 2) throw new Exception("ObroVik library is not activated!");

				// Falls back to projectName when the project exposes no DefaultNamespace property.
				string SAFE_NAMESPACE_NAME = projectName;
				// DTE Properties collections are indexed from 1, so the loop runs from 1 through
				// Count inclusive.
				for (int j = 1; j <= this.projectItems.ContainingProject.Properties.Count; j++)
				{
					if (this.projectItems.ContainingProject.Properties.Item(j).Name == "DefaultNamespace")
					{
						// The first matching property wins; its value is cast straight to string.
						SAFE_NAMESPACE_NAME = (string)this.projectItems.ContainingProject.Properties.Item(j).Value;
						break;
					}
				}
				// The class name is the file name without its extension. For example, newItemName
				// "MyModule.cs" gives "MyModule", which is used for the class placeholders and in
				// ProgIDs.
				string SAFE_CLASS_NAME = Path.GetFileNameWithoutExtension(newItemName);
				// Convert.ToString turns a null GetTemplate result into an empty string, which
				// splits into one empty segment and is written as a single blank line.
				string[] strTemplate = Convert.ToString(TemplateGenerator.GetType().InvokeMember("GetTemplate",
							BindingFlags.InvokeMethod, null, TemplateGenerator, new object[]{template})).Split('\'');
				if (strTemplate.Length > 0)
				{
					// Every segment goes through the same switch. A templateName that matches no
					// case leaves the text unchanged, and it is still written out.
					for (int i = 0; i < strTemplate.Length; i++)
					{
						switch (templateName)
						{
							case "WIZARD_NAME = OLPROPERTYPAGEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								// Guid.NewGuid runs once per segment, so a %SAFE_GUID% token on
								// two different lines receives two different GUIDs, while repeats
								// within one segment share a single value.
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								// The ProgID is the project name, a dot and the class name;
								// project "MyAddin" with class "MyModule" gives
								// "MyAddin.MyModule".
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = ADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_MODULE_NAME%", projectName);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								// With a shim, the token becomes a C# statement such as
								// this.ShimProgID = "MyAddin_MyModuleShim.Proxy";. Without a shim,
								// the token is removed.
								if (addShim)
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", "this.ShimProgID = \"" + projectName + "_" + SAFE_CLASS_NAME + "Shim.Proxy\";");
								else
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", string.Empty);
								// Convert.ToChar(32) is a space, so only AddinModule preceded by a
								// space is renamed; "class AddinModule" becomes "class MyModule".
								// This runs after the shim text is inserted, so that text is also
								// subject to the rename.
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "AddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								// These host-related tokens are always cleared for this wizard.
								strTemplate[i] = strTemplate[i].Replace("%SAFE_SUPPORTEDAPPS%", string.Empty);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_HOST_NAMESPACE%", string.Empty);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_HOST_ACCESS%", string.Empty);
								break;
							case "WIZARD_NAME = ADDINADDITIONALMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = EXCELADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								// Only ExcelAddinModule preceded by a space is renamed here; the
								// AddinModule rename from the module case is not applied to Excel
								// modules.
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "ExcelAddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLITEMEVENTSCLASSWIZ":
							case "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ":
								// Event-class templates only receive the namespace and class name;
								// they get no GUID or ProgID.
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = XLWORKSHEETMODULEWIZ":
							case "WIZARD_NAME = WDDOCUMENTMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								break;
						}
					}
					// FileMode.Create overwrites any existing file of the same name in destdir.
					fsOutput = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					srOutput = new StreamWriter(fsOutput);
					for (int i = 0; i < strTemplate.Length; i++)
					{
						// WriteLine writes each split segment as its own line, so the apostrophe
						// separators never appear in the output.
						srOutput.WriteLine(strTemplate[i]);
					}
					// Closing the writer flushes its buffered text. Both streams are closed before
					// InsertShimProject runs.
					srOutput.Close();
					fsOutput.Close();
					// The shim project is added only when addShim is set and the written file
					// exists. It receives the still-live generator, so this call must stay before
					// the release below.
					if (addShim)
						if (File.Exists(Path.Combine(destdir, newItemName)))
							InsertShimProject(ADXNewProjectType.Addin, ADXProjectLang.CSharp, projectName, this.projectItems,
								SAFE_CLASS_NAME, vsVersion, sdkRoot, TemplateGenerator);
					// Marshal.ReleaseComObject throws for an object that is not a COM wrapper,
					// hence the IsComObject guard.
					if (System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
					return Path.Combine(destdir, newItemName);
				}
				else
					System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
			}
			catch(Exception ex)
			{
				// Reports through NativeMethods.DoError with this wizard and the exception, then
				// releases the generator and closes any open stream. If writing finished but shim
				// insertion failed, the file stays on disk while an empty string is returned.
				NativeMethods.DoError(this, ex);
				if (TemplateGenerator != null && System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
				if (srOutput != null) srOutput.Close();
				if (fsOutput != null) fsOutput.Close();
			}
			// Reached after a caught exception; callers receive an empty string instead of a path.
			return "";
		}

		/// <summary>
		/// Renders a Visual Basic item. Unlike the C# and C++ renderers, it splits the template on
		/// semicolons, so apostrophes stay in the text, and no namespace token is replaced.
		/// Otherwise it follows the same create, check, replace, write, shim and release steps,
		/// returning the written path or an empty string.
		/// </summary>
		private string RenderTemplateVB(int template, string templateName, string newItemName,
			string destdir, string projectName, bool addShim, string sdkRoot, string vsVersion)
		{
			FileStream fsOutput = null;
			StreamWriter srOutput = null;
			object TemplateGenerator = null;

			try
			{
				Type generatorType = Com.GetTypeFromProgID("OBDELIXUtils.TemplateGenerator");
				if (generatorType == null) throw new Exception("Class TemplateGenerator is not registered.");

				TemplateGenerator = Activator.CreateInstance(generatorType);
				// check activation
				if (Convert.ToInt32(TemplateGenerator.GetType().InvokeMember("IsRegistered",
					BindingFlags.InvokeMethod, null, TemplateGenerator, null)) == 2) throw new Exception("ObroVik library is not activated!");

				// Same derivation as in the C# renderer; "MyModule.vb" gives "MyModule".
				string SAFE_CLASS_NAME = Path.GetFileNameWithoutExtension(newItemName);
				string[] strTemplate = Convert.ToString(TemplateGenerator.GetType().InvokeMember("GetTemplate",
							BindingFlags.InvokeMethod, null, TemplateGenerator, new object[]{template})).Split(';');
				if (strTemplate.Length > 0)
				{
					for (int i = 0; i < strTemplate.Length; i++)
					{
						switch (templateName)
						{
							case "WIZARD_NAME = OLPROPERTYPAGEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								// For property pages, the VB ProgID is the class name plus
								// ".OutlookPage" rather than being based on the project name;
								// "MyPage.vb" gives "MyPage.OutlookPage".
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", SAFE_CLASS_NAME + ".OutlookPage");
								break;
							case "WIZARD_NAME = ADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_MODULE_NAME%", projectName);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								// The inserted VB assignment uses Me and has no trailing
								// semicolon, for example Me.ShimProgID =
								// "MyAddin_MyModuleShim.Proxy".
								if (addShim)
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", "Me.ShimProgID = \"" + projectName + "_" + SAFE_CLASS_NAME + "Shim.Proxy\"");
								else
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", string.Empty);
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "AddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								// AddinModule directly after an apostrophe is renamed too, since
								// apostrophes survive the semicolon split; "'AddinModule" becomes
								// "'MyModule".
								strTemplate[i] = strTemplate[i].Replace("'AddinModule", "'" + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_SUPPORTEDAPPS%", string.Empty);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_HOST_NAMESPACE%", string.Empty);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_HOST_ACCESS%", string.Empty);
								break;
							case "WIZARD_NAME = ADDINADDITIONALMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = EXCELADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "ExcelAddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLITEMEVENTSCLASSWIZ":
							case "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ":
								// VB event classes only need the class name, because no namespace
								// token is filled for VB.
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = XLWORKSHEETMODULEWIZ":
							case "WIZARD_NAME = WDDOCUMENTMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
						}
					}
					// Overwrites any existing file of the same name.
					fsOutput = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					srOutput = new StreamWriter(fsOutput);
					for (int i = 0; i < strTemplate.Length; i++)
					{
						srOutput.WriteLine(strTemplate[i]);
					}
					srOutput.Close();
					fsOutput.Close();
					// Inserts the shim project with the VB language flag, before the generator is
					// released below.
					if (addShim)
						if (File.Exists(Path.Combine(destdir, newItemName)))
							InsertShimProject(ADXNewProjectType.Addin, ADXProjectLang.VB, projectName, this.projectItems,
								SAFE_CLASS_NAME, vsVersion, sdkRoot, TemplateGenerator);
					// The IsComObject guard avoids the exception ReleaseComObject raises for
					// non-COM objects.
					if (System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
					return Path.Combine(destdir, newItemName);
				}
				else
					System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
			}
			catch(Exception ex)
			{
				// Same failure path as the C# renderer: report, release the generator, close the
				// streams, then return an empty string.
				NativeMethods.DoError(this, ex);
				if (TemplateGenerator != null && System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
				if (srOutput != null) srOutput.Close();
				if (fsOutput != null) fsOutput.Close();
			}
			return "";
		}

		/// <summary>
		/// Renders the C++ header for an item. The file is named after newItemName's base name plus
		/// .h, so "MyModule.cpp" produces "MyModule.h" in destdir whatever the item's own extension
		/// is. The shim ProgID text is set here, but only RenderImplTemplateCpp inserts the shim
		/// project itself.
		/// </summary>
		private string RenderTemplateCpp(int template70, int template71, string templateName, string newItemName,
			string destdir, string projectName, bool addShim, string sdkRoot, string vsVersion)
		{
			FileStream fsOutput = null;
			StreamWriter srOutput = null;
			object TemplateGenerator = null;

			try
			{
				Type generatorType = Com.GetTypeFromProgID("OBDELIXUtils.TemplateGenerator");
				if (generatorType == null) throw new Exception("Class TemplateGenerator is not registered.");

				TemplateGenerator = Activator.CreateInstance(generatorType);
				// check activation
				if (Convert.ToInt32(TemplateGenerator.GetType().InvokeMember("IsRegistered",
					BindingFlags.InvokeMethod, null, TemplateGenerator, null)) == 2) throw new Exception("ObroVik library is not activated!");

				// C++ uses the project name directly as the namespace; there is no
				// DefaultNamespace lookup.
				string SAFE_NAMESPACE_NAME = projectName;
				string SAFE_CLASS_NAME = Path.GetFileNameWithoutExtension(newItemName);
				string[] strTemplate;
				// A vsVersion matching "7.1" or "8.0" under CompareADXStrings selects template71;
				// any other value selects template70.
				if (NativeMethods.CompareADXStrings(vsVersion, "7.1") ||
					NativeMethods.CompareADXStrings(vsVersion, "8.0"))
					strTemplate = Convert.ToString(TemplateGenerator.GetType().InvokeMember("GetTemplate",
						BindingFlags.InvokeMethod, null, TemplateGenerator, new object[]{template71})).Split('\'');
				else
					strTemplate = Convert.ToString(TemplateGenerator.GetType().InvokeMember("GetTemplate",
						BindingFlags.InvokeMethod, null, TemplateGenerator, new object[]{template70})).Split('\'');

				if (strTemplate.Length > 0)
				{
					for (int i = 0; i < strTemplate.Length; i++)
					{
						switch (templateName)
						{
							case "WIZARD_NAME = OLPROPERTYPAGEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = ADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_MODULE_NAME%", projectName);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								// The C++ form assigns through this-> and an S-prefixed string
								// literal, for example this->ShimProgID =
								// S"MyAddin_MyModuleShim.Proxy";.
								if (addShim)
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", "this->ShimProgID = S\"" + projectName + "_" + SAFE_CLASS_NAME + "Shim.Proxy\";");
								else
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", "");
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "AddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								// Destructor names need their own rename because a tilde, not a
								// space, precedes them; "~AddinModule" becomes "~MyModule".
								strTemplate[i] = strTemplate[i].Replace("~AddinModule", "~" + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_SUPPORTEDAPPS%", string.Empty);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_HOST_ACCESS%", string.Empty);
								break;
							case "WIZARD_NAME = ADDINADDITIONALMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = EXCELADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "ExcelAddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLITEMEVENTSCLASSWIZ":
							case "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = XLWORKSHEETMODULEWIZ":
							case "WIZARD_NAME = WDDOCUMENTMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_GUID%", NativeMethods.ToUpperADXString(Guid.NewGuid().ToString()));
								strTemplate[i] = strTemplate[i].Replace("%SAFE_PROGID%", projectName + "." + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
						}
					}
					// The same header path is rebuilt for the return below, so the two expressions
					// must change together.
					fsOutput = new FileStream(Path.Combine(destdir, Path.GetFileNameWithoutExtension(newItemName) + ".h"), FileMode.Create, FileAccess.Write);
					srOutput = new StreamWriter(fsOutput);
					for (int i = 0; i < strTemplate.Length; i++)
					{
						srOutput.WriteLine(strTemplate[i]);
					}
					srOutput.Close();
					fsOutput.Close();
					// The header step inserts no shim, so the generator is released right after
					// writing.
					if (System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
					return Path.Combine(destdir, Path.GetFileNameWithoutExtension(newItemName) + ".h");
				}
				else
					System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
			}
			catch(Exception ex)
			{
				NativeMethods.DoError(this, ex);
				if (TemplateGenerator != null && System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
				if (srOutput != null) srOutput.Close();
				if (fsOutput != null) fsOutput.Close();
			}
			return "";
		}

		/// <summary>
		/// Renders the C++ implementation file under newItemName itself, choosing between the two
		/// templates by vsVersion just as RenderTemplateCpp does. Its replacements rename the
		/// template's class references and its header include to SAFE_CLASS_NAME.h, which matches
		/// the header RenderTemplateCpp writes for the same newItemName. Of the two C++ steps, only
		/// this one inserts a shim project when addShim is set.
		/// </summary>
		private string RenderImplTemplateCpp(int template70, int template71, string templateName, string newItemName,
			string destdir, string projectName, bool addShim, string sdkRoot, string vsVersion)
		{
			FileStream fsOutput = null;
			StreamWriter srOutput = null;
			object TemplateGenerator = null;

			try
			{
				Type generatorType = Com.GetTypeFromProgID("OBDELIXUtils.TemplateGenerator");
				if (generatorType == null) throw new Exception("Class TemplateGenerator is not registered.");

				TemplateGenerator = Activator.CreateInstance(generatorType);
				// check activation
				if (Convert.ToInt32(TemplateGenerator.GetType().InvokeMember("IsRegistered",
					BindingFlags.InvokeMethod, null, TemplateGenerator, null)) == 2) throw new Exception("ObroVik library is not activated!");

				string SAFE_NAMESPACE_NAME = projectName;
				string SAFE_CLASS_NAME = Path.GetFileNameWithoutExtension(newItemName);
				string[] strTemplate;
				// Same version rule as the header: a match on "7.1" or "8.0" selects template71,
				// and anything else selects template70.
				if (NativeMethods.CompareADXStrings(vsVersion, "7.1") ||
					NativeMethods.CompareADXStrings(vsVersion, "8.0"))
					strTemplate = Convert.ToString(TemplateGenerator.GetType().InvokeMember("GetTemplate",
						BindingFlags.InvokeMethod, null, TemplateGenerator, new object[]{template71})).Split('\'');
				else
					strTemplate = Convert.ToString(TemplateGenerator.GetType().InvokeMember("GetTemplate",
						BindingFlags.InvokeMethod, null, TemplateGenerator, new object[]{template70})).Split('\'');

				if (strTemplate.Length > 0)
				{
					for (int i = 0; i < strTemplate.Length; i++)
					{
						switch (templateName)
						{
							// The implementation only needs the namespace and class name; the GUID
							// and ProgID tokens are filled in the header step.
							case "WIZARD_NAME = OLPROPERTYPAGEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = ADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_MODULE_NAME%", projectName);
								if (addShim)
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", "this->ShimProgID = S\"" + projectName + "_" + SAFE_CLASS_NAME + "Shim.Proxy\";");
								else
									strTemplate[i] = strTemplate[i].Replace("%SAFE_SHIMPROGID_PROPERTY%", "");
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "AddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								// Names after the scope operator are renamed separately, since no
								// space precedes them; "::AddinModule(" becomes "::MyModule(".
								strTemplate[i] = strTemplate[i].Replace("::AddinModule", "::" + SAFE_CLASS_NAME);
								// A quoted include such as "AddinModule.h" has no leading space,
								// so only this line renames it, making it match the header
								// RenderTemplateCpp writes.
								strTemplate[i] = strTemplate[i].Replace("AddinModule.h", SAFE_CLASS_NAME + ".h");
								strTemplate[i] = strTemplate[i].Replace("%SAFE_SUPPORTEDAPPS%", "");
								break;
							case "WIZARD_NAME = ADDINADDITIONALMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								// The additional-module template includes AddinAdditionalModule.h,
								// which is renamed to the item's header name.
								strTemplate[i] = strTemplate[i].Replace("AddinAdditionalModule.h", SAFE_CLASS_NAME + ".h");
								break;
							case "WIZARD_NAME = EXCELADDINMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace(Convert.ToChar(32) + "ExcelAddinModule", Convert.ToChar(32) + SAFE_CLASS_NAME);
								strTemplate[i] = strTemplate[i].Replace("::ExcelAddinModule", "::" + SAFE_CLASS_NAME);
								// Runs after the space and scope renames, so it reaches only the
								// include text, for example "ExcelAddinModule.h" becomes
								// "MyModule.h".
								strTemplate[i] = strTemplate[i].Replace("ExcelAddinModule.h", SAFE_CLASS_NAME + ".h");
								break;
							case "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ":
							case "WIZARD_NAME = OLITEMEVENTSCLASSWIZ":
							case "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
							case "WIZARD_NAME = XLWORKSHEETMODULEWIZ":
							case "WIZARD_NAME = WDDOCUMENTMODULEWIZ":
								strTemplate[i] = strTemplate[i].Replace("%SAFE_NAMESPACE_NAME%", SAFE_NAMESPACE_NAME);
								strTemplate[i] = strTemplate[i].Replace("%SAFE_CLASS_NAME%", SAFE_CLASS_NAME);
								break;
						}
					}
					// Written under newItemName unchanged, whereas the header step swaps the
					// extension for .h.
					fsOutput = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
					srOutput = new StreamWriter(fsOutput);
					for (int i = 0; i < strTemplate.Length; i++)
					{
						srOutput.WriteLine(strTemplate[i]);
					}
					srOutput.Close();
					fsOutput.Close();
					// Inserts the shim project with the CPP language flag, passing the generator
					// while it is still alive.
					if (addShim)
						if (File.Exists(Path.Combine(destdir, newItemName)))
							InsertShimProject(ADXNewProjectType.Addin, ADXProjectLang.CPP, projectName, this.projectItems,
								SAFE_CLASS_NAME, vsVersion, sdkRoot, TemplateGenerator);
					if (System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
					return Path.Combine(destdir, newItemName);
				}
				else
					System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
			}
			catch(Exception ex)
			{
				// Reports the error and then releases and closes whatever was acquired before
				// returning an empty string.
				NativeMethods.DoError(this, ex);
				if (TemplateGenerator != null && System.Runtime.InteropServices.Marshal.IsComObject(TemplateGenerator)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TemplateGenerator);
				if (srOutput != null) srOutput.Close();
				if (fsOutput != null) fsOutput.Close();
			}
			return "";
		}
	}
}
