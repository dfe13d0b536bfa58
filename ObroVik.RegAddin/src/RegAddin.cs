/*
 * Registers or unregisters a .NET Office add-in assembly, driven by the command line in Main. With
 * /r, or any other first argument except /regasm, AssemblyRegistrationRunner loads the assembly in
 * a new AppDomain. An ADXPrimaryOutput proxy then registers or unregisters its COM classes, points
 * their InprocServer32 entries at mscoree.dll, and exports and registers the type library through
 * TypelibExporter and Win32, after which the domain is unloaded. With /regasm,
 * HostRegistrationManager loads the assembly in the current domain, creates each public class
 * whose direct base is a known add-in or smart tag base, and writes or removes the per-host AddIns
 * keys and smart tag keys. All registry access goes through ADXRegistry, which keeps every key
 * opened along a path until it is disposed.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Policy;
using System.Globalization;
using Microsoft.Win32;
using System.ComponentModel;
using RegistrationServices = ComStandIn.RegistrationServices;
using TypeLibConverter = ComStandIn.TypeLibConverter;
using Com = ComStandIn.Com;


namespace ObroVik.RegAddin
{
    // provides modes of add-in registration:
    //    adxRegistration - registers the assembly for COM, exports and registers its type library
    //    adxUnregistration - unregisters the type library and the assembly
    internal enum Mode
    {
        /// <summary>
        /// ADXPrimaryOutput.RegisterPrimaryOutput casts these values from the int that
        /// AssemblyRegistrationRunner.Execute passes across the AppDomain boundary; for any other
        /// int its switch has no case, so nothing is done.
        /// </summary>
        adxRegistration = 0,
        adxUnregistration = 1,
    }

    // provides UCOMICreateITypeLib.SaveAllChanges method 
    [ComImport,
    Guid("00020406-0000-0000-C000-000000000046"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(false)]
    interface UCOMICreateITypeLib
    {
        /// <summary>
        /// COM calls through this interface go by vtable slot, not by name, so the members must
        /// stay in ICreateTypeLib's order with SaveAllChanges tenth; the earlier members only hold
        /// their slots and are never called, which is why their parameter lists are left empty.
        /// </summary>
        void CreateTypeInfo();
        void SetName();
        void SetVersion();
        void SetGuid();
        void SetDocString();
        void SetHelpFileName();
        void SetHelpContext();
        void SetLcid();
        void SetLibFlags();
        /// <summary>
        /// Writes the library built by ConvertAssemblyToTypeLib to the path it was given;
        /// TypelibExporter.ExportAssembly calls it once for each exported assembly.
        /// </summary>
        void SaveAllChanges();
    }

    // Win32 holds the oleaut32 type library calls shared by the registration tool and the installer; where
    // oleaut32 is missing (Mono) the COM stand-in does the same registry work
    public static class Win32
    {
        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception, so callers see
        /// registration errors as exceptions rather than return codes.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "RegisterTypeLib", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void OleRegisterTypeLib(
            UCOMITypeLib ptlib,
            [MarshalAs(UnmanagedType.LPWStr)] string szFullPath,
            [MarshalAs(UnmanagedType.LPWStr)] string szHelpDir);

        /// <summary>
        /// The library is identified by GUID, version, LCID and SYSKIND rather than by path, so the
        /// caller must pass the same values the library was registered with.
        /// </summary>
        [DllImport("oleaut32.dll", EntryPoint = "UnRegisterTypeLib", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void OleUnRegisterTypeLib(
            ref Guid g,
            ushort wVerMajor,
            ushort wVerMinor,
            int LCID,
            System.Runtime.InteropServices.SYSKIND syskind);

        /// <summary>
        /// Each caller in this file passes the folder of szFullPath as szHelpDir. Any failure other
        /// than DllNotFoundException reaches the caller unchanged.
        /// </summary>
        public static void RegisterTypeLib(UCOMITypeLib ptlib, string szFullPath, string szHelpDir)
        {
            try { OleRegisterTypeLib(ptlib, szFullPath, szHelpDir); }
            catch (DllNotFoundException) { Com.RegisterTypeLib(ptlib, szFullPath, szHelpDir); }
        }

        /// <summary>
        /// Only DllNotFoundException switches to Com.UnRegisterTypeLib with the same arguments;
        /// every other exception goes back to the caller.
        /// </summary>
        public static void UnRegisterTypeLib(ref Guid g, ushort wVerMajor, ushort wVerMinor, int LCID, System.Runtime.InteropServices.SYSKIND syskind)
        {
            try { OleUnRegisterTypeLib(ref g, wVerMajor, wVerMinor, LCID, syskind); }
            catch (DllNotFoundException) { Com.UnRegisterTypeLib(ref g, wVerMajor, wVerMinor, LCID, syskind); }
        }
    }

    // ADXPrimaryOutput class provides REGASM-like actions: exports .tlb file and registers add-in in the registry
    internal class ADXPrimaryOutput : MarshalByRefObject
    {
        /// <summary>
        /// A public parameterless constructor is needed because AssemblyRegistrationRunner creates
        /// this class by type name inside another AppDomain; as a MarshalByRefObject it reaches the
        /// caller as a proxy, and every call runs in that other domain.
        /// </summary>
        public ADXPrimaryOutput() { }

        // performs add-in regsitration/unregistration
        public void RegisterPrimaryOutput(string primaryOutput, string tlbFullName, int opMode)
        {
            Assembly primaryOutputAssembly = null;
            // opMode 0 registers and 1 unregisters; any other value loads the assembly and then
            // does nothing.
            Mode mode = (Mode)opMode;

            try
            {
                // This load happens inside the temporary AppDomain, so the add-in assembly and
                // what it pulls in are released when that domain is unloaded.
                primaryOutputAssembly = Assembly.LoadFrom(primaryOutput);
                if (primaryOutputAssembly != null)
                {
                    RegistrationServices reg = new RegistrationServices();
                    switch (mode)
                    {
                        case Mode.adxRegistration:
                            // The class entries must exist before SetFullPathForMscoree runs,
                            // since it only rewrites InprocServer32 values for CLSIDs whose ProgID
                            // key is already there and matches.
                            reg.RegisterAssembly(primaryOutputAssembly, AssemblyRegistrationFlags.SetCodeBase);
                            // An empty mscoreePath makes SetFullPathForMscoree use the System
                            // folder as the location of mscoree.dll.
                            SetFullPathForMscoree(primaryOutputAssembly, reg, string.Empty);

                            // The exporter writes to tlbFullName; referenced assemblies are
                            // exported and registered beside it through ResolveRef while this
                            // export runs.
                            TypelibExporter tlbExporter = new TypelibExporter(tlbFullName);
                            UCOMITypeLib tlb = tlbExporter.ExportAssembly(primaryOutputAssembly);
                            // A null library means export or saving failed; the method then
                            // returns quietly with the COM classes registered but no type library
                            // registered.
                            if (tlb != null)
                                Win32.RegisterTypeLib(tlb, tlbExporter.TlbFullName, Path.GetDirectoryName(tlbExporter.TlbFullName));
                            break;

                        case Mode.adxUnregistration:
                            // Unregistration must match what was registered: the library GUID
                            // comes from the assembly, the version from its major and minor
                            // numbers, with LCID 0 and SYS_WIN32. The type library goes first,
                            // then the COM classes, which are unregistered even when the type
                            // library is not registered.
                            Guid typeLibGuid = Com.GetTypeLibGuidForAssembly(primaryOutputAssembly);

                            // unregister type library
                            try
                            {
                                // Major and minor are cast to ushort to fit the native signature;
                                // a component above 65535 keeps only its low 16 bits, so 65537
                                // becomes 1.
                                Win32.UnRegisterTypeLib(ref typeLibGuid,
                                    (ushort)primaryOutputAssembly.GetName().Version.Major,
                                    (ushort)primaryOutputAssembly.GetName().Version.Minor,
                                    0, System.Runtime.InteropServices.SYSKIND.SYS_WIN32);
                            }
                            catch (COMException) { }


                            // unregister add-in
                            reg.UnregisterAssembly(primaryOutputAssembly);

                            break;
                    }
                }
            }
            finally
            {
                // Clearing the local does not unload the assembly; only unloading the AppDomain in
                // AssemblyRegistrationRunner.Execute does.
                primaryOutputAssembly = null;
            }
        }

        /// <summary>
        /// For each registrable type whose CLSID entry is registered under its own ProgID, rewrites
        /// the default value of InprocServer32. With an empty mscoreePath, an empty value or one
        /// whose file name is adxloader.dll is left as it is, and any other value becomes
        /// mscoree.dll in the System folder. A non-empty mscoreePath replaces the value with
        /// mscoree.dll inside that folder.
        /// </summary>
        private void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath)
        {
            Guid clsid = Guid.Empty;
            string progID, data;
            Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
            foreach (Type t in types)
            {
                try
                {
                    // A type whose GUID is Guid.Empty or whose ProgID is empty is skipped.
                    clsid = t.GUID;
                    progID = regService.GetProgIdForType(t);

                    if (clsid != Guid.Empty && progID != string.Empty)
                    {
                        // Guid.ToString() gives the GUID without braces, so they are added to
                        // match the CLSID key names. The key is opened read-only because its value
                        // is only compared.
                        ADXRegistry progIdKey = ADXRegistry.ClassesRoot.OpenKey(@"CLSID\{" + clsid.ToString() + @"}\ProgID", false);
                        try
                        {
                            if (progIdKey.CurrentKey != null)
                            {
                                data = (string)progIdKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                // The InprocServer32 entry is rewritten only when the CLSID's
                                // registered ProgID is the one this type reports.
                                if (Globals.CompareADXStrings(data, progID))
                                {
                                    ADXRegistry inprocServerKey = ADXRegistry.ClassesRoot.OpenKey(@"CLSID\{" + clsid.ToString() + @"}\InprocServer32", true);
                                    try
                                    {
                                        if (inprocServerKey.CurrentKey != null)
                                        {
                                            if (mscoreePath == string.Empty)
                                            {
                                                data = (string)inprocServerKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                                // For example, a value of mscoree.dll becomes the
                                                // full path of mscoree.dll in the System folder,
                                                // while a value ending in \adxloader.dll is kept
                                                // because its file name matches.
                                                if (data != null && data != string.Empty && !Globals.CompareADXStrings(Path.GetFileName(data), "adxloader.dll"))
                                                    inprocServerKey.CurrentKey.SetValue(string.Empty, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
                                            }
                                            else
                                            {
                                                inprocServerKey.CurrentKey.SetValue(string.Empty, Path.Combine(mscoreePath, "mscoree.dll"));
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // ADXRegistry implements Dispose explicitly, hence the
                                        // cast; disposing closes every key of its chain.
                                        if (inprocServerKey != null)
                                            ((IDisposable)inprocServerKey).Dispose();
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (progIdKey != null)
                                ((IDisposable)progIdKey).Dispose();
                        }
                    }
                }
                catch { }
            }
        }

    }

    // TypelibExporter implements ITypeLibExporterNotifySink and ITypeLibExporterNameProvider interfaces
    public class TypelibExporter : MarshalByRefObject, ITypeLibExporterNotifySink, ITypeLibExporterNameProvider
    {
        /// <summary>
        /// Target path of the .tlb written by ExportAssembly; ResolveRef also takes the folder for
        /// referenced libraries from it.
        /// </summary>
        private string tlbFullName;
        public TypelibExporter(string tlbFullName)
        {
            this.tlbFullName = tlbFullName;
        }

        /// <summary>
        /// Export events are ignored.
        /// </summary>
        void ITypeLibExporterNotifySink.ReportEvent(ExporterEventKind EventKind, int EventCode, string EventMsg) { }

        /// <summary>
        /// Callers read it to register the library under the same path it was written to.
        /// </summary>
        public string TlbFullName
        {
            get { return this.tlbFullName; }
        }

        /// <summary>
        /// The converter calls this when the exported assembly uses types from another assembly and
        /// links those references to the returned library; null comes back when that export fails.
        /// For example, with tlbFullName C:\Out\MyAddin.tlb and a reference to Foo.Bar, the library
        /// is written to C:\Out\Foo.Bar.tlb.
        /// </summary>
        object ITypeLibExporterNotifySink.ResolveRef(Assembly asm)
        {
            // A referenced assembly gets its own library beside this one, registered as this one is.
            TypelibExporter refExporter = new TypelibExporter(Path.Combine(Path.GetDirectoryName(tlbFullName), asm.GetName().Name + ".tlb"));
            // The new exporter is its own notify sink, so references made by the referenced
            // assembly are resolved the same way, one level further down.
            UCOMITypeLib ret = refExporter.ExportAssembly(asm);
            if (ret != null)
                Win32.RegisterTypeLib(ret, refExporter.TlbFullName, Path.GetDirectoryName(refExporter.TlbFullName));
            return (ret);
        }

        /// <summary>
        /// Passes itself as the notify sink, so ResolveRef handles referenced assemblies. The
        /// caller registers the returned library under TlbFullName.
        /// </summary>
        public UCOMITypeLib ExportAssembly(Assembly asm)
        {
            UCOMITypeLib tlb = null;
            if (asm != null)
            {
                try
                {
                    ITypeLibConverter tlbconv = new TypeLibConverter();
                    // Any failure here returns null, a failing SaveAllChanges too. A library that
                    // is no ICreateTypeLib (the COM stand-in's, already written) has nothing to save.
                    tlb = (UCOMITypeLib)tlbconv.ConvertAssemblyToTypeLib(asm, tlbFullName, TypeLibExporterFlags.None, this);
                    try
                    {
                        ((UCOMICreateITypeLib)tlb).SaveAllChanges();
                    }
                    catch (InvalidCastException) { }
                    catch { tlb = null; }

                }
                catch { }
            }
            return (tlb);
        }

        /// <summary>
        /// Returns an empty array, so no name list is supplied to the exporter.
        /// </summary>
        string[] ITypeLibExporterNameProvider.GetNames()
        {
            return new string[] { };
        }

    }

    // AssemblyRegistrationRunner class provides methods invoked from startup project
    internal class AssemblyRegistrationRunner
    {
        // Execute method registers assembly - primary output - in the registry
        public static void Execute(string assemblyfile, string tlbFullName, Mode opMode)
        {
            // Null evidence makes the new domain take the evidence of the current domain.
            Evidence evidence = null;
            ADXPrimaryOutput remoteHandler = null;
            AppDomain domain = null;
            AppDomain currentDomain = null;

            // A new GUID in the name keeps each temporary domain name unique.
            string domainName = "ADXAddinReg: " + Guid.NewGuid().ToString();
            // The path is made absolute here, against this process's current directory, before it
            // is handed to the other domain.
            string assembly = Path.GetFullPath(assemblyfile);
            try
            {
                currentDomain = AppDomain.CurrentDomain;
                // The handler answers each failed assembly lookup in this domain with this tool's
                // own assembly; it stays attached only until the finally block.
                currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

                // Registration runs in a separate domain so the add-in assembly can be unloaded
                // afterwards together with that domain.
                domain = AppDomain.CreateDomain(domainName, evidence);
                if (domain == null)
                    throw new ApplicationException("Unable to create AppDomain for the assembly.");

                // Creates ADXPrimaryOutput from this tool's own file inside the new domain; since
                // it derives from MarshalByRefObject the result here is a proxy, and a failed cast
                // gives null.
                remoteHandler = domain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(ADXPrimaryOutput)).Location, typeof(ADXPrimaryOutput).FullName) as ADXPrimaryOutput;
                if (remoteHandler != null)
                    remoteHandler.RegisterPrimaryOutput(assembly, tlbFullName, (int)opMode);
                else
                    throw new ApplicationException("Unable to create proxy for the ADXPrimaryOutput class.");

            }
            finally
            {
                // The handler is removed and the domain unloaded even when registration throws;
                // the exception still propagates to Main.
                if (currentDomain != null)
                    currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);

                if (domain != null)
                    AppDomain.Unload(domain);
            }
        }

        // AssemblyResolveEventHandler is an event handler
        public static Assembly AssemblyResolveEventHandler(Object sender, ResolveEventArgs args)
        {
            // args.Name is not examined: whatever was requested, the answer is the assembly that
            // contains this class.
            return typeof(AssemblyRegistrationRunner).Assembly;
        }
    }

    // HostRegistrationManager class provides the registration registering/unregistering add-ins in the registry
    internal class HostRegistrationManager
    {
        /// <summary>
        /// {0} is the host key from adxOfficeAppKeys and {1} the ProgID; Excel and MyAddin.Connect
        /// give Software\Microsoft\Office\Excel\AddIns\MyAddin.Connect.
        /// </summary>
        private const string adxAddInRegKey = @"Software\Microsoft\Office\{0}\AddIns\{1}";
        /// <summary>
        /// Used for MapPoint and Visio, whose keys sit directly under Software\Microsoft; Visio and
        /// MyAddin.Connect give Software\Microsoft\Visio\AddIns\MyAddin.Connect.
        /// </summary>
        private const string adxMapPointAndVisioRegKey = @"Software\Microsoft\{0}\AddIns\{1}";
        private const string adxExcelAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Excel\Options";
        private const string adxWordAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Word\Options";

        private MainWindow mainWindow = null;
        /// <summary>
        /// Index 0, FIRSTSTART, is the ADXStartMode value written into the per-user add-in key on
        /// registration.
        /// </summary>
        private readonly string[] adxStartModeNames = new string[] { "FIRSTSTART", "NORMAL", "UNINSTALL" };
        /// <summary>
        /// adxOfficeAppNames, adxOfficeAppKeys and adxOfficeProgIDs each hold 11 entries in the
        /// order of ADXOfficeHostApp's members, with (None) at index 0 for ohaUnknown. IndexOfApp
        /// turns a host flag into that shared index.
        /// </summary>
        private readonly string[] adxOfficeAppNames = new string[] {"(None)", "Excel", "Word", "Outlook",
                                                                       "PowerPoint", "Access", "Microsoft Project",
                                                                       "FrontPage", "Microsoft MapPoint",
                                                                       "Visio", "Microsoft Publisher"};
        private readonly string[] adxOfficeAppKeys = new string[] {"(None)", "Excel", "Word", "Outlook",
                                                                        "PowerPoint", "Access","MS Project",
                                                                        "FrontPage", "MapPoint",
                                                                        "Visio", "Publisher"};
        /// <summary>
        /// IsHostAppInstalled tries these version-independent ProgIDs first and appends a version
        /// number when they are not found.
        /// </summary>
        private readonly string[] adxOfficeProgIDs = new string[]
        {
            "(None)",
            "Excel.Application",
            "Word.Application",
            "Outlook.Application",
            "PowerPoint.Application",
            "Access.Application",
            "MSProject.Application",
            "FrontPage.Application",
            "MapPoint.Application",
            "Visio.Application",
            "Publisher.Application"
        };

        // used for internal calculations only
        [Flags()]
        private enum ADXOfficeHostApp
        {
            /// <summary>
            /// Each host is one bit, so SupportedApps can name any set of hosts; 3 means Excel and
            /// Word. The loops visit the hosts by doubling from 1 up to 512, which is 10 hosts.
            /// </summary>
            ohaUnknown = 0,
            ohaExcel = 1 << 0,
            ohaWord = 1 << 1,
            ohaOutlook = 1 << 2,
            ohaPowerPoint = 1 << 3,
            ohaAccess = 1 << 4,
            ohaProject = 1 << 5,
            ohaFrontPage = 1 << 6,
            ohaMapPoint = 1 << 7,
            ohaVisio = 1 << 8,
            ohaPublisher = 1 << 9
        }

        public HostRegistrationManager()
        {
            // The window's handle is always IntPtr.Zero.
            mainWindow = new MainWindow();
        }

        private string GetErrorNumber(int number)
        {
            // Produces text such as " Error code is 5.", with a leading space so it can be
            // appended to a message.
            return " Error code is " + number.ToString() + ".";
        }

        // performs add-in regsitration/unregistration
        public Exception RegisterPrimaryOutput(string primaryOutput, string opMode)
        {
            // opMode is the command-line string: "1" registers and "2" unregisters; other values
            // still delete existing add-in and smart tag keys and write nothing new.
            Assembly primaryOutputAssembly = null;
            // Only the message of the most recent failure is kept; earlier ones are overwritten,
            // and scanning continues with the next type.
            Exception lastError = null;

            try
            {
                primaryOutputAssembly = Assembly.LoadFrom(primaryOutput);
                if (primaryOutputAssembly != null)
                {
                    object addinObj = null;

                    // load module(s) from the primary output
                    foreach (Module module in primaryOutputAssembly.GetModules())
                    {
                        // load type(s) from the module
                        foreach (Type type in module.GetTypes())
                        {
                            // Only public classes are considered, and only their direct base type
                            // is compared, so a class that inherits one of these bases through an
                            // intermediate class is not matched.
                            if (type.IsPublic && type.IsClass)
                            {
                                try
                                {
                                    // IADXAddinModule stuff
                                    if (Globals.CompareADXStrings(type.BaseType.FullName, "ObroVik.MSO.ADXAddinModule"))
                                    {
                                        // The module is created with its parameterless constructor
                                        // and then read only through reflection, by member name.
                                        addinObj = Activator.CreateInstance(type);
                                        if (addinObj != null)
                                        {
                                            PerformAddinRegistration(addinObj, opMode);
                                        }
                                    }
                                    else if (Globals.CompareADXStrings(type.BaseType.FullName, "ObroVik.RTD.ADXRTDServerModule"))
                                    {
                                    }
                                    // IADXSmartTagAction stuff
                                    else if (Globals.CompareADXStrings(type.BaseType.FullName, "ObroVik.SmartTag.ADXSmartTagActionImpl"))
                                    {
                                        addinObj = Activator.CreateInstance(type);
                                        if (addinObj != null)
                                        {
                                            PerformSmartTagActionRegistration(addinObj, type, opMode);
                                        }
                                    }
                                    // IADXSmartTagRecognizer stuff
                                    else if (Globals.CompareADXStrings(type.BaseType.FullName, "ObroVik.SmartTag.ADXSmartTagRecognizerImpl"))
                                    {
                                        addinObj = Activator.CreateInstance(type);
                                        if (addinObj != null)
                                        {
                                            PerformSmartTagRecognizerRegistration(addinObj, type, opMode);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Only the message is carried on; the original exception type
                                    // and stack trace are lost.
                                    lastError = new Exception(ex.Message);
                                }
                                finally
                                {
                                    if (addinObj != null)
                                    {
                                        // Every created instance is disposed through a member
                                        // named Dispose, even after a failed registration, so each
                                        // matched class must expose a public Dispose method.
                                        addinObj.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, addinObj, null);
                                        addinObj = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when loading, GetModules or GetTypes fails, which ends the whole scan.
                lastError = new Exception(ex.Message);
            }
            finally
            {
                primaryOutputAssembly = null;
            }

            return lastError;
        }

        // returns the index of the host application
        private int IndexOfApp(ADXOfficeHostApp host)
        {
            // With public static binding an enum's GetFields returns its constants without the
            // instance value__ field, and the index of the field named host.ToString() is the
            // array index; ohaWord gives 2, selecting Word and Word.Application. Only single flags
            // are passed, because a combined value has no field of its own.
            FieldInfo[] fi = host.GetType().GetFields(BindingFlags.Public | BindingFlags.Static);
            return Array.IndexOf(fi, host.GetType().GetField(host.ToString(),
                    BindingFlags.Public | BindingFlags.Static));
        }

        // creates registry key specific to add-in meant for a particular host application
        private string GetRegKey(ADXOfficeHostApp host, string pID)
        {
            // MapPoint and Visio use the key format without the Office segment, every other host
            // the Office one. An empty pID yields the AddIns key itself, which callers open as the
            // parent when deleting a ProgID's key.
            int idx = IndexOfApp(host);
            if ((host == ADXOfficeHostApp.ohaMapPoint) || (host == ADXOfficeHostApp.ohaVisio))
                return (string.Format(adxMapPointAndVisioRegKey, adxOfficeAppKeys[idx], pID));
            else
                return (string.Format(adxAddInRegKey, adxOfficeAppKeys[idx], pID));
        }

        // performs hostapp checkup in the registry
        private bool IsHostAppInstalled(ADXOfficeHostApp host)
        {
            // The version-independent ProgID is tried first; the version subkeys under
            // HKCU\Software\Microsoft\Office are read only when that lookup yields null.
            Type type = Com.GetTypeFromProgID(adxOfficeProgIDs[IndexOfApp(host)], false);
            if (type == null)
            {
                int i = 0;
                try
                {
                    using (ADXRegistry reg = ADXRegistry.CurrentUser.OpenKey("Software\\Microsoft\\Office", false))
                    {
                        if (reg.CurrentKey != null)
                        {
                            double maxVer = 0, currVer = 0;
                            string[] keyNames = reg.CurrentKey.GetSubKeyNames();
                            for (i = 0; i < keyNames.Length; i++)
                            {
                                currVer = 0;
                                try
                                {
                                    // Subkey names are parsed with the en-US number format; names
                                    // such as Common throw and count as 0. Subkeys 11.0, 12.0 and
                                    // Common give maxVer 12.
                                    currVer = Convert.ToDouble(keyNames[i], CultureInfo.CreateSpecificCulture("en-US").NumberFormat);
                                }
                                catch { }
                                if (currVer > maxVer)
                                    maxVer = currVer;
                            }
                            if (maxVer != 0)
                                type = Com.GetTypeFromProgID(adxOfficeProgIDs[IndexOfApp(host)] + "." + maxVer.ToString().Replace(",", "."), false);
                        }
                    }
                }
                catch { }
            }
            // A registry or parse failure leaves the result false unless the first lookup already
            // found the type.
            return (type != null);
        }

        // peforms add-in registration/unregistration in the registry
        private bool PerformAddinRegistration(object addin, string opMode)
        {
            bool retValue = false;
            // GetProgID is called by name; Convert.ToString turns a null result into an empty
            // string, and an empty ProgID returns false without touching the registry.
            string pID = Convert.ToString(addin.GetType().InvokeMember("GetProgID", BindingFlags.InvokeMethod, null, addin, null));
            if (pID != string.Empty)
            {
                // RegisterForAllUsers decides whether each step is repeated under
                // HKEY_LOCAL_MACHINE.
                bool registerForAllUsers = Convert.ToBoolean(addin.GetType().InvokeMember("RegisterForAllUsers", BindingFlags.GetProperty, null, addin, null));
                // First pass, in every mode: for each installed host, an existing key for this
                // ProgID is deleted with all its subkeys under HKCU and, for all-user add-ins,
                // under HKLM, so registration starts from no key.
                for (int i = (int)ADXOfficeHostApp.ohaExcel; i <= (int)ADXOfficeHostApp.ohaPublisher; i *= 2)
                {
                    if (IsHostAppInstalled((ADXOfficeHostApp)i))
                    {
                        try
                        {
                            // The key is opened read-only just to see whether it exists; it is
                            // closed before its parent AddIns key is opened writable for
                            // DeleteSubKeyTree.
                            using (ADXRegistry regKey = ADXRegistry.CurrentUser.OpenKey(GetRegKey((ADXOfficeHostApp)i, pID), false))
                            {
                                if (regKey.CurrentKey != null)
                                {
                                    regKey.CurrentKey.Close();
                                    using (ADXRegistry reg = ADXRegistry.CurrentUser.OpenKey(GetRegKey((ADXOfficeHostApp)i, ""), true))
                                    {
                                        if (reg.CurrentKey != null)
                                            reg.CurrentKey.DeleteSubKeyTree(pID);
                                    }
                                }
                            }
                        }
                        catch { }
                        if (registerForAllUsers)
                        {
                            try
                            {
                                using (ADXRegistry regKey = ADXRegistry.LocalMachine.OpenKey(GetRegKey((ADXOfficeHostApp)i, pID), false))
                                {
                                    if (regKey.CurrentKey != null)
                                    {
                                        regKey.CurrentKey.Close();
                                        using (ADXRegistry reg = ADXRegistry.LocalMachine.OpenKey(GetRegKey((ADXOfficeHostApp)i, ""), true))
                                        {
                                            if (reg.CurrentKey != null)
                                                reg.CurrentKey.DeleteSubKeyTree(pID);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                }
                switch (opMode)
                {
                    case "1":
                        {
                            // SupportedApps is a bit mask of ADXOfficeHostApp values; 0 or less
                            // registers nothing, and 5 selects Excel and Outlook.
                            int hostApps = Convert.ToInt32(addin.GetType().InvokeMember("SupportedApps", BindingFlags.GetProperty, null, addin, null));
                            if (hostApps > 0)
                            {
                                string friendlyName = Convert.ToString(addin.GetType().InvokeMember("AddinName", BindingFlags.GetProperty, null, addin, null));
                                string description = Convert.ToString(addin.GetType().InvokeMember("Description", BindingFlags.GetProperty, null, addin, null));
                                // LoadBehavior is an int, so SetValue stores it as a DWORD
                                // unchanged.
                                int loadBehavior = Convert.ToInt32(addin.GetType().InvokeMember("LoadBehavior", BindingFlags.GetProperty, null, addin, null));

                                for (int i = (int)ADXOfficeHostApp.ohaExcel; i <= (int)ADXOfficeHostApp.ohaPublisher; i *= 2)
                                {
                                    // A key is written only for a host that is both in the mask
                                    // and installed; mask 3 with only Word installed writes the
                                    // Word key alone.
                                    if (((hostApps & i) == i) && IsHostAppInstalled((ADXOfficeHostApp)i))
                                    {
                                        try
                                        {
                                            using (ADXRegistry regKey = ADXRegistry.CurrentUser.CreateKey(GetRegKey((ADXOfficeHostApp)i, pID)))
                                            {
                                                if (regKey.CurrentKey != null)
                                                {
                                                    // An empty AddinName falls back to the module's
                                                    // class name. ADXStartMode is written only to this
                                                    // per-user key.
                                                    regKey.CurrentKey.SetValue("FriendlyName", (friendlyName != string.Empty) ? friendlyName : addin.GetType().Name); 
                                                    regKey.CurrentKey.SetValue("Description", description);
                                                    regKey.CurrentKey.SetValue("CommandLineSafe", 0);
                                                    regKey.CurrentKey.SetValue("ADXStartMode", adxStartModeNames[0]);
                                                    regKey.CurrentKey.SetValue("LoadBehavior", loadBehavior);
                                                }
                                            }
                                        }
                                        catch { }

                                        if (registerForAllUsers)
                                        {
                                            try
                                            {
                                                // The HKLM key gets the same values as the HKCU key
                                                // except ADXStartMode.
                                                using (ADXRegistry regKey = ADXRegistry.LocalMachine.CreateKey(GetRegKey((ADXOfficeHostApp)i, pID)))
                                                {
                                                    if (regKey.CurrentKey != null)
                                                    {
                                                        regKey.CurrentKey.SetValue("FriendlyName", (friendlyName != string.Empty) ? friendlyName : addin.GetType().Name); ;
                                                        regKey.CurrentKey.SetValue("Description", description);
                                                        regKey.CurrentKey.SetValue("CommandLineSafe", 0);
                                                        regKey.CurrentKey.SetValue("LoadBehavior", loadBehavior);
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                    case "2":
                        {
                            // Unregistration calls UninstallControls on the module after the keys
                            // were deleted in the first pass.
                            addin.GetType().InvokeMember("UninstallControls", BindingFlags.InvokeMethod, null, addin, null);
                            break;
                        }
                }
                // true only means a ProgID was found; registry failures above are swallowed and do
                // not change it, and RegisterPrimaryOutput does not read the value.
                retValue = true;
            }
            return retValue;
        }

        // registers SMART TAG - ADXSmartTagActionImpl
        private bool PerformSmartTagActionRegistration(object actionObj, Type actionType, string opMode)
        {
            bool useShim = false;
            object smartTagModule;

            #region Smart Tag Actions
            try
            {
                // In every mode the existing Actions entry for this class, named by its GUID in
                // braces form, is deleted first; a missing entry or a missing Actions key is not
                // an error, but an exception while opening or deleting returns false.
                using (ADXRegistry key = ADXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions", true))
                {
                    if (key.CurrentKey != null)
                        key.CurrentKey.DeleteSubKey(actionType.GUID.ToString("B"), false);
                }
            }
            catch
            {
                return false;
            }
            #endregion

            switch (opMode)
            {
                case "1":
                    {
                        useShim = false;
                        // SmartTagModule and UseShim are read by name; a null module leaves
                        // useShim false.
                        smartTagModule = actionObj.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty, null, actionObj, null);
                        if (smartTagModule != null)
                            useShim = Convert.ToBoolean(smartTagModule.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTagModule, null));

                        #region Smart Tag Actions
                        // Without the shim an empty key named after the class GUID is created
                        // under Actions; no values are written into it.
                        if (!useShim)
                        {
                            try
                            {
                                using (ADXRegistry regKey = ADXRegistry.CurrentUser.CreateKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions\" + Globals.ToUpperADXString(actionType.GUID.ToString("B"))))
                                { }
                            }
                            catch
                            {
                                return false;
                            }
                        }
                        #endregion

                        break;
                    }
                // Nothing more is needed for unregistration, since the entry was deleted above.
                case "2":
                    {
                        break;
                    }
            }

            return true;
        }

        // registers SMART TAG - ADXSmartTagRecognizerImpl
        private bool PerformSmartTagRecognizerRegistration(object recognizerObj, Type recognizerType, string opMode)
        {
            bool useShim = false;
            object smartTagModule;

            #region Smart Tag Recognizers
            try
            {
                // Follows the same steps as PerformSmartTagActionRegistration, applied to the
                // Recognizers key: delete the existing entry in every mode, then recreate it on
                // registration.
                using (ADXRegistry key = ADXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers", true))
                {
                    if (key.CurrentKey != null)
                        key.CurrentKey.DeleteSubKey(recognizerType.GUID.ToString("B"), false);
                }
            }
            catch
            {
                return false;
            }
            #endregion

            switch (opMode)
            {
                case "1":
                    {
                        useShim = false;
                        smartTagModule = recognizerObj.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty, null, recognizerObj, null);
                        if (smartTagModule != null)
                            useShim = Convert.ToBoolean(smartTagModule.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTagModule, null));

                        #region Smart Tag Recognizers
                        // As for actions, the key is created empty and only when the module does
                        // not use the shim.
                        if (!useShim)
                        {
                            try
                            {
                                using (ADXRegistry regKey = ADXRegistry.CurrentUser.CreateKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers\" + Globals.ToUpperADXString(recognizerType.GUID.ToString("B"))))
                                { }
                            }
                            catch
                            {
                                return false;
                            }
                        }
                        #endregion

                        break;
                    }
                // The entry was already deleted above, so unregistration ends here.
                case "2":
                    {
                        break;
                    }
            }

            return true;
        }

        // window handle provider with an empty handle
        private class MainWindow : IWin32Window
        {
            public IntPtr Handle
            {
                // Always IntPtr.Zero, so a dialog given this object as owner has no real owner
                // window.
                get { return (IntPtr.Zero); }
            }

            public MainWindow() { }
        }
    }

    // ADXRegistry class keeps the chain of registry keys opened along a path and closes them on disposal
    public class ADXRegistry : IDisposable
    {
        /// <summary>
        /// Every key opened along the current path, from the first child of rootKey down; rootKey
        /// itself is never added, so Free never closes it.
        /// </summary>
        private ArrayList keys = null;
        /// <summary>
        /// The hive or key that paths start from; the wrapper borrows it and does not close it.
        /// </summary>
        private RegistryKey rootKey = null;
        /// <summary>
        /// The last key reached, or null after a failed walk; when it is not null it is also the
        /// last element of keys.
        /// </summary>
        private RegistryKey currentKey = null;

        private ADXRegistry(RegistryKey rootKey)
        {
            this.rootKey = rootKey;
            keys = new ArrayList();
        }

        /// <summary>
        /// Each access returns a new wrapper, so every OpenKey or CreateKey chain made on it is
        /// separate and must be disposed on its own.
        /// </summary>
        public static ADXRegistry ClassesRoot
        {
            get { return new ADXRegistry(Registry.ClassesRoot); }
        }

        public static ADXRegistry CurrentUser
        {
            get { return new ADXRegistry(Registry.CurrentUser); }
        }

        public static ADXRegistry LocalMachine
        {
            get { return new ADXRegistry(Registry.LocalMachine); }
        }

        public static ADXRegistry Users
        {
            get { return new ADXRegistry(Registry.Users); }
        }

        /// <summary>
        /// The finalizer passes false, which releases nothing: keys are closed only through
        /// IDisposable.Dispose, so callers use using or cast to IDisposable.
        /// </summary>
        ~ADXRegistry()
        {
            Dispose(false);
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
                Free();
        }

        // closes all keys opened along the path, the last one first
        private void Free()
        {
            // Reverse order closes each child before the key it was opened from; for
            // CLSID\{…}\ProgID, ProgID is closed first and CLSID last.
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                RegistryKey key = keys[i] as RegistryKey;
                if (key != null)
                {
                    key.Close();
                    key.Dispose();
                }
            }
            keys.Clear();
        }

        public RegistryKey CurrentKey
        {
            get { return currentKey; }
        }

        /// <summary>
        /// The new wrapper borrows rootKey.CurrentKey as its root, so rootKey must not be disposed
        /// while the result is in use.
        /// </summary>
        public static ADXRegistry OpenSubKey(ADXRegistry rootKey, string name, bool writable)
        {
            return new ADXRegistry(rootKey.CurrentKey).OpenKey(name, writable);
        }

        public static ADXRegistry CreateSubKey(ADXRegistry rootKey, string name)
        {
            return new ADXRegistry(rootKey.CurrentKey).CreateKey(name);
        }

        // opens each key of the path in turn
        public ADXRegistry OpenKey(string name, bool writable)
        {
            // Any previous chain is freed first, so one wrapper holds only one path at a time.
            currentKey = null;
            // Each backslash-separated part is opened from the key before it;
            // Software\Microsoft\Office opens and keeps three keys.
            string[] parts = name.Split('\\');
            Free();
            if (parts.Length > 0)
            {
                try
                {
                    currentKey = rootKey;
                    foreach (string part in parts)
                    {
                        // writable applies to every key along the path, not only the last one.
                        currentKey = currentKey.OpenSubKey(part, writable);
                        if (currentKey == null)
                            break;
                        keys.Add(currentKey);
                    }
                }
                catch
                {
                    currentKey = null;
                }
                // On a missing part or an exception the partial chain is closed and CurrentKey
                // stays null, which callers test instead of catching.
                if (currentKey == null)
                    Free();
            }
            // Returning this lets a call chain straight from ClassesRoot, CurrentUser or
            // LocalMachine into a using statement.
            return this;
        }

        // creates (or opens) each key of the path in turn
        public ADXRegistry CreateKey(string name)
        {
            currentKey = null;
            string[] parts = name.Split('\\');
            Free();
            if (parts.Length > 0)
            {
                try
                {
                    currentKey = rootKey;
                    foreach (string part in parts)
                    {
                        // CreateSubKey opens a part that exists and creates one that does not,
                        // each with write access.
                        currentKey = currentKey.CreateSubKey(part);
                        if (currentKey == null)
                            break;
                        keys.Add(currentKey);
                    }
                }
                catch
                {
                    currentKey = null;
                }
                if (currentKey == null)
                    Free();
            }
            return this;
        }
    }

    // introduces entry point of the ADxAddinRegistrationHelper project 
    public class ADXAddinRegistrationHelper
    {
        public ADXAddinRegistrationHelper() { }

        /// <summary>
        /// STAThread puts the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // /regasm takes args[1] as the assembly and args[2] as "1" or "2"; /r registers
                // COM classes and the type library with args[2] as the .tlb path, and any other
                // first argument unregisters them. Too few arguments throw
                // IndexOutOfRangeException, which is printed like any other error.
                if (args[0] == "/regasm")
                {
                    Exception ex = new HostRegistrationManager().RegisterPrimaryOutput(args[1], args[2]);
                    if (ex != null)
                        throw ex;
                }
                else
                    AssemblyRegistrationRunner.Execute(args[1], args[2], (args[0] == "/r") ? Mode.adxRegistration : Mode.adxUnregistration);
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; Main returns void either way.
                Console.WriteLine(ex.Message);
            }
            return;
        }
    }
}
