/*
 * Registers and unregisters up to four add-in components during setup, driven by the install
 * context parameters Addin, RTD, SmartTag and Shim, each a full file path. After install,
 * InstallAddin can check the component's dependencies, then either runs regsvr32 on the shim or
 * registers the managed assembly for COM, and it can put one shared assembly, picked by the GAC
 * parameter, into the GAC. Errors go through DoError, whose dialog lets the user carry on or, with
 * Cancel, rethrow. Uninstall and rollback reverse the same steps and swallow every exception.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Runtime.InteropServices;
using ObroVik.RegAddin;
using RegistrationServices = ComStandIn.RegistrationServices;
using Com = ComStandIn.Com;

namespace ObroVik.Install
{
	/// <summary>
	/// RunInstaller(true) lets installer tooling find this class; the handlers wired in
	/// InitializeComponent are its only entry points.
	/// </summary>
	[RunInstaller(true)]
	public class ADXProjectInstaller : System.Configuration.Install.Installer
	{
		#region designer section

		/// <summary>
		/// Designer container, null unless components are added; Dispose checks for null before
		/// releasing it.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#endregion

		public ADXProjectInstaller()
		{
			// Subscribes the three install events; without this call the installer does no add-in
			// work at all.
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BeforeRollback += new System.Configuration.Install.InstallEventHandler(this.ADXProjectInstaller_BeforeRollback);
			this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.ADXProjectInstaller_BeforeUninstall);
			this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ADXProjectInstaller_AfterInstall);
		}
		#endregion

		#region install methods

		/// <summary>
		/// File names of the three shared assemblies, used as the adxAssemblyName for the managed
		/// components and, without extension, matched against reference names in
		/// ScanReferencedAssemblies.
		/// </summary>
		private static string msoDll = "ObroVik.MSO.dll";
		private static string rtdDll = "ObroVik.RTD.dll";
		private static string smarttagDll = "ObroVik.SmartTag.dll";

		/// <summary>
		/// For each registrable type with a non-empty GUID and ProgID, the InprocServer32 default
		/// value is rewritten to a full mscoree.dll path, but only if the CLSID's registered ProgID
		/// matches the type's own. An empty mscoreePath means the system folder. A failure on one
		/// type is swallowed so the remaining types are still processed.
		/// </summary>
		private void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
		{
			string progID = String.Empty;
			string registeredProgID;
			Guid clsid = Guid.Empty;
	
			Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
			foreach(Type type in types)
			{
				try
				{
					clsid = type.GUID;
					progID = regService.GetProgIdForType(type);
					if(clsid != Guid.Empty && progID != String.Empty)
					{
						// OpenKey gets false here and true for the InprocServer32 key that is
						// written below.
						using(ADXRegistry regKeyProgID = ADXRegistry.ClassesRoot.OpenKey("CLSID\\{" + clsid.ToString() + "}\\ProgID", false))
						{
							if(regKeyProgID.CurrentKey != null)
							{
								// Reads the key's default value, falling back to an empty string
								// when none is set.
								registeredProgID = (string) regKeyProgID.CurrentKey.GetValue(String.Empty, String.Empty);
								if(Globals.CompareADXStrings(registeredProgID, progID))
								{
									using(ADXRegistry regKeyInproc = ADXRegistry.ClassesRoot.OpenKey("CLSID\\{" + clsid.ToString() + "}\\InprocServer32", true))
									{
										if(regKeyInproc.CurrentKey != null)
										{
											if(mscoreePath == string.Empty)
											{
												regKeyInproc.CurrentKey.SetValue(String.Empty, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
											}
											else
											{
												regKeyInproc.CurrentKey.SetValue(String.Empty, Path.Combine(mscoreePath, "mscoree.dll"));
											}
										}
									}
								}
							}
						}
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Shows OK/Cancel. OK returns, so the caller's catch ends and installation goes on. Cancel
		/// rethrows the exception out of the caller's catch and up to the install event handler.
		/// </summary>
		private void DoError(object sender, Exception e)
		{
			string UserMessage = "Error occured in the code of ObroVik .NET Add-in Installer Library. See 'Details' section to get more detailed information about the error.";
			
			if(ADXExceptionManager.ShowDialog(
				String.Format("{0} error: the add-in installation has fired an exception. ", sender.GetType().FullName), 
				UserMessage, 
				e, 
				System.Windows.Forms.MessageBoxButtons.OKCancel,
				System.Windows.Forms.MessageBoxIcon.Error, 
				ADXExceptionManager.UserErrorDefaultButton.Button3) == System.Windows.Forms.DialogResult.Cancel)
			{
				throw e;
			}
		}

		/// <summary>
		/// Reads the whole file into memory and loads it from bytes, so the file is closed again
		/// before this returns. Reflection-only, so the LoadFrom that registers the add-in later gets
		/// its own copy with its location (Mono would hand back this one).
		/// </summary>
		private Assembly LoadAssembly(String filename)
		{
			Assembly ret = null;
			FileStream reader = null;
			Byte[] buf = null;
			try
			{
				reader = new FileStream(filename,FileMode.Open,FileAccess.Read);
				buf = new Byte[reader.Length];
				reader.Read(buf,0,buf.Length);
				ret = Assembly.ReflectionOnlyLoad(buf);
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return ret;
		}

		/// <summary>
		/// Walks references recursively. The scannedNames list holds the simple names already scanned, so
		/// each assembly is loaded once and reference cycles end. The three shared assemblies are
		/// only checked for presence and are not scanned further.
		/// </summary>
		private void ScanReferencedAssemblies(string appDir, Assembly asm, SortedList scannedNames)
		{
			string name;
			Assembly asmRef = null;
			AssemblyName[] refNames = asm.GetReferencedAssemblies();
			for(int i = 0; i < refNames.Length; i++)
			{
				name = refNames[i].Name;
				// A reference to the MSO assembly also requires Extensibility.dll beside it.
				// Neither file is loaded or added to scannedNames.
				if(Globals.CompareADXStrings(name, Path.GetFileNameWithoutExtension(msoDll)))
				{
					if(!File.Exists(Path.Combine(appDir, msoDll)))
						throw new FileNotFoundException("The '" + Path.Combine(appDir, msoDll) + "' assembly doesn't exist in the specified directory.");
					if(!File.Exists(Path.Combine(appDir, "Extensibility.dll")))
						throw new FileNotFoundException("The '" + Path.Combine(appDir, "Extensibility.dll") + "' assembly doesn't exist in the specified directory.");
				}		
				else if(Globals.CompareADXStrings(name, Path.GetFileNameWithoutExtension(rtdDll)))
				{
					if(!File.Exists(Path.Combine(appDir, rtdDll)))
						throw new FileNotFoundException("The '" + Path.Combine(appDir, rtdDll) + "' assembly doesn't exist in the specified directory.");
				}
				else if(Globals.CompareADXStrings(name, Path.GetFileNameWithoutExtension(smarttagDll)))
				{
					if(!File.Exists(Path.Combine(appDir, smarttagDll)))
						throw new FileNotFoundException("The '" + Path.Combine(appDir, smarttagDll) + "' assembly doesn't exist in the specified directory.");
				}
				else if(File.Exists(Path.Combine(appDir, refNames[i].Name + ".dll")))
				{
					if(!scannedNames.Contains(refNames[i].Name))
					{
						scannedNames[refNames[i].Name] = 1;
						asmRef = LoadAssembly(Path.Combine(appDir, refNames[i].Name + ".dll"));
						ScanReferencedAssemblies(appDir, asmRef, scannedNames);
					}
				}
				else
				{
					// Otherwise the reference is resolved by LoadWithPartialName. A null result is
					// reported as missing from both the folder and the GAC.
					asmRef = Assembly.LoadWithPartialName(refNames[i].FullName);
					if(asmRef != null)
					{
						if(!scannedNames.Contains(refNames[i].Name))
						{
							scannedNames[refNames[i].Name] = 1;
							ScanReferencedAssemblies(appDir, asmRef, scannedNames);
						}
					}
					else
						throw new FileNotFoundException("The '" + Path.Combine(appDir, refNames[i].Name + ".dll") + "' assembly doesn't exist neither in the specified directory nor in the GAC.");
				}
			}
		}

		// method is called if the Check parameter is valid
		private void RunDependenciesChecker(string addinFullName)
		{
			// Example: for "MyAddinShim.dll", IndexOfADXString reporting "shim" at 7 gives
			// Remove(7, 4) = "MyAddin.dll". The shim file itself must exist, and the managed
			// assembly scanned is the stripped name in the same directory. A match at index 0 is
			// not treated as a shim.
			string fileName = Path.GetFileName(addinFullName);
			// Shim the add-in has "Shim" extention so we should remove it
			int indexOfShim = Globals.IndexOfADXString(fileName, "shim");
			if(indexOfShim > 0)
			{
				if(!File.Exists(addinFullName))
					throw new FileNotFoundException("The '" + addinFullName + "' file doesn't exist in the specified directory.");
				fileName = fileName.Remove(indexOfShim, 4);
			}
			// RegAsm default mode
			SortedList scannedNames = new SortedList();
			string dir = Path.GetDirectoryName(addinFullName);
			string addinFullFileName = Path.Combine(dir, fileName);
			if(File.Exists(addinFullFileName))
			{
				ScanReferencedAssemblies(dir, LoadAssembly(addinFullFileName), scannedNames);
			}
			else
				throw new FileNotFoundException("The '" + addinFullFileName + "' assembly doesn't exist in the specified directory.");
		}

		// The InteropServicesTypeLibConverter folder of a shared assembly, in the common files folder;
		// it is named after the assembly's full display name.
		private static string TypeLibFolder(Assembly assemblyADX)
		{
			string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			return Path.Combine(dir, "ObroVik\\ObroVik .NET\\" +  assemblyADX.FullName);
		}

		/// <summary>
		/// Takes the shared assembly from the add-in's folder. Only when GACInstall reports it not
		/// installed and regasm is "1" does it register it for COM, repoint InprocServer32 and
		/// export and register its type library. The GAC add then follows in a separate try, so a
		/// COM failure accepted with OK still lets the GAC step run.
		/// </summary>
		private void RegisterInGAC(RegistrationServices regService, String adxAssemblyName, string addinFullName, string installDir, string regasm)
		{
			try
			{
				Assembly assemblyADX = Assembly.LoadFrom(Path.Combine(installDir, adxAssemblyName));
				if(!GACInstall.IsInstalled(assemblyADX.FullName) && (regasm != null && Globals.CompareADXStrings(regasm, "1")))
				{
					// register
					regService.RegisterAssembly(assemblyADX, AssemblyRegistrationFlags.None);
					// change path to the mscoree.dll
					SetFullPathForMscoree(assemblyADX, regService, string.Empty);
					// register the type library of the assembly; it is kept in the common files folder
					// that RemoveFromGAC deletes
					string tlbDir = TypeLibFolder(assemblyADX);
					// The folder must exist before the exporter writes the .tlb into it;
					// CreateDirectory leaves an existing folder as is.
					Directory.CreateDirectory(tlbDir);
					TypelibExporter tlbExporter = new TypelibExporter(Path.Combine(tlbDir, assemblyADX.GetName().Name + ".tlb"));
					UCOMITypeLib typeLib = tlbExporter.ExportAssembly(assemblyADX);
					// If the export yields no type library, registration of it is skipped and no
					// error is raised.
					if(typeLib != null)
						Win32.RegisterTypeLib(typeLib, tlbExporter.TlbFullName, Path.GetDirectoryName(tlbExporter.TlbFullName));
				}
			}
			catch(Exception e)
			{
				DoError(this, e);
			}
			// add the assembly to the GAC
			try
			{
				GACInstall.AddAssemblyToCache(Path.Combine(installDir, adxAssemblyName), addinFullName);
			}
			catch(Exception e)
			{
				DoError(this, e);
			}
		}

		/// <summary>
		/// A null or empty path means the component was not requested, and nothing is done. The
		/// same gac value is passed for all four components, so RegisterInGAC may run several
		/// times; the IsInstalled check then keeps COM registration to the first call.
		/// </summary>
		private void InstallAddin(String addinFullName, String adxAssemblyName, String check, String gac, String regasm)
		{
			if(addinFullName != null && addinFullName != String.Empty)
			{
				Assembly addinAssembly = null;
				string dir = String.Empty;
				RegistrationServices regService = new RegistrationServices();
				dir = Path.GetDirectoryName(addinFullName);
				// For a shim and a managed add-in alike, OK in the check's error dialog goes on to
				// the registration.
				if(check != null && Globals.CompareADXStrings(check, "1"))
				{
					try
					{
						// A failed check goes through DoError, so the user can still carry on to
						// registration.
						RunDependenciesChecker(addinFullName);
					}
					catch(Exception e)
					{
						DoError(this, e);
					}
				}
				// Regsrcv32.exe is used as a Shim
				if(Globals.CompareADXStrings(adxAssemblyName, "regsvr32.exe"))
				{
					Process p = null;
					try
					{
						p = new Process();
						p.StartInfo.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), adxAssemblyName);
						p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						// /s keeps regsvr32 silent. A non-zero exit code is turned into an
						// exception so it reaches the error dialog.
						p.StartInfo.Arguments = "/s /c \"" + addinFullName + "\"";
						p.Start();
						p.WaitForExit();
						if(p.ExitCode != 0)
							throw new ApplicationException("An error occurred during the add-in registration process.");
					}
					catch(Exception e)
					{
						DoError(this, e);
					}
					finally
					{
						if(p != null)
						{
							p.Close();
							p.Dispose();
						}
					}
					// "GAC" value can't be "Shim"
					// so, no necessity to call RegisterInGAC
					if(gac != null)
					{
						if(Globals.CompareADXStrings(gac, "MSO"))
							RegisterInGAC(regService, msoDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "RTD"))
							RegisterInGAC(regService, rtdDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "SmartTag"))
							RegisterInGAC(regService, smarttagDll, addinFullName, dir, regasm);
					}
				}
				else
				{
					// Unlike the shim branch, the managed add-in puts the shared assembly in the
					// GAC before the add-in itself is registered.
					if(gac != null)
					{
						if(Globals.CompareADXStrings(gac, "MSO"))
							RegisterInGAC(regService, msoDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "RTD"))
							RegisterInGAC(regService, rtdDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "SmartTag"))
							RegisterInGAC(regService, smarttagDll, addinFullName, dir, regasm);
					}
					try
					{
						addinAssembly = Assembly.LoadFrom(addinFullName);
						// Registration records the code base. A false result means no types were
						// eligible and is reported as an error.
						if(regService.RegisterAssembly(addinAssembly, AssemblyRegistrationFlags.SetCodeBase))
							SetFullPathForMscoree(addinAssembly, regService, string.Empty);
						else
							throw new ApplicationException("The assembly " + addinAssembly.FullName + " contains no eligible types.");
					}
					catch(Exception e)
					{
						// An inner exception whose message is exactly the cancel text becomes a
						// new ApplicationException that bypasses the dialog and leaves this
						// method. Any other failure goes to DoError.
						if(e.InnerException != null && Globals.CompareADXStrings(e.InnerException.Message, "The registration process has been canceled."))
							throw new ApplicationException(e.InnerException.Message);
						else
							DoError(this, e);
					}
				}
			}
		}

		#endregion 

		/// <summary>
		/// Components are installed in the order Addin, RTD, SmartTag, Shim. There is no catch
		/// here, so an exception rethrown after Cancel reaches the install engine.
		/// </summary>
		private void ADXProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
		{
			InstallAddin(Context.Parameters["Addin"], msoDll, Context.Parameters["Check"], Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
			InstallAddin(Context.Parameters["RTD"], rtdDll, Context.Parameters["Check"], Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
			InstallAddin(Context.Parameters["SmartTag"], smarttagDll, Context.Parameters["Check"], Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
			InstallAddin(Context.Parameters["Shim"], "regsvr32.exe", Context.Parameters["Check"], Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
		}

		#region uninstall methods

		/// <summary>
		/// Example: a reference count of 1 gives 1 - 1 = 0, so this add-in is the last user and,
		/// with regasm "1", the type library, its folder and the COM registration are removed. A
		/// count of 2 leaves them registered. Every failure here is swallowed.
		/// </summary>
		private void RemoveFromGAC(RegistrationServices regService, String adxAssemblyName, string addinFullName, string installDir, string regasm)
		{
			int refCount = 0;
			try
			{
				Assembly assemblyADX = Assembly.LoadFrom(Path.Combine(installDir, adxAssemblyName));
				refCount = GACInstall.GetReferenceCount(assemblyADX.FullName);
				// The type library is unregistered by its GUID and the assembly's major.minor
				// version. Errors in that call are ignored so folder deletion and assembly
				// unregistration still happen.
				if(refCount - 1 <= 0 && (regasm != null && Globals.CompareADXStrings(regasm, "1")))
				{
					// Unregister type library
					try
					{
						Guid typeLibGuid = Com.GetTypeLibGuidForAssembly(assemblyADX);
						try
						{
							// in .NET there is no managed function to uregister type library :-(
							Win32.UnRegisterTypeLib(ref typeLibGuid, (ushort)assemblyADX.GetName().Version.Major, (ushort)assemblyADX.GetName().Version.Minor, 0, SYSKIND.SYS_WIN32);
						}
						catch
						{
						}
						// Remove InteropServicesTypeLibConverter folder
						string dir = TypeLibFolder(assemblyADX);
						if(Directory.Exists(dir))
							Directory.Delete(dir, true);
						// Unregister assembly
						regService.UnregisterAssembly(assemblyADX);
					}
					catch
					{
					}
				}
				// we could get the refrence count for the assembly == 0 but the reference to the addin.dll is still exists in the GAC
				// the reason of that is an exception fired by the UnregisterAssembly and the GAC removing is skipped by the installer's engine
				// it's a bug and we need to remove reference to the adxaddin.dll explicitly
				if(refCount > 0)
					GACInstall.RemoveAssemblyFromCache(assemblyADX.FullName, addinFullName);
			}
			catch
			{
			}
		}


		/// <summary>
		/// Each branch reverses its install order. The shim drops its GAC reference before regsvr32
		/// /u runs, and the managed add-in is unregistered before its GAC reference is removed.
		/// </summary>
		private void UninstallAddin(String addinFullName, String adxAssemblyName, String gac, String regasm)
		{
			if(addinFullName != null && addinFullName != String.Empty)
			{
				string dir = Path.GetDirectoryName(addinFullName);
				RegistrationServices regService = new RegistrationServices();
				if(Globals.CompareADXStrings(adxAssemblyName, "regsvr32.exe"))
				{
					if(gac != null)
					{
						// "GAC" value can't be "Shim"
						// so, no need to call RemoveFromGAC
						if(Globals.CompareADXStrings(gac, "MSO"))
							RemoveFromGAC(regService, msoDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "RTD"))
							RemoveFromGAC(regService, rtdDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "SmartTag"))
							RemoveFromGAC(regService, smarttagDll, addinFullName, dir, regasm);
					}
					Process p = null;
					try
					{
						p = new Process();
						p.StartInfo.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), adxAssemblyName);
						p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						p.StartInfo.Arguments = "/u /s /c \"" + addinFullName + "\"";
						p.Start();
						// The exit code is not checked; uninstall carries on whatever regsvr32
						// reports.
						p.WaitForExit();
					}
					catch
					{
					}
					finally
					{
						if(p != null)
						{
							p.Close();
							p.Dispose();
						}
					}
				}
				else
				{
					try
					{
						Assembly addinAssembly = Assembly.LoadFrom(addinFullName);
						regService.UnregisterAssembly(addinAssembly);
					}
					catch
					{
					}
					if(gac != null)
					{
						if(Globals.CompareADXStrings(gac, "MSO"))
							RemoveFromGAC(regService, msoDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "RTD"))
							RemoveFromGAC(regService, rtdDll, addinFullName, dir, regasm);
						else if(Globals.CompareADXStrings(gac, "SmartTag"))
							RemoveFromGAC(regService, smarttagDll, addinFullName, dir, regasm);
					}
				}
			}
		}

		#endregion 

		/// <summary>
		/// Components are removed in the same order they were installed, and the catch-all means
		/// uninstall never fails because of these steps.
		/// </summary>
		private void ADXProjectInstaller_BeforeUninstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			try
			{
				UninstallAddin(Context.Parameters["Addin"], msoDll, Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
				UninstallAddin(Context.Parameters["RTD"], rtdDll, Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
				UninstallAddin(Context.Parameters["SmartTag"], smarttagDll, Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
				UninstallAddin(Context.Parameters["Shim"], "regsvr32.exe", Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
			}
			catch{}
		}

		/// <summary>
		/// Rollback runs exactly the uninstall sequence. UninstallAddin returns at once for any
		/// component whose parameter is missing.
		/// </summary>
		private void ADXProjectInstaller_BeforeRollback(object sender, System.Configuration.Install.InstallEventArgs e)
		{
			try
			{
				UninstallAddin(Context.Parameters["Addin"], msoDll, Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
				UninstallAddin(Context.Parameters["RTD"], rtdDll, Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
				UninstallAddin(Context.Parameters["SmartTag"], smarttagDll, Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
				UninstallAddin(Context.Parameters["Shim"], "regsvr32.exe", Context.Parameters["GAC"], Context.Parameters["RegAsm"]);
			}
			catch{}
		}
	}
}
