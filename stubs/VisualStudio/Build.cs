// Stand-in for Visual Studio's build (EnvDTE SolutionBuild, the Rebuild of a VC configuration and the build events).
// A build is queued and runs after the command that asked for it, as in the IDE; it raises OnBuildBegin, compiles the
// project's C# sources (the one compiler a Mono machine has, whatever the project's language) into the output the
// project names (a C++ project without them: a file standing for its native module; any other project without them
// fails), copies its copy-local references beside it, runs a C++ project's pre-link and post-build events unless
// excluded from the build (through the cmd.exe stand-in), and raises OnBuildDone.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EnvDTE;
using Microsoft.CSharp;
using Microsoft.Win32;

namespace VSStandIn
{
    public partial class VsSolution
    {
        VsSolutionBuild solutionBuild;

        public VsSolutionBuild SolutionBuild
        {
            get { return solutionBuild ?? (solutionBuild = new VsSolutionBuild(this)); }
        }
    }

    public class VsSolutionConfiguration
    {
        public string Name { get; set; }
    }

    public class VsSolutionBuild
    {
        readonly VsSolution solution;
        readonly VsSolutionConfiguration active = new VsSolutionConfiguration { Name = "Debug" };

        public VsSolutionBuild(VsSolution solution)
        {
            this.solution = solution;
        }

        public VsSolutionConfiguration ActiveConfiguration
        {
            get { return active; }
        }

        public VsSolution Parent
        {
            get { return solution; }
        }

        public void BuildProject(string solutionConfiguration, string projectUniqueName, bool waitForBuildToFinish)
        {
            solution.Owner.QueueBuild(solution.Projects.Item(projectUniqueName), solutionConfiguration);
        }
    }

    public partial class VCConfiguration
    {
        public void Rebuild()
        {
            project.Solution.Owner.QueueBuild(project, ConfigurationName);
        }
    }

    public partial class Dte
    {
        readonly Queue<KeyValuePair<VsProject, string>> builds = new Queue<KeyValuePair<VsProject, string>>();
        public readonly List<string> BuildLog = new List<string>();

        public void QueueBuild(VsProject project, string configuration)
        {
            builds.Enqueue(new KeyValuePair<VsProject, string>(project, configuration));
        }

        /// <summary>Runs the queued builds, and the ones their build events queue, one after the other.</summary>
        public void RunBuilds()
        {
            while (builds.Count > 0)
            {
                KeyValuePair<VsProject, string> b = builds.Dequeue();
                BuildEventsObj.RaiseBegin(vsBuildScope.vsBuildScopeProject, vsBuildAction.vsBuildActionRebuildAll);
                // the IDE's message loop keeps running while it builds
                System.Windows.Forms.Application.DoEvents();
                try
                {
                    Build(b.Key, b.Value);
                }
                catch (Exception ex)
                {
                    Log(b.Key.Name + ": " + ex.Message);
                }
                BuildEventsObj.RaiseDone(vsBuildScope.vsBuildScopeProject, vsBuildAction.vsBuildActionRebuildAll);
            }
        }

        void Log(string line)
        {
            BuildLog.Add(line);
            Console.Error.WriteLine(line);
        }

        static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>The output the project names for the configuration (C++: the VC configuration's PrimaryOutput).</summary>
        public static string OutputOf(VsProject project, string configuration)
        {
            if (project.IsVC)
                return Local(((VCProject)project.LanguageObject).Configuration(configuration).PrimaryOutput);
            string dir = Convert.ToString(project.ConfigurationManager.Get(configuration).Properties.Item("OutputPath").Value);
            return Path.Combine(Path.Combine(project.Directory, Local(dir)), Convert.ToString(project.Properties.Item("OutputFileName").Value));
        }

        void Build(VsProject project, string configuration)
        {
            string output = OutputOf(project, configuration);
            Log("------ Rebuild All started: Project: " + project.Name + ", Configuration: " + configuration + " ------");
            List<string> sources = new List<string>(), references = new List<string>();
            foreach (VsProjectItem item in project.Items)
                if (string.Equals(Path.GetExtension(item.Path), ".cs", StringComparison.OrdinalIgnoreCase))
                    sources.Add(Local(item.Path));
            if (project.IsVC)
                foreach (VCReference r in ((VCProject)project.LanguageObject).References.List)
                    references.Add(r.Path != null && Path.IsPathRooted(Local(r.Path)) ? Local(r.Path) : PublicAssembly(r.Name + ".dll"));
            else
                foreach (LangReference r in ((LangProject)project.LanguageObject).References.List)
                    references.Add(Local(r.Path ?? r.Name + ".dll"));
            if (File.Exists(output))
                File.Delete(output);
            Directory.CreateDirectory(Path.GetDirectoryName(output));
            if (project.IsVC)
                RunEvent<VCPreLinkEventTool>(project, configuration, output);
            if (sources.Count > 0)
            {
                CompilerParameters cp = new CompilerParameters(references.ToArray(), output);
                cp.GenerateExecutable = false;
                CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(cp, sources.ToArray());
                foreach (CompilerError e in results.Errors)
                    Log(e.ToString());
                if (results.Errors.HasErrors)
                    throw new Exception("Build failed.");
            }
            else if (project.IsVC)
                // no C++ compiler here: the native module the compiler and linker make is a file naming its sources
                File.WriteAllLines(output, project.Items.ConvertAll(i => i.Name).ToArray());
            else
                throw new Exception("Build failed: the stand-in compiles C# sources only, and the project has none.");
            // Copy-local under the assembly's own name, which the loader probes for (a runtime library installed
            // under its product file name, ObroVik.MSO.2005.dll, is the stand-in assembly ObroVik.MSO).
            foreach (string r in references)
                if (Path.IsPathRooted(r) && File.Exists(r))
                    File.Copy(r, Path.Combine(Path.GetDirectoryName(output), AssemblyName.GetAssemblyName(r).Name + ".dll"), true);
            if (project.IsVC)
                RunEvent<VCPostBuildEventTool>(project, configuration, output);
            Log(project.Name + " -> " + output);
        }

        /// <summary>A C++ configuration's build event of type T, unless excluded from the build, with the IDE's macros expanded.</summary>
        void RunEvent<T>(VsProject project, string configuration, string output) where T : VCBuildEventTool
        {
            foreach (object tool in ((VCProject)project.LanguageObject).Configuration(configuration).ToolList)
            {
                T e = tool as T;
                if (e == null || Convert.ToBoolean(e.ExcludedFromBuild ?? false) || string.IsNullOrEmpty(Convert.ToString(e.CommandLine)))
                    continue;
                string commandLine = Convert.ToString(e.CommandLine).Replace("$(ProjectDir)", project.Directory + Path.DirectorySeparatorChar)
                    .Replace("$(TargetPath)", output).Replace("$(ConfigurationName)", configuration);
                Log(Convert.ToString(e.Description ?? typeof(T).Name));
                int code = Cmd.Run(commandLine.Split('\n'), new string[0], project.Directory, InstallDir);
                if (code != 0)
                    throw new Exception(typeof(T).Name + " failed with exit code " + code + ".");
            }
        }

        /// <summary>A reference by file name, looked up in the IDE's public-assemblies folder.</summary>
        static string PublicAssembly(string file)
        {
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(Root + @"\AssemblyFolders\PublicAssemblies"))
            {
                string dir = k == null ? null : k.GetValue("") as string;
                return string.IsNullOrEmpty(dir) || !File.Exists(Path.Combine(dir, file)) ? file : Path.Combine(dir, file);
            }
        }
    }
}
