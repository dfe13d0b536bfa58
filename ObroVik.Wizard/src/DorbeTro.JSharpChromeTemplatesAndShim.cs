/*
 * Builds add-in source files for J# and Chrome projects from text templates supplied by a COM
 * template generator, fills in the placeholders and writes the result into the project folder.
 * When a shim is requested, each render method calls InsertShimProject, which finds or creates a
 * .snk key file, points the AssemblyInfo key-file attribute at it, fills the activeContext field
 * and calls AddShim. The generator object is created and released by the render methods and is
 * passed through InsertShimProject to AddShim as utilsObj. Registry checks report whether a
 * project language's templates are installed, and WriteStrings saves an array of lines to a file.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using EnvDTE;
using ObroVik.RegAddin;
using ComStandIn;

namespace ObroVik.Wizard
{
	/// <summary>
	/// Languages that InsertShimProject understands; the value picks how the project is reached and
	/// which key-file attribute syntax is written. The render methods here pass only JSharp and
	/// Chrome.
	/// </summary>
	enum ADXProjectLang 
	{
		CSharp = 0,
		VB = 1,
		CPP = 2,
		JSharp = 3,
		Chrome = 4
	};

	public partial class DorbeTro : EnvDTE.IDTWizard,System.Windows.Forms.IWin32Window 
		
	{
		/// <summary>
		/// Returns the full path of the written file, or an empty string if anything fails. It
		/// reads the shared projectItems field through ContainingProject, so that field must
		/// already point at the target project's items.
		/// </summary>
		private string RenderTemplateJSharp(int template, string templateName, string newItemName, string destdir, string projectName, bool addShim, string sdkRoot, string vsVersion)
		{
		  StreamWriter outStr     = null;
		  FileStream  outFilestr  = null;
		  object      tGen        = null;
		  string      templateStr = "";
		  Type        TemplateGen;
		  // Starts as the project name and is replaced only if the project exposes a
		  // DefaultNamespace property.
		  string      nameSpace   = projectName;
		  string      outputFile;
		  string[]    arr;

		  try
		  {
			// A null type means the ProgID is not registered; throwing here sends it to the catch
			// block, which reports it and returns an empty string.
			TemplateGen= Com.GetTypeFromProgID("ADXUtils.TemplateGenerator",false);
			if (TemplateGen == null)
			{
			  throw new Exception("Class TemplateGenerator is not registered.");
			}
			tGen = Activator.CreateInstance(TemplateGen);
			// IsRegistered is called late-bound through reflection; a result of 2 aborts with the
			// "not activated" error before any file is touched.
			if (Convert.ToInt32(tGen.GetType().InvokeMember("IsRegistered",BindingFlags.InvokeMethod,null,tGen,null)) == 2)
			{
			  throw new Exception("ObroVik library is not activated!");
			}

			// EnvDTE property collections are 1-based, so the loop runs from 1 through Count
			// inclusive, and the first DefaultNamespace found wins.
			for (int i=1; i <= projectItems.ContainingProject.Properties.Count; i++)
			{
				if (projectItems.ContainingProject.Properties.Item(i).Name == "DefaultNamespace")
				{
					nameSpace = (string) projectItems.ContainingProject.Properties.Item(i).Value;
					break;
				}
			}

			// Example: newItemName "MyAddin.jsl" gives "MyAddin", which becomes the class name
			// and, with project "Proj", the ProgID "Proj.MyAddin".
			outputFile  = Path.GetFileNameWithoutExtension(newItemName);   

			// The template text is split on apostrophes and each piece is written as its own line
			// below, so the apostrophe serves as the line break; text with no apostrophe yields a
			// single line.
			templateStr = Convert.ToString(tGen.GetType().InvokeMember("GetTemplate",BindingFlags.InvokeMethod,null,tGen,new object[]{template}));
			arr = templateStr.Split('\'');

			if (arr.Length > 0)
			{
				for (int i=0; i < arr.Length; i++)
				{
					// The same replacements run on every piece; a template name not listed here
					// leaves the text unchanged.
					switch (templateName) 
					{
						case "WIZARD_NAME = OLPROPERTYPAGEWIZ":
						  arr[i]=arr[i].Replace("%SAFE_PACKAGE_NAME%",nameSpace);
						  arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						  // A new GUID is generated for each piece, so the placeholder gets a
						  // different value in each piece where it appears.
						  arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
						  arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);				
						  break; 
						case "WIZARD_NAME = ADDINMODULEWIZ":
						  arr[i]=arr[i].Replace("%SAFE_PACKAGE_NAME%",nameSpace);
						  arr[i]=arr[i].Replace("%SAFE_MODULE_NAME%",projectName);
						  arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
						  arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);
						  if (addShim)
						  {
							// Example: project "Proj" and file "MyAddin" produce
							// this.set_ShimProgID("Proj_MyAddinShim.Proxy"); without a shim the
							// placeholder is simply removed.
							arr[i]=arr[i].Replace("%SAFE_SHIMPROGID_PROPERTY%","this.set_ShimProgID(\"" + projectName + "_" + outputFile + "Shim.Proxy\");");
						  }
						  else
						  {
							arr[i]=arr[i].Replace("%SAFE_SHIMPROGID_PROPERTY%","");
						  }
						  // Only occurrences preceded by a space are renamed, so " AddinModule"
						  // becomes " MyAddin" while a name such as "ADXAddinModule" stays as it
						  // is.
						  arr[i]=arr[i].Replace(Convert.ToChar(32)+"AddinModule",Convert.ToChar(32) + outputFile);
						  arr[i]=arr[i].Replace("%SAFE_SUPPORTEDAPPS%","");
						  arr[i]=arr[i].Replace("%SAFE_HOST_NAMESPACE%","");
						  arr[i]=arr[i].Replace("%SAFE_HOST_ACCESS%",String.Empty);
						  break;
						case "WIZARD_NAME = ADDINADDITIONALMODULEWIZ":
						  arr[i]=arr[i].Replace("%SAFE_PACKAGE_NAME%",nameSpace);
						  arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
						  arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);				
						  arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						  break; 
						case "WIZARD_NAME = EXCELADDINMODULEWIZ":
						  arr[i]=arr[i].Replace("%SAFE_PACKAGE_NAME%",nameSpace);
						  arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
						  arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);
						  arr[i]=arr[i].Replace(Convert.ToChar(32)+"ExcelAddinModule",Convert.ToChar(32) + outputFile);
						  break; 
						case "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ":
						case "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ":
						case "WIZARD_NAME = OLITEMEVENTSCLASSWIZ":
						case "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ":
						  arr[i]=arr[i].Replace("%SAFE_PACKAGE_NAME%",nameSpace);
						  arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						  break;
						case "WIZARD_NAME = XLWORKSHEETMODULEWIZ":
						case "WIZARD_NAME = WDDOCUMENTMODULEWIZ":
						  arr[i]=arr[i].Replace("%SAFE_PACKAGE_NAME%",nameSpace);
						  arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						  arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
						  arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);				
						break; 
					}

				}

				// FileMode.Create overwrites any existing file of the same name in the destination
				// folder.
				outFilestr = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
				outStr = new StreamWriter(outFilestr);
        
				for (int i=0; i < arr.Length; i++)
				{
				  outStr.WriteLine(arr[i]);      
				}
				// Closing the writer first flushes the text to disk, so the existence check below
				// sees a complete file.
				outStr.Close();
				outFilestr.Close();				

				if (addShim && File.Exists(Path.Combine(destdir, newItemName)))
				{
					// tGen is passed on to the shim code, and released once that is done.
					InsertShimProject(ADXNewProjectType.Addin, ADXProjectLang.JSharp, projectName, projectItems, outputFile, vsVersion, sdkRoot, tGen);
				}	
				// ReleaseComObject throws for objects that are not COM wrappers, hence the
				// IsComObject guard.
				if (System.Runtime.InteropServices.Marshal.IsComObject(tGen)) System.Runtime.InteropServices.Marshal.ReleaseComObject(tGen);
				return Path.Combine(destdir, newItemName);
			}
			else
			{
		      System.Runtime.InteropServices.Marshal.ReleaseComObject(tGen);
			}
		  }
		  catch(Exception ex) 
		  {
            // Every failure ends here: the error is shown, the generator is released and any open
            // streams are closed, and the method falls through to return an empty string.
            NativeMethods.DoError(this, ex);
			if (tGen != null && System.Runtime.InteropServices.Marshal.IsComObject(tGen)) 
			{
			  System.Runtime.InteropServices.Marshal.ReleaseComObject(tGen);
			}
			if (outStr != null) 
			{
			  outStr.Close();
			}

			if (outFilestr != null)
			{
			  outFilestr.Close();
			}
		  }
		  return "";		

		}

		/// <summary>
		/// Same flow as RenderTemplateJSharp, but the project is reached through
		/// projectItems.Parent, pieces are split on '^', the namespace placeholder is
		/// %SAFE_NAMESPACE_NAME%, and the shim line uses Pascal-style assignment.
		/// </summary>
		private string RenderTemplateChrome(int template, string templateName, string newItemName, string destdir, string projectName, bool addShim, string sdkRoot, string vsVersion)
		{
		  StreamWriter outStr     = null;
		  FileStream  outFilestr  = null;
		  object      tGen        = null;
		  string      templateStr = "";
		  Type        TemplateGen;
		  string      nameSpace   = projectName;
		  Project     projectRef = null;
		  string      outputFile;
		  string[]      arr;

		  try
		  {
			TemplateGen= Com.GetTypeFromProgID("ADXUtils.TemplateGenerator",false);
			if (TemplateGen == null)
			{
			  throw new Exception("Class TemplateGenerator is not registered.");
			}

			tGen        = Activator.CreateInstance(TemplateGen);
			if (Convert.ToInt32(tGen.GetType().InvokeMember("IsRegistered",BindingFlags.InvokeMethod,null,tGen,null)) == 2)
			{
			  throw new Exception("ObroVik library is not activated!");
			}
			
			// The cast yields null if Parent is not a Project, and the following loop then fails
			// into the catch block.
			projectRef = projectItems.Parent as Project;
			for (int i=1; i <= projectRef.Properties.Count; i++)
			{
				if (projectRef.Properties.Item(i).Name == "DefaultNamespace")
				{
					nameSpace = (string) projectRef.Properties.Item(i).Value;
					break;
				}
			}
			
			outputFile  = Path.GetFileNameWithoutExtension(newItemName);   

			templateStr = Convert.ToString(tGen.GetType().InvokeMember("GetTemplate",BindingFlags.InvokeMethod,null,tGen,new object[]{template}));
			// The caret acts as the line separator here, so apostrophes can appear inside the
			// template as string quotes.
			arr = templateStr.Split('^');

			if (arr.Length > 0)
			{
				for (int i=0; i < arr.Length; i++)
				{
					switch (templateName) 
					{
						case "WIZARD_NAME = OLPROPERTYPAGEWIZ":
							arr[i]=arr[i].Replace("%SAFE_NAMESPACE_NAME%",nameSpace);
							arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
							arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
							arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);				
							break; 
						case "WIZARD_NAME = ADDINMODULEWIZ":
							arr[i]=arr[i].Replace("%SAFE_NAMESPACE_NAME%",nameSpace);
							arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
							arr[i]=arr[i].Replace("%SAFE_MODULE_NAME%",projectName);
							arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
							arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);
							if (addShim)
							{
							// Example: project "Proj" and file "MyAddin" give self.ShimProgID :=
							// 'Proj_MyAddinShim.Proxy';
							arr[i]=arr[i].Replace("%SAFE_SHIMPROGID_PROPERTY%","self.ShimProgID := '"+ projectName + "_" + outputFile + "Shim.Proxy';");
							}
							else
							{
							arr[i]=arr[i].Replace("%SAFE_SHIMPROGID_PROPERTY%","");
							}
							arr[i]=arr[i].Replace("%SAFE_SUPPORTEDAPPS%","");
							// In this variant the host-namespace placeholder becomes a lone
							// semicolon, whereas the J# variant removes it.
							arr[i]=arr[i].Replace("%SAFE_HOST_NAMESPACE%",";");
						    arr[i]=arr[i].Replace("%SAFE_HOST_ACCESS%",String.Empty);
						    break;
						case "WIZARD_NAME = ADDINADDITIONALMODULEWIZ":
						    arr[i]=arr[i].Replace("%SAFE_NAMESPACE_NAME%",nameSpace);
						    arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
							arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);				
						    arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						    break; 
					 	// Here the Excel module name comes from %SAFE_CLASS_NAME% rather than from
					 	// renaming " ExcelAddinModule".
					 	case "WIZARD_NAME = EXCELADDINMODULEWIZ":
						    arr[i]=arr[i].Replace("%SAFE_NAMESPACE_NAME%",nameSpace);
						    arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						    arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
							arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);
						    break; 
						case "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ":
						case "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ":
						case "WIZARD_NAME = OLITEMEVENTSCLASSWIZ":
						case "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ":
						    arr[i]=arr[i].Replace("%SAFE_NAMESPACE_NAME%",nameSpace);
						    arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						    break;
						case "WIZARD_NAME = XLWORKSHEETMODULEWIZ":
						case "WIZARD_NAME = WDDOCUMENTMODULEWIZ":
						    arr[i]=arr[i].Replace("%SAFE_NAMESPACE_NAME%",nameSpace);
						    arr[i]=arr[i].Replace("%SAFE_CLASS_NAME%",outputFile);
						    arr[i]=arr[i].Replace("%SAFE_GUID%",NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
							arr[i]=arr[i].Replace("%SAFE_PROGID%",projectName + "." + outputFile);				
						break; 
					}

				}

				outFilestr = new FileStream(Path.Combine(destdir, newItemName), FileMode.Create, FileAccess.Write);
				outStr = new StreamWriter(outFilestr);
        
				for (int i=0; i < arr.Length; i++)
				{
				  outStr.WriteLine(arr[i]);      
				}
				outStr.Close();
				outFilestr.Close();				

				if (addShim && File.Exists(Path.Combine(destdir, newItemName)))
				{
					InsertShimProject(ADXNewProjectType.Addin, ADXProjectLang.Chrome, projectName, projectItems, outputFile, vsVersion, sdkRoot, tGen);
				}	

				if (System.Runtime.InteropServices.Marshal.IsComObject(tGen)) System.Runtime.InteropServices.Marshal.ReleaseComObject(tGen);
				return Path.Combine(destdir, newItemName);
			}
			else
			{
		      System.Runtime.InteropServices.Marshal.ReleaseComObject(tGen);
			}
		  }
		  catch(Exception ex) 
		  {
		    NativeMethods.DoError(this, ex);
			if (tGen != null && System.Runtime.InteropServices.Marshal.IsComObject(tGen)) 
			{
			  System.Runtime.InteropServices.Marshal.ReleaseComObject(tGen);
			}
			if (outStr != null) 
			{
			  outStr.Close();
			}

			if (outFilestr != null)
			{
			  outFilestr.Close();
			}
		  }
		  return "";		
		}

		/// <summary>
		/// Looks through the project items for a key file and an AssemblyInfo file, creates the key
		/// if none exists, adds the key-file attribute to AssemblyInfo, then fills activeContext
		/// and calls AddShim. If no key file exists on disk at the end, it stops without editing
		/// anything or adding a shim.
		/// </summary>
		private void InsertShimProject(ADXNewProjectType prjType, ADXProjectLang prjLang, string projectName, ProjectItems projectItems, string name, string vsVersion, string sdkRoot, object utilsObj)
		{
			bool hasSnk = false;
			string KeyFile = string.Empty;
			ProjectItem assemblyInfo = null;
			ProjectItems AIitems = null;

			// An item that has child items is searched only through its children, one level deep,
			// so a folder holding AssemblyInfo is found; when several items match, the last one
			// wins.
			for (int i=1; i <= projectItems.Count; i++)
			{
				AIitems = projectItems.Item(i).ProjectItems;
				if (AIitems != null && AIitems.Count > 0)
				{
					for (int j = 1; j <= AIitems.Count; j++)
					{
						if (NativeMethods.CompareADXStrings(Path.GetExtension(AIitems.Item(j).Name), ".snk"))
						{
							hasSnk = true;
							// get_FileNames is 1-based; index 1 gives the full path of the item's
							// first file.
							KeyFile = AIitems.Item(j).get_FileNames(1);
						}
						else if (NativeMethods.CompareADXStrings(Path.GetFileNameWithoutExtension(AIitems.Item(j).Name), "AssemblyInfo"))
						{
							assemblyInfo = AIitems.Item(j);
						}
					}
				}
				else
				{
					if (NativeMethods.CompareADXStrings(Path.GetExtension(projectItems.Item(i).Name), ".snk"))
					{
						hasSnk = true;
						KeyFile = projectItems.Item(i).get_FileNames(1);
					}
					else if (NativeMethods.CompareADXStrings(Path.GetFileNameWithoutExtension(projectItems.Item(i).Name), "AssemblyInfo"))
					{
						assemblyInfo = projectItems.Item(i);
					}
				}
			}

            string projectPath = string.Empty;
            // Chrome projects are reached through Parent and the others through ContainingProject,
            // and this split repeats below.
            if (prjLang == ADXProjectLang.Chrome)
			{
               projectPath = Path.GetDirectoryName((projectItems.Parent as Project).FullName);
			}
			else
			{
               projectPath = Path.GetDirectoryName(projectItems.ContainingProject.FullName);
			}

			if (!hasSnk) 
			{
				if (prjLang == ADXProjectLang.Chrome)
				{
					// The key is written as <projectPath>\<projectName>.snk, first through the
					// project object and otherwise with sn.exe from the SDK's Bin folder.
					CreateSNKFile((projectItems.Parent as Project).Object,
						Path.Combine(sdkRoot, @"Bin\sn.exe"), projectPath, projectName);
				}
				else
				{
				CreateSNKFile(projectItems.ContainingProject.Object,
					Path.Combine(sdkRoot, @"Bin\sn.exe"), projectPath, projectName);
				}
				// The new key is added to the project only if creation actually produced the file,
				// and its path becomes KeyFile.
				if (File.Exists(Path.Combine(projectPath, projectName + ".snk")))
				{
					KeyFile = projectItems.AddFromFile(Path.Combine(projectPath, projectName + ".snk")).get_FileNames(1);
				}
			}

			if (!KeyFile.Equals(String.Empty) && File.Exists(KeyFile))
			{
				if (assemblyInfo != null)
				{
					// Searches begin at the top of the document and match whole words only.
					int flags = Convert.ToInt32(vsFindOptions.vsFindOptionsFromStart | vsFindOptions.vsFindOptionsMatchWholeWord);
					Window txtWin = assemblyInfo.Open(EnvDTE.Constants.vsViewKindTextView);
					TextDocument txt = txtWin.Document.Object(null ) as TextDocument;
					txt.Selection.SelectAll();
					switch (prjLang)
					{
						case ADXProjectLang.CSharp:
							// An existing attribute line is selected as a whole, and only an empty
							// path AssemblyKeyFile("") is filled in; a non-empty path is left as
							// it is. With no attribute, a new one is appended at the bottom.
							if (txt.Selection.FindText("[assembly: AssemblyKeyFile", flags) || txt.Selection.FindText("[assembly:AssemblyKeyFile", flags))
							{
								txt.Selection.StartOfLine(0, true);
								txt.Selection.EndOfLine(true);
								if (txt.Selection.FindText("AssemblyKeyFile(\"\")", flags))
								{
									// The C# escapes produce AssemblyKeyFile("..\\..\\Proj.snk")
									// in the file, a path two folders up from the build output.
									txt.Selection.Text = "AssemblyKeyFile(\"..\\\\..\\\\" + projectName + ".snk\")";
								}
							}
							else
							{
								txt.Selection.GotoLine(txt.Selection.BottomLine);
								txt.Selection.NewLine(1);
								txt.Selection.Insert("[assembly: AssemblyKeyFile(\"..\\\\..\\\\" + projectName + ".snk\")]", ((int)vsInsertFlags.vsInsertFlagsInsertAtStart));
							}
							break;
						case ADXProjectLang.VB:
							if (txt.Selection.FindText("<Assembly: AssemblyKeyFile", flags) || txt.Selection.FindText("<Assembly:AssemblyKeyFile", flags))
							{
								txt.Selection.StartOfLine(0, true);
								txt.Selection.EndOfLine(true);
								if (txt.Selection.FindText("AssemblyKeyFile(\"\")", flags))
								{
									// VB strings have no escapes, so single backslashes give
									// AssemblyKeyFile("..\..\Proj.snk").
									txt.Selection.Text = "AssemblyKeyFile(\"..\\..\\" + projectName + ".snk\")";
								}
							}
							else
							{
								txt.Selection.GotoLine(txt.Selection.BottomLine);
								txt.Selection.NewLine(1);
								txt.Selection.Insert("<Assembly: AssemblyKeyFile(\"..\\..\\" + projectName + ".snk\")>", ((int)vsInsertFlags.vsInsertFlagsInsertAtStart));
							}
							break;
						case ADXProjectLang.CPP:
							if (txt.Selection.FindText("[assembly:AssemblyKeyFileAttribute", flags) || txt.Selection.FindText("[assembly: AssemblyKeyFileAttribute", flags))
							{
								txt.Selection.StartOfLine(0, true);
								txt.Selection.EndOfLine(true);
								if (txt.Selection.FindText("AssemblyKeyFileAttribute(\"\")", flags))
								{
									// For vsVersion "7.0" the path gets one "..\\" prefix; for any
									// other version only the bare key name is written.
									if (NativeMethods.CompareADXStrings(vsVersion, "7.0"))
									{
										txt.Selection.Text = "AssemblyKeyFileAttribute(\"..\\\\" + projectName + ".snk\")";
									}
									else
									{
										txt.Selection.Text = "AssemblyKeyFileAttribute(\"" + projectName + ".snk\")";
									}
								}
							}
							else
							{
								txt.Selection.GotoLine(txt.Selection.BottomLine);
								txt.Selection.NewLine(1);
								if (NativeMethods.CompareADXStrings(vsVersion, "7.0"))
								{
									txt.Selection.Insert("[assembly:AssemblyKeyFileAttribute(\"..\\\\" + projectName + ".snk\")];", ((int)vsInsertFlags.vsInsertFlagsInsertAtStart));
								}
								else
								{
									txt.Selection.Insert("[assembly:AssemblyKeyFileAttribute(\"" + projectName + ".snk\")];", ((int)vsInsertFlags.vsInsertFlagsInsertAtStart));
								}
							}
							break;
						case ADXProjectLang.JSharp:
							if (txt.Selection.FindText("/** @assembly AssemblyKeyFile", flags) || txt.Selection.FindText("/**@assembly AssemblyKeyFile", flags))
							{
								txt.Selection.StartOfLine(0, true);
								txt.Selection.EndOfLine(true);
								if (txt.Selection.FindText("AssemblyKeyFile(\"\")", flags))
								{
									txt.Selection.Text = "AssemblyKeyFile(\"" + projectName + ".snk\")";
								}
							}
							else
							{
								txt.Selection.GotoLine(txt.Selection.BottomLine);
								txt.Selection.NewLine(1);
								txt.Selection.Insert("/** @assembly AssemblyKeyFile(\"" + projectName + ".snk\") */", ((int)vsInsertFlags.vsInsertFlagsInsertAtStart));
							}
							break;
						case ADXProjectLang.Chrome:
							if (txt.Selection.FindText("[assembly: AssemblyKeyFile", flags) || txt.Selection.FindText("[assembly:AssemblyKeyFile", flags))
							{
								txt.Selection.StartOfLine(0, true);
								txt.Selection.EndOfLine(true);
								// Chrome strings use single quotes, so the empty form searched for
								// is AssemblyKeyFile('').
								if (txt.Selection.FindText("AssemblyKeyFile('')", flags))
								{
									txt.Selection.Text = "AssemblyKeyFile('" + projectName + ".snk')";
								}
							}
							else
							{
								txt.Selection.GotoLine(txt.Selection.BottomLine);
								txt.Selection.NewLine(1);
								txt.Selection.Insert("[assembly: AssemblyKeyFile('" + projectName + ".snk')]", ((int)vsInsertFlags.vsInsertFlagsInsertAtStart));
							}
							break;
					}
				}
				string fileName = string.Empty;
	            // Example: project folder C:\S\Proj with the solution file in C:\S, not in
	            // C:\S\Proj, gives fileName "Proj\", a subfolder prefix passed to AddShim;
	            // otherwise it stays empty.
	            if (!File.Exists(Path.Combine(projectPath, Path.GetFileName(application.Solution.FileName))) 
					&& File.Exists(Path.Combine(Path.GetFullPath(Path.Combine(projectPath, @"..\")), Path.GetFileName(application.Solution.FileName))))
				{
	               fileName = projectName + "\\";
				}
				// The shared activeContext field is filled before AddShim runs: a fixed GUID
				// string, the project name, the project folder, the IDE's install folder, then
				// false, an empty string and false.
				activeContext = new object[]
								{
									"{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}",
									(prjLang == ADXProjectLang.Chrome) ? (projectItems.Parent as Project).Name: projectItems.ContainingProject.Name,
									projectPath,
									Path.GetDirectoryName(application.FullName),
									false,
									"",
									false
								};		
				// utilsObj is the template generator created by the calling render method.
				AddShim(prjType, prjLang, vsVersion, utilsObj, projectPath, projectName, name, fileName);
			}
		}

		/// <summary>
		/// Example: vsVersion "8.0" opens
		/// Software\Microsoft\VisualStudio\8.0\Projects\&lt;language&gt; under HKLM. Returns true
		/// if either ProjectTemplatesDir or ItemTemplatesDir names an existing folder; an unset
		/// value reads as empty, which Directory.Exists rejects.
		/// </summary>
		private bool IsLanguageInstalled(string vsVersion, string language)
		{
			using (ADXRegistry key = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\" + language, false))
			{
			    if (key.CurrentKey != null)
			    {
				    string dir = (string)key.CurrentKey.GetValue(@"ProjectTemplatesDir", String.Empty);
					if (Directory.Exists(dir))
					{
						return true;
					}
					else
					{
						dir = (string)key.CurrentKey.GetValue(@"ItemTemplatesDir", String.Empty);
					    if (Directory.Exists(dir))
						{
						    return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Checks only ProjectTemplatesDir under a fixed project-type GUID key; a missing key, an
		/// empty value or any exception gives false.
		/// </summary>
		private bool IsVCInstalled(string vsVersion)
		{
			try
			{
				using (ADXRegistry key = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\" + "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}", false))
				{
					if (key.CurrentKey != null)
					{
						string dir = (string)key.CurrentKey.GetValue(@"ProjectTemplatesDir", String.Empty);
						if (dir != String.Empty && Directory.Exists(dir))
						{
							return true;
						}
					}
				}
			}
			catch 
			{ 
			}
			return false;
		}

		/// <summary>
		/// Same check as IsVCInstalled, under a different fixed project-type GUID key.
		/// </summary>
		private bool IsChromeInstalled(string vsVersion)
		{
			try
			{
				using (ADXRegistry key = ADXRegistry.LocalMachine.OpenKey("Software\\Microsoft\\VisualStudio\\" + vsVersion + "\\Projects\\" + "{656346D9-4656-40DA-A068-22D5425D4639}", false))
				{
					if (key.CurrentKey != null)
					{
						string dir = (string)key.CurrentKey.GetValue(@"ProjectTemplatesDir", String.Empty);
						if (dir != String.Empty && Directory.Exists(dir))
						{
							return true;
						}
					}
				}
			}
			catch 
			{ 
			}
			return false;
		}

		/// <summary>
		/// Tries the project's own GenerateKeyPairFiles method late-bound, and returns as soon as
		/// it succeeds. Any failure there, or a null project, falls back to running sn -k, which
		/// writes a new key pair to the file. Errors in the fallback are only shown, so callers
		/// check that the file exists.
		/// </summary>
		private void CreateSNKFile(object project, string snPath, string projectLocation, string projectName)
		{
			try 
			{
				if (project != null)
				{
					try
					{
						project.GetType().InvokeMember("GenerateKeyPairFiles", BindingFlags.InvokeMethod, null, project, new object[] { Path.Combine(projectLocation, projectName + ".snk"), false });
						return;
					}
					catch {}
				}
				System.Diagnostics.Process snProc = new System.Diagnostics.Process();
				// Without the SDK's sn.exe (as under Mono) the sn on the PATH makes the key.
				snProc.StartInfo.FileName = File.Exists(snPath) ? snPath : "sn";
				snProc.StartInfo.Arguments = "-k \"" + Path.Combine(projectLocation, projectName + ".snk") + "\"";
				// Shell execution is used with no output redirection, and the window is hidden.
				snProc.StartInfo.UseShellExecute = true;
				snProc.StartInfo.RedirectStandardOutput = false;
				snProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				snProc.Start();
				// Waiting for exit ensures the key file is complete before InsertShimProject
				// checks for it.
				snProc.WaitForExit();
				snProc.Close();
				snProc.Dispose();
			}
			catch (Exception ex)
			{
				NativeMethods.DoError(this, ex);
			}
		}

		/// <summary>
		/// Overwrites fileName with one line per array element. On failure, open streams are closed
		/// and the error is shown instead of being thrown.
		/// </summary>
		private void WriteStrings(string fileName, string[] strings)
		{
			FileStream outFilestr = null;
			StreamWriter outStr = null;

			try 
			{
				outFilestr = new FileStream(fileName, FileMode.Create, FileAccess.Write);
				outStr = new StreamWriter(outFilestr);
        
				for (int i = 0; i < strings.Length; i++)
				{
					outStr.WriteLine(strings[i]);      
				}
				outStr.Close();
				outFilestr.Close();
			}
			catch(Exception ex)
			{ 
				if (outStr != null) 
				{
					outStr.Close();
				}

				if (outFilestr != null)
				{
					outFilestr.Close();
				}

                NativeMethods.DoError(this, ex);
			}
		}
	}
}
