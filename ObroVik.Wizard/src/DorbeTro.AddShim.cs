/*
 * Adds a native C++ shim project next to the managed add-in project and prepares it to build. The
 * shim is made by launching the empty C++ project wizard with a copy of this wizard's context in
 * which only the name, the path and one flag change, and it is then found again by name in the
 * solution. Its two configurations and their tools are set through late binding. Source, header,
 * IDL, registry-script and resource files are then written from numbered templates supplied by
 * utilsObj, added to the project and given per-file settings where needed. Two batch files are
 * written last and the project is saved, using the application, activeContext and resources
 * members and the WriteStrings and ExtractPublicKeyToken helpers.
 */
using System;

using EnvDTE;
using System.Resources;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace ObroVik.Wizard
{
    public partial class DorbeTro : IDTWizard, IWin32Window
    {
        /// <summary>
        /// Adds a native C++ shim project beside the managed project and configures it. It returns
        /// the new project on success. It returns null when the empty C++ project template is not
        /// installed, when the template wizard does not report success, or when any step throws; a
        /// thrown error is passed to NativeMethods.DoError and goes no further. The files and
        /// project items written before a failure are left in place.
        /// </summary>
        private Project AddShim(ADXNewProjectType prjType, ADXProjectLang prjLang, 
            string vsVersion, object utilsObj, 
            string mainProjectLocation, string mainProjectName, string moduleName, string createSolution)
        {

            // Starts as Cancel, so the configuration block runs only when LaunchWizard reports
            // success.
            wizardResult wRes = wizardResult.wizardResultCancel;
            // The createSolution argument is always overwritten here, so every %CreateSolution%
            // token in the build-event command lines below becomes "..\" whatever the caller
            // passed in.
            createSolution = @"..\";

            // Stays null until the search below finds the new project; the method returns it only
            // after the whole setup and the save have finished.
            Project prj = null;

            try
            {
                // Kept for the search after the wizard runs; that loop re-reads Projects.Count on
                // each pass, so it also sees the project the wizard added.
                Solution sln = application.Solution;
                // This template path is looked up by the language GUID of the Visual C++ project
                // templates. The result is then combined with the empty managed C++ project wizard
                // file.
                string wizFile = application.Solution.get_TemplatePath("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}");
                // The empty-project wizard file is expected directly inside that template folder.
                wizFile = Path.Combine(wizFile, "MC++EmptyProj.vsz");
                // If the template file is absent, nothing is created and the method falls through
                // to return null.
                if (File.Exists(wizFile))
                {
                    // activeContext is the context array Visual Studio passed to this wizard.
                    // Index 1 is used as the base project name and index 2 as the parent
                    // directory.
                    string prjName = (string)activeContext[1];

                    // This builds the shim project name from the base name. With base "MyAddin"
                    // and no module, the name is "MyAddinShim". With module "Excel", the name is
                    // "MyAddin_ExcelShim". The same name is later used to find the project and to
                    // name the generated .cpp, .def, .idl, .rc and _i.c files.
                    if (moduleName == string.Empty)
                        prjName += @"Shim";
                    else
                        prjName += @"_" + moduleName + @"Shim";
                    // With parent folder C:\Work and shim name MyAddinShim this is
                    // C:\Work\MyAddinShim, the folder every generated shim file below is written
                    // into.
                    string prjPath = Path.Combine((string)activeContext[2], prjName);


                    // Index 5 of the context is passed to the C++ wizard unchanged.
                    string projectloc = (string)activeContext[5];

                    // This context is handed to the C++ wizard. It is a copy of the incoming
                    // context with the name and path swapped for the shim's, and index 4 forced to
                    // false.
                    object[] contextParams = new object[7];
                    // Index 0 is copied as it is.
                    contextParams[0] = activeContext[0];
                    contextParams[1] = prjName;
                    contextParams[2] = prjPath;
                    // Index 3 is cast to string, so a value of another type throws and ends in the
                    // catch block with a null result.
                    contextParams[3] = (string)activeContext[3];
                    contextParams[4] = false;
                    contextParams[5] = projectloc;
                    // Index 6 is copied last; activeContext needs at least seven entries,
                    // otherwise the indexing throws and the method returns null through the catch
                    // block.
                    contextParams[6] = activeContext[6];

                    // Add the shim Visual C++ project to the solution
                    wRes = application.LaunchWizard(wizFile, ref contextParams);
                    

                    // LaunchWizard does not return the project it created. The new project has to
                    // be found again by name in the solution. Solution.Projects is a 1-based
                    // collection.
                    if (wRes == wizardResult.wizardResultSuccess)
                    {
                        // identify the project
                        for (int i = 1; i <= sln.Projects.Count; i++)
                        {
                            // Names are compared with NativeMethods.CompareADXStrings, and the
                            // first match ends the search.
                            if (NativeMethods.CompareADXStrings(sln.Projects.Item(i).Name, prjName))
                            {
                                prj = sln.Projects.Item(i);
                                break;
                            }
                        }

                        // If no project matched prjName, prj is still null here. The access then
                        // throws and is handled by the catch block, so the method returns null.
                        object VCProject = prj.Object;

                        // work out the VCConfigurations collection (a late-bound object)
                        object VCConfigurations = VCProject.GetType().InvokeMember(@"Configurations", BindingFlags.GetProperty, null, VCProject, null);

                        // get each of the two VCConfiguration objects in the collection in turn
                        for (int i = 1; i <= 2; i++)
                        {
                            // Configuration 1 is treated as Debug and configuration 2 as Release
                            // throughout this method. This relies on the template creating them in
                            // that order and on there being at least two.
                            object VCConfiguration = VCConfigurations.GetType().InvokeMember(@"Item", BindingFlags.InvokeMethod, null, VCConfigurations, new object[] { i });
                            // Every InvokeMember below throws if the object lacks the named member
                            // or refuses the value. That exception leaves the method through the
                            // catch block, and the settings made up to that point stay as they
                            // are.
                            string cfgName = "Debug";
                            if (i == 2) cfgName = "Release";

                            // set various properties of each VCConfiguration
                            VCConfiguration.GetType().InvokeMember("OutputDirectory", BindingFlags.SetProperty, null, VCConfiguration, new object[] { cfgName });
                            // A configuration's output and intermediate files share one folder
                            // named after it, Debug or Release.
                            VCConfiguration.GetType().InvokeMember("IntermediateDirectory", BindingFlags.SetProperty, null, VCConfiguration, new object[] { cfgName });
                            // ConfigurationType 2 builds the shim as a dynamic library.
                            // ManagedExtensions is turned off so the shim is compiled as native
                            // code, not as managed C++.
                            VCConfiguration.GetType().InvokeMember("ConfigurationType", BindingFlags.SetProperty, null, VCConfiguration, new object[] { 2 });
                            // Both configurations get the same ATL and character-set values. The
                            // option that minimises C runtime use is set only for Debug, so
                            // Release keeps the template's value.
                            VCConfiguration.GetType().InvokeMember("useOfATL", BindingFlags.SetProperty, null, VCConfiguration, new object[] { 1 });
                            if (i == 1)
                                VCConfiguration.GetType().InvokeMember("ATLMinimizesCRunTimeLibraryUsage", BindingFlags.SetProperty, null, VCConfiguration, new object[] { true });
                            VCConfiguration.GetType().InvokeMember("CharacterSet", BindingFlags.SetProperty, null, VCConfiguration, new object[] { 1 });
                            VCConfiguration.GetType().InvokeMember("ManagedExtensions", BindingFlags.SetProperty, null, VCConfiguration, new object[] { false });

                            // work out the Tools collection on each VCConfiguration
                            object Tools = VCConfiguration.GetType().InvokeMember("Tools", BindingFlags.GetProperty, null, VCConfiguration, null);

                            // Declared outside the loop and replaced for each tool; only the
                            // current item is used.
                            object tool = null;
                            // The tool count is read once before the loop. Tools is also a
                            // 1-based collection.
                            for (int toolCount = Convert.ToInt32(Tools.GetType().InvokeMember("Count", BindingFlags.GetProperty, null, Tools, null)), toolIndex = 1; toolIndex <= toolCount; toolIndex++)
                            {
                                // The is-tests that follow pick a branch by the interface the tool
                                // object exposes. A tool that matches none of them keeps the
                                // settings the template gave it.
                                tool = Tools.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, Tools, new object[] { toolIndex });

                                // now set up the tools

                                if (tool is IVCCLCompilerTool)
                                {
                                    // Debug and Release take different values for debug
                                    // information, the debug or release define, minimal rebuild,
                                    // runtime checks and runtime library, each pair chosen by i,
                                    // with 1 for Debug and 2 for Release.
                                    if (i == 1)
                                        tool.GetType().InvokeMember("DebugInformationFormat", BindingFlags.SetProperty, null, tool, new object[] { 4 });
                                    else
                                        tool.GetType().InvokeMember("DebugInformationFormat", BindingFlags.SetProperty, null, tool, new object[] { 3 });
                                    // CompileAsManaged 0 keeps each source file native, which
                                    // matches ManagedExtensions being off above.
                                    tool.GetType().InvokeMember("CompileAsManaged", BindingFlags.SetProperty, null, tool, new object[] { 0 });
                                    // Set the same way in both configurations.
                                    tool.GetType().InvokeMember("Detect64BitPortabilityProblems", BindingFlags.SetProperty, null, tool, new object[] { true });
                                    // Both define lists share WIN32, _WINDOWS and _USRDLL and
                                    // differ only in _DEBUG versus NDEBUG.
                                    if (i == 1)
                                        tool.GetType().InvokeMember("PreprocessorDefinitions", BindingFlags.SetProperty, null, tool, new object[] { "WIN32;_WINDOWS;_DEBUG;_USRDLL" });
                                    else
                                        tool.GetType().InvokeMember("PreprocessorDefinitions", BindingFlags.SetProperty, null, tool, new object[] { "WIN32;_WINDOWS;NDEBUG;_USRDLL" });
                                    if (i == 1)
                                        tool.GetType().InvokeMember("MinimalRebuild", BindingFlags.SetProperty, null, tool, new object[] { true });
                                    else
                                        tool.GetType().InvokeMember("MinimalRebuild", BindingFlags.SetProperty, null, tool, new object[] { false });
                                    // Debug sets nonzero runtime-check and runtime-library values,
                                    // while Release sets both to zero.
                                    if (i == 1)
                                    {
                                        tool.GetType().InvokeMember("BasicRuntimeChecks", BindingFlags.SetProperty, null, tool, new object[] { 3 });
                                        tool.GetType().InvokeMember("RuntimeLibrary", BindingFlags.SetProperty, null, tool, new object[] { 1 });
                                    }
                                    else
                                    {
                                        tool.GetType().InvokeMember("BasicRuntimeChecks", BindingFlags.SetProperty, null, tool, new object[] { 0 });
                                        tool.GetType().InvokeMember("RuntimeLibrary", BindingFlags.SetProperty, null, tool, new object[] { 0 });
                                    }
                                    // Usage mode 2 makes every source file use the precompiled
                                    // header. StdAfx.cpp is switched to mode 1 further down so it
                                    // creates that header, and the generated _i.c files are
                                    // switched to mode 0.
                                    tool.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, tool, new object[] { 2 });
                                    // These optimisation and code-generation settings are made
                                    // only for Release; Debug keeps the template's values for
                                    // them.
                                    if (i == 2)
                                    {
                                        tool.GetType().InvokeMember("Optimization", BindingFlags.SetProperty, null, tool, new object[] { 2 });
                                        tool.GetType().InvokeMember("InlineFunctionExpansion", BindingFlags.SetProperty, null, tool, new object[] { 1 });
                                        tool.GetType().InvokeMember("StringPooling", BindingFlags.SetProperty, null, tool, new object[] { true });
                                        tool.GetType().InvokeMember("ExceptionHandling", BindingFlags.SetProperty, null, tool, new object[] { 1 });
                                        tool.GetType().InvokeMember("BufferSecurityCheck", BindingFlags.SetProperty, null, tool, new object[] { true });
                                        tool.GetType().InvokeMember("EnableFunctionLevelLinking", BindingFlags.SetProperty, null, tool, new object[] { true });
                                    }
                                }
                                else
                                    if (tool is IVCLinkerTool)
                                {
                                    // The linker writes $(ProjectName).dll into OutDir and exports
                                    // through $(ProjectName).def. That .def file is written below
                                    // as prjName + ".def". If the project name and prjName ever
                                    // differ, the link step will not find it.
                                    tool.GetType().InvokeMember("OutputFile", BindingFlags.SetProperty, null, tool, new object[] { @"$(OutDir)\$(ProjectName).dll" });
                                    tool.GetType().InvokeMember("IgnoreImportLibrary", BindingFlags.SetProperty, null, tool, new object[] { true });
                                    // The macro is followed directly by lib, so this path relies
                                    // on $(FrameworkSDKDir) ending in a path separator.
                                    tool.GetType().InvokeMember("AdditionalLibraryDirectories", BindingFlags.SetProperty, null, tool, new object[] { @"$(FrameworkSDKDir)lib" });
                                    // The shim links against mscoree.lib, taken from the Framework
                                    // SDK lib directory.
                                    tool.GetType().InvokeMember("AdditionalDependencies", BindingFlags.SetProperty, null, tool, new object[] { @"mscoree.lib" });
                                    tool.GetType().InvokeMember ("ModuleDefinitionFile", BindingFlags.SetProperty, null, tool, new object[] { @".\$(ProjectName).def" });
                                    tool.GetType().InvokeMember("SubSystem", BindingFlags.SetProperty, null, tool, new object[] { 2 });
                                    // Named after the project and placed in OutDir beside the DLL.
                                    tool.GetType().InvokeMember("ImportLibrary", BindingFlags.SetProperty, null, tool, new object[] { @"$(OutDir)\$(ProjectName).lib" });
                                    tool.GetType().InvokeMember("TargetMachine", BindingFlags.SetProperty, null, tool, new object[] { 0 });                                    
                                    // Only Release gets these link settings; in Debug, incremental
                                    // linking, reference optimisation and COMDAT folding stay as
                                    // the template set them.
                                    if (i == 2)
                                    {
                                        tool.GetType().InvokeMember("LinkIncremental", BindingFlags.SetProperty, null, tool, new object[] { 1 });
                                        tool.GetType().InvokeMember("OptimizeReferences", BindingFlags.SetProperty, null, tool, new object[] { 2 });
                                        tool.GetType().InvokeMember("EnableCOMDATFolding", BindingFlags.SetProperty, null, tool, new object[] { 2 });
                                    }
                                }
                                else
                                    if (tool is IVCPreLinkEventTool)
                                {
                                    // The pre-link event runs a command line built from a resource
                                    // string picked by the main project's language and
                                    // configuration. Each %CreateSolution% token is replaced by
                                    // createSolution. For the C#, J# and VB cases, bin\Debug and
                                    // bin\Release are first created under the main project. The
                                    // C++ case creates Debug and Release there instead. Chrome
                                    // creates no folders and uses one command for both
                                    // configurations. Any other language leaves CommandLine unset.
                                    switch (prjLang)
                                    {
                                        // C# and J# share the Sharp resource strings and the
                                        // bin\Debug and bin\Release folders.
                                        case ADXProjectLang.CSharp:
                                        case ADXProjectLang.JSharp:
                                            // These folders are checked on both configuration
                                            // passes; on the second pass Directory.Exists finds
                                            // them and nothing is created.
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Debug")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Debug"));
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Release")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Release"));
                                            // Configuration 1 takes the Debug command and
                                            // configuration 2 the Release command, each with
                                            // %CreateSolution% replaced by ..\ as set at the top.
                                            if (i == 1)
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] { resources.GetString("CppShimPreLinkToolSharpDebug").Replace(@"%CreateSolution%", createSolution) });
                                            else
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool,
                                                    new object[] { resources.GetString("CppShimPreLinkToolSharpRelease").Replace(@"%CreateSolution%", createSolution) });
                                            break;
                                        // VB uses the same bin folders as C#, but with its own
                                        // resource strings.
                                        case ADXProjectLang.VB:
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Debug")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Debug"));
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Release")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Release"));
                                            if (i == 1)
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] { resources.GetString("CppShimPreLinkToolVBDebug").Replace(@"%CreateSolution%", createSolution) });
                                            else
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool,                                                   
                                                    new object[] { resources.GetString("CppShimPreLinkToolVBRelease").Replace(@"%CreateSolution%", createSolution) });
                                            break;
                                        // For C++ the folders are Debug and Release directly under
                                        // the main project, not under bin.
                                        case ADXProjectLang.CPP:
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"Debug")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"Debug"));
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"Release")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"Release"));
                                            if (i == 1)
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] {resources.GetString("CppShimPreLinkToolCPPDebug").Replace(@"%CreateSolution%", createSolution) });
                                            else
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] {resources.GetString("CppShimPreLinkToolCPPRelease").Replace(@"%CreateSolution%", createSolution) });
                                            break;
                                        // Chrome has one command for both passes and creates no
                                        // folders, so i is not consulted here.
                                        case ADXProjectLang.Chrome:
                                            tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                new object[] {resources.GetString("CppShimPreLinkToolChrome").Replace(@"%CreateSolution%", createSolution)});
                                            break;
                                    }
                                    // The pre-link step is described with the PerformingUnreg
                                    // resource text and stays part of the build (ExcludedFromBuild
                                    // 0).
                                    tool.GetType().InvokeMember("Description", BindingFlags.SetProperty, null, tool, new object[] { resources.GetString("PerformingUnreg") });
                                    tool.GetType().InvokeMember("ExcludedFromBuild", BindingFlags.SetProperty, null, tool, new object[] { 0 });
                                }
                                else
                                    if (tool is IVCPostBuildEventTool)
                                {
                                    // The post-build event follows the same choice of language and
                                    // folders as the pre-link event above, using the matching
                                    // post-build resource strings.
                                    switch (prjLang)
                                    {
                                        case ADXProjectLang.CSharp:
                                        case ADXProjectLang.JSharp:
                                            // These are the same folders as in the pre-link
                                            // branch; whichever of the two event branches runs
                                            // first creates them, and later checks find them.
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Debug")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Debug"));
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Release")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Release"));
                                            if (i == 1)
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] {resources.GetString("CppShimPostBuildToolSharpDebug").Replace(@"%CreateSolution%", createSolution) });
                                            else
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] {resources.GetString("CppShimPostBuildToolSharpRelease").Replace(@"%CreateSolution%", createSolution) });
                                            break;
                                        case ADXProjectLang.VB:
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Debug")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Debug"));
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"bin\Release")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"bin\Release"));
                                            if (i == 1)
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] {resources.GetString("CppShimPostBuildToolVBDebug").Replace(@"%CreateSolution%", createSolution) });
                                            else
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] {resources.GetString("CppShimPostBuildToolVBRelease").Replace(@"%CreateSolution%", createSolution) });
                                            break;
                                        case ADXProjectLang.CPP:
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"Debug")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"Debug"));
                                            if (!Directory.Exists(Path.Combine(mainProjectLocation, @"Release")))
                                                Directory.CreateDirectory(Path.Combine(mainProjectLocation, @"Release"));
                                            // For C++ the post-build command is again chosen by i
                                            // from the Debug and Release resource strings.
                                            if (i == 1)
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] { resources.GetString("CppShimPostBuildToolCPPDebug").Replace(@"%CreateSolution%", createSolution) });
                                            else
                                                tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                    new object[] { resources.GetString("CppShimPostBuildToolCPPRelease").Replace(@"%CreateSolution%", createSolution) });
                                            break;
                                        // Chrome again uses one post-build command for both
                                        // configurations.
                                        case ADXProjectLang.Chrome:
                                            tool.GetType().InvokeMember("CommandLine", BindingFlags.SetProperty, null, tool, 
                                                new object[] { resources.GetString("CppShimPostBuildToolChrome").Replace(@"%CreateSolution%", createSolution) });
                                            break;
                                    }
                                    // Labelled with the PerformingReg resource text, the
                                    // counterpart of PerformingUnreg on the pre-link step.
                                    tool.GetType().InvokeMember("Description", BindingFlags.SetProperty, null, tool, new object[] { resources.GetString("PerformingReg") });
                                    // The post-build event is created with ExcludedFromBuild set
                                    // to 1, so it is configured but does not run until that flag
                                    // is changed.
                                    tool.GetType().InvokeMember("ExcludedFromBuild", BindingFlags.SetProperty, null, tool, new object[] { 1 });
                                }
                                else
                                        if (tool is IVCResourceCompilerTool)
                                {
                                    // The resource compiler gets the same _DEBUG or NDEBUG symbol
                                    // as the C++ compiler in each configuration.
                                    if (i == 1)
                                        tool.GetType().InvokeMember("PreprocessorDefinitions", BindingFlags.SetProperty, null, tool, new object[] { "_DEBUG" });
                                    else
                                        tool.GetType().InvokeMember("PreprocessorDefinitions", BindingFlags.SetProperty, null, tool, new object[] { "NDEBUG" });
                                    // $(IntDir) is the intermediate directory, which the
                                    // configuration loop made the same folder as the output
                                    // directory, Debug or Release.
                                    tool.GetType().InvokeMember("AdditionalIncludeDirectories", BindingFlags.SetProperty, null, tool, new object[] { "$(IntDir)" });
                                }
                                else
                                            if (!(tool is IVCBscMakeTool) && !(tool is IVCCustomBuildTool) && tool is IVCMidlTool)
                                {
                                    if (i == 1)
                                        tool.GetType().InvokeMember("PreprocessorDefinitions", BindingFlags.SetProperty, null, tool, new object[] { "_DEBUG" });
                                    else
                                        tool.GetType().InvokeMember("PreprocessorDefinitions", BindingFlags.SetProperty, null, tool, new object[] { "NDEBUG" });
                                    // These project-level MIDL settings apply to the shim's own
                                    // .idl; the msaddndr, rtdserver and mstag .idl files override
                                    // some of them per file further down.
                                    tool.GetType().InvokeMember("GenerateStublessProxies", BindingFlags.SetProperty, null, tool, new object[] { true });
                                    // With the project named MyAddinShim, MIDL writes
                                    // MyAddinShim.h and MyAddinShim_i.c, and the second matches
                                    // the placeholder written later. The DLL data file name is set
                                    // empty.
                                    tool.GetType().InvokeMember("HeaderFileName", BindingFlags.SetProperty, null, tool, new object[] { @"$(ProjectName).h" });
                                    tool.GetType().InvokeMember("DLLDataFileName", BindingFlags.SetProperty, null, tool, new object[] { string.Empty });
                                    tool.GetType().InvokeMember("InterfaceIdentifierFileName", BindingFlags.SetProperty, null, tool, new object[] { @"$(ProjectName)_i.c" });
                                    tool.GetType().InvokeMember("ProxyFileName", BindingFlags.SetProperty, null, tool, new object[] { @"$(ProjectName)_p.c" });
                                }
                            }
                        }

                        // Create the Loader.cpp, Loader.h, <project>.cpp and <project>.def files for the project
                        string content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 48 }));
                        // Each template comes back as one string, with lines separated by an
                        // apostrophe. Split always returns at least one element, so the Length
                        // check always succeeds. Template text must therefore not contain
                        // apostrophes of its own, or a line would be broken there.
                        string[] contentLines = content.Split('\'');
                        if (contentLines.Length > 0)
                        {
                            // Each generated file is written under prjPath and then added to the
                            // project by its full path through the late-bound AddFile.
                            this.WriteStrings(Path.Combine(prjPath, @"Loader.cpp"), contentLines);
                            // The AddFile result is dropped here. It is kept only for files whose
                            // per-file settings change later: the interface .idl files, the _i.c
                            // files and StdAfx.cpp.
                            VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Loader.cpp") });
                        }
                        // Loader.cpp and Loader.h are written as the templates give them, with no
                        // token replaced.
                        content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 49 }));
                        contentLines = content.Split('\'');
                        if (contentLines.Length > 0)
                        {
                            this.WriteStrings(Path.Combine(prjPath, @"Loader.h"), contentLines);
                            VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Loader.h") });
                        }
                        content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 50 }));
                        // %SAFE_PROJECT_NAME% in the shim's own sources is the shim name
                        // (prjName). In Config.cpp the same token is instead replaced with the
                        // main project name.
                        content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                        contentLines = content.Split('\'');
                        if (contentLines.Length > 0)
                        {
                            // For shim MyAddinShim this is MyAddinShim.cpp.
                            this.WriteStrings(Path.Combine(prjPath, prjName + ".cpp"), contentLines);
                            VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".cpp") });
                        }
                        content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 51 }));
                        content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                        contentLines = content.Split('\'');
                        if (contentLines.Length > 0)
                        {
                            // For shim MyAddinShim this is MyAddinShim.def, the file the linker's
                            // ModuleDefinitionFile setting names when the project name equals
                            // prjName.
                            this.WriteStrings(Path.Combine(prjPath, prjName + ".def"), contentLines);
                            VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".def") });
                        }

                        // Set only by the project-type branches, which create the Generated files
                        // filter; stays null for any other project type.
                        object generatedFilesFilter = null;
                        // Set in all three project-type branches: for the single proxy of Addin
                        // and RTDServer, and for the recognizer proxy of SmartTags.
                        string proxyGuid = String.Empty;
                        // Set and used only in the SmartTags branch.
                        string actionProxyGuid = string.Empty;
                        // Each project type writes its own set of .idl, proxy, .rgs, config and
                        // resource files. Any other type adds only the common files. generatedFilesFilter
                        // then stays null, so the .bat files written below are not added to the
                        // project.
                        switch (prjType)
                        {
                            // The add-in branch writes, in order: the shim .idl, Proxy.cpp,
                            // Proxy.h, Proxy.rgs, Config.cpp, Config.h, StdAfx.h, the shim .rc,
                            // Resource.h, msaddndr.idl and msaddndr_i.c.
                            case ADXNewProjectType.Addin:
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 52 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                // The type library GUID is fresh and used only in the .idl. The
                                // proxy GUID is kept in proxyGuid because the same value must
                                // also appear in Proxy.rgs below; two separate GUIDs there would
                                // register a class the type library does not describe.
                                content = content.Replace("%SAFE_TLB_GUID%", NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
                                proxyGuid = NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString());
                                // The .idl receives the proxy GUID under %SAFE_PROXY_GUID%, the
                                // same token the Proxy.rgs template uses below.
                                content = content.Replace("%SAFE_PROXY_GUID%", proxyGuid);

                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    // The shim .idl keeps the project-level MIDL settings, so it
                                    // produces $(ProjectName).h and $(ProjectName)_i.c.
                                    this.WriteStrings(Path.Combine(prjPath, prjName + ".idl"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".idl") });
                                }

                                // Proxy.cpp needs no substitution; Proxy.h below gets the shim
                                // name.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 53 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Proxy.cpp"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Proxy.cpp") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 54 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Proxy.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Proxy.h") });
                                }


                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 55 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                // Reuses the proxyGuid written into the .idl, so both files name
                                // the same class.
                                content = content.Replace("%SAFE_PROXY_GUID%", proxyGuid);
                                // The .rgs templates are split on ';' rather than on an
                                // apostrophe. This is probably because registry scripts quote
                                // values with apostrophes.
                                contentLines = content.Split(';');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Proxy.rgs"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Proxy.rgs") });
                                }


                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 56 }));
                                // Config.cpp gets the public key token taken from <main
                                // project>.snk in the main project folder. Its ProgID is
                                // "<main>.AddinModule", or "<main>.<module>" when a module name is
                                // given.
                                content = content.Replace("%PUBLIC_KEY_TOKEN%", this.ExtractPublicKeyToken(Path.Combine(mainProjectLocation, mainProjectName + ".snk")));
                                // Here the project name is the main project's, for example MyAddin
                                // rather than MyAddinShim.
                                content = content.Replace("%SAFE_PROJECT_NAME%", mainProjectName);
                                if (moduleName == string.Empty)
                                    content = content.Replace("%SAFE_PROGID%", mainProjectName + ".AddinModule");
                                else
                                    content = content.Replace("%SAFE_PROGID%", mainProjectName + "." + moduleName);
                                // The version token is replaced with the literal text
                                // DEFAULT_NET_VERSION, not with a version worked out here.
                                content = content.Replace("%SAFE_VERSION%", "DEFAULT_NET_VERSION");
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Config.cpp"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Config.cpp") });
                                }
                                // Config.h is written unchanged.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 57 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Config.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Config.h") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 59 }));
                                // The StdAfx.h templates are split on '^', so an apostrophe inside
                                // them is not treated as a line break.
                                contentLines = content.Split('^');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"StdAfx.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"StdAfx.h") });
                                }

                                // The .rc and Resource.h templates used here, 60 and 61, are the
                                // same ones the RTD server branch uses.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 60 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, prjName + ".rc"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".rc") });
                                }


                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 61 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Resource.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Resource.h") });
                                }

                                // Template 82 becomes msaddndr.idl, a second .idl in the project
                                // beside the shim's own.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 82 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    // This copies the add-in interface .idl into the project. Its
                                    // MIDL step is changed in both configurations so it writes
                                    // only msaddndr.h and msaddndr_i.c, with no proxy file and no
                                    // type library.
                                    this.WriteStrings(Path.Combine(prjPath, @"msaddndr.idl"), contentLines);
                                    // AddFile returns the project file object, whose
                                    // per-configuration settings are changed next.
                                    object idlFile = VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"msaddndr.idl") });
                                    // File configurations are indexed 1 and 2, the same two
                                    // indices the project configuration loop uses.
                                    object objTmp = idlFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, idlFile, null);

                                    for (int i = 1; i <= 2; i++)
                                    {
                                        object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                        // Tool is the per-file tool for that configuration. For
                                        // this .idl it takes the MIDL properties set next, which
                                        // override the project-level names for this file only.
                                        object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                        objTmp3.GetType().InvokeMember("HeaderFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { @"msaddndr.h" });
                                        objTmp3.GetType().InvokeMember("InterfaceIdentifierFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { @"msaddndr_i.c" });
                                        objTmp3.GetType().InvokeMember("ProxyFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { "" });
                                        objTmp3.GetType().InvokeMember("GenerateTypeLibrary", BindingFlags.SetProperty, null, objTmp3, new object[] { false });
                                        objTmp3.GetType().InvokeMember("TypeLibraryName", BindingFlags.SetProperty, null, objTmp3, new object[] { "" });
                                    }
                                }

                                // msaddndr_i.c is written from template 83, not left for MIDL to
                                // produce.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 83 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"msaddndr_i.c"), contentLines);
                                    // The AddFilter result is the "Generated files" filter. The
                                    // MIDL-produced _i.c files and the registration batch files
                                    // are added to it.
                                    generatedFilesFilter = VCProject.GetType().InvokeMember("AddFilter", BindingFlags.InvokeMethod, null, VCProject, new object[] { "Generated files" });
                                    // If AddFilter returns null, msaddndr_i.c stays on disk
                                    // without being added to the project. The shim's _i.c
                                    // placeholder is then not written, and the batch files are not
                                    // added.
                                    if (generatedFilesFilter != null)
                                    {
                                        // The filter's AddFile places the file under Generated
                                        // files and returns its file object, which is used for the
                                        // per-file settings.
                                        object generatedFile = generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, @"msaddndr_i.c") });

                                        object objTmp = generatedFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, generatedFile, null);

                                        for (int i = 1; i <= 2; i++)
                                        {
                                            object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                            object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                            // Precompiled headers are turned off for generated C
                                            // files, because they do not include StdAfx.h. Under
                                            // the project-wide mode 2 they would fail to compile.
                                            objTmp3.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, objTmp3, new object[] { 0 });
                                        }

                                        // An empty <shim>_i.c is written in advance so the file
                                        // can be added to the project now. MIDL overwrites it with
                                        // the shim's own .idl output when the project builds.
                                        contentLines = new string[0];
                                        this.WriteStrings(Path.Combine(prjPath, prjName + "_i.c"), contentLines);
                                        // generatedFile and objTmp are reused for the placeholder,
                                        // so the settings below apply to the new file object.
                                        generatedFile = generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, prjName + "_i.c") });

                                        objTmp = generatedFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, generatedFile, null);

                                        for (int i = 1; i <= 2; i++)
                                        {
                                            object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                            object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                            objTmp3.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, objTmp3, new object[] { 0 });
                                        }
                                    }
                                }
                                // The add-in branch ends here; StdAfx.cpp and the batch files
                                // below are common to all project types.
                                break;

                            // The RTD server branch follows the add-in branch. The differences are
                            // that it reuses the shared Proxy.rgs, .rc and Resource.h templates
                            // (55, 60, 61) and uses a fixed "<main>.RTDServerModule" ProgID.
                            case ADXNewProjectType.RTDServer:
                                // Create the <project>.idl, Proxy.cpp, Proxy.h, Proxy.rgs, Config.cpp, Config.h, StdAfx.h and <project>.rc files for the RTD server
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 84 }));
                                // The RTD server gets its own new type library and proxy GUIDs,
                                // under the same token names as the add-in .idl.
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                content = content.Replace("%SAFE_TLB_GUID%", NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
                                proxyGuid = NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString());
                                content = content.Replace("%SAFE_PROXY_GUID%", proxyGuid);
                                contentLines = content.Split('\'');

                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, prjName + ".idl"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".idl") });
                                }

                                // Proxy.cpp and Proxy.h come from RTD-specific templates 63 and
                                // 64, while Proxy.rgs below uses the shared template.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 63 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Proxy.cpp"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Proxy.cpp") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 64 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Proxy.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Proxy.h") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 55 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                // The shared Proxy.rgs template receives this branch's proxyGuid,
                                // which matches the RTD .idl.
                                content = content.Replace("%SAFE_PROXY_GUID%", proxyGuid);
                                contentLines = content.Split(';');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Proxy.rgs"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Proxy.rgs") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 66 }));
                                // The public key token again comes from <main project>.snk in the
                                // main project folder.
                                content = content.Replace("%PUBLIC_KEY_TOKEN%", this.ExtractPublicKeyToken(Path.Combine(mainProjectLocation, mainProjectName + ".snk")));
                                content = content.Replace("%SAFE_PROJECT_NAME%", mainProjectName);
                                content = content.Replace("%SAFE_PROGID%", mainProjectName + ".RTDServerModule");
                                content = content.Replace("%SAFE_VERSION%", "DEFAULT_NET_VERSION");
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Config.cpp"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Config.cpp") });
                                }
                                // Config.h comes from template 67 and is written unchanged.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 67 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Config.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Config.h") });
                                }

                                // The RTD StdAfx.h template, 65, is split on '^' like the add-in
                                // one.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 65 }));
                                contentLines = content.Split('^');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"StdAfx.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"StdAfx.h") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 60 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, prjName + ".rc"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".rc") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 61 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Resource.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Resource.h") });
                                }

                                // rtdserver.idl gets the same per-file MIDL overrides as
                                // msaddndr.idl, so it writes rtdserver.h and rtdserver_i.c.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 85 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"rtdserver.idl"), contentLines);
                                    object idlFile = VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"rtdserver.idl") });
                                    object objTmp = idlFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, idlFile, null);

                                    for (int i = 1; i <= 2; i++)
                                    {
                                        object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                        object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                        objTmp3.GetType().InvokeMember("HeaderFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { @"rtdserver.h" });
                                        objTmp3.GetType().InvokeMember("InterfaceIdentifierFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { @"rtdserver_i.c" });
                                        objTmp3.GetType().InvokeMember("ProxyFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { "" });
                                        objTmp3.GetType().InvokeMember("GenerateTypeLibrary", BindingFlags.SetProperty, null, objTmp3, new object[] { false });
                                        objTmp3.GetType().InvokeMember("TypeLibraryName", BindingFlags.SetProperty, null, objTmp3, new object[] { "" });
                                    }
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 86 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    // rtdserver_i.c is written from template 86, and the Generated
                                    // files filter is created here for this project type.
                                    this.WriteStrings(Path.Combine(prjPath, @"rtdserver_i.c"), contentLines);
                                    generatedFilesFilter = VCProject.GetType().InvokeMember("AddFilter", BindingFlags.InvokeMethod, null, VCProject, new object[] { "Generated files" });
                                    // A null filter has the same effect as in the add-in branch:
                                    // no placeholder is written and no batch files are added to
                                    // the project.
                                    if (generatedFilesFilter != null)
                                    {
                                        object generatedFile = generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, @"rtdserver_i.c") });

                                        object objTmp = generatedFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, generatedFile, null);

                                        for (int i = 1; i <= 2; i++)
                                        {
                                            object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                            object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                            objTmp3.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, objTmp3, new object[] { 0 });
                                        }

                                        contentLines = new string[0];
                                        // The placeholder _i.c is handled as in the add-in branch,
                                        // with precompiled headers off in both configurations.
                                        this.WriteStrings(Path.Combine(prjPath, prjName + "_i.c"), contentLines);
                                        generatedFile = generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, prjName + "_i.c") });

                                        objTmp = generatedFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, generatedFile, null);

                                        for (int i = 1; i <= 2; i++)
                                        {
                                            object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                            object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                            objTmp3.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, objTmp3, new object[] { 0 });
                                        }
                                    }
                                }

                                // The RTD branch ends here; execution continues with StdAfx.cpp.
                                break;


                            // Smart tags need two proxies, a recognizer and an action, so two
                            // proxy GUIDs are generated. proxyGuid goes into
                            // STRecognizerProxy.rgs and actionProxyGuid into STActionProxy.rgs. Both
                            // must match the GUID1 and GUID2 tokens written into the .idl.
                            case ADXNewProjectType.SmartTags:
                                // Create the <project>.idl, STRecognizerProxy.cpp, STRecognizerProxy.h, STActionProxy.cpp, STActionProxy.h, STRecognizerProxy.rgs, STActionProxy.rgs, Config.cpp, Config.h, StdAfx.h and <project>.rc files for the smart tags
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 68 }));
                                // The smart tag .idl names two proxies, so it takes the shim name,
                                // a new type library GUID and two proxy GUIDs.
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                content = content.Replace("%SAFE_TLB_GUID%", NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString()));
                                proxyGuid = NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString());
                                content = content.Replace("%SAFE_PROXY_GUID1%", proxyGuid);
                                actionProxyGuid = NativeMethods.ToUpperADXString(System.Guid.NewGuid().ToString());
                                // GUID1 in the .idl holds proxyGuid and GUID2 holds
                                // actionProxyGuid; the two .rgs files below reuse these values.
                                content = content.Replace("%SAFE_PROXY_GUID2%", actionProxyGuid);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, prjName + ".idl"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".idl") });
                                }

                                // The recognizer proxy files come from templates 69 and 70 and the
                                // action proxy files from 71 and 72; only the headers receive the
                                // shim name.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 69 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"STRecognizerProxy.cpp"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"STRecognizerProxy.cpp") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 70 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"STRecognizerProxy.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"STRecognizerProxy.h") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 71 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"STActionProxy.cpp"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"STActionProxy.cpp") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 72 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"STActionProxy.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"STActionProxy.h") });
                                }


                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 73 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                // The recognizer .rgs uses the single token %SAFE_PROXY_GUID% and
                                // gets proxyGuid, the value written as GUID1.
                                content = content.Replace("%SAFE_PROXY_GUID%", proxyGuid);
                                contentLines = content.Split(';');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"STRecognizerProxy.rgs"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"STRecognizerProxy.rgs") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 74 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                // The action .rgs gets actionProxyGuid under the same token, which
                                // matches GUID2.
                                content = content.Replace("%SAFE_PROXY_GUID%", actionProxyGuid);
                                contentLines = content.Split(';');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"STActionProxy.rgs"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"STActionProxy.rgs") });
                                }

                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 75 }));
                                // Config.cpp takes the public key token and the main project name,
                                // as in the other branches.
                                content = content.Replace("%PUBLIC_KEY_TOKEN%", this.ExtractPublicKeyToken(Path.Combine(mainProjectLocation, mainProjectName + ".snk")));
                                content = content.Replace("%SAFE_PROJECT_NAME%", mainProjectName);
                                // The smart tag Config.cpp names three managed ProgIDs: the
                                // recognizer, the action and the module class of the main project.
                                content = content.Replace("%SAFE_PROGID1%", mainProjectName + ".SmartTagRecognizerImpl");
                                content = content.Replace("%SAFE_PROGID2%", mainProjectName + ".SmartTagActionImpl");
                                content = content.Replace("%SAFE_PROGID3%", mainProjectName + ".SmartTagModule");
                                // The version token gets the same literal text as in the other
                                // Config.cpp files.
                                content = content.Replace("%SAFE_VERSION%", "DEFAULT_NET_VERSION");
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Config.cpp"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Config.cpp") });
                                }
                                // Config.h from template 76 is written unchanged.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 76 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Config.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Config.h") });
                                }

                                // StdAfx.h from template 77 is split on '^'.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 77 }));
                                contentLines = content.Split('^');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"StdAfx.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"StdAfx.h") });
                                }

                                // Smart tags use their own .rc and Resource.h templates, 78 and
                                // 79, not the shared 60 and 61.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 78 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, prjName + ".rc"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, prjName + ".rc") });
                                }


                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 79 }));
                                content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"Resource.h"), contentLines);
                                    VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"Resource.h") });
                                }

                                // mstag.idl gets the same per-file MIDL overrides as the other
                                // interface .idl files, so it writes mstag.h and mstag_i.c.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 80 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"mstag.idl"), contentLines);
                                    object idlFile = VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"mstag.idl") });
                                    object objTmp = idlFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, idlFile, null);

                                    for (int i = 1; i <= 2; i++)
                                    {
                                        object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                        object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                        objTmp3.GetType().InvokeMember("HeaderFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { @"mstag.h" });
                                        objTmp3.GetType().InvokeMember("InterfaceIdentifierFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { @"mstag_i.c" });
                                        objTmp3.GetType().InvokeMember("ProxyFileName", BindingFlags.SetProperty, null, objTmp3, new object[] { "" });
                                        objTmp3.GetType().InvokeMember("GenerateTypeLibrary", BindingFlags.SetProperty, null, objTmp3, new object[] { false });
                                        objTmp3.GetType().InvokeMember("TypeLibraryName", BindingFlags.SetProperty, null, objTmp3, new object[] { "" });
                                    }

                                }

                                // mstag_i.c is written from template 81, and the Generated files
                                // filter is created here for this project type.
                                content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 81 }));
                                contentLines = content.Split('\'');
                                if (contentLines.Length > 0)
                                {
                                    this.WriteStrings(Path.Combine(prjPath, @"mstag_i.c"), contentLines);
                                    generatedFilesFilter = VCProject.GetType().InvokeMember("AddFilter", BindingFlags.InvokeMethod, null, VCProject, new object[] { "Generated files" });
                                    if (generatedFilesFilter != null)
                                    {

                                        object generatedFile = generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, @"mstag_i.c") });

                                        object objTmp = generatedFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, generatedFile, null);

                                        for (int i = 1; i <= 2; i++)
                                        {
                                            object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                            object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                            objTmp3.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, objTmp3, new object[] { 0 });
                                        }

                                        contentLines = new string[0];
                                        this.WriteStrings(Path.Combine(prjPath, prjName + "_i.c"), contentLines);
                                        // The placeholder is handled the same way as in the other
                                        // two branches.
                                        generatedFile = generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, prjName + "_i.c") });

                                        objTmp = generatedFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, generatedFile, null);

                                        for (int i = 1; i <= 2; i++)
                                        {
                                            object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                            object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                            objTmp3.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, objTmp3, new object[] { 0 });
                                        }

                                    }
                                }

                                // The SmartTags branch ends here; a project type not listed above
                                // skips the switch and gets only the common files.
                                break;

                        }
                        // StdAfx.cpp is added for every project type. In both configurations it is
                        // set to create the precompiled header (mode 1), which the other source
                        // files then use.
                        content = Convert.ToString(utilsObj.GetType().InvokeMember("GetTemplate", BindingFlags.InvokeMethod, null, utilsObj, new object[] { 58 }));
                        // StdAfx.cpp receives the shim name.
                        content = content.Replace("%SAFE_PROJECT_NAME%", prjName);
                        contentLines = content.Split('\'');
                        if (contentLines.Length > 0)
                        {
                            this.WriteStrings(Path.Combine(prjPath, @"StdAfx.cpp"), contentLines);
                            // Its file object is kept so that both configurations can be switched
                            // to create the precompiled header.
                            object stdAfxFile = VCProject.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, VCProject, new object[] { Path.Combine(prjPath, @"StdAfx.cpp") });
                            object objTmp = stdAfxFile.GetType().InvokeMember("FileConfigurations", BindingFlags.GetProperty, null, stdAfxFile, null);

                            for (int i = 1; i <= 2; i++)
                            {
                                object objTmp2 = objTmp.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, objTmp, new object[] { i });
                                object objTmp3 = objTmp2.GetType().InvokeMember("Tool", BindingFlags.GetProperty, null, objTmp2, null);
                                objTmp3.GetType().InvokeMember("UsePrecompiledHeader", BindingFlags.SetProperty, null, objTmp3, new object[] { 1 });
                            }
                        }

                        // One writer variable serves both batch files; each file is closed, which
                        // flushes its text, before the next one is opened.
                        StreamWriter sw;
                        // Pre-Link.bat and Post-Build.bat are written from resource lines, with a
                        // blank line after the first line. File.Create replaces any existing file
                        // of the same name.
                        sw = new StreamWriter(File.Create(Path.Combine(prjPath, "Pre-Link.bat")));
                        // Pre-Link.bat gets the first unregister line, an empty line, then the
                        // second and third lines.
                        sw.WriteLine(resources.GetString("UnregisterShim1"));
                        sw.WriteLine("");
                        sw.WriteLine(resources.GetString("UnregisterShim2"));
                        sw.WriteLine(resources.GetString("UnregisterShim3"));
                        sw.Close();

                        // Post-Build.bat has the same layout, with the register lines.
                        sw = new StreamWriter(File.Create(Path.Combine(prjPath, "Post-Build.bat")));
                        sw.WriteLine(resources.GetString("RegisterShim1"));
                        sw.WriteLine("");
                        sw.WriteLine(resources.GetString("RegisterShim2"));
                        sw.WriteLine(resources.GetString("RegisterShim3"));
                        sw.Close();

                        // The batch files appear in the project only when one of the project-type
                        // branches created the "Generated files" filter.
                        if (generatedFilesFilter != null)
                        {
                            // Added by full path to the same filter as the generated _i.c files.
                            generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, @"Pre-Link.bat") });
                            generatedFilesFilter.GetType().InvokeMember("AddFile", BindingFlags.InvokeMethod, null, generatedFilesFilter, new object[] { Path.Combine(prjPath, @"Post-Build.bat") });
                        }
                        // The project is saved so the configuration and file changes made through
                        // late binding reach the project file before the shim is handed back.
                        VCProject.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, VCProject, null);
                        // Returned only after Save; a failure in Save also ends in the catch block
                        // and a null result.
                        return prj;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception and this wizard object are passed to NativeMethods.DoError, and
                // the exception is not rethrown.
                NativeMethods.DoError(this, ex);
            }
            // Reached when the template file is missing, when the wizard did not succeed, or after
            // a handled exception.
            return null;
        }
    }
}
