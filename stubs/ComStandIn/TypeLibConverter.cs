// Stand-in for Windows' type-library exporter (TypeLibConverter / tlbexp). The real converter is used first; where it
// throws NotImplementedException (Mono) a type-library file listing the assembly's COM classes is written and a
// UCOMITypeLib describing it is returned, so RegisterTypeLib can register it.
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace ComStandIn
{
    public class TypeLibConverter : ITypeLibConverter
    {
        readonly System.Runtime.InteropServices.TypeLibConverter real = new System.Runtime.InteropServices.TypeLibConverter();

        public object ConvertAssemblyToTypeLib(Assembly assembly, string typeLibName, TypeLibExporterFlags flags, ITypeLibExporterNotifySink notifySink)
        {
            try { return real.ConvertAssemblyToTypeLib(assembly, typeLibName, flags, notifySink); }
            catch (NotImplementedException) { }
            Version v = assembly.GetName().Version;
            TypeLibrary lib = new TypeLibrary(Com.GetTypeLibGuidForAssembly(assembly), (short)v.Major, (short)v.Minor,
                (flags & TypeLibExporterFlags.ExportAs64Bit) != 0 ? (SYSKIND)3 /* SYS_WIN64 */ : SYSKIND.SYS_WIN32, assembly.GetName().Name);
            // The fallback writes a plain text listing of the library and its coclasses, and
            // writes the file itself. The real converter builds a binary type library and returns
            // it as an ICreateTypeLib that the caller must save with SaveAllChanges.
            using (StreamWriter w = new StreamWriter(typeLibName))
            {
                w.WriteLine("library {0} {1} {2}.{3} {4}", lib.Name, lib.Attr.guid.ToString("B").ToUpperInvariant(), v.Major, v.Minor, lib.Attr.syskind);
                foreach (Type t in new RegistrationServices().GetRegistrableTypesInAssembly(assembly))
                    w.WriteLine("coclass {0} {1}", t.Name, Com.ClassId(t));
            }
            if (notifySink != null)
                notifySink.ReportEvent(ExporterEventKind.NOTIF_TYPECONVERTED, 0, "Type library exported to " + typeLibName);
            // The returned TypeLibrary does not implement ICreateTypeLib, so a caller that casts
            // the result in order to save it fails on this path.
            return lib;
        }

        public AssemblyBuilder ConvertTypeLibToAssembly(object typeLib, string asmFileName, int flags, ITypeLibImporterNotifySink notifySink, byte[] publicKey, StrongNameKeyPair keyPair, bool unsafeInterfaces)
        {
            return real.ConvertTypeLibToAssembly(typeLib, asmFileName, flags, notifySink, publicKey, keyPair, unsafeInterfaces);
        }

        public AssemblyBuilder ConvertTypeLibToAssembly(object typeLib, string asmFileName, TypeLibImporterFlags flags, ITypeLibImporterNotifySink notifySink, byte[] publicKey, StrongNameKeyPair keyPair, string asmNamespace, Version asmVersion)
        {
            return real.ConvertTypeLibToAssembly(typeLib, asmFileName, flags, notifySink, publicKey, keyPair, asmNamespace, asmVersion);
        }

        public bool GetPrimaryInteropAssembly(Guid g, int major, int minor, int lcid, out string asmName, out string asmCodeBase)
        {
            return real.GetPrimaryInteropAssembly(g, major, minor, lcid, out asmName, out asmCodeBase);
        }
    }

    // The exported library as oleaut32 sees it: its attributes and name (the members RegisterTypeLib reads).
    internal class TypeLibrary : UCOMITypeLib
    {
        internal TYPELIBATTR Attr;
        internal string Name;

        internal TypeLibrary(Guid libid, short major, short minor, SYSKIND kind, string name)
        {
            Attr.guid = libid;
            Attr.wMajorVerNum = major;
            Attr.wMinorVerNum = minor;
            Attr.syskind = kind;
            Name = name;
        }

        public void GetLibAttr(out IntPtr ppTLibAttr)
        {
            ppTLibAttr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(TYPELIBATTR)));
            Marshal.StructureToPtr(Attr, ppTLibAttr, false);
        }

        public void ReleaseTLibAttr(IntPtr pTLibAttr) { Marshal.FreeCoTaskMem(pTLibAttr); }

        public void GetDocumentation(int index, out string strName, out string strDocString, out int dwHelpContext, out string strHelpFile)
        {
            // Only index -1, the library itself, is answered. A real type library also documents
            // each of its types by index.
            if (index != -1)
                throw new ArgumentOutOfRangeException("index");
            strName = Name; strDocString = null; dwHelpContext = 0; strHelpFile = null;
        }

        /// <summary>
        /// These type-info members all throw NotSupportedException, whereas a real type library
        /// answers them. Only the attribute and name members work in this stub.
        /// </summary>
        public int GetTypeInfoCount() { throw new NotSupportedException(); }
        public void GetTypeInfo(int index, out UCOMITypeInfo ppTI) { throw new NotSupportedException(); }
        public void GetTypeInfoType(int index, out TYPEKIND pTKind) { throw new NotSupportedException(); }
        public void GetTypeInfoOfGuid(ref Guid guid, out UCOMITypeInfo ppTInfo) { throw new NotSupportedException(); }
        public void GetTypeComp(out UCOMITypeComp ppTComp) { throw new NotSupportedException(); }
        public bool IsName(string szNameBuf, int lHashVal) { throw new NotSupportedException(); }
        public void FindName(string szNameBuf, int lHashVal, UCOMITypeInfo[] ppTInfo, int[] rgMemId, ref short pcFound) { throw new NotSupportedException(); }
    }
}
