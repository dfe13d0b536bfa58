/*
 * Implements a Visual Studio wizard entry point. The IDE calls Execute with context and custom
 * parameter arrays, and the wizard-type GUID in the first context slot selects either the
 * new-project path or the add-item path. Before branching, Execute reads the public-assemblies
 * folder and a .NET SDK install root from the registry and passes both strings down to the
 * generators. The add-item path looks up the target project's kind and routes to a per-language
 * method, which adds assembly references late-bound and renders the template selected by the
 * wizard name in the first custom parameter. While generating, IDE UI suppression is switched on
 * and restored afterwards, and the solution is saved on success.
 */
using System;
using System.Collections.Generic;
using EnvDTE;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using Microsoft.Win32;
using System.Globalization;
using ObroVik.RegAddin;

namespace ObroVik.Wizard
{
    [GuidAttribute("3041F2C8-958B-47cb-A4CD-4D40DA494F92")]
    [ProgId("ADXNET.ADXNETWizard")]

    public partial class DorbeTro : IDTWizard, IWin32Window
    {

        #region Variables

        private const int WM_PAINT = 0x000f;

        /// <summary>
        /// DTE automation object stored by Execute. Handle and the per-language methods read
        /// RegistryRoot, MainWindow and Solution through it, so none of them work before Execute
        /// has run.
        /// </summary>
        DTE application = null;
        /// <summary>
        /// Collection that receives new items. It starts as the collection passed in context slot 2
        /// and is swapped for the named project's root ProjectItems when its parent is a different
        /// object.
        /// </summary>
        ProjectItems projectItems = null;

        /// <summary>
        /// Context array and owner window of the last Execute call, stored as received.
        /// </summary>
        object[] activeContext = null;
        IntPtr owner = IntPtr.Zero;

        /// <summary>
        /// Becomes true when the matching custom parameter reads 'WIZARD_UI = TRUE' (slot 2 for new
        /// projects, slot 1 for added items). Execute only ever sets it to true.
        /// </summary>
        bool wizard_UI = false;
        /// <summary>
        /// One of VB, VC, VC#, VJ# or Chrome, taken from custom slot 4 of a new-project call. It
        /// stays empty when no listed value matches or when the slot is not read.
        /// </summary>
        string wizard_Language = "";

        CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

        /// <summary>
        /// Created in Execute from this class's own type, so resources are looked up in its
        /// assembly under the class's full name. It is null until then.
        /// </summary>
        ResourceManager resources = null;

        string obdelixLogFullName = string.Empty;

        #endregion

        #region Win32 Wrappers

        /// <summary>
        /// Strong-name functions exported by mscoree.dll. Buffers they return through a ref IntPtr
        /// are released with StrongNameFreeBuffer.
        /// </summary>
        [DllImport("mscoree.dll", CharSet = CharSet.Auto)]
        public static extern bool StrongNameSignatureGeneration([MarshalAs(UnmanagedType.LPWStr)]string assemblyPath, [MarshalAs(UnmanagedType.LPWStr)]string keyContainer, ref IntPtr pbKeyBlob, int cbKeyBlob, ref IntPtr ppbSignatureBlob, ref int pcbSignatureBlob);

        [DllImport("mscoree.dll", CharSet = CharSet.Auto)]
        public static extern bool StrongNameTokenFromPublicKey(IntPtr pbPublicKeyBlob, int cbPublicKeyBlob, ref IntPtr ppbStrongNameToken, ref int pcbStrongNameToken);

        [DllImport("mscoree.dll", CharSet = CharSet.Auto)]
        public static extern bool StrongNameFreeBuffer(IntPtr pbMemory);

        #endregion

        /// <summary>
        /// Office host display names. Index 0 holds '(None)', so the ten host names occupy indexes
        /// 1 through 10.
        /// </summary>
        readonly string[] obdelixOfficeAppNames =
		{ 
			"(None)"
			, "Excel"
			, "Word"
			, "Outlook"
			, "PowerPoint"
			, "Access"
			, "Microsoft Project"
			, "FrontPage"
			, "Microsoft MapPoint"
			, "Visio"
			, "Microsoft Publisher"
		};

        #region IWin32Window Members

        /// <summary>
        /// Lets the wizard be passed as the owner in MessageBox.Show(this, ...). The handle is the
        /// IDE main window's HWnd, read fresh on each access. It needs application to be set by
        /// Execute first, otherwise the access fails on a null DTE.
        /// </summary>
        public IntPtr Handle
        {
            get { 
                return ((_DTE)application).MainWindow.HWnd; 
            }
        }

        #endregion

        [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        #region IDTWizard Members

        /// <summary>
        /// Called by Visual Studio. Context slot 0 must be the wizard-type GUID string, and every
        /// other slot is read by position with a direct cast, so a wrong type in any slot throws.
        /// retval is assigned only when a generator runs or a name is rejected.
        /// </summary>
        public void Execute(object Application, IntPtr hwndOwner, ref object[] contextParams, ref object[] customParams, ref wizardResult retval)
        {
            application = (DTE)Application;
            activeContext = contextParams;
            owner = hwndOwner;

            string wizardName = (string)contextParams[0];

            // A new ResourceManager is built on every call rather than reused.
            resources = new ResourceManager(this.GetType());

            // Both registry lookups below fall back to empty strings: their exceptions are
            // swallowed, so a missing key or value never stops the wizard.
            string assemblyFolderPath = "";
            string sdkRoot = "";
            try
            {
                // Reads HKLM <RegistryRoot>\AssemblyFolders\PublicAssemblies, the IDE's public
                // assemblies folder registration.
                using (ADXRegistry rk = ADXRegistry.LocalMachine.OpenKey(
                    ((_DTE)application).RegistryRoot + @"\AssemblyFolders\PublicAssemblies",
                    false))
                {
                    if (rk.CurrentKey != null)
                    {
                        // An empty value name selects the key's default value; when that value is
                        // absent, string.Empty is returned.
                        assemblyFolderPath = (string)rk.CurrentKey.GetValue("", string.Empty);
                    }
                }
            }
            catch {}

            try
            {
                using (ADXRegistry rk = ADXRegistry.LocalMachine.OpenKey(
                    @"SOFTWARE\Microsoft\.NETFramework",
                    false))
                {
                    if (rk.CurrentKey != null)
                    {
                        string vsVer = ((_DTE)application).RegistryRoot;
                        // The IDE version is the last three characters of the registry root: a
                        // root ending in '\8.0' yields '8.0'. A root shorter than three characters
                        // makes Remove throw, and the surrounding catch absorbs that.
                        vsVer = vsVer.Remove(0, vsVer.Length - 3);
                        // Version 7.1 prefers the v1.1 SDK value and falls back to the unversioned
                        // one, 8.0 reads only the v2.0 value, and any other version leaves sdkRoot
                        // empty.
                        if (NativeMethods.CompareADXStrings(vsVer, "7.1"))
                        {
                            sdkRoot = (string)rk.CurrentKey.GetValue("sdkInstallRootv1.1", string.Empty);
                            if (sdkRoot == string.Empty)
                            {
                                sdkRoot = (string)rk.CurrentKey.GetValue("sdkInstallRoot", string.Empty);
                            }
                        }
                        else if (NativeMethods.CompareADXStrings(vsVer, "8.0"))
                        {
                            sdkRoot = (string)rk.CurrentKey.GetValue("sdkInstallRootv2.0", string.Empty);
                        }
                    }
                }
            }
            catch { }

            #region ObroVik .NET

                // The comparison ignores case. The first GUID runs the new-project branch, the
                // second the add-item branch, and any other value throws.
                if (string.Compare(wizardName, "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
                {
                    #region New Project
                    // New-project context layout: 1 name, 2 install directory, 3 destination
                    // directory, 4 create-directory flag, 5 template path, 6 clear flag.
                    string projectName = (string)contextParams[1];
                    if (CheckName(projectName))
                    {
                        string productInstallDirectory = (string)contextParams[2];
                        string templateDestDir = (string)contextParams[3];
                        bool createNewDirectory = (bool)contextParams[4];
                        string templatePath = (string)contextParams[5];
                        bool clearTemplatePath = (bool)contextParams[6];

                        // Custom slot 0 holds the wizard name and slot 2 the UI flag, and at least
                        // four entries are required. Slot 4 is optional.
                        if (customParams.Length < 4)
                            throw new Exception("Wrong length of custom parameters.");

                        if (NativeMethods.CompareADXStrings(((string)customParams[2]).Trim(), "WIZARD_UI = TRUE"))
                            wizard_UI = true;

                        // The language line is read only when exactly five custom parameters
                        // arrive. With six or more it is ignored and wizard_Language stays empty.
                        if (customParams.Length == 5)
                        {
                            string l = ((string)customParams[4]).Trim();
                            if (NativeMethods.CompareADXStrings(l, "WIZARD_LANGUAGE = VB"))
                                wizard_Language = "VB";
                            else if (NativeMethods.CompareADXStrings(l, "WIZARD_LANGUAGE = VC"))
                                wizard_Language = "VC";
                            else if (NativeMethods.CompareADXStrings(l, "WIZARD_LANGUAGE = VC#"))
                                wizard_Language = "VC#";
                            else if (NativeMethods.CompareADXStrings(l, "WIZARD_LANGUAGE = VJ#"))
                                wizard_Language = "VJ#";
                            else if (NativeMethods.CompareADXStrings(l, "WIZARD_LANGUAGE = Chrome"))
                                wizard_Language = "Chrome";
                        }

                        // The IDE's SuppressUI value is saved and forced on while the project is
                        // generated, then restored after the save.
                        bool tmpSuppressUI = ((_DTE)application).SuppressUI;
                        ((_DTE)application).SuppressUI = true;

                        // Maps the wizard name to a project type. A name matching none of the
                        // three generates nothing and leaves retval as the caller passed it.
                        string wizType = ((string)customParams[0]).Trim();

                        if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = ADXWIZ"))
                            retval = NewProject(ADXNewProjectType.Addin, projectName, productInstallDirectory, templateDestDir, createNewDirectory, templatePath, clearTemplatePath, customParams, assemblyFolderPath, sdkRoot);
                        else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = ADXRTDWIZ"))
                            retval = NewProject(ADXNewProjectType.RTDServer, projectName, productInstallDirectory, templateDestDir, createNewDirectory, templatePath, clearTemplatePath, customParams, assemblyFolderPath, sdkRoot);
                        else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = ADXSTWIZ"))
                            retval = NewProject(ADXNewProjectType.SmartTags, projectName, productInstallDirectory, templateDestDir, createNewDirectory, templatePath, clearTemplatePath, customParams, assemblyFolderPath, sdkRoot);

                        // Saving happens only when generation reports success, so a failed or
                        // backed-out run leaves the solution unsaved.
                        if (retval == wizardResult.wizardResultSuccess)
                            SaveSolution();

                        ((_DTE)application).SuppressUI = tmpSuppressUI;
                    }
                    else
                    {
                        // An invalid name backs out to the IDE's dialog instead of reporting a
                        // failure.
                        MessageBox.Show("The project name '" + projectName + "' is not valid. You can use letters and digits only.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        retval = wizardResult.wizardResultBackOut;
                    }
                    #endregion
                }
                else if (string.Compare(wizardName, "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}", true) == 0)
                {
                    #region Add Item
                    // Add-item context layout: 1 project name, 2 ProjectItems, 3 location, 4 item
                    // name, 5 install directory, and an optional 6 flag passed on as runSilent.
                    string itemName = (string)contextParams[4];
                    if (CheckName(itemName))
                    {
                        string projName = (string)contextParams[1];
                        projectItems = (ProjectItems)contextParams[2];
                        string itemLoc = (string)contextParams[3];
                        string productInstallDirectory = (string)contextParams[5];

                        // The flag defaults to false when the context array has only six entries.
                        bool useMacro = false;
                        if (contextParams.Length > 6)
                            useMacro = (bool)contextParams[6];

                        // Custom slot 0 holds the item wizard name and slot 1 the UI flag, so two
                        // entries are the minimum.
                        if (customParams.Length < 2)
                            throw new Exception("Wrong length of custom parameters.");

                        if (NativeMethods.CompareADXStrings(((string)customParams[1]).Trim(), "WIZARD_UI = TRUE"))
                            wizard_UI = true;

                        string prjKind = "";
                        // DTE collections are 1-based, hence the loop from 1 to Count. The first
                        // project whose name equals the context name supplies the kind. If none
                        // matches, prjKind stays empty and the switch throws 'Unsupported project
                        // type.'
                        for (int i = 1; i <= ((_DTE)application).Solution.Projects.Count; i++)
                        {
                            if (((_DTE)application).Solution.Projects.Item(i).Name == projName)
                            {
                                prjKind = ((_DTE)application).Solution.Projects.Item(i).Kind;

                                // When the passed collection's parent is not this project object,
                                // the project's own top-level ProjectItems is used instead.
                                if (projectItems.Parent != ((_DTE)application).Solution.Projects.Item(i))
                                    projectItems = ((_DTE)application).Solution.Projects.Item(i).ProjectItems;
                                break;
                            }
                        }

                        // UI suppression is saved, forced on and restored around item generation,
                        // in the same way as for new projects.
                        bool tmpSuppressUI = ((_DTE)application).SuppressUI;
                        ((_DTE)application).SuppressUI = true;

                        // The kind is normalized with ToUpperADXString because every case label is
                        // written in upper case. The C++ route receives no useMacro flag.
                        switch (NativeMethods.ToUpperADXString(prjKind))
                        {
                            //C#
                            case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}":
                                retval = AddItemToCSharpProject(projName, projectItems, itemLoc, itemName, productInstallDirectory, useMacro, customParams, sdkRoot);
                                break;
                            //VB
                            case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}":
                                retval = AddItemToVBProject(projName, projectItems, itemLoc, itemName, productInstallDirectory, useMacro, customParams, sdkRoot);
                                break;
                            //VC++
                            case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}":
                                retval = AddItemToCppProject(projName, projectItems, itemLoc, itemName, productInstallDirectory, customParams, sdkRoot);
                                break;
                            //J#
                            case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}":
                                retval = AddItemToJSharpProject(projName, projectItems, itemLoc, itemName, productInstallDirectory, useMacro, customParams, sdkRoot);
                                break;
                            // Projects of this kind are handed to the Chrome generator.
                            case "{656346D9-4656-40DA-A068-22D5425D4639}":
                                retval = AddItemToChromeProject(projName, projectItems, itemLoc, itemName, productInstallDirectory, useMacro, customParams, sdkRoot);
                                break;
                            default:
                                throw new Exception("Unsupported project type.");
                        }

                        // The solution is saved only after a successful add.
                        if (retval == wizardResult.wizardResultSuccess)
                            SaveSolution();

                        ((_DTE)application).SuppressUI = tmpSuppressUI;
                    }
                    else
                    {
                        MessageBox.Show("The item name '" + itemName + "' is not valid. You can use letters and digits only.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        retval = wizardResult.wizardResultBackOut;
                    }
                    #endregion
                }
                else
                    throw new Exception("Unsupported wizard type.");

            #endregion

        }

        #endregion

        #region Validation Rules

        /// <summary>
        /// Rejects an empty stem, such as '.cs', and any character that is not a letter or digit.
        /// 'AddinModule1.cs' passes, while 'My_Module.cs' and 'a.b.cs' fail on the underscore and
        /// the inner dot. char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private bool CheckName(string itemName)
        {
            // Letters and digits only. An item name keeps its file extension (e.g. "AddinModule1.cs"),
            // so only the part before it is checked.
            string name = System.IO.Path.GetFileNameWithoutExtension(itemName);
            if (name.Length == 0)
                return false;
            foreach (char c in name)
                if (!char.IsLetterOrDigit(c))
                    return false;
            return true;
        }

        #endregion

        #region ItemTemplates

        /// <summary>
        /// Makes sure three references exist, then renders the C# template selected by the custom
        /// wizard name and adds the result to projectItems.
        /// </summary>
        private wizardResult AddItemToCSharpProject(string projectName, ProjectItems projectItems, string newItemLocation,
            string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            // Same last-three-characters version as in Execute. Here it feeds SetGACParameter,
            // IsVCInstalled and the renderer, and a root shorter than three characters throws out
            // of this method.
            string vsVer = ((_DTE)application).RegistryRoot;
            vsVer = vsVer.Remove(0, vsVer.Length - 3);

            // Any failure while setting up references is swallowed, so the item is still generated
            // when references cannot be added.
            try
            {
                // The project's automation object is driven by member name through InvokeMember,
                // which goes through IDispatch on a COM object. A null result from Find means the
                // reference is absent, and only then is Add called, so a repeated run adds no
                // duplicates.
                object prj = projectItems.ContainingProject.Object;
                object refs = prj.GetType().InvokeMember("References", BindingFlags.GetProperty, null, prj, null);
                if (refs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, refs, new object[] { "Extensibility.dll" }) == null)
                {
                    refs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, refs, new object[] { "Extensibility.dll" });
                }
                if (refs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, refs, new object[] { "System.Configuration.Install.dll" }) == null)
                {
                    refs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, refs, new object[] { "System.Configuration.Install.dll" });
                }
                if (refs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, refs, new object[] { "ObroVik.MSO.2005.dll" }) == null)
                {
                    // A newly added MSO reference gets CopyLocal and SpecificVersion set to false.
                    // An existing one is left as found.
                    object objMsoRef = refs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, refs, new object[] { "ObroVik.MSO.2005.dll" });
                    objMsoRef.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, objMsoRef, new object[] { false });
                    objMsoRef.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, objMsoRef, new object[] { false });
                }
            }
            catch {}

            // The wizard name in custom slot 0 selects both the first argument and the name string
            // passed to RenderTemplateCSharp. An unknown name returns wizardResultFailure without
            // adding anything.
            string wizType = ((string)customParams[0]).Trim();
            if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
            {
                // Only the property-page wizard calls SetGACParameter before its item is rendered.
                SetGACParameter(ADXProjectLang.CSharp, projectName, projectItems, vsVer);
                return AddProjectItem(RenderTemplateCSharp(3, "WIZARD_NAME = OLPROPERTYPAGEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = ADDINMODULEWIZ"))
            {
                // The shim question is asked only when IsVCInstalled reports true for this
                // version, in a dialog owned by the IDE window through this. Otherwise addShim
                // stays false.
                bool addShim = false;
                if (IsVCInstalled(vsVer))
                {
                    if (DialogResult.Yes == MessageBox.Show(this, "Would you like to add a new Visual C++ Shim Project?", 
                        "ObroVik .NET Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
                        addShim = true;
                }
                // addShim is the only value that differs from the other branches, which all pass
                // false.
                return AddProjectItem(RenderTemplateCSharp(1, "WIZARD_NAME = ADDINMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, addShim, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(87, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(94, "WIZARD_NAME = EXCELADDINMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(99, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(100, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(107, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(114, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(119, "WIZARD_NAME = XLWORKSHEETMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateCSharp(127, "WIZARD_NAME = WDDOCUMENTMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer, null), projectItems);
            }
            else
                return wizardResult.wizardResultFailure;
        }

        /// <summary>
        /// Follows the C# method step for step, using ADXProjectLang.VB and RenderTemplateVB, which
        /// takes no trailing extra argument. Each wizard name passes a different first argument
        /// than its C# counterpart, for example 4 here against 3 there for the property page.
        /// </summary>
        private wizardResult AddItemToVBProject(string projectName, ProjectItems projectItems, string newItemLocation,
            string newItemName, string productInstallDirectory, bool runSilent, object[] customParams, string sdkRoot)
        {
            string vsVer = ((_DTE)application).RegistryRoot;
            vsVer = vsVer.Remove(0, vsVer.Length - 3);

            // As in the C# method, reference failures are swallowed so that rendering still runs.
            try
            {
                object prj = projectItems.ContainingProject.Object;
                object refs = prj.GetType().InvokeMember("References", BindingFlags.GetProperty, null, prj, null);
                if (refs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, refs, new object[] { "Extensibility.dll" }) == null)
                {
                    refs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, refs, new object[] { "Extensibility.dll" });
                }
                if (refs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, refs, new object[] { "System.Configuration.Install.dll" }) == null)
                {
                    refs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, refs, new object[] { "System.Configuration.Install.dll" });
                }
                if (refs.GetType().InvokeMember("Find", BindingFlags.InvokeMethod, null, refs, new object[] { "ObroVik.MSO.2005.dll" }) == null)
                {
                    object objMsoRef = refs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod, null, refs, new object[] { "ObroVik.MSO.2005.dll" });
                    objMsoRef.GetType().InvokeMember("CopyLocal", BindingFlags.SetProperty, null, objMsoRef, new object[] { false });
                    objMsoRef.GetType().InvokeMember("SpecificVersion", BindingFlags.SetProperty, null, objMsoRef, new object[] { false });
                }
            }
            catch {}

            // Custom slot 0 selects the VB branch. An unrecognized name falls through to
            // wizardResultFailure.
            string wizType = ((string)customParams[0]).Trim();

            if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLPROPERTYPAGEWIZ"))
            {
                // The property-page item again registers its GAC setting before rendering, this
                // time for the VB project language.
                SetGACParameter(ADXProjectLang.VB, projectName, projectItems, vsVer);
                return AddProjectItem(RenderTemplateVB(4, "WIZARD_NAME = OLPROPERTYPAGEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = ADDINMODULEWIZ"))
            {
                bool addShim = false;
                // The shim prompt appears only when Visual C++ is installed for this version, and
                // a 'No' answer renders the module without a shim.
                if (IsVCInstalled(vsVer))
                {
                    if (DialogResult.Yes == MessageBox.Show(this, "Would you like to add a new Visual C++ Shim Project?", 
                        "ObroVik .NET Wizard", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk))
                        addShim = true;
                }
                return AddProjectItem(RenderTemplateVB(2, "WIZARD_NAME = ADDINMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, addShim, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(88, "WIZARD_NAME = ADDINADDITIONALMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = EXCELADDINMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(95, "WIZARD_NAME = EXCELADDINMODULEWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(101, "WIZARD_NAME = OLITEMSEVENTSCLASSWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(102, "WIZARD_NAME = OLFOLDERSEVENTSCLASSWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(108, "WIZARD_NAME = OLITEMEVENTSCLASSWIZ", newItemName,  newItemLocation, 
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(115, "WIZARD_NAME = XLWORKSHEETEVENTSCLASSWIZ", newItemName, newItemLocation,
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = XLWORKSHEETMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(120, "WIZARD_NAME = XLWORKSHEETMODULEWIZ", newItemName, newItemLocation,
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else if (NativeMethods.CompareADXStrings(wizType, "WIZARD_NAME = WDDOCUMENTMODULEWIZ"))
            {
                return AddProjectItem(RenderTemplateVB(128, "WIZARD_NAME = WDDOCUMENTMODULEWIZ", newItemName, newItemLocation,
                    projectName, false, sdkRoot, vsVer), projectItems);
            }
            else
                return wizardResult.wizardResultFailure;
        }
        #endregion
    }
}
