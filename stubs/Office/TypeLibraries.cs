// Stand-in for the type libraries and primary interop assemblies an Office installation registers: for a host (and
// the VBA IDE and Office core libraries every host shares) HKCR\TypeLib\{libid}\<version>\0\win32 names the library
// file (a short text: libid, name, version, which the tlbimp stand-in reads), and PrimaryInteropAssemblyName names
// its interop assembly, which is put in the GAC folder where Windows keeps it (<System>\..\assembly\GAC\<name>\
// <version>__<token>\<name>.dll; on Mono, where the System folder is "", relative to the working folder).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Office
{
    public static class TypeLibraries
    {
        // host (as given to install), library name, libid, interop assembly name
        static readonly string[,] Libraries =
        {
            { "Excel", "Excel", "{00020813-0000-0000-C000-000000000046}", "Microsoft.Office.Interop.Excel" },
            { "Word", "Word", "{00020905-0000-0000-C000-000000000046}", "Microsoft.Office.Interop.Word" },
            { "Outlook", "Outlook", "{00062FFF-0000-0000-C000-000000000046}", "Microsoft.Office.Interop.Outlook" },
            { "PowerPoint", "PowerPoint", "{91493440-5A91-11CF-8700-00AA0060263B}", "Microsoft.Office.Interop.PowerPoint" },
            { "Access", "Access", "{4AFFC9A0-5F99-101B-AF4E-00AA003F0F07}", "Microsoft.Office.Interop.Access" },
            { "MSProject", "MSProject", "{A7107640-94DF-1068-855E-00DD01075445}", "Microsoft.Office.Interop.MSProject" },
            { "FrontPage", "FrontPage", "{3824BCD5-7042-11CE-8E17-0020AF9F9648}", "Microsoft.Office.Interop.FrontPage" },
            { "MapPoint", "MapPoint", "{15A40120-24D2-4FDB-8155-5F65FCE7017F}", "Microsoft.Office.Interop.MapPoint" },
            { "Visio", "Visio", "{00021A98-0000-0000-C000-000000000046}", "Microsoft.Office.Interop.Visio" },
            { "Publisher", "Publisher", "{0002123C-0000-0000-C000-000000000046}", "Microsoft.Office.Interop.Publisher" },
            { "", "VBIDE", "{0002E157-0000-0000-C000-000000000046}", "Microsoft.Vbe.Interop" },
            { "", "Office", "{2DF8D04C-5BFA-101B-BDE5-00AA0044DE52}", "office" },
        };

        /// <summary>Registers the host's type library and the shared ones, each with its interop assembly in the GAC.</summary>
        public static void Register(string host)
        {
            string dir = Path.GetDirectoryName(typeof(TypeLibraries).Assembly.Location);
            string version = Setup.Version.Split('.')[0];
            for (int i = 0; i < Libraries.GetLength(0); i++)
            {
                if (Libraries[i, 0] != "" && !string.Equals(Libraries[i, 0], host, StringComparison.OrdinalIgnoreCase))
                    continue;
                string name = Libraries[i, 1], tlb = Path.Combine(dir, name + ".olb");
                File.WriteAllText(tlb, "libid=" + Libraries[i, 2] + "\r\nname=" + name + "\r\nversion=" + version + "\r\n");
                string pia = InstallInteropAssembly(Libraries[i, 3], version + ".0.0.0", Libraries[i, 2]);
                using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"TypeLib\" + Libraries[i, 2] + @"\" + int.Parse(version).ToString("x") + ".0"))
                {
                    k.SetValue("", "Microsoft " + name + " " + Setup.Version + " Object Library");
                    k.SetValue("PrimaryInteropAssemblyName", pia);
                    using (RegistryKey w = k.CreateSubKey(@"0\win32"))
                        w.SetValue("", tlb);
                }
            }
        }

        public static void Unregister(string host)
        {
            for (int i = 0; i < Libraries.GetLength(0); i++)
                if (string.Equals(Libraries[i, 0], host, StringComparison.OrdinalIgnoreCase))
                    Registry.ClassesRoot.DeleteSubKeyTree(@"TypeLib\" + Libraries[i, 2], false);
        }

        /// <summary>Builds the strong-named interop assembly and puts it in the GAC folder; returns its full name.</summary>
        static string InstallInteropAssembly(string name, string version, string libid)
        {
            AssemblyName an = new AssemblyName(name) { Version = new Version(version), CultureInfo = System.Globalization.CultureInfo.InvariantCulture };
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                an.KeyPair = new StrongNameKeyPair(rsa.ExportCspBlob(true));
            byte[] publicKey = an.KeyPair.PublicKey, token;
            using (SHA1 sha = SHA1.Create())
                token = sha.ComputeHash(publicKey).Reverse().Take(8).ToArray();
            string fullName = name + ", Version=" + version + ", Culture=neutral, PublicKeyToken=" + string.Concat(token.Select(b => b.ToString("x2")));
            string gac = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"..\assembly\GAC"));
            string folder = Path.Combine(Path.Combine(gac, name), version + "__" + string.Concat(token.Select(b => b.ToString("x2"))));
            foreach (string old in Directory.Exists(Path.Combine(gac, name)) ? Directory.GetDirectories(Path.Combine(gac, name)) : new string[0])
                Directory.Delete(old, true);
            Directory.CreateDirectory(folder);
            AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Save, folder);
            asm.SetCustomAttribute(new CustomAttributeBuilder(typeof(GuidAttribute).GetConstructor(new[] { typeof(string) }), new object[] { libid.Trim('{', '}') }));
            asm.SetCustomAttribute(new CustomAttributeBuilder(typeof(PrimaryInteropAssemblyAttribute).GetConstructor(new[] { typeof(int), typeof(int) }), new object[] { int.Parse(version.Split('.')[0]), 0 }));
            asm.DefineDynamicModule(name, name + ".dll");
            asm.Save(name + ".dll");
            return fullName;
        }
    }
}
