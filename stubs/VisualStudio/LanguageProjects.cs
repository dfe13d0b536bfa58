// Stand-in for Visual Studio's language project objects (Project.Object): the C#/VB/J#/Oxygene project with its
// references and key-pair generation, and the Visual C++ project model (VCProject, configurations, tools, files,
// filters). All of them are reached late-bound, so these are plain classes with public members; their state is saved
// in the project file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using EnvDTE;
using Microsoft.Win32;
using ObroVik.Wizard;

namespace VSStandIn
{
    public class LangReference
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool CopyLocal { get; set; }
        public bool SpecificVersion { get; set; }

        public string Identity
        {
            get { return Name; }
        }
    }

    public class LangReferences
    {
        readonly VsProject project;
        public readonly List<LangReference> List = new List<LangReference>();

        public LangReferences(VsProject project)
        {
            this.project = project;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public LangReference Item(int index)
        {
            return List[index - 1];
        }

        public Project ContainingProject
        {
            get { return Forwarder.Wrap<Project>(project); }
        }

        /// <summary>The reference with this identity (the assembly name, without ".dll"), or null.</summary>
        public LangReference Find(string identity)
        {
            return List.Find(r => string.Equals(r.Identity, identity, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds a reference by file name or path; the same assembly again gives the existing one.</summary>
        public LangReference Add(string path)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            LangReference r = Find(name);
            if (r == null)
                List.Add(r = new LangReference { Name = name, Path = Resolve(path), CopyLocal = true, SpecificVersion = true });
            return r;
        }

        // A bare file name is looked up in the IDE's public-assemblies folder, as the Add Reference dialog lists it; one not
        // there (a framework assembly) stays a bare name.
        static string Resolve(string path)
        {
            if (System.IO.Path.IsPathRooted(path))
                return path;
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Dte.Root + @"\AssemblyFolders\PublicAssemblies"))
            {
                string dir = k == null ? null : k.GetValue("") as string;
                return string.IsNullOrEmpty(dir) || !File.Exists(System.IO.Path.Combine(dir, path)) ? path : System.IO.Path.Combine(dir, path);
            }
        }
    }

    /// <summary>Project.Object of a C#, VB, J# or Oxygene project.</summary>
    public class LangProject
    {
        readonly VsProject project;
        readonly LangReferences references;

        public LangProject(VsProject project)
        {
            this.project = project;
            references = new LangReferences(project);
        }

        public LangReferences References
        {
            get { return references; }
        }

        public Project Project
        {
            get { return Forwarder.Wrap<Project>(project); }
        }

        /// <summary>Writes a new strong-name key pair (.snk: the CAPI private-key blob) to path.</summary>
        public void GenerateKeyPairFiles(string path, bool generatePublicKeyFile)
        {
            // The second argument is ignored, so only the key-pair file is written and never a
            // separate public-key file, unlike Visual Studio.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
                File.WriteAllBytes(path, rsa.ExportCspBlob(true));
        }

        internal void Write(XmlElement root)
        {
            foreach (LangReference r in references.List)
                VsProject.Write(VsProject.Add(root, "Reference", null), r);
        }

        internal void Read(XmlElement root)
        {
            foreach (XmlElement e in root.SelectNodes("Reference"))
            {
                LangReference r = new LangReference();
                VsProject.Read(e, r);
                references.List.Add(r);
            }
        }
    }

    // ---- Visual C++ project model ----

    public class VCReference
    {
        public string Name { get; set; }
        public object CopyLocal { get; set; }
        public string Path { get; set; }
    }

    public class VCReferences
    {
        readonly VCProject project;
        public readonly List<VCReference> List = new List<VCReference>();

        public VCReferences(VCProject project)
        {
            this.project = project;
        }

        public VCProject Parent
        {
            get { return project; }
        }

        public int Count
        {
            get { return List.Count; }
        }

        public VCReference Item(int index)
        {
            return List[index - 1];
        }

        public VCReference Add(string path)
        {
            VCReference r = new VCReference { Name = Path.GetFileNameWithoutExtension(path), CopyLocal = true, Path = path };
            List.Add(r);
            return r;
        }
    }

    public class VCProject
    {
        readonly VsProject project;
        readonly VCReferences references;
        readonly List<VCConfiguration> configurations = new List<VCConfiguration>();
        public readonly List<string> Filters = new List<string>();

        public VCProject(VsProject project)
        {
            this.project = project;
            references = new VCReferences(this);
            // Every project gets just these two fixed configurations, whereas a real Visual C++
            // project takes its configurations and platforms from its project file.
            configurations.Add(new VCConfiguration(project, "Debug|Win32"));
            configurations.Add(new VCConfiguration(project, "Release|Win32"));
        }

        public string Name
        {
            get { return project.Name; }
        }

        public string ProjectDirectory
        {
            get { return project.Directory + Path.DirectorySeparatorChar; }
        }

        public Project Object
        {
            get { return Forwarder.Wrap<Project>(project); }
        }

        public VCReferences References
        {
            get { return references; }
        }

        public VCCollection Configurations
        {
            get { return new VCCollection(configurations.ToArray()); }
        }

        public VCConfiguration Configuration(string name)
        {
            return configurations.Find(c => c.Name.StartsWith(name + "|", StringComparison.OrdinalIgnoreCase));
        }

        public VCFile AddFile(string path)
        {
            return project.AddItem(path, null).File;
        }

        public VCFilter AddFilter(string name)
        {
            if (!Filters.Contains(name))
                Filters.Add(name);
            return new VCFilter(project, name);
        }

        public void Save()
        {
            project.Save("");
        }

        internal void Write(XmlElement root)
        {
            foreach (VCReference r in references.List)
                VsProject.Write(VsProject.Add(root, "Reference", null), r);
            foreach (string f in Filters)
                VsProject.Add(root, "Filter", f);
            foreach (VCConfiguration c in configurations)
            {
                XmlElement e = VsProject.Add(root, "VCConfiguration", null);
                VsProject.Write(e, c);
                foreach (object tool in c.ToolList)
                    VsProject.Write(VsProject.Add(e, "Tool", tool.GetType().Name), tool);
            }
        }

        internal void Read(XmlElement root)
        {
            foreach (XmlElement e in root.SelectNodes("Reference"))
            {
                VCReference r = new VCReference();
                VsProject.Read(e, r);
                references.List.Add(r);
            }
            foreach (XmlElement e in root.SelectNodes("Filter"))
                Filters.Add(e.GetAttribute("Name"));
            foreach (XmlElement e in root.SelectNodes("VCConfiguration"))
            {
                VCConfiguration c = configurations.Find(x => x.Name == e.GetAttribute("Name"));
                VsProject.Read(e, c);
                foreach (XmlElement t in e.SelectNodes("Tool"))
                    VsProject.Read(t, c.ToolList.Find(x => x.GetType().Name == t.GetAttribute("Name")));
            }
        }
    }

    /// <summary>A 1-based collection of VC objects (configurations, tools, file configurations).</summary>
    public class VCCollection
    {
        readonly object[] items;

        public VCCollection(object[] items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Length; }
        }

        public object Item(object index)
        {
            // Only a number is accepted here; a name such as "Debug|Win32" makes Convert.ToInt32
            // throw, whereas Visual C++'s collections also look items up by name.
            return items[Convert.ToInt32(index) - 1];
        }
    }

    public partial class VCConfiguration
    {
        readonly VsProject project;
        internal readonly List<object> ToolList = new List<object>
        {
            new VCCLCompilerTool(), new VCLinkerTool(), new VCPreLinkEventTool(), new VCPostBuildEventTool(),
            new VCResourceCompilerTool(), new VCMidlTool(), new VCBscMakeTool(), new VCCustomBuildTool()
        };

        public VCConfiguration(VsProject project, string name)
        {
            this.project = project;
            Name = name;
            ManagedExtensions = 1;
        }

        public string Name { get; private set; }
        public object OutputDirectory { get; set; }
        public object IntermediateDirectory { get; set; }
        public object ConfigurationType { get; set; }
        public object useOfATL { get; set; }
        public object ATLMinimizesCRunTimeLibraryUsage { get; set; }
        public object CharacterSet { get; set; }
        public object ManagedExtensions { get; set; }

        public string ConfigurationName
        {
            get { return Name.Split('|')[0]; }
        }

        public string PrimaryOutput
        {
            // The output is always the project name with ".dll" in OutputDirectory, taken as it
            // stands with no macro expansion, whereas Visual C++ derives it from the linker's
            // output file and the configuration type.
            get { return Path.Combine(Path.Combine(project.Directory, Convert.ToString(OutputDirectory ?? ConfigurationName)), project.Name + ".dll"); }
        }

        public VCCollection Tools
        {
            get { return new VCCollection(ToolList.ToArray()); }
        }
    }

    public class VCCLCompilerTool : IVCCLCompilerTool
    {
        public object DebugInformationFormat { get; set; }
        public object CompileAsManaged { get; set; }
        public object BasicRuntimeChecks { get; set; }
        public object RuntimeLibrary { get; set; }
        public object UsePrecompiledHeader { get; set; }
        public object Optimization { get; set; }
        public object InlineFunctionExpansion { get; set; }
        public object ExceptionHandling { get; set; }
        public object Detect64BitPortabilityProblems { get; set; }
        public object MinimalRebuild { get; set; }
        public object StringPooling { get; set; }
        public object BufferSecurityCheck { get; set; }
        public object EnableFunctionLevelLinking { get; set; }
        public object PreprocessorDefinitions { get; set; }
    }

    public class VCLinkerTool : IVCLinkerTool
    {
        public object OutputFile { get; set; }
        public object AdditionalLibraryDirectories { get; set; }
        public object AdditionalDependencies { get; set; }
        public object ModuleDefinitionFile { get; set; }
        public object ImportLibrary { get; set; }
        public object IgnoreImportLibrary { get; set; }
        public object SubSystem { get; set; }
        public object TargetMachine { get; set; }
        public object LinkIncremental { get; set; }
        public object OptimizeReferences { get; set; }
        public object EnableCOMDATFolding { get; set; }
    }

    public class VCBuildEventTool
    {
        public object CommandLine { get; set; }
        public object Description { get; set; }
        public object ExcludedFromBuild { get; set; }
    }

    public class VCPreLinkEventTool : VCBuildEventTool, IVCPreLinkEventTool { }
    public class VCPostBuildEventTool : VCBuildEventTool, IVCPostBuildEventTool { }

    public class VCResourceCompilerTool : IVCResourceCompilerTool
    {
        public object PreprocessorDefinitions { get; set; }
        public object AdditionalIncludeDirectories { get; set; }
    }

    public class VCMidlTool : IVCMidlTool
    {
        public object PreprocessorDefinitions { get; set; }
        public object HeaderFileName { get; set; }
        public object DLLDataFileName { get; set; }
        public object InterfaceIdentifierFileName { get; set; }
        public object ProxyFileName { get; set; }
        public object GenerateStublessProxies { get; set; }
    }

    public class VCBscMakeTool : IVCBscMakeTool { }
    /// <summary>
    /// These two tools have none of their Visual C++ counterparts' settings (the custom build
    /// tool's command line and outputs, for one), so setting any of them here fails.
    /// </summary>
    public class VCCustomBuildTool : IVCCustomBuildTool { }

    /// <summary>The per-file tool of one configuration (compiler or MIDL settings of that file).</summary>
    public class VCFileTool
    {
        public object UsePrecompiledHeader { get; set; }
        public object HeaderFileName { get; set; }
        public object InterfaceIdentifierFileName { get; set; }
        public object ProxyFileName { get; set; }
        public object TypeLibraryName { get; set; }
        public object GenerateTypeLibrary { get; set; }
    }

    public class VCFileConfiguration
    {
        readonly VCFileTool tool = new VCFileTool();

        public VCFileConfiguration(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public VCFileTool Tool
        {
            get { return tool; }
        }
    }

    public class VCFile
    {
        readonly VsProjectItem item;
        /// <summary>
        /// Every file likewise gets just the two fixed configurations, whatever configurations its
        /// project has, unlike Visual C++.
        /// </summary>
        readonly VCFileConfiguration[] configurations = { new VCFileConfiguration("Debug|Win32"), new VCFileConfiguration("Release|Win32") };

        public VCFile(VsProjectItem item)
        {
            this.item = item;
        }

        public string Name
        {
            get { return item.Name; }
        }

        public string FullPath
        {
            get { return item.Path; }
        }

        public object FileType { get; set; }

        public VCCollection FileConfigurations
        {
            get { return new VCCollection(configurations); }
        }

        internal void Write(XmlElement e)
        {
            VsProject.Write(e, this);
            foreach (VCFileConfiguration c in configurations)
            {
                XmlElement ce = VsProject.Add(e, "FileConfiguration", c.Name);
                VsProject.Write(ce, c.Tool);
            }
        }

        internal void Read(XmlElement e)
        {
            VsProject.Read(e, this);
            foreach (XmlElement ce in e.SelectNodes("FileConfiguration"))
                VsProject.Read(ce, Array.Find(configurations, c => c.Name == ce.GetAttribute("Name")).Tool);
        }
    }

    public class VCFilter
    {
        readonly VsProject project;

        public VCFilter(VsProject project, string name)
        {
            this.project = project;
            Name = name;
        }

        public string Name { get; private set; }

        public VCFile AddFile(string path)
        {
            return project.AddItem(path, Name).File;
        }
    }
}
