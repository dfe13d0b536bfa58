// Start of the Visual Studio stand-in for packages: registers the package assembly for COM (as regasm /codebase does,
// through the COM stand-in, which calls its [ComRegisterFunction]), shows the About box's installed products, or opens
// a solution, selects one project, loads the packages registered to load with a solution and runs a package command on
// it (Tools > ObroVik > Register / Unregister: command 256 / 257 of the package's command set).
//
//   VSStandIn.exe package regpkg|unregpkg [package.dll]
//   VSStandIn.exe package about
//   VSStandIn.exe package register|unregister <solution.sln> <project>
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RegistrationServices = ComStandIn.RegistrationServices;

namespace VSStandIn
{
    public static class PackageStart
    {
        public static int Run(string[] args)
        {
            string verb = args.Length > 1 ? args[1].ToLowerInvariant() : "";
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            if (verb == "regpkg" || verb == "unregpkg")
            {
                Assembly asm = Assembly.LoadFrom(args.Length > 2 ? Path.GetFullPath(args[2]) : Path.Combine(dir, "ObroVik.Wizard.dll"));
                RegistrationServices rs = new RegistrationServices();
                bool done = verb == "regpkg" ? rs.RegisterAssembly(asm, AssemblyRegistrationFlags.SetCodeBase) : rs.UnregisterAssembly(asm);
                Console.WriteLine((verb == "regpkg" ? "Registered " : "Unregistered ") + asm.Location + (done ? "" : " (no COM classes)"));
                return 0;
            }
            using (Form main = new Form())
            {
                main.Text = "Visual Studio stand-in";
                main.Show();
                Application.DoEvents();
                Dte dte = new Dte(dir, main);
                if (verb == "about")
                {
                    foreach (string[] p in dte.InstalledProducts())
                        Console.WriteLine(p[0] + ": OfficialName=\"" + p[1] + "\" ProductDetails=\"" + p[2] + "\" ProductID=\"" + p[3] + "\" IdIcoLogoForAboutbox=" + p[4]);
                    dte.ClosePackages();
                    return 0;
                }
                if ((verb != "register" && verb != "unregister") || args.Length < 4)
                    throw new ArgumentException("usage: VSStandIn.exe package regpkg|unregpkg [package.dll] | about | register|unregister <solution.sln> <project>");
                dte.SolutionObj.Open(args[2]);
                VsProject project = dte.SolutionObj.Projects.Item(args[3]);
                if (project == null)
                    throw new ArgumentException("No project " + args[3] + " in " + args[2]);
                dte.Selection.Add(project);
                dte.LoadAutoLoadPackages();
                main.Text = "Visual Studio stand-in - " + Path.GetFileName(dte.SolutionObj.FileName);
                int hr = dte.RunCommand(ObroVik.Wizard.GuidList.guidADXPackageCmdSet, verb == "register" ? 256u : 257u);
                dte.ClosePackages();
                Console.WriteLine("Exec returned 0x" + hr.ToString("X8"));
                return hr == 0 ? 0 : 1;
            }
        }
    }
}
