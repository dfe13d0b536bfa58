/*
 * Adds Register and Unregister commands to Visual Studio for an add-in project: the command
 * rebuilds the project and any matching C++ shim projects, then runs registration once the build
 * output exists. Exec stores the project, mode and output path in fields and starts a rebuild. The
 * DTE build events DoBeforeBuild and DoAfterBuild read that shared state, prepare the output
 * folder, call RegistrationRunner and step through the shim rebuilds using currentShim. A resource
 * DLL, loaded as a data file in Initialize, supplies icons, bitmaps and strings, including the
 * product text returned through IVsInstalledProduct. Static COM register and unregister functions
 * write or remove the package's registry entries, built from its class attributes.
 */
using System;
using System.ComponentModel.Design;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Xml;

using Microsoft.Win32;

using EnvDTE;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using ObroVik.RegAddin;

namespace ObroVik.Wizard
{
    /// <summary>
    /// This class implements the ObroVik .NET support for the package.
    /// </summary>
    [
    ADXDefaultRegistryRootAttribute("Software\\Microsoft\\VisualStudio\\8.0"),
    ADXRegisterLoadKey("Standard", "2.3", "ObroVik .NET", "Vallarex", 207),
    ADXInstalledProductRegistration(UseInterface = true),
    ADXProvideMenuResource(1000, 1),
    ADXRegisterAutoLoad("F1536EF8-92EC-443C-9ED7-FDADF150DA82"),
    ADXPackageRegistration,

    Guid("5F3E14E2-C83A-47D7-9679-ACD08147E061")
    ]
    public class ADXPackage : VSPackage, IVsInstalledProduct, IWin32Window
    {
        /// <summary>
        /// Both collections are created here because Dispose clears them, and DoBeforeBuild clears
        /// shimList on any build, even one that no command of this package started.
        /// </summary>
        public ADXPackage()
        {
            // Scratch list that the resource-name enumeration callbacks fill; the Get*Names
            // methods clear it, run an enumeration and copy it out.
            this.objectList = new ArrayList();
            // Keys are shim output paths, so shims are rebuilt in path order, not solution order,
            // and a duplicate path keeps only the last project.
            this.shimList = new SortedList();
        }

        public override string ToString()
        {
            return "ObroVik (TM) .NET Package";
        }

        /// <summary>
        /// Initialize joins dllName under relativePath inside rootPath, which is this assembly's
        /// folder, and keeps the result in fullDllName.
        /// </summary>
        string
            fullDllName, rootPath, dllName = "ObroVik.WizardUI.dll";
        /// <summary>
        /// Zero means no resource DLL is loaded. Every resource accessor checks it first and then
        /// returns false, null or an empty string, and Dispose frees a non-zero handle.
        /// </summary>
        IntPtr
            hDllModule = IntPtr.Zero;

        /// <summary>
        /// Integer Win32 resource types, passed as pointer values in the form FindResource and
        /// EnumResourceNames accept for numeric types.
        /// </summary>
        readonly static public IntPtr RT_ICON = new IntPtr(3);
        readonly static public IntPtr RT_GROUP_ICON = new IntPtr(14);
        readonly static public IntPtr RT_BITMAP = new IntPtr(2);
        readonly static public IntPtr RT_STRING = new IntPtr(6);
        /// <summary>
        /// Win32 flag that maps the DLL only so its resources can be read; none of its code is run.
        /// </summary>
        readonly static public UInt32 LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        /// <summary>
        /// Holds the names collected by AddResourceName or AddStringName during a single
        /// enumeration. ToArray hands back a copy, so a later enumeration does not change an array
        /// already returned.
        /// </summary>
        ArrayList objectList;
        /// <summary>
        /// Subfolder of the assembly folder in which Initialize looks for the resource DLL.
        /// </summary>
        string relativePath = @"1033\";

        /// <summary>
        /// Win32 imports for loading the resource DLL and reading its resources. SetLastError lets
        /// a parameterless Win32Exception, as thrown by GetIcon, GetBitmap and GetString, pick up
        /// the failing call's error code.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr
            LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)] string strFileName, IntPtr hFile, uint ulFlags);
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool
            FreeLibrary(IntPtr hModule);
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr
            FindResource(IntPtr hModule, IntPtr pName, IntPtr pType);
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern IntPtr
            LoadResource(IntPtr hModule, IntPtr hResource);
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern uint
            SizeofResource(IntPtr hModule, IntPtr hResource);
        [DllImport("Kernel32.dll")]
        public static extern IntPtr
            LockResource(IntPtr hGlobal);
        [DllImport("Kernel32.dll")]
        public static extern int
            FreeResource(IntPtr hglbResource);
        /// <summary>
        /// Calls enumFunc once for each resource name of type pType, and stops as soon as the
        /// callback returns false. The enumeration runs synchronously, so the delegate created at
        /// the call site lives long enough.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int
            EnumResourceNames(IntPtr hModule, IntPtr pType, EnumResNameProc enumFunc, IntPtr param);
        [DllImport("User32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr
            LoadIcon(IntPtr hInstance, IntPtr pName);
        [DllImport("User32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr
            LoadBitmap(IntPtr hInstance, IntPtr pName);
        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr
            ExtractIcon(IntPtr hInstance, [MarshalAs(UnmanagedType.LPWStr)] string strFileName, uint uiIconIndex);

        /// <summary>
        /// Pending-command state that Exec sets and the build handlers read. An empty primaryOutput
        /// means the main output has nothing pending. DoBeforeBuild captures the folder and
        /// configuration name for RegistrationRunner. currentProjectKind is the project kind GUID
        /// in upper case.
        /// </summary>
        string primaryOutput = string.Empty, currentProjectFolder = string.Empty, currentConfigurationName = string.Empty, currentProjectKind = string.Empty;
        /// <summary>
        /// Register or Unregister while a command chain runs, otherwise Unknown. VSLangRebuild and
        /// VCRebuild read it to decide which build settings to switch on or off.
        /// </summary>
        ADXMode mode;
        /// <summary>
        /// Non-null only between Exec and the next before-build event. DoBeforeBuild treats it as
        /// the signal to prepare outputs and then clears it.
        /// </summary>
        Project currentProject;
        /// <summary>
        /// Obtained once in Initialize and left null when the DTE service is unavailable. Handle,
        /// the rebuild helpers and DoAfterBuild all go through it.
        /// </summary>
        _DTE application;
        /// <summary>
        /// Kept in a field so the build-events source stays referenced for the package's lifetime,
        /// together with the two handlers attached to it.
        /// </summary>
        BuildEvents buildEvents;
        /// <summary>
        /// Comparisons use the invariant culture, so matching project kinds, names and reference
        /// names does not depend on the user's locale.
        /// </summary>
        CultureInfo wizardLocalization = CultureInfo.InvariantCulture;

        /// <summary>
        /// Values are the shim Project objects. Keys are the paths where each shim's output is
        /// expected, and DoBeforeBuild and DoAfterBuild delete and check files at those paths.
        /// </summary>
        SortedList shimList;
        /// <summary>
        /// Zero means no shim chain is running. Otherwise it is the 1-based position of the next
        /// shim to rebuild, and a value one past the count means every shim has been built.
        /// </summary>
        int currentShim = 0;
        /// <summary>
        /// Created in DoBeforeBuild for a command build. It is disposed when the chain finishes or
        /// fails, or when an unrelated build starts.
        /// </summary>
        ProgressForm progress = null;
        /// <summary>
        /// Set just before a command starts its rebuild and cleared by the next before-build event,
        /// so it covers exactly one build.
        /// </summary>
        bool registrationProcessStarted = false;

        /// <summary>
        /// Returns the Windows handle for this Package.
        /// </summary>
        public IntPtr Handle
        {
            // Throws when Initialize could not obtain the DTE object, because application is then
            // null.
            get
            {
                // The main IDE window is used as the owner of message boxes.
                return application.MainWindow.HWnd;
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation

        #region Package Members

        /// <summary>
        /// Package initialization:
        /// obtain the automation object and load the resource library.
        /// </summary>
        protected override void Initialize()
        {
            // The base initialization runs before any service is requested.
            base.Initialize();

            // The OLE service provider is wrapped only long enough to fetch the DTE object.
            // Without it, application stays null, no build handlers are attached, and no
            // registration chain can complete.
            IOleServiceProvider serviceProvider = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            if (serviceProvider != null)
            using (ServiceProvider serviceProvider1 = new ServiceProvider(serviceProvider))
            {
                this.application = serviceProvider1.GetService(typeof(_DTE)) as _DTE;
            }
            if (this.application != null)
            {
                // The two handlers form the second half of every command. Without them, a rebuild
                // started by Exec would finish with no registration.
                this.buildEvents = this.application.Events.BuildEvents;
                this.buildEvents.OnBuildBegin += new _dispBuildEvents_OnBuildBeginEventHandler(DoBeforeBuild);
                this.buildEvents.OnBuildDone += new _dispBuildEvents_OnBuildDoneEventHandler(DoAfterBuild);
            }

            // With the assembly in folder F, the resource DLL is expected at F\1033\ followed by
            // dllName.
            this.rootPath = Path.GetDirectoryName(this.GetType().Assembly.Location);
            this.fullDllName = Path.Combine(Path.Combine(this.rootPath, this.relativePath), this.dllName);
            // When the file is absent, hDllModule stays Zero and the package still loads; only the
            // resource accessors return empty results.
            if (File.Exists(this.fullDllName))
                this.hDllModule = LoadLibraryEx(this.fullDllName, IntPtr.Zero, ADXPackage.LOAD_LIBRARY_AS_DATAFILE);
        }

        /// <summary>
        /// Nothing to reset; the package keeps no user defaults.
        /// </summary>
        protected override void ResetDefaults(uint flags)
        {
        }

        /// <summary>
        /// No tool windows are provided, so any request to create one is refused.
        /// </summary>
        protected override int CreateTool(ref Guid guidPersistenceSlot)
        {
            return NativeMethods.E_NOTIMPL;
        }

        /// <summary>
        /// The handle is zeroed after FreeLibrary, so a second Dispose does not free the module
        /// again. Both lists are cleared before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.hDllModule != IntPtr.Zero)
            {
                FreeLibrary(this.hDllModule);
                this.hDllModule = IntPtr.Zero;
            }
            this.objectList.Clear();
            this.shimList.Clear();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The package never blocks the IDE from closing.
        /// </summary>
        protected override bool QueryClose()
        {
            return true;
        }

        /// <summary>
        /// Builds a sentence to append to a message; for example, 5 gives " Error code is 5.".
        /// </summary>
        private string GetErrorNumber(int number)
        {
            return " " + "Error code is " + number.ToString() + ".";
        }

        #endregion

        /// <summary>
        /// Case-insensitive equality under the invariant culture. Two nulls compare equal, because
        /// String.Compare treats null as equal to null.
        /// </summary>
        private bool CompareADXStrings(string str1, string str2)
        {
            if (String.Compare(str1, str2, true, this.wizardLocalization) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Case-insensitive search that returns the index of str in source, or -1 when it is
        /// absent. An empty str returns 0.
        /// </summary>
        private int IndexOfADXString(string source, string str)
        {
            return this.wizardLocalization.CompareInfo.IndexOf(source, str, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Enabled only when exactly one project is selected and it references one of the three
        /// listed assemblies; visible is false when nothing is selected. Reflection is used because
        /// the project object type is late-bound.
        /// </summary>
        private bool IsEnabled(ref _DTE dteObj, ref bool visible, ref Project project)
        {
            // Stays false unless a listed reference is found. Every failure on the way leaves it
            // false.
            bool enabled = false;
            IOleServiceProvider serviceProvider = this.GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
            if (serviceProvider != null)
            using (ServiceProvider serviceProvider1 = new ServiceProvider(serviceProvider))
            {
                try
                {
                    _DTE application = null;
                    // A failure while fetching DTE is swallowed, so application stays null and the
                    // method returns false.
                    try { application = serviceProvider1.GetService(typeof(_DTE)) as _DTE; }
                    catch { }
                    if (application != null)
                    {
                        // dteObj is set for the caller even when the command ends up disabled.
                        // Exec later reads the solution from it.
                        dteObj = application;
                        Array projects = null;
                        // If the active selection cannot be read, the method returns false and
                        // leaves visible as passed in.
                        try { projects = application.ActiveSolutionProjects as Array; }
                        catch { return enabled; }
                        // With two or more selected projects, visible keeps its incoming value and
                        // enabled stays false.
                        if (projects.Length == 0)
                            visible = false;
                        else if (projects.Length == 1)
                        {
                            visible = true;
                            // project is handed back to the caller whether or not a matching
                            // reference is found.
                            project = projects.GetValue(0) as Project;
                            try
                            {
                                // Get VSProject from project
                                object vsProject = project.Object;
                                // Get References from VSProject
                                object references = vsProject.GetType().InvokeMember("References", BindingFlags.GetProperty, null, vsProject, null);
                                // Get number of Reference objects in collection
                                int count = Convert.ToInt32(references.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, references, null));
                                // The references are read by late binding; an empty collection
                                // skips the loop and leaves the command disabled.
                                if (count > 0)
                                {
                                    string name;
                                    object objReference;
                                    // The references collection is 1-based.
                                    for (int i = 1; i <= count; ++i)
                                    {
                                        try
                                        {
                                            // Item takes a boxed int index. A reference whose
                                            // lookup or Name read throws is skipped, and the loop
                                            // goes on to the next one.
                                            objReference = references.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, references, new object[]{i});
                                            if (objReference != null)
                                            {
                                                name = Convert.ToString(objReference.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, objReference, null));
                                                // Only whole names count, compared without regard to
                                                // case. A reference whose name merely contains one
                                                // of these strings does not enable the command.
                                                if (CompareADXStrings(name, "OBROVIK.MSO.2005") ||
                                                    CompareADXStrings(name, "OBROVIK.RTD.2005") ||
                                                    CompareADXStrings(name, "OBROVIK.SMARTTAG.2005"))
                                                {
                                                    enabled = true;
                                                    break;
                                                }
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                        // Only the local reference is cleared; dteObj still holds the DTE object
                        // for the caller.
                        application = null;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the service lookup itself are reported, and the method still
                    // returns false.
                    NativeMethods.DoError(this, ex);
                }
            }
            return enabled;
        }

        /// <summary>
        /// Reads OutputPath from the first PropertyGroup whose Condition contains the configuration
        /// name. Index must be above 0, so a match at the very start of the condition is not
        /// accepted. Any parse error yields an empty string.
        /// </summary>
        private string GetChromeOutputPath(string fullPath, string configuration)
        {
            // True only while the reader is inside a PropertyGroup whose Condition names the
            // configuration. Each new PropertyGroup start resets it.
            bool validConfiguration = false;
            var reader = new XmlTextReader(fullPath);
            string result = string.Empty;
            try
            {
                // MoveToContent lands on the root element, and Read steps to its first child.
                reader.MoveToContent();
                reader.Read();
                while (!reader.EOF)
                {
                    // Each pass moves one node forward and then skips comments and whitespace to
                    // the next content node, so the loop only ever inspects content nodes.
                    reader.Read();
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Example: Condition " '$(Configuration)|$(Platform)' == 'Debug|AnyCPU' "
                        // with configuration "Debug" finds the name at an index above 0, so the
                        // group is accepted. The match is a substring match, so "Debug" is also
                        // found in a condition naming "DebugFast".
                        if (NativeMethods.CompareADXStrings(reader.Name, "PropertyGroup"))
                        {
                            validConfiguration = false;
                            if (reader.HasAttributes)
                            {
                            	string condition = reader.GetAttribute("Condition");
                                if (NativeMethods.IndexOfADXString(condition, configuration) > 0)
                                    validConfiguration = true;
                            }
                        }
                        else if (validConfiguration)
                        {
                            if (NativeMethods.CompareADXStrings(reader.Name, "OutputPath"))
                            {
                                // An empty OutputPath element is passed over, and scanning
                                // continues for a later OutputPath in the same accepted group.
                                if (!reader.IsEmptyElement)
                                    return reader.ReadElementString();
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Runs on every exit, including the early return of the found path.
                reader.Close();
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the full path of the project's output. A relative OutputPath is resolved against
        /// the project folder; an empty one falls back to the project folder itself. Unknown
        /// project kinds throw.
        /// </summary>
        private string GetPrimaryOutput(Project project, SolutionBuild solutionBuild)
        {
            string result = string.Empty;
            // The kind is upper-cased so the GUID literals below match whatever case the project
            // reports.
            switch (NativeMethods.ToUpperADXString(project.Kind))
            {
                case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}": // Visual C#
                case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}": // Visual Basic
                case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}": // J#
                    Property objProperty = null;
                    string fullPath = string.Empty, fileName = string.Empty;
                    // The project Properties collection is 1-based. FULLPATH supplies the base
                    // folder, and OUTPUTFILENAME the file name of the output.
                    for (int i = 1; i <= project.Properties.Count; ++i)
                    {
                        objProperty = project.Properties.Item(i);
                        if (CompareADXStrings(objProperty.Name, "FULLPATH"))
                            fullPath = (string)objProperty.Value;
                        else if (CompareADXStrings(objProperty.Name, "OUTPUTFILENAME"))
                            fileName = (string)objProperty.Value;
                    }
                    Configuration activeConfiguration = project.ConfigurationManager.ActiveConfiguration;
                    // OutputPath comes from the project's own active configuration, not from the
                    // solution configuration.
                    object relativePath = activeConfiguration.Properties.Item("OutputPath").Value;
                    string str = Convert.ToString(relativePath);
                    // Example: FULLPATH C:\Proj\, OutputPath bin\Debug\ and file name Addin.dll
                    // give C:\Proj\bin\Debug\Addin.dll. A rooted OutputPath such as D:\Out\ gives
                    // D:\Out\Addin.dll.
                    if (str != string.Empty)
                    {
                        if (Path.IsPathRooted(str))
                            result = Path.Combine(str, fileName);
                        else
                        {
                            // GetFullPath folds segments such as ..\ so the stored path is
                            // canonical; for example, C:\Proj\ with ..\out\ becomes C:\out\.
                            result = Path.GetFullPath(Path.Combine(fullPath, str));
                            result = Path.Combine(result, fileName);
                        }
                    }
                    else result = Path.Combine(fullPath, fileName);
                    break;

                case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}": // Visual C++
                    // For C++, the configurations are read by late binding, and the path comes
                    // from the first configuration whose name contains the active solution
                    // configuration name. When none matches, the result stays empty.
                    object vcProject = project.Object;
                    object configurations = vcProject.GetType().InvokeMember("Configurations", System.Reflection.BindingFlags.GetProperty, null, vcProject, null);
                    int configurationCount = Convert.ToInt32(configurations.GetType().InvokeMember("Count", System.Reflection.BindingFlags.GetProperty, null, configurations, null));
                    object vcConfiguration;
                    string name;
                    for (int i = 1; i <= configurationCount; ++i)
                    {
                        vcConfiguration = configurations.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, configurations, new object[]{i});
                        name = Convert.ToString(vcConfiguration.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, vcConfiguration, null));
                        // Substring match, so "Debug" also matches a name such as "Debug|Win32".
                        if (IndexOfADXString(name, solutionBuild.ActiveConfiguration.Name) >= 0)
                        {
                            // PrimaryOutput is taken exactly as the configuration reports it; no
                            // folder joining is done here.
                            result = Convert.ToString(vcConfiguration.GetType().InvokeMember("PrimaryOutput", BindingFlags.GetProperty, null, vcConfiguration, null));
                            break;
                        }
                    }
                    break;

                case "{656346D9-4656-40DA-A068-22D5425D4639}": // C#.CHROME
                    // Saved first so GetChromeOutputPath reads current settings from the project
                    // file on disk.
                    try { project.Save(project.FullName); }
                    catch { }
                    // This kind uses ASSEMBLYNAME instead of an output file name, and its
                    // OutputPath is read from the project file on disk.
                    Property chromeProperty = null;
                    string chromeFullPath = string.Empty, assemblyName = string.Empty;
                    for (int i = 1; i <= project.Properties.Count; ++i)
                    {
                        chromeProperty = project.Properties.Item(i);
                        if (CompareADXStrings(chromeProperty.Name, "FULLPATH"))
                            chromeFullPath = (string)chromeProperty.Value;
                        else if (CompareADXStrings(chromeProperty.Name, "ASSEMBLYNAME"))
                            assemblyName = (string)chromeProperty.Value;
                    }
                    string chromeOutputPath = GetChromeOutputPath(project.FullName, project.ConfigurationManager.ActiveConfiguration.ConfigurationName);
                    // GetFileNameWithoutExtension strips any extension before .dll is added, so an
                    // assembly name of "Addin" or "Addin.dll" both give Addin.dll.
                    if (chromeOutputPath != string.Empty)
                    {
                        if (Path.IsPathRooted(chromeOutputPath))
                            result = Path.Combine(chromeOutputPath, Path.GetFileNameWithoutExtension(assemblyName) + ".dll");
                        else
                        {
                            result = Path.GetFullPath(Path.Combine(chromeFullPath, chromeOutputPath));
                            result = Path.Combine(result, Path.GetFileNameWithoutExtension(assemblyName) + ".dll");
                        }
                    }
                    else result = Path.Combine(chromeFullPath, assemblyName);
                    break;

                default:
                    // Exec calls this method before its try block, so this exception propagates
                    // out of Exec.
                    throw new Exception("Unsupported project type.");
            }

            return result;
        }

        #region Command handling

        /// <summary>
        /// Toggles RegisterForComInterop on every configuration whose name contains the active
        /// solution configuration name, for the active platform only, then rebuilds. The project is
        /// saved first so the build sees the change.
        /// </summary>
        private void VSLangRebuild(Project currentProject, SolutionBuild solutionBuild)
        {
            // Each configuration row is fetched for the active platform, so configurations of
            // other platforms are left untouched.
            Configuration configuration = null;
            for (int iConfig = 1; iConfig <= currentProject.ConfigurationManager.Count; ++iConfig)
            {
                configuration = currentProject.ConfigurationManager.Item(iConfig, currentProject.ConfigurationManager.ActiveConfiguration.PlatformName);
                // Example: with the active solution configuration "Release", the row "Release"
                // matches, and so does any row whose name contains "Release".
                if (IndexOfADXString(configuration.ConfigurationName, solutionBuild.ActiveConfiguration.Name) >= 0)
                {
                    // In any other mode the property is left as it was, but the save and rebuild
                    // below still run.
                    if (this.mode == ADXMode.Register)
                        configuration.Properties.Item("RegisterForComInterop").Value = true;
                    else if (this.mode == ADXMode.Unregister)
                        configuration.Properties.Item("RegisterForComInterop").Value = false;
                }
            }
            // The project is saved before the rebuild so that the RegisterForComInterop change is
            // on disk when the build reads it.
            currentProject.Save(currentProject.FullName);
            // Must be set before the build starts so DoBeforeBuild keeps the pending state.
            this.registrationProcessStarted = true;
            Command objCommand = null;
            // Falls back to a direct project build when the rebuild command is missing or
            // unavailable.
            try { objCommand = this.application.Commands.Item("Build.RebuildSelection", -1); }
            catch { solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false); };

            // When the command lookup threw, objCommand stays null and the catch has already
            // started the project build, so nothing more is done here.
            if (objCommand != null)
            {
                // The rebuild command acts on the IDE selection, which IsEnabled required to be
                // exactly this project. When the command is unavailable, the project is built
                // directly.
                if (objCommand.IsAvailable)
                    this.application.ExecuteCommand("Build.RebuildSelection", "");
                else
                    solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false);
            }
        }

        /// <summary>
        /// Follows the same save, flag and rebuild steps as VSLangRebuild but changes no
        /// configuration property. For this kind, DoBeforeBuild and DoAfterBuild do all the work.
        /// </summary>
        private void ChromeRebuild(Project currentProject, SolutionBuild solutionBuild)
        {
            currentProject.Save(currentProject.FullName);
            this.registrationProcessStarted = true;
            Command objCommand = null;
            try { objCommand = this.application.Commands.Item("Build.RebuildSelection", -1); }
            catch { solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false); }
            if (objCommand != null)
            {
                if (objCommand.IsAvailable)
                    this.application.ExecuteCommand("Build.RebuildSelection", "");
                else
                    solutionBuild.BuildProject(solutionBuild.ActiveConfiguration.Name, currentProject.UniqueName, false);
            }
        }

        /// <summary>
        /// For C++ projects, registration is driven by the post-build event: included when
        /// registering, excluded when unregistering. The pre-link event is always re-included. Only
        /// the first configuration matching the active name is rebuilt.
        /// </summary>
        private void VCRebuild(Project currentProject, SolutionBuild solutionBuild)
        {
            // Tool count and objects of the matched configuration, read by late binding because
            // the C++ project model is used without a typed reference.
            int toolCount = 0;
            object tools = null, toolObject = null;

            object vcProject = currentProject.Object;
            object configurations = vcProject.GetType().InvokeMember("Configurations", BindingFlags.GetProperty, null, vcProject, null);
            int configurationCount = Convert.ToInt32(configurations.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, configurations, null));
            object vcConfiguration;
            string name;
            // The configurations collection is 1-based, like the tools collection inside it.
            for (int i = 1; i <= configurationCount; ++i)
            {
                vcConfiguration = configurations.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, configurations, new object[]{i});
                name = Convert.ToString(vcConfiguration.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, vcConfiguration, null));
                if (IndexOfADXString(name, solutionBuild.ActiveConfiguration.Name) >= 0)
                {
                    tools = vcConfiguration.GetType().InvokeMember("Tools", BindingFlags.GetProperty, null, vcConfiguration, null);
                    toolCount = Convert.ToInt32(tools.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, tools, null));
                    for (int j = 1; j <= toolCount; ++j)
                    {
                        toolObject = tools.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, tools, new object[]{j});
                        // Each tool is checked against the event-tool interfaces, and
                        // ExcludedFromBuild is then set by reflection on the tool object.
                        if (toolObject is IVCPostBuildEventTool)
                        {
                            if (this.mode == ADXMode.Register)
							{
                                toolObject.GetType().InvokeMember("ExcludedFromBuild", BindingFlags.SetProperty, null, toolObject, new object[]{false});
                            }
							else if (this.mode == ADXMode.Unregister)
							{
                                toolObject.GetType().InvokeMember("ExcludedFromBuild", BindingFlags.SetProperty, null, toolObject, new object[]{true});
                            }
                        }
                        else if (toolObject is IVCPreLinkEventTool)
                        {
                            // The pre-link event is switched on in either mode, whatever its
                            // earlier state.
                            toolObject.GetType().InvokeMember("ExcludedFromBuild", BindingFlags.SetProperty, null, toolObject, new object[]{false});
                        }
                    }

                    // The project is saved before the flag is set and before Rebuild, so the
                    // rebuild sees the changed event settings.
                    vcProject.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, vcProject, null);
					// Set immediately before Rebuild, because the rebuild raises the before-build
					// event, which would otherwise treat this build as unrelated and drop the
					// chain state.
					this.registrationProcessStarted = true;
                    // Rebuild is invoked on the configuration object itself rather than through
                    // the IDE rebuild command, so it does not depend on the current selection.
                    // Shim rebuilds rely on this.
                    vcConfiguration.GetType().InvokeMember("Rebuild", BindingFlags.InvokeMethod, null, vcConfiguration, null);
                    break;
                }
            }
        }

        /// <summary>
        /// Shims are C++ projects other than the add-in whose names contain both the add-in project
        /// name and "SHIM", compared case-insensitively. Each is keyed by its output file name
        /// placed in the add-in's output folder.
        /// </summary>
        private void SearchShimProjects(Project currentProject, SolutionBuild solutionBuild, string addinFullPath)
        {
            // Every command starts with an empty list and no shim position, whatever a previous
            // command left behind.
            this.shimList.Clear();
            this.currentShim = 0;
            string fullPath;
            Project project = null;
            // The solution is reached through the SolutionBuild's Parent, and only the items of
            // its Projects collection are scanned.
            Solution solution = solutionBuild.Parent;
            for (int i = 1; i <= solution.Projects.Count; ++i)
            {
                project = solution.Projects.Item(i);
                // Example: with the add-in project "MyAddin", a C++ project "MyAddinShim"
                // qualifies, while "OtherShim" and a C# "MyAddinShim" do not. The self-exclusion
                // compares names exactly, with case.
                if (!project.Name.Equals(currentProject.Name) && NativeMethods.ToUpperADXString(project.Kind) == "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}" &&
                    IndexOfADXString(project.Name, currentProject.Name) >= 0 && IndexOfADXString(project.Name, "SHIM") >= 0)
                {
                    fullPath = GetPrimaryOutput(project, solutionBuild);
                    // Only the shim's file name is kept. For example, shim output
                    // C:\S\Debug\MyAddinShim.dll with add-in output C:\P\bin\MyAddin.dll gives the
                    // key C:\P\bin\MyAddinShim.dll.
                    fullPath = Path.Combine(Path.GetDirectoryName(addinFullPath), Path.GetFileName(fullPath));
                    // The indexer replaces an existing key instead of throwing, as Add would.
                    this.shimList[fullPath] = project;
                }
            }
        }

        /// <summary>
        /// Handler for the DTE before-build event. It fires for every build, so the
        /// registrationProcessStarted flag tells a build started by Register/Unregister apart from
        /// one the user started; a user build clears all pending registration state.
        /// </summary>
        private void DoBeforeBuild(EnvDTE.vsBuildScope scope, EnvDTE.vsBuildAction action)
        {
            if (!this.registrationProcessStarted)
            {
                // A user build drops everything a command left pending, including a progress
                // window that is still open.
                this.currentProject = null;
                this.mode = ADXMode.Unknown;
                this.primaryOutput = string.Empty;
                this.currentShim = 0;
                this.shimList.Clear();
                if (this.progress != null)
                {
                    this.progress.Dispose();
                    this.progress = null;
                }
            }
            // The flag is one-shot: cleared here so the next unrelated build resets state.
            this.registrationProcessStarted = false;
            if (this.currentProject != null)
            {
                // Any failure during setup is caught below, which cancels registration for this
                // build.
                try
                {
                    // The loader is placed beside the add-in output; any stale copy is deleted
                    // first so the current Loader folder copy wins.
                    string targetLoaderPath = Path.GetDirectoryName(this.primaryOutput);
                    // The loader's target is the folder of the add-in output.
                    targetLoaderPath = Path.Combine(targetLoaderPath, "adxloader.dll");
                    if (File.Exists(targetLoaderPath))
                    {
                        try { File.Delete(targetLoaderPath); }
                        catch { }
                    }

                    // Captured at build start for RegistrationRunner, which runs in DoAfterBuild.
                    this.currentConfigurationName = this.currentProject.DTE.Solution.SolutionBuild.ActiveConfiguration.Name;

                    // Switches on the upper-cased kind stored by Exec.
                    switch (this.currentProjectKind)
                    {
                        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}": // Visual C#
                        case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}": // J#
                        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}": // Visual Basic
                            this.currentProjectFolder = Path.GetDirectoryName(this.currentProject.FullName);
                            break;
                        case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}": // Visual C++
                            object vcProject = this.currentProject.Object;
                            // For C++, the folder comes from the project's ProjectDirectory
                            // property, read by late binding, not from the project file path.
                            this.currentProjectFolder = Convert.ToString(vcProject.GetType().InvokeMember("ProjectDirectory", System.Reflection.BindingFlags.GetProperty, null, vcProject, null));
                            break;
                        case "{656346D9-4656-40DA-A068-22D5425D4639}": // C#.CHROME
                            this.currentProjectFolder = Path.GetDirectoryName(this.currentProject.FullName);
                            // For this project kind the old output is deleted so that
                            // DoAfterBuild's existence check only passes when the rebuild actually
                            // produced the assembly.
                            if (File.Exists(this.primaryOutput))
                                File.Delete(this.primaryOutput);
                            break;
                        default:
                            // The throw lands in the catch below, which clears primaryOutput and
                            // the shim list, so DoAfterBuild does nothing for this build.
                            throw new Exception("Unsupported project type.");
                    }
                    // The loader is copied from the project's Loader subfolder only when that file
                    // exists and no copy is left at the target. A failed delete above therefore
                    // keeps the old copy.
                    string loaderPath = Path.Combine(this.currentProjectFolder, @"Loader\adxloader.dll");
                    if (File.Exists(loaderPath) && !File.Exists(targetLoaderPath))
                    {
                        try
                        {
                            // The output folder may not exist yet before the first build, so it is
                            // created before the copy.
                            var directoryPath = Path.GetDirectoryName(targetLoaderPath);
                            if (!Directory.Exists(directoryPath))
                                Directory.CreateDirectory(directoryPath);
                            File.Copy(loaderPath, targetLoaderPath);
                        }
                        catch { }
                    }

                    // Old shim outputs are deleted for the same reason, so the final existence
                    // check in DoAfterBuild reflects this build.
                    for (int i = 0; i < this.shimList.Count; ++i)
                    {
                        // Keys are read in sorted path order. A shim output that does not exist is
                        // simply skipped.
                        if (File.Exists((string)this.shimList.GetKeyList()[i]))
                            File.Delete((string)this.shimList.GetKeyList()[i]);
                    }
                    // The window's existence is what DoAfterBuild checks before advancing
                    // progress.
                    this.progress = new ProgressForm();
                    // Any mode other than Register is labelled as unregistering.
                    this.progress.ProgressLabel.Text = "The '" + this.currentProject.Name + "' project is being " + (this.mode == ADXMode.Register ? "registered" : "unregistered") + "...";
                    this.progress.Show();
                    // One progress step for the main project plus one per shim.
                    this.progress.Progress.Maximum += this.shimList.Count;
                    // One step is filled at build start; DoAfterBuild adds one after the main
                    // output and one for each shim step.
                    this.progress.Progress.Value += 1;
                    this.progress.Update();
                }
                catch (Exception ex)
                {
                    // The setup failure is reported and the chain is cancelled. The finally block
                    // still clears currentProject.
                    this.mode = ADXMode.Unknown;
                    this.primaryOutput = string.Empty;
                    this.currentShim = 0;
                    this.shimList.Clear();
                    // The package is passed as the owner through IWin32Window, so the box is
                    // parented to the IDE main window.
                    MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // Cleared so later builds in the chain skip this setup; a non-zero currentShim
                    // tells DoAfterBuild that shim rebuilds follow.
                    this.currentProject = null;
                    // With two shims, currentShim becomes 1 here; DoAfterBuild then rebuilds shim
                    // 1, then shim 2, then finishes at 3.
                    if (this.shimList.Count > 0)
                        this.currentShim = 1;
                }
            }
        }

        /// <summary>
        /// Handler for the DTE after-build event. It runs registration for the main output, then
        /// rebuilds each shim project in turn; each shim rebuild raises this event again, advancing
        /// currentShim until the list is exhausted.
        /// </summary>
        private void DoAfterBuild(EnvDTE.vsBuildScope scope, EnvDTE.vsBuildAction action)
        {
            // Any failure in registration, the file copies or the final checks ends in the catch
            // below, which ends the chain.
            try
            {
                // Empty when no command is pending or when the main output has already been
                // handled, so shim after-builds go straight to the shim step.
                if (this.primaryOutput != string.Empty)
                {
                    // The output must exist after the build. Otherwise the exception below reports
                    // the missing assembly and ends the chain.
                    if (File.Exists(this.primaryOutput))
                    {
                        try
                        {
                            if (this.progress != null)
                            {
                                this.progress.Progress.Value += 1;
                                this.progress.Update();
                            }
                            // Registration gets the output path, the mode, the kind, the
                            // configuration and folder captured at build start, and the IDE window
                            // handle as an int.
                            RegistrationRunner.Execute(this.primaryOutput, this.mode,
                                this.currentProjectKind, this.currentConfigurationName, this.currentProjectFolder, this.application.MainWindow.HWnd.ToInt32());
                            // Only for the kind handled by ChromeRebuild, every DLL in the output
                            // folder is also copied into a Temp folder under the project.
                            if (NativeMethods.CompareADXStrings(this.currentProjectKind, "{656346D9-4656-40DA-A068-22D5425D4639}"))
                            {
                                string unpackFolder = Path.Combine(this.currentProjectFolder, "Temp");
                                if (!Directory.Exists(unpackFolder))
                                    Directory.CreateDirectory(unpackFolder);
                                // Checked again because CreateDirectory may not have produced the
                                // folder. If it is still missing, the copy is skipped.
                                if (Directory.Exists(unpackFolder))
                                {
                                    string sourceFolder = Path.GetDirectoryName(this.primaryOutput);
                                    // Only top-level .dll files are copied; subfolders are not
                                    // searched.
                                    string[] fileNames = Directory.GetFiles(sourceFolder, "*.dll");
                                    for (int i = 0; i < fileNames.Length; i++)
                                    {
                                        // Copies overwrite existing files, and a file that fails
                                        // to copy is skipped without stopping the rest.
                                        try { File.Copy(fileNames[i], Path.Combine(unpackFolder, Path.GetFileName(fileNames[i])), true); }
                                        catch { }
                                    }
                                }
                            }
                            // The success message is shown here only when no shims follow;
                            // otherwise it waits for the last shim.
                            if (this.currentShim == 0)
                            {
                                if (this.progress != null)
                                {
                                    this.progress.Dispose();
                                    this.progress = null;
                                }
                                // Success is reported here only when no shim is pending.
                                MessageBox.Show(this, "The ADX project " + (this.mode == ADXMode.Register ? "registration" : "unregistration") + " succeeded.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        finally
                        {
                            // Cleared even on failure so later shim builds do not repeat the
                            // registration.
                            this.primaryOutput = string.Empty;
                        }
                    }
                    else throw new Exception("The '" + this.primaryOutput + "' assembly doesn't exist in the output directory.");
                }
                // Trace with two shims: the main after-build has currentShim 1, so it rebuilds
                // shim 1 and moves to 2. The next rebuilds shim 2 and moves to 3. The third finds
                // 3 above the count and finishes.
                if (this.currentShim > 0)
                {
                    if (this.progress != null)
                    {
                        this.progress.Progress.Value += 1;
                        this.progress.Update();
                    }
                    // currentShim is 1-based; when it passes the count, every shim has been built.
                    if (this.currentShim <= this.shimList.Count)
                    {
                        // VCRebuild sets registrationProcessStarted, so the before-build event
                        // keeps this chain's state instead of resetting it.
                        this.VCRebuild((this.shimList.GetValueList()[this.currentShim - 1] as Project), (this.shimList.GetValueList()[this.currentShim - 1] as Project).DTE.Solution.SolutionBuild);
                        this.currentShim++;
                    }
                    else
                    {
                        // Zeroed first so that the finally block resets the mode even if the file
                        // check below throws.
                        this.currentShim = 0;
                        if (this.progress != null)
                        {
                            this.progress.Dispose();
                            this.progress = null;
                        }
                        // Only on register must each shim output exist; on unregister a missing
                        // file is acceptable.
                        if (this.mode == ADXMode.Register && this.shimList.Count > 0)
                        {
                            // All keys are checked, and the first missing shim output is reported
                            // as an error instead of success.
                            for (int i = 0; i < this.shimList.Count; ++i)
                            {
                                if (!File.Exists((string)this.shimList.GetKeyList()[i]))
                                    throw new Exception("The '" + (string)this.shimList.GetKeyList()[i] + "' file doesn't exist in the output directory.");
                            }
                        }
                        // The success message for a chain with shims is shown only after every
                        // shim has built.
                        MessageBox.Show(this, "The ADX project " + (this.mode == ADXMode.Register ? "registration" : "unregistration") + " succeeded.", "ObroVik .NET", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the chain. A zero currentShim lets the finally block reset the
                // mode, and later after-build events do nothing.
                this.currentShim = 0;
                if (this.progress != null)
                {
                    this.progress.Dispose();
                    this.progress = null;
                }
                MessageBox.Show(this, ex.Message, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Mode is kept while shims remain, because VCRebuild reads it to decide on
                // post-build events.
                if (this.currentShim == 0)
                    this.mode = ADXMode.Unknown;
            }
        }

        #endregion

        /// <summary>
        /// Handles commands 256 (Register) and 257 (Unregister). The current project, mode and
        /// output path are stored for the build event handlers that follow the rebuild.
        /// </summary>
        protected override int Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // Recognised commands return S_OK even when they are disabled and do nothing.
            int hr = NativeMethods.S_OK;

            // Validate that the command is ours.
            if (guidCmdGroup == GuidList.guidADXPackageCmdSet)
            {
                bool visible = true;
                _DTE application = null;
                Project project = null;

                switch (cmdID)
                {
                    // Register stores the pending state, looks for shims and starts the rebuild
                    // that the build handlers continue.
                    case 256: // Register
                        {
                            // When IsEnabled is false, no state changes and no build starts.
                            if (this.IsEnabled(ref application, ref visible, ref project))
                            {
                                this.mode = ADXMode.Register;
                                this.currentProject = project;
                                // Stored upper-cased because DoBeforeBuild and DoAfterBuild
                                // compare it against upper-case GUID literals.
                                this.currentProjectKind = NativeMethods.ToUpperADXString(currentProject.Kind);
                                SolutionBuild solutionBuild = application.Solution.SolutionBuild;
                                // Computed before the rebuild so that DoBeforeBuild knows where to
                                // put the loader and which old output to delete.
                                this.primaryOutput = GetPrimaryOutput(project, solutionBuild);
                                try
                                {
                                    // Shims are found before the rebuild so that DoBeforeBuild can
                                    // delete their old outputs and size the progress bar.
                                    SearchShimProjects(this.currentProject, solutionBuild, this.primaryOutput);
                                    switch (this.currentProjectKind)
                                    {
                                        case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}": // J#
                                        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}": // Visual C#
                                        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}": // Visual Basic
                                            VSLangRebuild(this.currentProject, solutionBuild);
                                            break;
                                        case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}": // Visual C++
                                            VCRebuild(this.currentProject, solutionBuild);
                                            break;
                                        case "{656346D9-4656-40DA-A068-22D5425D4639}": // C#.CHROME
                                            ChromeRebuild(this.currentProject, solutionBuild);
                                            break;
                                        // Other kinds start no build. Their stored state waits
                                        // until the next build's before-build event clears it.
                                        default:
                                            break;
                                    }
 								}
                                catch (Exception ex)
                                {
                                    // Errors from the shim search or the rebuild are reported,
                                    // while the state already stored above stays in place.
                                    NativeMethods.DoError(this, ex);
                                }
                                solutionBuild = null;
                            }
                            hr = NativeMethods.S_OK;
                        }
                        break;

                    // Unregister follows the same steps as Register; only the stored mode differs.
                    case 257: // Unregister
                        {
                            if (this.IsEnabled(ref application, ref visible, ref project))
                            {
                                this.mode = ADXMode.Unregister;
                                this.currentProject = project;
                                this.currentProjectKind = NativeMethods.ToUpperADXString(currentProject.Kind);
                                SolutionBuild solutionBuild = application.Solution.SolutionBuild;
                                this.primaryOutput = GetPrimaryOutput(project, solutionBuild);
                                try
                                {
                                    SearchShimProjects(this.currentProject, solutionBuild, this.primaryOutput);
                                    switch (NativeMethods.ToUpperADXString(currentProject.Kind))
                                    {
                                        case "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}": // Visual C#
                                        case "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}": // J#
                                        case "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}": // Visual Basic
                                            VSLangRebuild(this.currentProject, solutionBuild);
                                            break;
                                        case "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}": // Visual C++
                                            VCRebuild(this.currentProject, solutionBuild);
                                            break;
                                        case "{656346D9-4656-40DA-A068-22D5425D4639}": // C#.CHROME
                                            ChromeRebuild(this.currentProject, solutionBuild);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    NativeMethods.DoError(this, ex);
                                }
                                solutionBuild = null;
                            }
                            hr = NativeMethods.S_OK;
                        }
                        break;

                    default:
                        // Command IDs in this package's group other than Register and Unregister
                        // are refused as unsupported.
                        hr = -2147221248; // OLECMDERR_E_NOTSUPPORTED
                        break;
                }
                application = null;
                project = null;
            }
            else
                hr = -2147221244; // OLECMDERR_E_UNKNOWNGROUP
            return hr;
        }

        #region IVsInstalledProduct Members

        /// <summary>
        /// Reports 0 as the splash bitmap ID.
        /// </summary>
        public int IdBmpSplash(out uint pIdBmp)
        {
            pIdBmp = 0;
            return NativeMethods.S_OK;
        }

        public int ProductDetails(out string pbstrProductDetails)
        {
            // Product text comes from the resource DLL by string ID. With no DLL loaded, GetString
            // returns an empty string.
            pbstrProductDetails = GetString("202");
            return NativeMethods.S_OK;
        }

        public int IdIcoLogoForAboutbox(out uint pIdIco)
        {
            // A fixed icon resource ID for the About box.
            pIdIco = 108;
            return NativeMethods.S_OK;
        }

        public int ProductID(out string pbstrPID)
        {
            pbstrPID = GetString("206");
            return NativeMethods.S_OK;
        }

        public int OfficialName(out string pbstrName)
        {
            pbstrName = GetString("201");
            return NativeMethods.S_OK;
        }

        #endregion

        /// <summary>
        /// The name must parse as an integer ID. A non-numeric name makes Convert throw, and the
        /// method returns false.
        /// </summary>
        public bool IsIconExists(string name)
        {
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    // Looks up the group-icon resource, the kind of entry that the icon loader
                    // resolves an ID to.
                    IntPtr hResource = FindResource(this.hDllModule, new IntPtr(Convert.ToInt32(name)), ADXPackage.RT_GROUP_ICON);
                    if (hResource != IntPtr.Zero) return true;
                }
            }
            catch { }
            return false;
        }

        public bool IsBitmapExists(string id)
        {
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    // Same check as IsIconExists, done against the bitmap resource type.
                    IntPtr hResource = FindResource(this.hDllModule, new IntPtr(Convert.ToInt32(id)), ADXPackage.RT_BITMAP);
                    if (hResource != IntPtr.Zero) return true;
                }
            }
            catch { }
            return false;
        }

        public bool IsStringExists(string id)
        {
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    // A string table block holds 16 strings and block IDs start at 1, so string 37
                    // lives in block 37/16+1 = 3 at slot 37%16 = 5.
                    int stringId = Convert.ToInt32(id), slot = stringId % 16;
                    // Example: ID 37 searches for block 3. When the block is missing, the method
                    // returns false.
                    IntPtr hResource = FindResource(this.hDllModule, new IntPtr((stringId / 16) + 1), ADXPackage.RT_STRING);
                    if (hResource != IntPtr.Zero)
                    {
                        // The value returned by LoadResource is used directly as the pointer to
                        // the block data.
                        IntPtr pResource = LoadResource(this.hDllModule, hResource);
                        int charCount;
                        bool Result = false;
                        IntPtr pStr = pResource;
                        // Each slot is a 16-bit character count followed by that many UTF-16
                        // characters; an empty slot is just a zero count, so the walk must step
                        // over every earlier slot to reach the wanted one.
                        for (int i = 0; i < 16; ++i)
                        {
                            // The count is a signed 16-bit read, so only counts above zero are
                            // treated as a present string.
                            if (Marshal.ReadInt16(pStr) > 0)
                            {
                                charCount = Marshal.ReadInt16(pStr);
                                if (i == slot)
                                {
                                    Result = true;
                                    break;
                                }
                                // Skip this slot: count * 2 bytes of text plus the 2-byte length
                                // prefix, e.g. a 10-character string advances 22 bytes.
                                pStr = new IntPtr(pStr.ToInt32() + charCount * 2 + 2);
                            }
                            else pStr = new IntPtr(pStr.ToInt32() + 2);
                        }
                        // The resource is released before the result is returned, whether or not
                        // the slot was found.
                        FreeResource(pResource);
                        return Result;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns null when no module is loaded or the enumeration fails. Otherwise it returns the
        /// names in the order the enumeration supplied them.
        /// </summary>
        public Array GetIconNames()
        {
            try
            {
                this.objectList.Clear();
                if (this.hDllModule != IntPtr.Zero)
                {
                    // AddResourceName adds one entry for each group-icon name.
                    EnumResourceNames(this.hDllModule, ADXPackage.RT_GROUP_ICON, new EnumResNameProc(this.AddResourceName), IntPtr.Zero);
                    return this.objectList.ToArray();
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
            return null;
        }

        public Array GetBitmapNames()
        {
            try
            {
                this.objectList.Clear();
                if (this.hDllModule != IntPtr.Zero)
                {
                    // Same flow as GetIconNames, enumerated over bitmap resources.
                    EnumResourceNames(this.hDllModule, ADXPackage.RT_BITMAP, new EnumResNameProc(this.AddResourceName), IntPtr.Zero);
                    return this.objectList.ToArray();
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
            return null;
        }

        public Array GetStringNames()
        {
            try
            {
                this.objectList.Clear();
                if (this.hDllModule != IntPtr.Zero)
                {
                    // Here the callback expands each string block into the IDs of its non-empty
                    // strings, rather than adding the block ID.
                    EnumResourceNames(this.hDllModule, ADXPackage.RT_STRING, new EnumResNameProc(this.AddStringName), IntPtr.Zero);
                    return this.objectList.ToArray();
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
            return null;
        }

        /// <summary>
        /// The id must be an integer resource ID. A zero handle becomes a Win32Exception with the
        /// last error, which is reported, and null is returned.
        /// </summary>
        public System.Drawing.Icon GetIcon(string id)
        {
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    IntPtr hIcon = LoadIcon(this.hDllModule, new IntPtr(Convert.ToInt32(id)));
                    if (hIcon == IntPtr.Zero) throw new Win32Exception();
                    return Icon.FromHandle(hIcon);
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
            return null;
        }

        /// <summary>
        /// Same flow as GetIcon for bitmaps; Bitmap.FromHbitmap turns the GDI handle into a managed
        /// Bitmap.
        /// </summary>
        public System.Drawing.Bitmap GetBitmap(string id)
        {
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    IntPtr hBitmap = LoadBitmap(this.hDllModule, new IntPtr(Convert.ToInt32(id)));
                    if (hBitmap == IntPtr.Zero) throw new Win32Exception();
                    return Bitmap.FromHbitmap(hBitmap);
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
            return null;
        }

        public string GetString(string id)
        {
            string Result = string.Empty;
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    // Same block/slot split as IsStringExists: ID 201 maps to block 13, slot 9.
                    int stringId = Convert.ToInt32(id), slot = stringId % 16;
                    // A missing block raises a Win32Exception, which is reported, and an empty
                    // string is returned.
                    IntPtr hResource = FindResource(this.hDllModule, new IntPtr((stringId / 16) + 1), ADXPackage.RT_STRING);
                    if (hResource != IntPtr.Zero)
                    {
                        IntPtr pResource = LoadResource(this.hDllModule, hResource);
                        int charCount;
                        IntPtr pStr = pResource;
                        for (int i = 0; i < 16; ++i)
                        {
                            if (Marshal.ReadInt16(pStr) > 0)
                            {
                                charCount = Marshal.ReadInt16(pStr);
                                // Step past the length prefix so pStr points at the first
                                // character of this slot.
                                pStr = new IntPtr(pStr.ToInt32() + 2);
                                if (i == slot)
                                {
                                    // The count is in characters, so the byte buffer is twice as
                                    // long; resource strings carry no terminator, so the whole
                                    // buffer is the string.
                                    byte[] buff = new byte[charCount * 2];
                                    Marshal.Copy(pStr, buff, 0, buff.Length);
                                    Result = Encoding.Unicode.GetString(buff, 0, buff.Length);
                                    break;
                                }
                                // The length prefix was already passed above, so only this slot's
                                // characters are skipped.
                                pStr = new IntPtr(pStr.ToInt32() + charCount * 2);
                            }
                            else pStr = new IntPtr(pStr.ToInt32() + 2);
                        }
                        FreeResource(pResource);
                        // An empty slot leaves Result empty. The string is also empty when the
                        // slot is beyond the populated ones.
                        return Result;
                    }
                    else throw new Win32Exception();
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Callback for EnumResourceNames; returning true keeps the enumeration going. Each name is
        /// stored as the pointer's numeric text, which matches integer IDs.
        /// </summary>
        bool AddResourceName(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param)
        {
            // For integer IDs the pointer value is the ID itself, so its text is an ID that
            // GetIcon or GetBitmap can read back.
            this.objectList.Add(pName.ToString());
            return true;
        }

        /// <summary>
        /// Callback for string-table blocks: pName is the block ID, and every non-empty slot in it
        /// is added as its own string ID.
        /// </summary>
        bool AddStringName(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param)
        {
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    // pName is the block ID that the enumeration passed in, and it is used to look
                    // up that block.
                    IntPtr hResource = FindResource(this.hDllModule, pName, ADXPackage.RT_STRING);
                    if (hResource != IntPtr.Zero)
                    {
                        IntPtr pResource = LoadResource(this.hDllModule, hResource);
                        int charCount;
                        IntPtr pStr = pResource;
                        for (int i = 0; i < 16; ++i)
                        {
                            if (Marshal.ReadInt16(pStr) > 0)
                            {
                                charCount = Marshal.ReadInt16(pStr);
                                // Rebuild the string ID from block and slot: block 3, slot 5 gives
                                // (3 - 1) * 16 + 5 = 37. Only non-empty slots are listed.
                                this.objectList.Add(((pName.ToInt32() - 1) * 16 + i).ToString());
                                pStr = new IntPtr(pStr.ToInt32() + charCount * 2 + 2);
                            }
                            else pStr = new IntPtr(pStr.ToInt32() + 2);
                        }
                        FreeResource(pResource);
                        // Returns true so the enumeration moves on to the next block.
                        return true;
                    }
                }
            }
            catch { }
            // Returns false when the module is missing or reading fails, which stops the
            // enumeration early.
            return false;
        }

        /// <summary>
        /// Returns the raw bitmap handle. On failure the error is reported and Zero is returned.
        /// </summary>
        private IntPtr GetHBitmap(string id)
        {
            try
            {
                if (this.hDllModule != IntPtr.Zero)
                {
                    IntPtr hBitmap = LoadBitmap(this.hDllModule, new IntPtr(Convert.ToInt32(id)));
                    if (hBitmap == IntPtr.Zero) throw new Win32Exception();
                    return hBitmap;
                }
            }
            catch (Exception ex)
            {
                NativeMethods.DoError(this, ex);
            }
            return IntPtr.Zero;
        }

        #region Registration members

        /// <summary>
        /// Called during COM registration. Writes registry entries only when all six attributes are
        /// present on the type; otherwise nothing is written.
        /// </summary>
        [ComRegisterFunction]
        public static void PackageRegister(Type t)
        {
            string root = string.Empty;
            ADXRegisterLoadKeyAttribute loadKey = null;
            ADXProvideMenuResourceAttribute menuProvider = null;
            ADXPackageRegistrationAttribute package = null;
            ADXRegisterAutoLoadAttribute autoLoadKey = null;
            ADXInstalledProductRegistrationAttribute installedProduct = null;

            // GetCustomAttributes(true) also returns inherited attributes. When one attribute type
            // appears twice, the last one read wins.
            foreach (object attr in t.GetCustomAttributes(true))
            {
                if (attr is ADXInstalledProductRegistrationAttribute)
                    installedProduct = attr as ADXInstalledProductRegistrationAttribute;
                else if (attr is ADXRegisterLoadKeyAttribute)
                    loadKey = attr as ADXRegisterLoadKeyAttribute;
                else if (attr is ADXDefaultRegistryRootAttribute)
                    root = (attr as ADXDefaultRegistryRootAttribute).Root;
                else if (attr is ADXPackageRegistrationAttribute)
                    package = attr as ADXPackageRegistrationAttribute;
                else if (attr is ADXProvideMenuResourceAttribute)
                    menuProvider = attr as ADXProvideMenuResourceAttribute;
                else if (attr is ADXRegisterAutoLoadAttribute)
                    autoLoadKey = attr as ADXRegisterAutoLoadAttribute;
            }

			// An empty Root counts as missing, just like a null attribute.
			if (root != string.Empty && package != null && installedProduct != null && loadKey != null &&
                menuProvider != null && autoLoadKey != null)
            {
                // Opens, creating it if needed, the registry root named by the attribute, under
                // the local machine hive.
                RegHive hive = new RegHive(root);
                // Registration paths are written as a code base, so the entries point at the
                // assembly's file location.
                RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
                // The context computes its path properties from this type.
                context.SetType(t, "ObroVik .NET");
                package.Register(context);
                // All five attributes write through the same context, in this fixed order.
                installedProduct.Register(context);
                loadKey.Register(context);
                menuProvider.Register(context);
                autoLoadKey.Register(context);
                // The root key is closed only after every attribute has finished.
                hive.Close();
            }
        }

        /// <summary>
        /// Mirrors PackageRegister and likewise does nothing unless all six attributes are present.
        /// </summary>
        [ComUnregisterFunction]
        public static void PackageUnregister(Type t)
        {
            string root = string.Empty;
            ADXRegisterLoadKeyAttribute loadKey = null;
            ADXProvideMenuResourceAttribute menuProvider = null;
            ADXPackageRegistrationAttribute package = null;
            ADXRegisterAutoLoadAttribute autoLoadKey = null;
            ADXInstalledProductRegistrationAttribute installedProduct = null;

            foreach (object attr in t.GetCustomAttributes(true))
            {
                if (attr is ADXInstalledProductRegistrationAttribute)
                    installedProduct = attr as ADXInstalledProductRegistrationAttribute;
                else if (attr is ADXRegisterLoadKeyAttribute)
                    loadKey = attr as ADXRegisterLoadKeyAttribute;
                else if (attr is ADXDefaultRegistryRootAttribute)
                    root = (attr as ADXDefaultRegistryRootAttribute).Root;
                else if (attr is ADXPackageRegistrationAttribute)
                    package = attr as ADXPackageRegistrationAttribute;
                else if (attr is ADXProvideMenuResourceAttribute)
                    menuProvider = attr as ADXProvideMenuResourceAttribute;
                else if (attr is ADXRegisterAutoLoadAttribute)
                    autoLoadKey = attr as ADXRegisterAutoLoadAttribute;
            }

			if (root != string.Empty && package != null && installedProduct != null && loadKey != null &&
                menuProvider != null && autoLoadKey != null)
            {
                // Uses the same root and context setup as PackageRegister, so removal targets the
                // keys that registration wrote.
                RegHive hive = new RegHive(root);
                RegPkgContext context = new RegPkgContext(hive, RegistrationMethod.CodeBase);
                context.SetType(t, "ObroVik .NET");
                package.Unregister(context);
                installedProduct.Unregister(context);
                loadKey.Unregister(context);
                menuProvider.Unregister(context);
                autoLoadKey.Unregister(context);
                // Closes the root key that was created or opened for removal.
                hive.Close();
            }
        }

        /// <summary>
        /// Signature of the Win32 resource enumeration callback; returning false stops the
        /// enumeration.
        /// </summary>
        public delegate bool EnumResNameProc(IntPtr hModule, IntPtr pType, IntPtr pName, IntPtr param);

        /// <summary>
        /// Registry root that RegPkgContext forwards its key operations to. RegHive is the only
        /// implementation here.
        /// </summary>
        private abstract class Hive
        {
            public abstract string Root { get; }
            public abstract bool UseMsi { get; }

            /// <summary>
            /// Returns a key wrapper through which attributes write values and subkeys.
            /// </summary>
            public abstract ADXVSPackageRegistrationAttribute.Key CreateKey(string name);
            public abstract void RemoveKey(string name);
            public abstract void RemoveValue(string name, string valuename);
        }

        private sealed class RegHive : Hive
        {
            ADXRegistry root;
            string regRoot;

            /// <summary>
            /// Creating the root key here means even an unregister makes sure the root key exists.
            /// </summary>
            public RegHive(string regRoot)
            {
                this.regRoot = regRoot;
                this.root = ADXRegistry.LocalMachine.CreateKey(regRoot);
            }

            public override string Root
            {
                get { return this.regRoot; }
            }

            public override bool UseMsi
            {
                get { return false; }
            }

            /// <summary>
            /// Closes only the root key. Keys returned by CreateKey are closed separately.
            /// </summary>
            public void Close()
            {
                this.root.CurrentKey.Close();
            }

            /// <summary>
            /// Each key that is created gets its own RegKey wrapper.
            /// </summary>
            public override ADXVSPackageRegistrationAttribute.Key CreateKey(string name)
            {
                return new RegKey(ADXRegistry.CreateSubKey(this.root, name));
            }

            /// <summary>
            /// The subkey handle is closed before the tree is deleted, and nothing is deleted when
            /// the key is absent.
            /// </summary>
            public override void RemoveKey(string name)
            {
                // The key is opened read-only just to test that it exists; the delete is done
                // through the root key.
                using (ADXRegistry key = ADXRegistry.OpenSubKey(this.root, name, false))
                {
                    if (key.CurrentKey != null)
                    {
                        key.CurrentKey.Close();
                        this.root.CurrentKey.DeleteSubKeyTree(name);
                    }
                }
            }

            public override void RemoveValue(string name, string valuename)
            {
                // Opened writable so the value can be deleted. An absent key is left alone.
                using (ADXRegistry key = ADXRegistry.OpenSubKey(this.root, name, true))
                {
                    if (key.CurrentKey != null)
                    {
                        key.CurrentKey.DeleteValue(valuename, false);
                    }
                }
            }
        }

        /// <summary>
        /// Key wrapper handed to the registration attributes, writing straight into the registry
        /// key it wraps.
        /// </summary>
        private sealed class RegKey : ADXVSPackageRegistrationAttribute.Key
        {
            ADXRegistry key;

            internal RegKey(ADXRegistry key)
            {
                this.key = key;
            }

            /// <summary>
            /// Closes the wrapped key. The wrapper is then not used again.
            /// </summary>
            public override void Close()
            {
                this.key.CurrentKey.Close();
            }

            /// <summary>
            /// Subkeys are wrapped in the same way, so attributes can nest keys freely.
            /// </summary>
            public override ADXVSPackageRegistrationAttribute.Key CreateSubkey(string name)
            {
                return new RegKey(ADXRegistry.CreateSubKey(this.key, name));
            }

            public override void SetValue(string valueName, object value)
            {
                // A short is widened to int before being written to the registry.
                if (value is short)
                {
                    // RegistryKey.SetValue stores an int as a DWORD, whereas a short would
                    // otherwise be stored as text.
                    value = (int)(short)value;
                }
                this.key.CurrentKey.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// Registration context passed to the attributes. It supplies paths derived from the
        /// component type and forwards key operations to the hive.
        /// </summary>
        private sealed class RegPkgContext : ADXVSPackageRegistrationAttribute.ADXRegistrationContext
        {
            Hive hive;
            Type componentType;
            RegistrationMethod registrationMethod;
            /// <summary>
            /// An empty string marks a path that has not been computed yet; the property getters
            /// fill these on first use.
            /// </summary>
            string componentPath = string.Empty;
            string inprocServerPath = string.Empty;
            string codeBase = string.Empty;
            string componentShortName = string.Empty;
            TextWriter log;

            internal RegPkgContext(Hive hive, RegistrationMethod registrationMethod)
            {
                this.hive = hive;
                this.registrationMethod = registrationMethod;
            }

            public override string ComponentPath
            {
                get
                {
                    // Computed once from the assembly CodeBase URI, turned into a local directory
                    // path.
                    if (this.componentPath == string.Empty && this.componentType != null)
                    {
                        string path = this.componentType.Assembly.CodeBase;
                        path = new Uri(path).LocalPath;
                        path = Path.GetDirectoryName(path);
                        this.componentPath = EscapePath(path);
                    }
                    return this.componentPath;
                }
            }

            public override Type ComponentType
            {
                get { return this.componentType; }
            }

            public override string InprocServerPath
            {
                get
                {
                    if (this.inprocServerPath == string.Empty)
                    {
                        // Resolves to mscoree.dll in the system folder, for example
                        // C:\Windows\system32\mscoree.dll, computed once.
                        this.inprocServerPath = EscapePath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"));
                    }
                    return this.inprocServerPath;
                }
            }

            public override string CodeBase
            {
                get
                {
					if (this.codeBase == string.Empty && this.componentType != null)
                    {
                        // The full local path of the assembly file itself, not its folder.
                        this.codeBase = EscapePath(new Uri(this.componentType.Assembly.CodeBase).LocalPath);
                    }
                    return this.codeBase;
                }
            }

            public override RegistrationMethod RegistrationMethod
            {
                get { return this.registrationMethod; }
            }

            public override TextWriter Log
            {
                // Created lazily on first access.
                get { return this.log ?? (this.log = new StringWriter(CultureInfo.CurrentUICulture)); }
            }

            /// <summary>
            /// Key operations pass straight through to the hive.
            /// </summary>
            public override ADXVSPackageRegistrationAttribute.Key CreateKey(string name)
            {
                return this.hive.CreateKey(name);
            }

            public override void RemoveKey(string name)
            {
                this.hive.RemoveKey(name);
            }

            public override void RemoveValue(string name, string valuename)
            {
                this.hive.RemoveValue(name, valuename);
            }

            public override string EscapePath(string path)
            {
                // Paths are returned unchanged; no escaping is applied.
                return path;
            }

            internal void SetType(Type t, string shortName)
            {
                this.componentType = t;
                // Reset so ComponentPath is recomputed for the new type.
                this.componentPath = string.Empty;
                // The short name that attributes read through ComponentShortName.
                this.componentShortName = shortName;
            }

            public override string ComponentShortName
            {
                get { return this.componentShortName; }
            }
        }

        #endregion
    }
}
