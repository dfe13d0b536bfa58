// Stand-in for Visual Studio's DTE (the IDE object a wizard gets): registry root, SuppressUI, the solution, the main
// window, LaunchWizard of .vsz files (Visual Studio's own project engine for empty projects, any other wizard through
// COM activation of its ProgID) and the machine set-up an installed IDE has (template folders, public assemblies,
// registry keys).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.Win32;
using ComStandIn;
using RegistrationServices = ComStandIn.RegistrationServices;

namespace VSStandIn
{
    public partial class Dte
    {
        public const string Root = @"Software\Microsoft\VisualStudio\8.0";
        public const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
        public const string VBKind = "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}";
        public const string VCKind = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
        public const string JSharpKind = "{E6FDF86B-F3D1-11D4-8576-0002A516ECE8}";
        public const string ChromeKind = "{656346D9-4656-40DA-A068-22D5425D4639}";
        public const string EngineProgID = "VsWizard.VsWizardEngine.8.0";

        /// <summary>Language name, project kind, template folder, project file and AssemblyInfo extension.</summary>
        public static readonly string[,] Languages =
        {
            { "CSharp", CSharpKind, "CSharp", ".csproj", ".cs" },
            { "VB", VBKind, "VisualBasic", ".vbproj", ".vb" },
            { "CPP", VCKind, "VC", ".vcproj", ".cpp" },
            { "JSharp", JSharpKind, "JSharp", ".vjsproj", ".jsl" },
            { "Chrome", ChromeKind, "Chrome", ".chrome", ".pas" },
        };

        public readonly string InstallDir;
        public readonly Form MainForm;
        readonly VsWindow mainWindow;
        public VsSolution SolutionObj;
        public VsWindow ActiveWindowObj;

        public Dte(string installDir, Form mainForm)
        {
            InstallDir = installDir;
            MainForm = mainForm;
            mainWindow = new VsWindow(this, null) { Caption = mainForm.Text };
            SolutionObj = new VsSolution(this);
        }

        public DTE AsDTE
        {
            get { return Forwarder.Wrap<DTE>(this); }
        }

        // ---- members the wizard calls ----

        public string RegistryRoot
        {
            get { return Root; }
        }

        public bool SuppressUI { get; set; }

        public VsSolution Solution
        {
            get { return SolutionObj; }
        }

        public VsWindow MainWindow
        {
            get { return mainWindow; }
        }

        public string FullName
        {
            get { return Path.Combine(InstallDir, "VSStandIn.exe"); }
        }

        public wizardResult LaunchWizard(string vszFile, ref object[] contextParams)
        {
            string progID = null;
            List<object> custom = new List<object>();
            foreach (string line in File.ReadAllLines(vszFile))
            {
                if (line.StartsWith("Wizard=", StringComparison.OrdinalIgnoreCase))
                    progID = line.Substring(7).Trim();
                else if (line.StartsWith("Param=", StringComparison.OrdinalIgnoreCase))
                    custom.Add(line.Substring(6).Trim().Trim('"'));
            }
            if (progID == null)
                throw new COMException("Not a wizard file: " + vszFile);
            return RunWizard(progID, ref contextParams, custom.ToArray());
        }

        /// <summary>
        /// Runs a wizard as Visual Studio does for a .vsz: its own project engine for empty projects, otherwise the
        /// class registered under the ProgID, created and called through IDTWizard.Execute.
        /// </summary>
        public wizardResult RunWizard(string progID, ref object[] contextParams, object[] customParams)
        {
            wizardResult result = wizardResult.wizardResultFailure;
            if (string.Equals(progID, EngineProgID, StringComparison.OrdinalIgnoreCase))
                return EmptyProject(contextParams, customParams);
            Type t = Com.GetTypeFromProgID(progID);
            if (t == null || t == typeof(ComObjectPlaceholder))
                throw new COMException("Class not registered: " + progID, unchecked((int)0x80040154));
            IDTWizard wizard = (IDTWizard)Activator.CreateInstance(t);
            wizard.Execute(AsDTE, MainForm.Handle, ref contextParams, ref customParams, ref result);
            return result;
        }

        /// <summary>The project engine for an empty project: context [1] name, [2] its folder, [4] new solution.</summary>
        wizardResult EmptyProject(object[] ctx, object[] customParams)
        {
            string kind = null;
            foreach (object p in customParams)
            {
                string[] kv = ((string)p).Split('=');
                if (kv.Length == 2 && kv[0].Trim() == "PROJECT_KIND")
                    kind = kv[1].Trim();
            }
            string name = (string)ctx[1], dir = (string)ctx[2];
            if (ctx.Length > 4 && ctx[4] is bool && (bool)ctx[4])
                SolutionObj.Create(Path.GetDirectoryName(dir), ctx.Length > 5 && !string.IsNullOrEmpty(ctx[5] as string) ? (string)ctx[5] : name);
            VsProject prj = SolutionObj.NewProject(name, dir, kind);
            AddClassLibraryFiles(prj, customParams);
            prj.Save("");
            return wizardResult.wizardResultSuccess;
        }

        // ---- set-up of an installed IDE ----

        public static string LanguageRow(string nameOrKind, int column)
        {
            for (int i = 0; i < Languages.GetLength(0); i++)
                if (string.Equals(Languages[i, 0], nameOrKind, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Languages[i, 1], nameOrKind, StringComparison.OrdinalIgnoreCase))
                    return Languages[i, column];
            throw new ArgumentException("Unknown language or project kind: " + nameOrKind);
        }

        public string TemplateDir(string kind)
        {
            return Path.Combine(Path.Combine(InstallDir, "ProjectTemplates"), LanguageRow(kind, 2));
        }

        /// <summary>
        /// What the IDE's setup leaves on a machine: a template folder per language with its empty-project .vsz
        /// (MC++EmptyProj.vsz for C++, EmptyProject.vsz for the others), the registry keys naming them, and the
        /// wizard and template generator registered for COM as the product's setup registers them.
        /// </summary>
        public void Install()
        {
            for (int i = 0; i < Languages.GetLength(0); i++)
            {
                string kind = Languages[i, 1], dir = TemplateDir(kind);
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, kind == VCKind ? "MC++EmptyProj.vsz" : "EmptyProject.vsz"),
                    "VSWIZARD 7.0\r\nWizard=" + EngineProgID + "\r\nParam=\"WIZARD_NAME = EmptyProject\"\r\nParam=\"PROJECT_KIND = " + kind + "\"\r\n");
                using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Root + @"\Projects\" + kind))
                {
                    k.SetValue("ProjectTemplatesDir", dir);
                    k.SetValue("ItemTemplatesDir", dir);
                }
            }
            InstallNewProjectPieces();
            // the IDE's public-assemblies folder, with the product's runtime library under its product file name
            string pub = Path.Combine(InstallDir, "PublicAssemblies");
            Directory.CreateDirectory(pub);
            File.Copy(Path.Combine(InstallDir, "Extensibility.dll"), Path.Combine(pub, "Extensibility.dll"), true);
            File.Copy(Path.Combine(InstallDir, "ObroVik.MSO.dll"), Path.Combine(pub, "ObroVik.MSO.2005.dll"), true);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Root + @"\AssemblyFolders\PublicAssemblies"))
                k.SetValue("", pub);
            RegistrationServices rs = new RegistrationServices();
            rs.RegisterAssembly(typeof(ObroVik.Wizard.DorbeTro).Assembly, AssemblyRegistrationFlags.SetCodeBase);
            rs.RegisterAssembly(typeof(TemplateGeneratorStandIn.TemplateGenerator).Assembly, AssemblyRegistrationFlags.SetCodeBase);
        }
    }
}
