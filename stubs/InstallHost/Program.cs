// Stands in for setup's host of the add-in installer (installutil, or a Windows Installer custom
// action): "InstallHost /Addin=<path> [/RTD=..] [/SmartTag=..] [/Shim=..] [/Check=1] [/GAC=MSO|RTD|SmartTag]
// [/RegAsm=1] install|uninstall|rollback". It builds the InstallContext by hand (Mono's command line
// parsing lower-cases values and keeps the "/") and raises the events that .NET's Installer raises
// around the job (Mono's Installer raises none): BeforeInstall+AfterInstall, BeforeUninstall+
// AfterUninstall, BeforeRollback+AfterRollback. Exit code 0 on success, 1 when the job failed.
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using ObroVik.Install;

namespace InstallHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            return Run(args);
        }

        public static int Run(string[] args)
        {
            InstallContext context = new InstallContext();
            string job = null;
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                if (arg.StartsWith("/") && eq > 1)
                    context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
                else
                    job = arg.ToLowerInvariant();
            }
            string[] events;
            switch (job)
            {
                case "install": events = new[] { "OnBeforeInstall", "OnAfterInstall" }; break;
                case "uninstall": events = new[] { "OnBeforeUninstall", "OnAfterUninstall" }; break;
                case "rollback": events = new[] { "OnBeforeRollback", "OnAfterRollback" }; break;
                default:
                    Console.Error.WriteLine("usage: InstallHost /Addin=<path> [/RTD=<path>] [/SmartTag=<path>] [/Shim=<path>] [/Check=1] [/GAC=MSO|RTD|SmartTag] [/RegAsm=1] install|uninstall|rollback");
                    return 2;
            }
            using (ADXProjectInstaller installer = new ADXProjectInstaller())
            {
                installer.Context = context;
                IDictionary state = new Hashtable();
                try
                {
                    foreach (string name in events)
                        typeof(Installer).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine("The " + job + " failed: " + e.InnerException.Message);
                    return 1;
                }
            }
            Console.WriteLine("The " + job + " completed.");
            return 0;
        }
    }
}
