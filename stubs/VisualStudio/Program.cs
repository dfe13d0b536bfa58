// Start of the Visual Studio stand-in: opens (or creates) a solution, opens (or creates) a project of the given
// language in it, and runs a wizard as the IDE does for a .vsz, with the context and custom parameters taken from the
// command line.
//
//   VSStandIn.exe <solution.sln> [/lang:CSharp|VB|CPP|JSharp|Chrome] [/project:Name] [/item:File.ext]
//                 [/context:additem|newproject|{GUID}] [/param:"WIZARD_NAME = ..."]... [/vsz:file.vsz] [/oldsyntax]
//
// Add item (the default context) needs /project and /item; the project is created with an AssemblyInfo file when the
// solution has none of that name. Without /vsz the wizard is ADXNET.ADXNETWizard and the /param values are its
// custom parameters. Prints the wizard result; exit code 0 on success.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EnvDTE;

namespace VSStandIn
{
    /// <summary>
    /// Main hands a first argument of package to PackageStart; otherwise Run parses the switches,
    /// with the first bare argument as the solution and any second bare one an error. Run then
    /// installs the IDE set-up, opens the solution or creates and saves it, and builds the context
    /// array. For newproject that array holds the project name and its folder beside the solution;
    /// for anything else it holds an existing project, or one that CreateProject makes. A wizard
    /// result other than success exits with 1, and any exception is printed and exits with 2.
    /// </summary>
    public static class Program
    {
        public const string NewProjectContext = "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}";
        public const string AddItemContext = "{0F90E1D1-4999-11D1-B6D1-00A0C90F2744}";

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                if (args.Length > 0 && args[0] == "package")
                    return PackageStart.Run(args);
                wizardResult r = Run(args);
                Console.WriteLine(r);
                return r == wizardResult.wizardResultSuccess ? 0 : 1;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: " + ex.Message);
                return 2;
            }
        }

        public static wizardResult Run(string[] args)
        {
            string sln = null, lang = "CSharp", project = null, item = null, context = AddItemContext, vsz = null;
            bool oldSyntax = false;
            List<object> custom = new List<object>();
            foreach (string a in args)
            {
                string v = a.IndexOf(':') > 0 ? a.Substring(a.IndexOf(':') + 1) : "";
                if (a.StartsWith("/lang:")) lang = v;
                else if (a.StartsWith("/project:")) project = v;
                else if (a.StartsWith("/item:")) item = v;
                else if (a.StartsWith("/param:")) custom.Add(v);
                else if (a.StartsWith("/vsz:")) vsz = v;
                else if (a == "/oldsyntax") oldSyntax = true;
                else if (a.StartsWith("/context:"))
                    context = v.ToLowerInvariant() == "additem" ? AddItemContext : v.ToLowerInvariant() == "newproject" ? NewProjectContext : v;
                else if (sln == null) sln = a;
                else throw new ArgumentException("Unknown argument " + a);
            }
            if (sln == null)
                throw new ArgumentException("usage: VSStandIn.exe <solution.sln> [/lang:..] [/project:..] [/item:..] [/context:..] [/param:..]... [/vsz:..]");
            sln = Path.GetFullPath(sln);

            using (Form main = new Form())
            {
                main.Text = "Visual Studio stand-in - " + Path.GetFileName(sln);
                main.Show();
                Application.DoEvents();
                Dte dte = new Dte(AppDomain.CurrentDomain.BaseDirectory, main);
                dte.Install();
                VsSolution solution = dte.SolutionObj;
                if (File.Exists(sln))
                    solution.Open(sln);
                else
                {
                    solution.Create(Path.GetDirectoryName(sln), Path.GetFileNameWithoutExtension(sln));
                    solution.SaveAs(sln);
                }

                object[] ctx;
                if (context == NewProjectContext)
                    ctx = new object[] { context, project, Path.Combine(Path.GetDirectoryName(sln), project ?? ""), dte.InstallDir, false, Path.GetFileNameWithoutExtension(sln), false };
                else
                {
                    VsProject prj = solution.Projects.Item(project ?? "") ?? CreateProject(solution, project, lang, oldSyntax);
                    ctx = new object[] { context, prj.Name, Forwarder.Wrap<ProjectItems>(prj.ProjectItems), prj.Directory, item, dte.InstallDir, false };
                }
                object[] customParams = custom.ToArray();
                if (vsz != null)
                    return dte.LaunchWizard(vsz, ref ctx);
                return dte.RunWizard("ADXNET.ADXNETWizard", ref ctx, customParams);
            }
        }

        /// <summary>A new class-library project of the language with its AssemblyInfo file, saved with the solution.</summary>
        public static VsProject CreateProject(VsSolution solution, string name, string lang, bool oldSyntax)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("/project is needed to add an item.");
            string kind = Dte.LanguageRow(lang, 1);
            VsProject prj = solution.NewProject(name, Path.Combine(Path.GetDirectoryName(solution.FileName), name), kind);
            string info = Path.Combine(prj.Directory, "AssemblyInfo" + Dte.LanguageRow(lang, 4));
            File.WriteAllText(info, AssemblyInfo(Dte.LanguageRow(lang, 0)));
            prj.AddItem(info, null);
            if (!prj.IsVC)
                ((LangProject)prj.LanguageObject).References.Add("System.dll");
            if (oldSyntax)
                foreach (VsConfiguration c in prj.ConfigurationManager.List)
                    ((VCConfiguration)c.Object).ManagedExtensions = 4;
            prj.Save("");
            solution.SaveAs(solution.FileName);
            return prj;
        }

        internal static string AssemblyInfo(string lang)
        {
            switch (lang)
            {
                case "VB": return "Imports System.Reflection\r\n\r\n<Assembly: AssemblyTitle(\"\")>\r\n<Assembly: AssemblyVersion(\"1.0.*\")>\r\n";
                case "CPP": return "using namespace System::Reflection;\r\n\r\n[assembly:AssemblyTitleAttribute(\"\")];\r\n[assembly:AssemblyVersionAttribute(\"1.0.*\")];\r\n[assembly:AssemblyKeyFileAttribute(\"\")];\r\n";
                case "JSharp": return "import System.Reflection.*;\r\n\r\n/** @assembly AssemblyTitle(\"\") */\r\n/** @assembly AssemblyVersion(\"1.0.*\") */\r\n/** @assembly AssemblyKeyFile(\"\") */\r\n";
                case "Chrome": return "uses System.Reflection;\r\n\r\n[assembly: AssemblyTitle('')]\r\n[assembly: AssemblyVersion('1.0.*')]\r\n";
                default: return "using System.Reflection;\r\n\r\n[assembly: AssemblyTitle(\"\")]\r\n[assembly: AssemblyVersion(\"1.0.*\")]\r\n[assembly: AssemblyKeyFile(\"\")]\r\n";
            }
        }
    }
}
