// Stands in for the SDK's type library importer (tlbimp.exe), which is not here. It reads the type
// library file the Office stand-in registers (lines "libid=", "name=", "version=") and writes an interop
// assembly carrying that library's Guid and ImportedFromTypeLib attributes, strong-named when a key
// file is given. Arguments: <tlb> /out:<file> [/namespace:<ns>] [/keyfile:<snk>] [/nologo] [/silent].
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

static class TlbImp
{
    static int Main(string[] args)
    {
        string tlb = null, output = null, ns = null, keyFile = null;
        foreach (string arg in args)
        {
            if (arg.StartsWith("/out:", StringComparison.OrdinalIgnoreCase)) output = arg.Substring(5);
            else if (arg.StartsWith("/namespace:", StringComparison.OrdinalIgnoreCase)) ns = arg.Substring(11);
            else if (arg.StartsWith("/keyfile:", StringComparison.OrdinalIgnoreCase)) keyFile = arg.Substring(9);
            else if (arg != "/nologo" && arg != "/silent") tlb = arg;
        }
        try
        {
            Dictionary<string, string> lib = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in File.ReadAllLines(tlb))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) lib[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            if (!lib.ContainsKey("libid") || !lib.ContainsKey("name"))
                throw new InvalidDataException("'" + tlb + "' is not a type library.");
            if (output == null) output = lib["name"] + ".dll";
            string dir = Path.GetDirectoryName(Path.GetFullPath(output));
            AssemblyName name = new AssemblyName(Path.GetFileNameWithoutExtension(output));
            name.Version = new Version(lib.ContainsKey("version") ? lib["version"] + ".0.0" : "1.0.0.0");
            if (keyFile != null)
                name.KeyPair = new StrongNameKeyPair(File.ReadAllBytes(keyFile));
            AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
            asm.SetCustomAttribute(new CustomAttributeBuilder(typeof(GuidAttribute).GetConstructor(new[] { typeof(string) }), new object[] { lib["libid"].Trim('{', '}') }));
            asm.SetCustomAttribute(new CustomAttributeBuilder(typeof(ImportedFromTypeLibAttribute).GetConstructor(new[] { typeof(string) }), new object[] { lib["name"] }));
            ModuleBuilder module = asm.DefineDynamicModule(name.Name, Path.GetFileName(output));
            // The library's coclass stands for its types.
            module.DefineType((ns ?? name.Name) + "." + lib["name"] + "Class", TypeAttributes.Public | TypeAttributes.Class).CreateType();
            asm.Save(Path.GetFileName(output));
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("TlbImp : error : " + ex.Message);
            return 1;
        }
    }
}
