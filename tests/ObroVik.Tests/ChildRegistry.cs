using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ObroVik.Tests
{
    // A program of the build run as a user runs it, in a child process with a registry and home of its own under root
    // (Mono keeps HKCU under <root>/home/.mono/registry, HKLM and HKCR under <root>/reg), and that registry read back
    // from Mono's files (each key a folder, its values in values.xml).
    static class ChildRegistry
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(ChildRegistry).Assembly.Location);

        public static int Run(string root, string exe, string[] args, out string output, Action<ProcessStartInfo> adjust)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "reg");
            psi.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
            adjust(psi);
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                Assert.True(p.WaitForExit(120000), exe + " did not end");
                return p.ExitCode;
            }
        }

        // hive: HKCU, HKLM or HKCR
        public static string KeyDir(string root, string hive, string key)
        {
            string h = hive == "HKCU" ? Path.Combine(root, "home", ".mono", "registry", "CurrentUser")
                : Path.Combine(root, "reg", hive == "HKLM" ? "LocalMachine" : "ClassesRoot");
            return Path.Combine(new[] { h }.Concat(key.ToLowerInvariant().Split('\\')).ToArray());
        }

        // null when the key or the value is absent
        public static string Value(string root, string hive, string key, string name)
        {
            string file = Path.Combine(KeyDir(root, hive, key), "values.xml");
            return File.Exists(file) ? XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault() : null;
        }
    }
}
