/*
 * Prepares Office interop references for a Visual Studio project and builds the source statement
 * that declares which Office hosts an add-in supports. AddPIAs tests each host flag in an
 * ADXOfficeHostApp value and asks FindPIA for a type library. Each hit goes to GeneratePIA, which
 * either copies a registered assembly out of the GAC or runs tlbimp to build one, then adds it to
 * the project's late-bound references collection. Every reference added or found is recorded by
 * name and path in one SortedList, which AddPIAs returns. GenerateSupportedApps turns the same
 * flags into a statement in one of five languages, and most failures go to NativeMethods.DoError
 * instead of the caller.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Resources;
using EnvDTE;
using Microsoft.Win32;
using ObroVik.RegAddin;
using ADXOfficeHostApp = ObroVik.Wizard.ADXPrimaryOutput.ADXOfficeHostApp;
using Process = System.Diagnostics.Process;

namespace ObroVik.Wizard {
    public partial class DorbeTro : IDTWizard, IWin32Window
    {
        #region mscoree.dll helpers
	    /// <summary>
	    /// Reads a strong-name key file and returns its public key token as lowercase hex. It
	    /// returns an empty string when the file does not exist or reading the key fails, and a
	    /// failure is reported through DoError.
	    /// </summary>
	    private string ExtractPublicKeyToken(string fileName)
	    {
	        string retVal = string.Empty;
	        if (File.Exists(fileName))
	        {
	            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
	            if (fs != null)
	            {
	                try
	                {
	                    // A file that is not a valid key blob makes this or the following calls
	                    // throw, which ends in the catch with an empty result.
	                    StrongNameKeyPair snkp = new StrongNameKeyPair(fs);
	                    // The token is the last 8 bytes of the key's SHA-1, reversed; AssemblyName computes
	                    // it in managed code, as mscoree's strong-name calls do not exist under Mono.
	                    AssemblyName keyName = new AssemblyName();
	                    keyName.SetPublicKey(snkp.PublicKey);
	                    byte[] tokenArray = keyName.GetPublicKeyToken();
	                    for (int i = 0; i < tokenArray.Length; i++)
	                    {
	                        // "x2" pads each byte to two digits, so the bytes 0x0A and 0xFF give
	                        // "0aff" and the string has twice as many characters as the token has
	                        // bytes.
	                        retVal += tokenArray[i].ToString("x2");
	                    }
	                    fs.Close();
	                }
	                catch (Exception ex)
	                {
	                    fs.Close();
	                    NativeMethods.DoError(this, ex);
	                }
	            }
	        }
	        return retVal;
	    }

	    #endregion

		#region PIAs
		/// <summary>
		/// Returns the major Office version from the CurVer default value under HKEY_CLASSES_ROOT,
		/// trying Excel first and Word second, and falls back to 9. For a CurVer value of
		/// "Excel.Application.11", the text after the last dot, "11", becomes 11.
		/// </summary>
		private int GetOfficeVersion()
		{
			try
			{
				// CurrentKey is null when the key is absent, and control then moves on to the Word
				// lookup.
				using (ADXRegistry rkRoot = ADXRegistry.ClassesRoot.OpenKey("Excel.Application\\CurVer", false))
				{
					if (rkRoot.CurrentKey != null)
					{
                        // If the key exists but has no default value, the fallback string yields 9
                        // here, so Word is not consulted.
                        string fullKey = rkRoot.CurrentKey.GetValue("", "Excel.Application.9").ToString();
						int lastDot = fullKey.LastIndexOf(".");
						if (lastDot >= 0)
						{
							fullKey = fullKey.Remove(0, lastDot + 1);
							// A suffix that is not numeric throws here; the catch reports it and 9
							// is returned without trying Word.
							return Convert.ToInt32(fullKey);
						}
					}
				}
                // Reached only when Excel's key is missing or its value contains no dot.
                using (ADXRegistry rkRoot = ADXRegistry.ClassesRoot.OpenKey("Word.Application\\CurVer", false))
                {
                    if (rkRoot.CurrentKey != null)
                    {
                        string fullKey = rkRoot.CurrentKey.GetValue("", "Word.Application.9").ToString();
                        int lastDot = fullKey.LastIndexOf(".");
                        if (lastDot >= 0)
                        {
                            fullKey = fullKey.Remove(0, lastDot + 1);
                            return Convert.ToInt32(fullKey);
                        }
                    }
                }
			}
			catch (Exception ex)
			{
				NativeMethods.DoError(this, ex);
			}
			return 9;
		}

		private string BuildFullPIAPath(string fullName)
		{
			string fullPath = string.Empty;
			fullName = fullName.Replace(" ", string.Empty);
			string[] args = fullName.Split(',');
			// The system folder's parent is the Windows directory, and GetFullPath collapses the
			// ".." segment.
			fullPath = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"..\assembly\GAC"));
			fullPath = Path.Combine(fullPath, args[0]);
			fullPath = Path.Combine(fullPath, args[1].Split('=')[1] + "__" + args[3].Split('=')[1]);
			fullPath = Path.Combine(fullPath, args[0] + ".dll");
			return fullPath;
		}

		/// <summary>
		/// Returns the text before the first comma with all spaces removed, the form compared
		/// against project reference names.
		/// </summary>
		private string GetDisplayName(string fullName)
		{
			fullName = fullName.Replace(" ", string.Empty);
            return fullName.Split(',')[0];
		}

		/// <summary>
		/// Adds one interop assembly to the project that owns the references collection and records
		/// each reference it touches in piaList as a name-to-path pair. With a non-empty
		/// piaFullName, the GAC copy is duplicated into the project's OfficePIAs folder and
		/// referenced from there. Otherwise tlbimp.exe, taken from the folder of snFullPath,
		/// imports tlbFullPath into that folder, and the DLLs found there are referenced.
		/// Exceptions are reported through DoError and swallowed, so one failing library does not
		/// stop the caller.
		/// </summary>
		private void GeneratePIA(string interopName, string _namespace, ADXProjectLang lang, string piaFullName, object references, string tlbFullPath, string tlbID, int major, int minor, int localID, string snFullPath, bool allowSign, SortedList piaList)
		{
			string displayName;
			object item = null;
            try
            {
                string[] files;
				object reference;
                EnvDTE.Project project = null;

				string tlbImpFullName = Path.Combine(Path.GetDirectoryName(snFullPath), @"tlbimp.exe");
				// The collection is late-bound and reached by reflection. For C++, its Parent has
				// an Object property that is the Project. For the other languages,
				// ContainingProject is the Project, and its Object is the value later passed to
				// CreateSNKFile.
				if (lang == ADXProjectLang.CPP)
				{
					reference = references.GetType().InvokeMember("Parent", BindingFlags.GetProperty, null, references, null);
					project = reference.GetType().InvokeMember("Object", BindingFlags.GetProperty, null, reference, null) as EnvDTE.Project;
				}
				else
				{
					project = references.GetType().InvokeMember("ContainingProject", BindingFlags.GetProperty, null, references, null) as EnvDTE.Project;
					reference = project.GetType().InvokeMember("Object", BindingFlags.GetProperty, null, project, null);
				}

				string projPath = Path.GetDirectoryName(project.FullName);
				string piaDirectory = Path.Combine(projPath, "OfficePIAs");
				if (!Directory.Exists(piaDirectory))
				{
					Directory.CreateDirectory(piaDirectory);
				}
					
				if (piaFullName != string.Empty) // Office 2003 or 2007
				{
					displayName = GetDisplayName(piaFullName);
					// If a reference with this name already exists, nothing is copied or added.
					// The else branch only records the GAC path, and only when no earlier call
					// recorded that name.
					if (!FindDuplicates(displayName, references))
					{
                        string sharedDLL = BuildFullPIAPath(piaFullName);
						string piaSharedDLL = Path.Combine(piaDirectory, Path.GetFileName(sharedDLL));

						// The registry can list an assembly whose file is missing from the GAC;
						// throwing here skips the reference and reaches DoError.
						if (!File.Exists(sharedDLL))
						{
                            throw new ApplicationException("The '" + piaFullName + "' PIA is registered in the system registry but it doesn't exist in the GAC folder.");
						}
						// An earlier copy is reused and never overwritten, so a repeated run does
						// not trip over File.Copy refusing to replace an existing file.
						if (!File.Exists(piaSharedDLL))
						{
							File.Copy(sharedDLL, piaSharedDLL);
						}

						// Add returns the new reference item, whose Name and Path are read back so
						// that piaList holds the values the project actually uses.
						item = references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] { piaSharedDLL });
						if (item != null)
						{
							string itemName = Convert.ToString(item.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, item, null));
							piaList[itemName] = item.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, item, null);
						}
						else
						{
							throw new ApplicationException("Can't add the '" + piaFullName + "' PIA to the project.");
						}
					}
					else if (!piaList.Contains(displayName))
					{
						piaList[displayName] = BuildFullPIAPath(piaFullName);
					}
				}
				else // Office 2000 or 97
				{
                    // CreateSNKFile receives the folder and the base name "pia", and the code
                    // expects it to leave pia.snk there.
                    string keyFile = Path.Combine(piaDirectory, "pia.snk");
                    string interopPath = Path.Combine(piaDirectory, interopName);
                    // An existing interop file returns at once, without adding references or
                    // touching piaList for this library.
                    if (File.Exists(interopPath))
                    {
                        return;
                    }
                    try
					{
	                    // The key must exist before tlbimp starts, because the /keyfile argument
	                    // below points at it.
	                    if (allowSign)
	                    {
	                        CreateSNKFile(reference, snFullPath, piaDirectory, "pia");
	                        if (!File.Exists(keyFile))
	                        {
	                            throw new ApplicationException("Can't create a new key pair to sign the interop assembly.");
	                        }
	                    }
                    
                        using (System.Diagnostics.Process pr = new System.Diagnostics.Process())
						{
                            pr.StartInfo.FileName = tlbImpFullName;
					        // File paths are quoted so that folders containing spaces survive; the
					        // namespace is passed unquoted.
					        if (allowSign)
					        {
                                pr.StartInfo.Arguments = "/nologo /silent \"" + tlbFullPath + "\" /keyfile:\"" + keyFile + "\" /out:\"" + interopPath + "\" /namespace:" + _namespace;
                            }
                            else
                            {
                                pr.StartInfo.Arguments = "/nologo /silent \"" + tlbFullPath + "\" /out:\"" + interopPath + "\" /namespace:" + _namespace;
                            }
					        pr.StartInfo.UseShellExecute = true;
					        pr.StartInfo.RedirectStandardOutput = false;
					        pr.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
					        pr.Start();
					        // WaitForExit blocks until the import ends, which has to happen before
					        // the output check and the folder scan.
					        pr.WaitForExit();
						}
					}
					finally
					{
					    // This removes the temporary key whether tlbimp succeeded, failed or never
					    // started.
					    if (File.Exists(keyFile))
						{
					        File.Delete(keyFile);
						}
					}
					// The exit code is not read, so a missing output file is the only failure
					// signal.
					if (!File.Exists(interopPath))
					{
					    throw new ApplicationException("Can't create the '" + interopPath + "' assembly.");
					}
					// The scan covers every file in OfficePIAs, including DLLs left by calls for
					// other libraries, so those are offered as references too.
					files = Directory.GetFiles(piaDirectory);
				    for (int i = 0; i < files.Length; i++)
				    {
				        item = null;
				        // The new import is added without a duplicate check, and a null item
				        // aborts through the outer catch.
				        if (NativeMethods.CompareADXStrings(Path.GetFileName(files[i]), interopName))
				        {
				            item = references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] {interopPath});
				            if (item != null)
				            {
				                string itemName = Convert.ToString(item.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, item, null));
				                piaList[itemName] = item.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, item, null);
				            }
				            else
				            {
				                throw new ApplicationException("Can't add the '" + interopPath + "' assembly to the project.");
				            }
				        }
				        else
				        {
				            try
				            {
				                // STDOLE.DLL is never added, and an exception on any other file is
				                // swallowed so the remaining files are still tried.
				                if (!NativeMethods.CompareADXStrings(Path.GetFileName(files[i]), "STDOLE.DLL"))
				                {
                                    displayName = Path.GetFileNameWithoutExtension(files[i]);
                                    // As in the GAC branch, an existing reference only has its
                                    // path recorded, and only if the name is not yet a key.
                                    if (!FindDuplicates(displayName, references))
                                    {
                                        item = references.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, references, new object[] { files[i] });
                                        if (item != null)
                                        {
                                            string itemName = Convert.ToString(item.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, item, null));
                                            piaList[itemName] = item.GetType().InvokeMember("Path", BindingFlags.GetProperty, null, item, null);
                                        }
                                    }
                                    else if (!piaList.Contains(displayName))
                                    {
                                        piaList[displayName] = files[i];
                                    }
				                }
				            }
				            catch
				            {
				            }
				        }
				    }
				}
			}
			catch (Exception ex)
			{
				// After the failure is reported, the caller continues with whatever piaList
				// already holds.
				NativeMethods.DoError(this, ex);
			}
		}

		/// <summary>
		/// Returns true when an item in the late-bound collection has a name that CompareADXStrings
		/// matches against name. An exception while counting or reading items yields false, which
		/// callers treat as no duplicate.
		/// </summary>
		private bool FindDuplicates(string name, object references)
		{
			bool retval = false;
			try
			{
				object item = null;
				string name2 = string.Empty;
				int count = Convert.ToInt32(references.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, references, null));
				// The loop runs from 1 through Count inclusive, matching the one-based Item of
				// automation collections.
				for (int i = 1; i <= count; i++)
				{
					item = references.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, references, new object[] { i });
					name2 = Convert.ToString(item.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, item, null));
					if (NativeMethods.CompareADXStrings(name, name2))
					{
						retval = true;
						break;
					}
				}
			}
			catch
			{
			}
			return retval;
		}

		/// <summary>
		/// Adds interop references for every host flagged in targetApps and returns the names and
		/// paths gathered by GeneratePIA, sorted by name. Flags are tested with a bitwise AND, so
		/// several hosts can be combined. For each flag, GeneratePIA runs only when FindPIA returns
		/// true for that flag's GUID.
		/// </summary>
		private SortedList AddPIAs(ADXProjectLang lang, ADXOfficeHostApp targetApps, object references, string snFullPath, bool allowSign)
		{
			int major;
			int minor;
			int localID;
			// One list is shared by all GeneratePIA calls, so later calls see the names recorded
			// by earlier ones.
			SortedList piaList = new SortedList();
			string tlbFullPath;
			string tlbID;
			string piaFullName;

			if ((targetApps & ADXOfficeHostApp.ohaExcel) == ADXOfficeHostApp.ohaExcel)
			{
			    if (FindPIA("{00020813-0000-0000-C000-000000000046}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.Excel.dll", "Interop.Excel", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaWord) == ADXOfficeHostApp.ohaWord)
			{
			    if (FindPIA("{00020905-0000-0000-C000-000000000046}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.Word.dll", "Interop.Word", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaOutlook) == ADXOfficeHostApp.ohaOutlook)
			{
			    if (FindPIA("{00062FFF-0000-0000-C000-000000000046}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.Outlook.dll", "Interop.Outlook", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaPowerPoint) == ADXOfficeHostApp.ohaPowerPoint)
			{
			    if (FindPIA("{91493440-5A91-11CF-8700-00AA0060263B}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.PowerPoint.dll", "Interop.PowerPoint", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaAccess) == ADXOfficeHostApp.ohaAccess)
			{
			    if (FindPIA("{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.Access.dll", "Interop.Access", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaProject) == ADXOfficeHostApp.ohaProject)
			{
			    if (FindPIA("{A7107640-94DF-1068-855E-00DD01075445}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.MSProject.dll", "Interop.MSProject", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaFrontPage) == ADXOfficeHostApp.ohaFrontPage)
			{
			    if (FindPIA("{3824BCD5-7042-11CE-8E17-0020AF9F9648}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.FrontPage.dll", "Interop.FrontPage", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaMapPoint) == ADXOfficeHostApp.ohaMapPoint)
			{
			    if (FindPIA("{15A40120-24D2-4FDB-8155-5F65FCE7017F}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.MapPoint.dll", "Interop.MapPoint", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaVisio) == ADXOfficeHostApp.ohaVisio)
			{
			    if (FindPIA("{00021A98-0000-0000-C000-000000000046}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.Visio.dll", "Interop.Visio", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			if ((targetApps & ADXOfficeHostApp.ohaPublisher) == ADXOfficeHostApp.ohaPublisher)
			{
			    if (FindPIA("{0002123C-0000-0000-C000-000000000046}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Interop.Publisher.dll", "Interop.Publisher", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			// These two libraries are added for any target other than ohaUnknown, and after the
			// host libraries, so FindDuplicates can see references the hosts already brought in.
			if (targetApps != ADXOfficeHostApp.ohaUnknown)
			{
			    if (FindPIA("{0002E157-0000-0000-C000-000000000046}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("VBIDE.dll", "VBIDE", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			    if (FindPIA("{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}", out tlbFullPath, out tlbID, out major, out minor, out localID, out piaFullName))
			    {
			        GeneratePIA("Office.dll", "Office", lang, piaFullName, references, tlbFullPath, tlbID, major, minor, localID, snFullPath, allowSign, piaList);
			    }
			}
			// The list is empty when no flag matched or no library was recorded.
			return piaList;
		}
		#endregion
		
		#region Supported Apps
		/// <summary>
		/// Returns a statement assigning the selected flags to SupportedApps in the syntax of lang,
		/// or an empty string for an unlisted language. Each flag goes on its own indented line
		/// followed by the language's OR operator. The last operator is then stripped and the
		/// closing brackets appended. In C#, selecting Excel and Word gives the cast opening, an
		/// ohaExcel line ending in " |", an ohaWord line ending in a space, and "));".
		/// </summary>
		private string GenerateSupportedApps(ADXProjectLang lang, ADXOfficeHostApp targetApps)
		{
			string result = string.Empty;
			switch(lang)
			{
				case ADXProjectLang.CSharp:
					result = "this.SupportedApps = ((ObroVik.MSO.ADXOfficeHostApp)(";
					// Flags are tested in a fixed order from Excel to Publisher, so the output
					// lists hosts in that order.
					if ((targetApps & ADXOfficeHostApp.ohaExcel) == ADXOfficeHostApp.ohaExcel)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaExcel |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaWord) == ADXOfficeHostApp.ohaWord)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaWord |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaOutlook) == ADXOfficeHostApp.ohaOutlook)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaOutlook |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPowerPoint) == ADXOfficeHostApp.ohaPowerPoint)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPowerPoint |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaAccess) == ADXOfficeHostApp.ohaAccess)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaAccess |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaProject) == ADXOfficeHostApp.ohaProject)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaProject |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaFrontPage) == ADXOfficeHostApp.ohaFrontPage)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaFrontPage |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaMapPoint) == ADXOfficeHostApp.ohaMapPoint)
					{
					    result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaMapPoint |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaVisio) == ADXOfficeHostApp.ohaVisio)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaVisio |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPublisher) == ADXOfficeHostApp.ohaPublisher)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPublisher |";
					}
					
					// The last character is '|' whenever a flag was appended; removing it leaves
					// the preceding space.
					if (result[result.Length - 1] == '|')
					{
						result = result.Remove(result.Length - 1, 1);
					}
					
					result += "\r\n\t\t\t\t));";
					break;
				case ADXProjectLang.VB:
					// VB continues a statement with a trailing " _", so each flag line ends in "Or
					// _".
					result = "Me.SupportedApps = CType(( _";
					if ((targetApps & ADXOfficeHostApp.ohaExcel) == ADXOfficeHostApp.ohaExcel)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaExcel Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaWord) == ADXOfficeHostApp.ohaWord)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaWord Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaOutlook) == ADXOfficeHostApp.ohaOutlook)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaOutlook Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPowerPoint) == ADXOfficeHostApp.ohaPowerPoint)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPowerPoint Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaAccess) == ADXOfficeHostApp.ohaAccess)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaAccess Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaProject) == ADXOfficeHostApp.ohaProject)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaProject Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaFrontPage) == ADXOfficeHostApp.ohaFrontPage)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaFrontPage Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaMapPoint) == ADXOfficeHostApp.ohaMapPoint)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaMapPoint Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaVisio) == ADXOfficeHostApp.ohaVisio)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaVisio Or _";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPublisher) == ADXOfficeHostApp.ohaPublisher)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPublisher Or _";
					}
					
					// Removing "Or _" leaves the flag followed by a space, and the appended " _"
					// restores the continuation before the closing CType arguments.
					if (result.EndsWith("Or _"))
					{
						result = result.Remove(result.Length - 4, 4);
					}
					
					result += " _\r\n\t\t\t), ObroVik.MSO.ADXOfficeHostApp)";
					break;
				case ADXProjectLang.CPP:
					// These are the same steps as the C# branch, with this-> and :: scoping.
					result = "this->SupportedApps = ((ObroVik::MSO::ADXOfficeHostApp)(";
					if ((targetApps & ADXOfficeHostApp.ohaExcel) == ADXOfficeHostApp.ohaExcel)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaExcel |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaWord) == ADXOfficeHostApp.ohaWord)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaWord |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaOutlook) == ADXOfficeHostApp.ohaOutlook)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaOutlook |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPowerPoint) == ADXOfficeHostApp.ohaPowerPoint)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaPowerPoint |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaAccess) == ADXOfficeHostApp.ohaAccess)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaAccess |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaProject) == ADXOfficeHostApp.ohaProject)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaProject |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaFrontPage) == ADXOfficeHostApp.ohaFrontPage)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaFrontPage |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaMapPoint) == ADXOfficeHostApp.ohaMapPoint)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaMapPoint |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaVisio) == ADXOfficeHostApp.ohaVisio)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaVisio |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPublisher) == ADXOfficeHostApp.ohaPublisher)
					{
						result += "\r\n\t\t\t\tObroVik::MSO::ADXOfficeHostApp::ohaPublisher |";
					}
					
					if (result[result.Length - 1] == '|')
					{
						result = result.Remove(result.Length - 1, 1);
					}
					
					result += "\r\n\t\t\t\t));";
					break;
				case ADXProjectLang.JSharp:
					// J# sets the property through its set_SupportedApps accessor, and the lines
					// are indented one tab less than in C#.
					result = "this.set_SupportedApps((ObroVik.MSO.ADXOfficeHostApp)(";
					if ((targetApps & ADXOfficeHostApp.ohaExcel) == ADXOfficeHostApp.ohaExcel)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaExcel |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaWord) == ADXOfficeHostApp.ohaWord)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaWord |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaOutlook) == ADXOfficeHostApp.ohaOutlook)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaOutlook |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPowerPoint) == ADXOfficeHostApp.ohaPowerPoint)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPowerPoint |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaAccess) == ADXOfficeHostApp.ohaAccess)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaAccess |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaProject) == ADXOfficeHostApp.ohaProject)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaProject |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaFrontPage) == ADXOfficeHostApp.ohaFrontPage)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaFrontPage |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaMapPoint) == ADXOfficeHostApp.ohaMapPoint)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaMapPoint |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaVisio) == ADXOfficeHostApp.ohaVisio)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaVisio |";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPublisher) == ADXOfficeHostApp.ohaPublisher)
					{
						result += "\r\n\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPublisher |";
					}
					
					if (result[result.Length - 1] == '|')
					{
						result = result.Remove(result.Length - 1, 1);
					}
					
					result += "\r\n\t\t\t));";
					break;
				case ADXProjectLang.Chrome:
					// Chrome uses := and the keyword or, with no cast around the expression.
					result = "self.SupportedApps := (";
					if ((targetApps & ADXOfficeHostApp.ohaExcel) == ADXOfficeHostApp.ohaExcel)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaExcel or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaWord) == ADXOfficeHostApp.ohaWord)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaWord or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaOutlook) == ADXOfficeHostApp.ohaOutlook)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaOutlook or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPowerPoint) == ADXOfficeHostApp.ohaPowerPoint)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPowerPoint or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaAccess) == ADXOfficeHostApp.ohaAccess)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaAccess or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaProject) == ADXOfficeHostApp.ohaProject)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaProject or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaFrontPage) == ADXOfficeHostApp.ohaFrontPage)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaFrontPage or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaMapPoint) == ADXOfficeHostApp.ohaMapPoint)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaMapPoint or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaVisio) == ADXOfficeHostApp.ohaVisio)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaVisio or";
					}
					if ((targetApps & ADXOfficeHostApp.ohaPublisher) == ADXOfficeHostApp.ohaPublisher)
					{
						result += "\r\n\t\t\t\tObroVik.MSO.ADXOfficeHostApp.ohaPublisher or";
					}
					
					// Checking " or" with its leading space removes the whole trailing operator,
					// so the last flag ends without a space.
					if (result.EndsWith(" or"))
					{
						result = result.Remove(result.Length - 3, 3);
					}
					
					result += "\r\n\t\t\t\t);";
					break;
			}
			// An unlisted lang leaves the empty string set at the start.
			return result;
		}
		#endregion
        #region Additional routines

        private void WriteToLog(string text)
        {
        }
        #endregion
    }
}
