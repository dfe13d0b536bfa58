/*
 * Registers or unregisters the components found in a compiled add-in assembly with Office hosts
 * and with COM. RegisterPrimaryOutput loads the assembly, looks at every public class and picks a
 * handler by the full name of its direct base type. Add-in modules go to PerformAddinRegistration,
 * RTD server modules are COM-registered inline, and smart tag actions and recognizers go to their
 * own methods. Add-in registration writes one key per supported and detected host, under paths
 * built by GetRegKey. It finds hosts through IsHostAppInstalled, and IndexOfApp gives the index
 * into the parallel name arrays. After COM registration, SetFullPathForMscoree rewrites
 * InprocServer32 for the registered classes; the class derives from MarshalByRefObject so a caller
 * can drive it in another AppDomain.
 */
using System;
using System.IO;
using System.Configuration.Install;
using System.Reflection;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using ObroVik.RegAddin;
using ComStandIn;
using RegistrationServices = ComStandIn.RegistrationServices;

namespace ObroVik.Wizard {
    internal class ADXPrimaryOutput : MarshalByRefObject {
        /// <summary>
        /// One bit per Office host, so a set of hosts fits in one int. For example, Excel | Outlook
        /// is 5. The add-in's SupportedApps value is tested against these bits.
        /// </summary>
        [Flags]
        internal enum ADXOfficeHostApp {
            /// <summary>
            /// Zero means no host. It sits at field index 0, which lines up with the "(None)"
            /// entries of the name arrays below.
            /// </summary>
            ohaUnknown = 0,
            ohaExcel = 1,
            ohaWord = 2,
            ohaOutlook = 4,
            ohaPowerPoint = 8,
            ohaAccess = 16,
            ohaProject = 32,
            ohaFrontPage = 64,
            ohaMapPoint = 128,
            ohaVisio = 256,
            ohaPublisher = 512
        }
        /// <summary>
        /// Built by SetHandle from the caller's window handle.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Values for the ADXStartMode registry value. Only index 0, FIRSTSTART, is written below.
        /// </summary>
        private readonly string[] adxStartModeNames = { "FIRSTSTART", "NORMAL", "UNINSTALL" };
        private readonly string[] adxOfficeAppNames = { "(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "Microsoft Project", "FrontPage", "Microsoft MapPoint", "Visio", "Microsoft Publisher" };
        /// <summary>
        /// Host names as they appear in the AddIns registry paths. They are indexed by IndexOfApp,
        /// so the order must match the enum's field order.
        /// </summary>
        private readonly string[] adxOfficeAppKeys = { "(None)", "Excel", "Word", "Outlook", "PowerPoint", "Access", "MS Project", "FrontPage", "MapPoint", "Visio", "Publisher" };
        /// <summary>
        /// COM ProgIDs used to detect each host. The order is the same as the other arrays, with
        /// index 0 for ohaUnknown.
        /// </summary>
        private readonly string[] adxOfficeProgIDs = { "(None)", "Excel.Application", "Word.Application", "Outlook.Application", "PowerPoint.Application", "Access.Application", "MSProject.Application", "FrontPage.Application", "MapPoint.Application", "Visio.Application", "Publisher.Application" };
        /// <summary>
        /// Culture for CompareADXStrings. It stays invariant because nothing in this class
        /// reassigns it.
        /// </summary>
        private CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
        public ADXPrimaryOutput() {
        }
        /// <summary>
        /// The handle arrives as an int because it is passed through the AppDomain proxy from
        /// RegistrationRunner.
        /// </summary>
        public void SetHandle(int handle) {
            this.mainWindow = new MainWindow(handle);
        }
        /// <summary>
        /// Reads the whole file into a buffer sized from the stream length, cast to int. The stream
        /// is closed in finally even when the read throws.
        /// </summary>
        private byte[] LoadFile(string filename) {
            FileStream stream = null;
            byte[] buffer = null;
            try {
                stream = new FileStream(filename, FileMode.Open);
                buffer = new byte[(int)stream.Length];
                stream.Read(buffer, 0, buffer.Length);
            }
            finally {
                if (stream != null) {
                    stream.Close();
                }
            }
            return buffer;
        }
        /// <summary>
        /// For example, 5 gives " Error code is 5.", with a leading space for appending to a
        /// message.
        /// </summary>
        private string GetErrorNumber(int number) {
            return " Error code is " + number.ToString() + ".";
        }
        /// <summary>
        /// Case-insensitive comparison under the invariant culture. For example,
        /// "obrovik.mso.adxaddinmodule" matches the add-in base type name.
        /// </summary>
        private bool CompareADXStrings(string str1, string str2) {
            if (String.Compare(str1, str2, true, this.wizardLocalization) == 0)
                return true;
            return false;
        }
        /// <summary>
        /// Errors are returned, not thrown, and the caller rethrows them. Only the message of a
        /// caught exception is copied into a fresh Exception, so its type, inner exception and
        /// stack trace are dropped. Returns null when every type was handled without error.
        /// </summary>
        public Exception RegisterPrimaryOutput(string primaryOutput, int opMode, string kind, string configurationName, string projectFolder, AppDomain domain) {
            Assembly primaryAsm = null;
            Exception caughtException = null;
            try {
                // LoadFrom loads by path inside the current AppDomain, which the caller sets up as
                // a separate domain.
                primaryAsm = Assembly.LoadFrom(primaryOutput);
                if (primaryAsm != null) {
                    object addinModule = null;
                    // Walks every type of every module. If GetTypes throws, control lands in the
                    // outer catch and the whole scan ends.
                    foreach (Module moduleInAsm in primaryAsm.GetModules()) {
                        foreach (Type typeInModule in moduleInAsm.GetTypes()) {
                            // Only the direct base type is checked. A class that derives from one
                            // of the base types through an intermediate class is not matched.
                            if (typeInModule.IsPublic && typeInModule.IsClass) {
                                // Each matched type is created with its parameterless constructor,
                                // handled, then disposed in finally.
                                try {
                                    // it is the add-in
                                    if (this.CompareADXStrings(typeInModule.BaseType.FullName, "ObroVik.MSO.ADXAddinModule")) {
                                        addinModule = Activator.CreateInstance(typeInModule);
                                        if (addinModule != null) {
                                            this.PerformAddinRegistration(primaryAsm, addinModule, opMode, kind, projectFolder, primaryOutput);
                                        }
                                    }
                                        // it is ADXRTDServerModule
                                    else if (this.CompareADXStrings(typeInModule.BaseType.FullName, "ObroVik.RTD.ADXRTDServerModule")) {
                                        // RTD servers are only COM-registered when the project
                                        // kind equals the fixed GUID. For other kinds this branch
                                        // does nothing.
                                        if (NativeMethods.CompareADXStrings(kind, "{656346D9-4656-40DA-A068-22D5425D4639}")) {
                                            RegistrationServices regService = new RegistrationServices();
                                            // A copy of the output with the same file name under
                                            // the project's Temp folder is unregistered first. Any
                                            // error from that is ignored.
                                            string tempFolder = System.IO.Path.Combine(projectFolder, "Temp");
                                            if (System.IO.Directory.Exists(tempFolder)) {
                                                string tempFileName = System.IO.Path.Combine(tempFolder, System.IO.Path.GetFileName(primaryOutput));
                                                if (System.IO.File.Exists(tempFileName)) {
                                                    try {
                                                        regService.UnregisterAssembly(System.Reflection.Assembly.LoadFrom(tempFileName));
                                                    }
                                                    catch {
                                                    }
                                                }
                                            }
                                            // The else belongs to the inner if, so it throws when
                                            // RegisterAssembly reports no eligible types. In
                                            // unregister mode only the Temp-copy cleanup above
                                            // runs.
                                            if (opMode == (int)ADXMode.ADXRegister)
                                                if (regService.RegisterAssembly(primaryAsm, AssemblyRegistrationFlags.SetCodeBase))
                                                    SetFullPathForMscoree(primaryAsm, regService, string.Empty);
                                                else
                                                    throw new ApplicationException("The assembly " + primaryAsm.FullName + " contains no eligible types.");
                                        }
                                    }
                                        // is Smart Tag Action
                                    else if (this.CompareADXStrings(typeInModule.BaseType.FullName, "ObroVik.SmartTag.ADXSmartTagActionImpl")) {
                                        // The action type, not only the instance, is passed on
                                        // because its GUID names the registry key.
                                        addinModule = Activator.CreateInstance(typeInModule);
                                        if (addinModule != null) {
                                            this.PerformSmartTagActionRegistration(primaryAsm, addinModule, typeInModule, opMode, kind, projectFolder, primaryOutput);
                                        }
                                    }
                                        // is Smart Tag Recognizer
                                    else if (this.CompareADXStrings(typeInModule.BaseType.FullName, "ObroVik.SmartTag.ADXSmartTagRecognizerImpl")) {
                                        // Recognizers get no project kind or folder, because their
                                        // handler does no COM registration.
                                        addinModule = Activator.CreateInstance(typeInModule);
                                        if (addinModule != null) {
                                            this.PerformSmartTagRecognizerRegistration(addinModule, typeInModule, opMode);
                                        }
                                    }
                                }
                                catch (Exception ex) {
                                    // A failure for one type is kept and the scan moves on. A
                                    // later failure overwrites an earlier one, so only the last
                                    // error is returned.
                                    caughtException = new Exception(ex.Message);
                                }
                                finally {
                                    if (addinModule != null) {
                                        // Dispose is invoked by reflection on each created
                                        // instance, whether its registration succeeded or threw.
                                        // An exception here escapes to the outer catch and ends
                                        // the scan.
                                        addinModule.GetType().InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod, null, addinModule, null);
                                        addinModule = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                caughtException = new Exception(ex.Message);
            }
            finally {
                primaryAsm = null;
            }
            return caughtException;
        }
        /// <summary>
        /// For each type RegistrationServices reports as registrable, rewrites the default value of
        /// CLSID\{guid}\InprocServer32. An empty mscoreePath selects the system folder's
        /// mscoree.dll; otherwise mscoree.dll under mscoreePath is used. Errors are swallowed per
        /// type so one bad type does not stop the rest.
        /// </summary>
        private void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService, string mscoreePath) {
            System.Guid typeGUID = System.Guid.Empty;
            string progID;
            Type[] types = regService.GetRegistrableTypesInAssembly(assembly);
            foreach (Type typeToRegister in types) {
                try {
                    typeGUID = typeToRegister.GUID;
                    progID = regService.GetProgIdForType(typeToRegister);
                    // Types without a GUID or ProgID are skipped, since neither registry path can
                    // be built for them.
                    if (typeGUID != System.Guid.Empty && progID != string.Empty) {
                        // Guid.ToString() gives the hyphenated form without braces, so braces are
                        // added to match the CLSID subkey name. This key is opened read-only only
                        // to check what it holds.
                        using (ADXRegistry progIdKey = ADXRegistry.ClassesRoot.OpenKey(@"CLSID\{" + typeGUID.ToString() + @"}\ProgID", false)) {
                            if (progIdKey.CurrentKey != null) {
                                string registeredProgID = (string)progIdKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                // InprocServer32 is touched only when the CLSID's registered
                                // ProgID equals this type's ProgID, ignoring case. A CLSID
                                // registered by something else is left alone.
                                if (CompareADXStrings(registeredProgID, progID)) {
                                    using (ADXRegistry inprocServerKey = ADXRegistry.ClassesRoot.OpenKey(@"CLSID\{" + typeGUID.ToString() + @"}\InprocServer32", true)) {
                                        if (inprocServerKey.CurrentKey != null) {
                                            if (mscoreePath == string.Empty) {
                                                string inprocServer = (string)inprocServerKey.CurrentKey.GetValue(string.Empty, string.Empty);
                                                // An empty value is left as is, and so is one whose
                                                // file name is adxloader.dll in any case. For
                                                // example, a value ending in another folder's
                                                // mscoree.dll becomes the system folder's
                                                // mscoree.dll.
                                                if ((inprocServer != null) && (inprocServer != string.Empty) && (!CompareADXStrings(System.IO.Path.GetFileName(inprocServer), "adxloader.dll")))
                                                    inprocServerKey.CurrentKey.SetValue(string.Empty, System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), "mscoree.dll"));
                                            }
                                            else {
                                                // An explicit folder overrides the value whatever it
                                                // held before.
                                                inprocServerKey.CurrentKey.SetValue(string.Empty, System.IO.Path.Combine(mscoreePath, "mscoree.dll"));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch {
                }
            }
        }
        /// <summary>
        /// Returns the position of the value's field in the list GetFields returns. With fields in
        /// declaration order, ohaOutlook (4) gives 3, which selects "Outlook" and
        /// "Outlook.Application". A combined value has no field of its own, so it gives -1.
        /// </summary>
        private int IndexOfApp(ADXOfficeHostApp host) {
            return Array.IndexOf(host.GetType().GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField), host.GetType().GetField(host.ToString(), BindingFlags.Public | BindingFlags.Static | BindingFlags.GetField));
        }
        /// <summary>
        /// For example, ohaExcel with "My.Addin" gives
        /// Software\Microsoft\Office\Excel\AddIns\My.Addin. An empty pID leaves a trailing
        /// backslash, which names the host's AddIns key itself.
        /// </summary>
        private string GetRegKey(ADXOfficeHostApp host, string pID) {
            int index = this.IndexOfApp(host);
            // MapPoint and Visio keep their AddIns keys directly under Software\Microsoft rather
            // than under Office.
            if (host == ADXOfficeHostApp.ohaMapPoint || host == ADXOfficeHostApp.ohaVisio)
                return string.Format(adxMapPointAndVisioRegKey, adxOfficeAppKeys[index], pID);
            return string.Format(adxAddInRegKey, adxOfficeAppKeys[index], pID);
        }
        /// <summary>
        /// First asks Com.GetTypeFromProgID for the host's plain ProgID. If that yields nothing, it
        /// retries with a version suffix taken from the highest numeric subkey of the per-user
        /// Office key. Registry errors during the fallback count as not installed.
        /// </summary>
        private bool IsHostAppInstalled(ADXOfficeHostApp host) {
            Type hostType = Com.GetTypeFromProgID(this.adxOfficeProgIDs[this.IndexOfApp(host)], false);
            if (hostType == null) {
                try {
                    using (ADXRegistry rk = ADXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office", false)) {
                        if (rk.CurrentKey != null) {
                            double maxVersion = 0;
                            double version = 0;
                            string[] subKeyNames = rk.CurrentKey.GetSubKeyNames();
                            for (int i = 0; i < subKeyNames.Length; i++) {
                                version = 0;
                                try {
                                    // Subkey names that are not numbers, such as "Common", throw
                                    // and stay 0, so they never win. For example, subkeys "5.0",
                                    // "7.0" and "Common" give a maximum of 7.
                                    version = Convert.ToDouble(subKeyNames[i], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                                }
                                catch {
                                }
                                if (version > maxVersion)
                                    maxVersion = version;
                            }
                            // A whole maximum formats without decimals, so 7 builds
                            // "Excel.Application.7". A fraction formatted with a comma by the
                            // current culture has the comma turned into a dot.
                            if (maxVersion != 0)
                                hostType = Com.GetTypeFromProgID(this.adxOfficeProgIDs[this.IndexOfApp(host)] + "." + maxVersion.ToString().Replace(",", "."), false);
                        }
                    }
                }
                catch {
                }
            }
            return (!(hostType == null));
        }
        /// <summary>
        /// Reads ProgID, name, SupportedApps and RegisterForAllUsers from the add-in by reflection.
        /// It then removes old host keys and does COM work for the matched project kind. In
        /// register mode it writes the host keys; in unregister mode it calls UninstallControls. It
        /// throws on a missing ProgID, an empty SupportedApps, or failed COM registration.
        /// </summary>
        private bool PerformAddinRegistration(Assembly primaryAsm, object addin, int opMode, string currentProjectKind, string currentProjectFolder, string primaryOutput) {
            bool Result = false;
            // Convert.ToString turns a null result into an empty string, so a null ProgID also
            // reaches the throw below.
            string Progid = Convert.ToString(addin.GetType().InvokeMember("GetProgID", BindingFlags.InvokeMethod, null, addin, null));
            string AddinName = Convert.ToString(addin.GetType().InvokeMember("AddinName", BindingFlags.GetProperty, null, addin, null));
            if (Progid != string.Empty) {
                bool allUsers = Convert.ToBoolean(addin.GetType().InvokeMember("RegisterForAllUsers", BindingFlags.GetProperty, null, addin, null));
                int supportedApps = Convert.ToInt32(addin.GetType().InvokeMember("SupportedApps", BindingFlags.GetProperty, null, addin, null));
                if (supportedApps == 0) {
                    throw new ApplicationException("The SupportedApps property can't be empty. The '" + AddinName + "' add-in will not be registered/unregistered.");
                }
                RegistrationServices regService = new RegistrationServices();
                // i runs 1, 2, 4 … 512: ten values, one per non-zero host flag. This pass runs in
                // both modes and clears the add-in key from every detected host, not only those in
                // SupportedApps.
                for (int i = 0x1; i < 1024; i *= 2) {
                    if (this.IsHostAppInstalled((ADXOfficeHostApp)i)) {
                        try {
                            using (ADXRegistry rkCU = ADXRegistry.CurrentUser.OpenKey(GetRegKey((ADXOfficeHostApp)i, Progid), false)) {
                                if (rkCU.CurrentKey != null) {
                                    // The read-only open only tests whether the key exists. It is
                                    // closed before the parent AddIns key is reopened writable and
                                    // the ProgID subtree is deleted. Failures are swallowed so one
                                    // host does not stop the rest.
                                    rkCU.CurrentKey.Close();
                                    using (ADXRegistry rkCUHost = ADXRegistry.CurrentUser.OpenKey(GetRegKey((ADXOfficeHostApp)i, ""), true)) {
                                        if (rkCUHost.CurrentKey != null) {
                                            rkCUHost.CurrentKey.DeleteSubKeyTree(Progid);
                                        }
                                    }
                                }
                            }
                        }
                        catch {
                        }
                        // The machine-wide copy is removed only for all-users add-ins, with the
                        // same existence test.
                        if (allUsers) {
                            try {
                                using (ADXRegistry rkLM = ADXRegistry.LocalMachine.OpenKey(GetRegKey((ADXOfficeHostApp)i, Progid), false)) {
                                    if (rkLM.CurrentKey != null) {
                                        rkLM.CurrentKey.Close();
                                        using (ADXRegistry rkLMHost = ADXRegistry.LocalMachine.OpenKey(GetRegKey((ADXOfficeHostApp)i, ""), true)) {
                                            if (rkLMHost.CurrentKey != null) {
                                                rkLMHost.CurrentKey.DeleteSubKeyTree(Progid);
                                            }
                                        }
                                    }
                                }
                            }
                            catch {
                            }
                        }
                    }
                }
                // Unlike the RTD path, an unregister failure here is not caught locally. It ends
                // this method and becomes the returned error.
                if (NativeMethods.CompareADXStrings(currentProjectKind, "{656346D9-4656-40DA-A068-22D5425D4639}")) {
                    string tempFolder = System.IO.Path.Combine(currentProjectFolder, "Temp");
                    if (System.IO.Directory.Exists(tempFolder)) {
                        string tempFileName = System.IO.Path.Combine(tempFolder, System.IO.Path.GetFileName(primaryOutput));
                        if (System.IO.File.Exists(tempFileName)) {
                            regService.UnregisterAssembly(System.Reflection.Assembly.LoadFrom(tempFileName));
                        }
                    }
                }
                // Any opMode other than these two cases does only the cleanup above and still
                // reports success.
                switch (opMode) {
                    case (int)ADXMode.ADXRegister:
                        if (NativeMethods.CompareADXStrings(currentProjectKind, "{656346D9-4656-40DA-A068-22D5425D4639}")) {
                            // COM registration precedes the host keys. If it throws, no host keys
                            // are written, although the old ones were already deleted.
                            if (regService.RegisterAssembly(primaryAsm, AssemblyRegistrationFlags.SetCodeBase))
                                SetFullPathForMscoree(primaryAsm, regService, string.Empty);
                            else
                                throw new ApplicationException("The assembly " + primaryAsm.FullName + " contains no eligible types.");
                        }
                        string description = Convert.ToString(addin.GetType().InvokeMember("Description", BindingFlags.GetProperty, null, addin, null));
                        int loadBehavior = Convert.ToInt32(addin.GetType().InvokeMember("LoadBehavior", BindingFlags.GetProperty, null, addin, null));
                        for (int i = 0x1; i < 1024; i *= 2) {
                            // Keys are written only for hosts that are both in the mask and
                            // detected. For example, a mask of 5 on a machine where only Excel is
                            // detected writes one key.
                            if ((((supportedApps & i) == i) && this.IsHostAppInstalled((ADXOfficeHostApp)i))) {
                                try {
                                    using (ADXRegistry rkCU = ADXRegistry.CurrentUser.CreateKey(GetRegKey((ADXOfficeHostApp)i, Progid))) {
                                        if (rkCU.CurrentKey != null) {
                                            rkCU.CurrentKey.SetValue("FriendlyName", (AddinName != string.Empty) ? AddinName : addin.GetType().Name);
                                            rkCU.CurrentKey.SetValue("Description", description);
                                            rkCU.CurrentKey.SetValue("CommandLineSafe", 0);
                                            // Only the per-user key gets ADXStartMode, set to
                                            // FIRSTSTART. The all-users key below gets the other
                                            // four values but not this one.
                                            rkCU.CurrentKey.SetValue("ADXStartMode", adxStartModeNames[0]);
                                            rkCU.CurrentKey.SetValue("LoadBehavior", loadBehavior);
                                        }
                                    }
                                }
                                catch {
                                }
                                // For all-users add-ins the same values also go under HKLM.
                                // Failures are ignored there, as for the per-user key.
                                if (allUsers) {
                                    try {
                                        using (ADXRegistry rkLM = ADXRegistry.LocalMachine.CreateKey(GetRegKey((ADXOfficeHostApp)i, Progid))) {
                                            if (rkLM.CurrentKey != null) {
                                                rkLM.CurrentKey.SetValue("FriendlyName", (AddinName != string.Empty) ? AddinName : addin.GetType().Name);
                                                rkLM.CurrentKey.SetValue("Description", description);
                                                rkLM.CurrentKey.SetValue("CommandLineSafe", 0);
                                                rkLM.CurrentKey.SetValue("LoadBehavior", loadBehavior);
                                            }
                                        }
                                    }
                                    catch {
                                    }
                                }
                            }
                        }
                        break;

                    case (int)ADXMode.ADXUnregister:
                        // No key removal is needed here, because the first pass already deleted
                        // the add-in keys.
                        addin.GetType().InvokeMember("UninstallControls", System.Reflection.BindingFlags.InvokeMethod, null, addin, null);
                        break;
                }

                // Reached on every normal return, so the method returns true whenever it does not
                // throw.
                Result = true;
            }
            else {
                throw new ApplicationException("The '" + AddinName + "' add-in doesn't have the ProgID.");
            }
            return Result;
        }
        /// <summary>
        /// Deletes the per-user Smart Tag Actions entry for the type's CLSID. In register mode it
        /// then COM-registers the assembly for the matched project kind and recreates the entry
        /// unless the owning module reports UseShim. Returns false when the registry delete or
        /// create fails; COM failures throw instead.
        /// </summary>
        private bool PerformSmartTagActionRegistration(Assembly primaryAsm, object actionObj, Type actionType, int opMode, string currentProjectKind, string currentProjectFolder, string primaryOutput) {
            bool Result = true;
            try {
                using (ADXRegistry rkSmartTagActionsKey = ADXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions", true)) {
                    if (rkSmartTagActionsKey.CurrentKey != null) {
                        // The "B" format gives the braced GUID, and false makes a missing entry a
                        // no-op. Registry key names are case-insensitive, so this also removes a
                        // key created with the uppercased GUID.
                        rkSmartTagActionsKey.CurrentKey.DeleteSubKey(actionType.GUID.ToString("B"), false);
                    }
                }
            }
            catch {
                // An inaccessible Actions key stops the method before any COM work.
                return false;
            }
            RegistrationServices regService = new RegistrationServices();
            if (NativeMethods.CompareADXStrings(currentProjectKind, "{656346D9-4656-40DA-A068-22D5425D4639}")) {
                string tempFolder = System.IO.Path.Combine(currentProjectFolder, "Temp");
                if (System.IO.Directory.Exists(tempFolder)) {
                    string tempFileName = System.IO.Path.Combine(tempFolder, System.IO.Path.GetFileName(primaryOutput));
                    if (System.IO.File.Exists(tempFileName)) {
                        regService.UnregisterAssembly(System.Reflection.Assembly.LoadFrom(tempFileName));
                    }
                }
            }
            switch (opMode) {
                case (int)ADXMode.ADXRegister:
                    if (NativeMethods.CompareADXStrings(currentProjectKind, "{656346D9-4656-40DA-A068-22D5425D4639}")) {
                        if (regService.RegisterAssembly(primaryAsm, AssemblyRegistrationFlags.SetCodeBase))
                            SetFullPathForMscoree(primaryAsm, regService, string.Empty);
                        else
                            throw new ApplicationException("The assembly " + primaryAsm.FullName + " contains no eligible types.");
                    }
                    bool UseShim = false;
                    // If SmartTagModule is null, UseShim stays false and the key is still created.
                    object smartTagModule = actionObj.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty, null, actionObj, null);
                    if (smartTagModule != null) {
                        UseShim = Convert.ToBoolean(smartTagModule.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTagModule, null));
                    }
                    if (!UseShim) {
                        try {
                            // The key is left empty, since its presence alone is what is written.
                            // The using block only ensures the handle is closed.
                            using (ADXRegistry rkSmartTagActions = ADXRegistry.CurrentUser.CreateKey(@"Software\Microsoft\Office\Common\Smart Tag\Actions\" + NativeMethods.ToUpperADXString(actionType.GUID.ToString("B")))) {
                            }
                        }
                        catch {
                            return false;
                        }
                    }
                    break;

                // Nothing more to do on unregister, because the entry was deleted at the top.
                case (int)ADXMode.ADXUnregister:
                    break;
            }
            return Result;
        }
        /// <summary>
        /// Same flow as PerformSmartTagActionRegistration but under Smart Tag\Recognizers. It has
        /// no COM registration or Temp-folder unregister.
        /// </summary>
        private bool PerformSmartTagRecognizerRegistration(object recognizerObj, Type recognizerType, int opMode) {
            bool Result = true;
            try {
                using (ADXRegistry rkSmartTagRecognizersKey = ADXRegistry.CurrentUser.OpenKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers", true)) {
                    if (rkSmartTagRecognizersKey.CurrentKey != null) {
                        rkSmartTagRecognizersKey.CurrentKey.DeleteSubKey(recognizerType.GUID.ToString("B"), false);
                    }
                }
            }
            catch {
                return false;
            }
            // On unregister, the delete above is the whole job.
            switch (opMode) {
                case (int)ADXMode.ADXRegister:
                    bool UseShim = false;
                    object smartTagModule = recognizerObj.GetType().InvokeMember("SmartTagModule", BindingFlags.GetProperty, null, recognizerObj, null);
                    if (smartTagModule != null) {
                        UseShim = Convert.ToBoolean(smartTagModule.GetType().InvokeMember("UseShim", BindingFlags.GetProperty, null, smartTagModule, null));
                    }
                    if (!UseShim) {
                        try {
                            using (ADXRegistry rkSmartTagRecognizer = ADXRegistry.CurrentUser.CreateKey(@"Software\Microsoft\Office\Common\Smart Tag\Recognizers\" + NativeMethods.ToUpperADXString(recognizerType.GUID.ToString("B")))) {
                            }
                        }
                        catch {
                            return false;
                        }
                    }
                    break;

                case (int)ADXMode.ADXUnregister:
                    break;
            }
            return Result;
        }
        /// <summary>
        /// {0} is an adxOfficeAppKeys entry and {1} the add-in ProgID. The second format is the
        /// MapPoint and Visio form used by GetRegKey.
        /// </summary>
        private const string adxAddInRegKey = @"Software\Microsoft\Office\{0}\AddIns\{1}";
        private const string adxMapPointAndVisioRegKey = @"Software\Microsoft\{0}\AddIns\{1}";
        /// <summary>
        /// {0} takes a bare major number. For example, 9 gives
        /// Software\Microsoft\Office\9.0\Excel\Options.
        /// </summary>
        private const string adxExcelAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Excel\Options";
        private const string adxWordAutomationAddInRegKey = @"Software\Microsoft\Office\{0}.0\Word\Options";
        /// <summary>
        /// Presents a raw handle number as an IWin32Window, the owner type Windows Forms dialogs
        /// accept.
        /// </summary>
        private class MainWindow : IWin32Window {
            private int handle;
            public MainWindow(int handle) {
                this.handle = handle;
            }
            public IntPtr Handle {
                get {
                    // Builds a new IntPtr from the stored int on every read.
                    return new IntPtr(this.handle);
                }
            }
        }
    }
}
