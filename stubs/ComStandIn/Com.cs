// Stand-in for Windows' COM activation by ProgID and for oleaut32's type-library registration (RegisterTypeLib,
// UnRegisterTypeLib) and Marshal.GetTypeLibGuidForAssembly. The real API is used first; on Mono the work is done in
// Mono's emulated HKCR.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ComStandIn
{
    public static class Com
    {
        // Follows HKCR\<ProgID>\CLSID to HKCR\CLSID\{clsid}\InprocServer32 and loads the managed class registered there.
        // A ProgID whose class is not managed (an Office host, say) gives ComObjectPlaceholder; an unregistered one null.
        public static Type GetTypeFromProgID(string progID, bool throwOnError = false)
        {
            try { return Type.GetTypeFromProgID(progID, throwOnError); }
            catch (NotImplementedException) { }
            string clsid = ReadDefault(progID + @"\CLSID", "");
            if (string.IsNullOrEmpty(clsid))
            {
                if (throwOnError)
                    throw new COMException("Invalid class string", unchecked((int)0x800401F3));
                return null;
            }
            using (RegistryKey s = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32"))
            {
                string cls = s == null ? null : s.GetValue("Class") as string;
                if (cls != null)
                {
                    try
                    {
                        string codeBase = s.GetValue("CodeBase") as string;
                        Assembly asm = codeBase != null ? Assembly.LoadFrom(new Uri(codeBase).LocalPath) : Assembly.Load((string)s.GetValue("Assembly"));
                        Type t = asm.GetType(cls, false);
                        if (t != null)
                            return t;
                    }
                    catch (Exception ex) when (!throwOnError && !(ex is OutOfMemoryException)) { }
                }
            }
            return typeof(ComObjectPlaceholder);
        }

        public static Guid GetTypeLibGuidForAssembly(Assembly asm)
        {
            try { return Marshal.GetTypeLibGuidForAssembly(asm); }
            catch (NotImplementedException) { }
            object[] a = asm.GetCustomAttributes(typeof(GuidAttribute), false);
            return a.Length > 0 ? new Guid(((GuidAttribute)a[0]).Value) : NameGuid(asm.GetName().Name);
        }

        // oleaut32 RegisterTypeLib: HKCR\TypeLib\{libid}\<maj.min>\<lcid>\win32 = path, FLAGS, HELPDIR
        public static void RegisterTypeLib(UCOMITypeLib lib, string path, string helpDir)
        {
            IntPtr p;
            lib.GetLibAttr(out p);
            TYPELIBATTR attr = (TYPELIBATTR)Marshal.PtrToStructure(p, typeof(TYPELIBATTR));
            lib.ReleaseTLibAttr(p);
            string name, doc, helpFile;
            int ctx;
            lib.GetDocumentation(-1, out name, out doc, out ctx, out helpFile);
            using (RegistryKey v = Registry.ClassesRoot.CreateSubKey(VersionKey(attr.guid, attr.wMajorVerNum, attr.wMinorVerNum)))
            {
                v.SetValue("", string.IsNullOrEmpty(doc) ? name : doc);
                using (RegistryKey k = v.CreateSubKey(attr.lcid.ToString("x") + @"\" + SysName(attr.syskind))) k.SetValue("", path);
                using (RegistryKey k = v.CreateSubKey("FLAGS")) k.SetValue("", ((int)attr.wLibFlags).ToString("x"));
                using (RegistryKey k = v.CreateSubKey("HELPDIR")) k.SetValue("", helpDir ?? "");
            }
        }

        // oleaut32 UnRegisterTypeLib: fails as Windows does (TYPE_E_REGISTRYACCESS) when the library is not registered
        public static void UnRegisterTypeLib(ref Guid libid, ushort major, ushort minor, int lcid, SYSKIND kind)
        {
            string version = VersionKey(libid, major, minor);
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(version + @"\" + lcid.ToString("x") + @"\" + SysName(kind)))
                if (k == null)
                    throw new COMException("Error accessing the OLE registry.", unchecked((int)0x8002801C));
            Registry.ClassesRoot.DeleteSubKeyTree(version);
            string lib = @"TypeLib\" + libid.ToString("B").ToUpperInvariant();
            bool empty;
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(lib)) empty = k != null && k.SubKeyCount == 0;
            if (empty)
                Registry.ClassesRoot.DeleteSubKey(lib, false);
        }

        internal static Guid NameGuid(string name)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
        }

        // the class id Windows uses: [Guid] or, without it, one derived from the name (Mono gives Guid.Empty there)
        internal static string ClassId(Type t)
        {
            return (t.GUID != Guid.Empty ? t.GUID : NameGuid(t.AssemblyQualifiedName)).ToString("B").ToUpperInvariant();
        }

        static string VersionKey(Guid libid, int major, int minor)
        {
            return @"TypeLib\" + libid.ToString("B").ToUpperInvariant() + @"\" + major.ToString("x") + "." + minor.ToString("x");
        }

        static string SysName(SYSKIND kind)
        {
            return kind == (SYSKIND)3 /* SYS_WIN64 */ ? "win64" : kind == SYSKIND.SYS_WIN16 ? "win16" : "win32";
        }

        static string ReadDefault(string key, string name)
        {
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(key))
                return k == null ? null : k.GetValue(name) as string;
        }
    }

    // What GetTypeFromProgID gives for a registered ProgID whose server is not a managed class (Windows gives a
    // System.__ComObject type there, which Mono cannot create).
    public class ComObjectPlaceholder { }
}
