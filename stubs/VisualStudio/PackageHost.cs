// Stand-in for Visual Studio's package host: loading the packages registered under the registry root
// (AutoLoadPackages, Packages\{guid}: Class + CodeBase), siting them with the IDE's service provider (QueryService of
// the DTE), the selection (ActiveSolutionProjects), commands (Commands.Item, ExecuteCommand, a package command through
// IOleCommandTarget.Exec) and the Help/About box's installed products.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VSStandIn
{
    public partial class Dte
    {
        public const string SolutionExistsContext = "{F1536EF8-92EC-443C-9ED7-FDADF150DA82}";
        const int OLECMDERR_E_NOTSUPPORTED = -2147221248, OLECMDERR_E_UNKNOWNGROUP = -2147221244;

        public readonly List<VsProject> Selection = new List<VsProject>();
        public readonly Dictionary<Guid, IVsPackage> Packages = new Dictionary<Guid, IVsPackage>();
        public readonly VsBuildEvents BuildEventsObj = new VsBuildEvents();

        // ---- members the package calls ----

        public object ActiveSolutionProjects
        {
            get { return Selection.ConvertAll(p => (object)Forwarder.Wrap<Project>(p)).ToArray(); }
        }

        public VsCommands Commands
        {
            get { return new VsCommands(this); }
        }

        public VsEvents Events
        {
            get { return new VsEvents(this); }
        }

        /// <summary>The IDE's own commands; only the rebuild of the selected projects is known here.</summary>
        public void ExecuteCommand(string commandName, string args)
        {
            if (commandName != "Build.RebuildSelection" || Selection.Count == 0)
                throw new COMException("Command \"" + commandName + "\" is not available.", OLECMDERR_E_NOTSUPPORTED);
            foreach (VsProject p in Selection)
                QueueBuild(p, SolutionObj.SolutionBuild.ActiveConfiguration.Name);
        }

        // ---- the package host ----

        /// <summary>Loads the packages registered to load when a solution exists, as the IDE does on opening one.</summary>
        public void LoadAutoLoadPackages()
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Root + @"\AutoLoadPackages\" + SolutionExistsContext))
                if (k != null)
                    foreach (string guid in k.GetValueNames())
                        LoadPackage(new Guid(guid));
        }

        /// <summary>Creates the package registered under Packages\{guid} (Class from CodeBase or Assembly) and sites it.</summary>
        public IVsPackage LoadPackage(Guid guid)
        {
            IVsPackage package;
            if (Packages.TryGetValue(guid, out package))
                return package;
            string cls, codeBase, asmName;
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Root + @"\Packages\" + guid.ToString("B")))
            {
                if (k == null)
                    throw new COMException("Package " + guid.ToString("B") + " is not registered.", unchecked((int)0x80040154));
                cls = (string)k.GetValue("Class");
                codeBase = k.GetValue("CodeBase") as string;
                asmName = k.GetValue("Assembly") as string;
            }
            Assembly asm = codeBase != null ? Assembly.LoadFrom(codeBase) : Assembly.Load(asmName);
            package = (IVsPackage)Activator.CreateInstance(asm.GetType(cls, true));
            Packages[guid] = package;
            package.SetSite(new VsServiceProvider(this));
            return package;
        }

        /// <summary>
        /// Routes a command to the loaded packages, as a menu click does, then runs the builds it started (the IDE
        /// builds after the command returns, not inside it).
        /// </summary>
        public int RunCommand(Guid group, uint id)
        {
            int hr = OLECMDERR_E_UNKNOWNGROUP;
            foreach (IVsPackage package in Packages.Values)
            {
                hr = ((IOleCommandTarget)package).Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero);
                if (hr != OLECMDERR_E_UNKNOWNGROUP && hr != OLECMDERR_E_NOTSUPPORTED)
                    break;
            }
            RunBuilds();
            return hr;
        }

        /// <summary>Closes every package that agrees to close.</summary>
        public void ClosePackages()
        {
            foreach (IVsPackage package in Packages.Values)
            {
                int canClose;
                package.QueryClose(out canClose);
                if (canClose != 0)
                    package.Close();
            }
            Packages.Clear();
        }

        /// <summary>
        /// The Help/About box's list: every InstalledProducts entry with UseInterface asks its package's
        /// IVsInstalledProduct for the name, details and product ID.
        /// </summary>
        public List<string[]> InstalledProducts()
        {
            List<string[]> list = new List<string[]>();
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Root + @"\InstalledProducts"))
                if (k != null)
                    foreach (string name in k.GetSubKeyNames())
                        using (RegistryKey p = k.OpenSubKey(name))
                        {
                            if (Convert.ToInt32(p.GetValue("UseInterface", 0)) == 0)
                                continue;
                            IVsInstalledProduct product = (IVsInstalledProduct)LoadPackage(new Guid((string)p.GetValue("Package")));
                            string official, details, pid;
                            uint icon;
                            product.OfficialName(out official);
                            product.ProductDetails(out details);
                            product.ProductID(out pid);
                            product.IdIcoLogoForAboutbox(out icon);
                            list.Add(new string[] { name, official, details, pid, icon.ToString() });
                        }
            return list;
        }
    }

    /// <summary>The IDE's service provider a package is sited with; it serves the DTE.</summary>
    public class VsServiceProvider : IOleServiceProvider
    {
        readonly Dte dte;

        public VsServiceProvider(Dte dte)
        {
            this.dte = dte;
        }

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (guidService != typeof(_DTE).GUID && guidService != typeof(DTE).GUID)
                return unchecked((int)0x80004002); // E_NOINTERFACE
            ppvObject = Marshal.GetIUnknownForObject(dte.AsDTE);
            return 0;
        }
    }

    public class VsCommand
    {
        readonly Dte dte;

        public VsCommand(Dte dte, string name)
        {
            this.dte = dte;
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsAvailable
        {
            get { return Name == "Build.RebuildSelection" && dte.Selection.Count > 0; }
        }
    }

    public class VsCommands
    {
        readonly Dte dte;

        public VsCommands(Dte dte)
        {
            this.dte = dte;
        }

        public VsCommand Item(object index, int id)
        {
            if (!"Build.RebuildSelection".Equals(index))
                throw new ArgumentException("No such command: " + index);
            return new VsCommand(dte, (string)index);
        }
    }

    public class VsEvents
    {
        readonly Dte dte;

        public VsEvents(Dte dte)
        {
            this.dte = dte;
        }

        public VsBuildEvents BuildEvents
        {
            get { return dte.BuildEventsObj; }
        }
    }

    /// <summary>The build events: begin before a build, done after it, whatever its result.</summary>
    public class VsBuildEvents
    {
        public event _dispBuildEvents_OnBuildBeginEventHandler OnBuildBegin;
        public event _dispBuildEvents_OnBuildDoneEventHandler OnBuildDone;

        public void RaiseBegin(vsBuildScope scope, vsBuildAction action)
        {
            if (OnBuildBegin != null)
                OnBuildBegin(scope, action);
        }

        public void RaiseDone(vsBuildScope scope, vsBuildAction action)
        {
            if (OnBuildDone != null)
                OnBuildDone(scope, action);
        }
    }
}
