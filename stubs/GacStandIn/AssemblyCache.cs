// Stands in for Windows' global assembly cache and its install references (the assembly cache
// API of the .NET runtime on Windows), which Mono lacks. It keeps the cache as a folder store under
// <Windows folder>\assembly (relative to the working directory on Mono, where that folder is ""):
// GAC_MSIL\<name>\<version>_<culture>_<token>\ holds the assembly file and "references", one
// reference identifier a line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GacStandIn
{
    public enum UninstallDisposition
    {
        Uninstalled = 1,
        StillInUse = 2,
        AlreadyUninstalled = 3,
        DeletePending = 4,
        HasInstallReferences = 5,
        ReferenceNotFound = 6
    }

    public static class AssemblyCache
    {
        public static string Root
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "assembly"); }
        }

        static string Folder(AssemblyName name)
        {
            byte[] token = name.GetPublicKeyToken();
            string culture = string.IsNullOrEmpty(name.CultureName) ? "neutral" : name.CultureName;
            string tokenText = token == null || token.Length == 0 ? "null" : string.Concat(token.Select(b => b.ToString("x2")));
            return Path.Combine(Root, "GAC_MSIL", name.Name, name.Version + "_" + culture + "_" + tokenText);
        }

        static string[] ReadReferences(string folder)
        {
            string file = Path.Combine(folder, "references");
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).ToArray() : new string[0];
        }

        /// <summary>Copies the file into the cache (if not there yet) and adds the reference.</summary>
        public static void InstallAssembly(string manifestPath, string reference)
        {
            AssemblyName name = AssemblyName.GetAssemblyName(manifestPath);
            string folder = Folder(name);
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(manifestPath));
            if (!File.Exists(target))
                File.Copy(manifestPath, target);
            string[] refs = ReadReferences(folder);
            if (!refs.Contains(reference, StringComparer.OrdinalIgnoreCase))
                File.WriteAllLines(Path.Combine(folder, "references"), refs.Concat(new[] { reference }).ToArray());
        }

        /// <summary>The path of the cached file, or null when the assembly is not in the cache.</summary>
        public static string QueryAssemblyInfo(string assemblyName)
        {
            AssemblyName name = new AssemblyName(assemblyName);
            string file = Path.Combine(Folder(name), name.Name + ".dll");
            return File.Exists(file) ? file : null;
        }

        public static string[] EnumInstallReferences(string assemblyName)
        {
            return QueryAssemblyInfo(assemblyName) == null ? new string[0] : ReadReferences(Folder(new AssemblyName(assemblyName)));
        }

        /// <summary>Removes the reference; the assembly goes when none is left.</summary>
        public static UninstallDisposition UninstallAssembly(string assemblyName, string reference)
        {
            string folder = Folder(new AssemblyName(assemblyName));
            if (QueryAssemblyInfo(assemblyName) == null)
                return UninstallDisposition.AlreadyUninstalled;
            string[] refs = ReadReferences(folder);
            if (!refs.Contains(reference, StringComparer.OrdinalIgnoreCase))
                return UninstallDisposition.ReferenceNotFound;
            refs = refs.Where(r => !string.Equals(r, reference, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (refs.Length > 0)
            {
                File.WriteAllLines(Path.Combine(folder, "references"), refs);
                return UninstallDisposition.HasInstallReferences;
            }
            Directory.Delete(folder, true);
            return UninstallDisposition.Uninstalled;
        }
    }
}
