// Stand-in for an Office installation. "Office.exe install Excel Word ..." registers each host's automation server
// the way Office setup does and the add-in tools detect it: HKCR\<Host>.Application (CLSID, CurVer),
// HKCR\<Host>.Application.<major>, HKCR\CLSID\{clsid} (ProgID, LocalServer32) and the per-user
// HKCU\Software\Microsoft\Office\<version>\<Host> key. "Office.exe uninstall Excel ..." removes them again.
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Office
{
    public static class Setup
    {
        public const string Version = "16.0";

        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] != "install" && args[0] != "uninstall"))
            {
                Console.WriteLine("usage: Office.exe install|uninstall <Host> [<Host> ...]   (e.g. Excel Word Outlook PowerPoint)");
                return 1;
            }
            for (int i = 1; i < args.Length; i++)
                if (args[0] == "install")
                    Install(args[i]);
                else
                    Uninstall(args[i]);
            return 0;
        }

        public static void Install(string host)
        {
            string progID = host + ".Application", versioned = progID + "." + Version.Split('.')[0], clsid = ClassId(progID);
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid))
            {
                k.SetValue("", host + " Application");
                using (RegistryKey p = k.CreateSubKey("ProgID")) p.SetValue("", versioned);
                using (RegistryKey p = k.CreateSubKey("VersionIndependentProgID")) p.SetValue("", progID);
                // The local server is this stub executable started with the host name and
                // /automation, where Office setup registers the host's own executable.
                using (RegistryKey p = k.CreateSubKey("LocalServer32")) p.SetValue("", typeof(Setup).Assembly.Location + " " + host + " /automation");
            }
            foreach (string id in new[] { progID, versioned })
                using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(id))
                {
                    k.SetValue("", host + " Application");
                    using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", clsid);
                    if (id == progID)
                        using (RegistryKey c = k.CreateSubKey("CurVer")) c.SetValue("", versioned);
                }
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + Version + @"\" + host).Close();
            TypeLibraries.Register(host);
        }

        public static void Uninstall(string host)
        {
            string progID = host + ".Application";
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + ClassId(progID), false);
            Registry.ClassesRoot.DeleteSubKeyTree(progID, false);
            Registry.ClassesRoot.DeleteSubKeyTree(progID + "." + Version.Split('.')[0], false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\" + Version + @"\" + host, false);
            TypeLibraries.Unregister(host);
        }

        // a fixed class id per host, made from its ProgID
        static string ClassId(string progID)
        {
            // Office setup registers each host under its own published class id, so these ids made
            // from the ProgID do not match a real installation's.
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(progID))).ToString("B").ToUpperInvariant();
        }
    }
}
