using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using ObroVik.Wizard;
using VSStandIn;
using Xunit;

namespace ObroVik.Tests.Package
{
    // The package (002 ADXPackage) as Visual Studio runs it, through the Visual Studio stand-in's start (package
    // registration, the About box, a Register/Unregister command on one selected project), in-process, answering the
    // package's message boxes, on a solution holding the example add-in as a C#, a C++ and a Chrome project.
    public class PackageTests : IDisposable
    {
        static readonly string Bin = Path.GetDirectoryName(typeof(PackageTests).Assembly.Location);
        static readonly string Source = Path.GetFullPath(Path.Combine(Bin, @"../../../../examples/ExampleAddin/ExampleAddin.cs"));
        const string CSharp = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}", Cpp = "{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}";
        const string Chrome = "{656346D9-4656-40DA-A068-22D5425D4639}";
        readonly string root = Path.Combine(Path.GetTempPath(), "obrovik-package-" + Guid.NewGuid().ToString("N"));
        readonly string sln;
        readonly List<string> messages = new List<string>();

        public PackageTests()
        {
            Office("install");
            Start("regpkg");
            sln = Path.Combine(root, "Example.sln");
            Directory.CreateDirectory(root);
            File.WriteAllText(sln, "<Solution>" + Project("ExampleAddin", CSharp, ".csproj", true) + Project("ExampleAddinCpp", Cpp, ".vcproj", true)
                + Project("ExampleAddinChrome", Chrome, ".chrome", true) + Project("Plain", CSharp, ".csproj", false) + "</Solution>");
        }

        public void Dispose()
        {
            // the registry is the process's: the hosts go, so later tests see only the hosts they install
            Office("uninstall");
            try { Directory.Delete(root, true); } catch { }
        }

        // The Office stand-in in a process of its own, as a user runs it: the registration runs in another AppDomain or
        // process, which reads the registry from disk, and Mono writes a process's registry values there only seconds later.
        static void Office(string verb)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(Bin, "Office.exe"), verb + " Excel Word Outlook PowerPoint") { UseShellExecute = false }).WaitForExit();
        }

        // A project in the stand-in's format with the example's source; runtime references only when asked.
        string Project(string name, string kind, string ext, bool runtime)
        {
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            File.Copy(Source, Path.Combine(dir, "ExampleAddin.cs"));
            string refs = "<Reference Name=\"System\"/><Reference Name=\"Extensibility\" Path=\"" + Path.Combine(Bin, "Extensibility.dll") + "\" CopyLocal=\"True\"/>";
            if (runtime)
                refs += "<Reference Name=\"ObroVik.MSO.2005\" Path=\"" + Path.Combine(Bin, "ObroVik.MSO.dll") + "\" CopyLocal=\"True\"/>"
                    + "<Reference Name=\"ObroVik.SmartTag.2005\" Path=\"" + Path.Combine(Bin, "ObroVik.SmartTag.dll") + "\" CopyLocal=\"True\"/>";
            File.WriteAllText(Path.Combine(dir, name + ext), "<Project Name=\"" + name + "\" Kind=\"" + kind + "\"><Item Include=\"ExampleAddin.cs\"/>" + refs + "</Project>");
            return "<Project Name=\"" + name + "\" Path=\"" + name + "/" + name + ext + "\"/>";
        }

        // Runs the action, answering each message box it shows (Yes where it asks) and keeping its text.
        void Answering(Action action)
        {
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            using (Timer timer = new Timer() { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => text.DeclaringType.IsInstanceOfType(f)).ToArray())
                    {
                        messages.Add((string)text.GetValue(form));
                        Button yes = form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                        if (yes != null)
                            yes.PerformClick();
                        else
                            form.Close();
                    }
                };
                timer.Start();
                action();
            }
        }

        int Start(params string[] args)
        {
            int rc = 0;
            Answering(() => rc = PackageStart.Run(new[] { "package" }.Concat(args).ToArray()));
            return rc;
        }

        // The wizard through the Visual Studio stand-in's start, with the template library activated for this call only.
        void Wizard(params string[] args)
        {
            TemplateGeneratorStandIn.TemplateGenerator.SetLicenceStateForTest(1);
            try
            {
                Answering(() => VSStandIn.Program.Run(args));
            }
            finally { TemplateGeneratorStandIn.TemplateGenerator.SetLicenceStateForTest(2); }
        }

        static object AddinValue(string host, string progID, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + host + @"\AddIns\" + progID))
                return k == null ? null : k.GetValue(name);
        }

        static RegistryKey VsKey(string name)
        {
            return Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\8.0\" + name);
        }

        string ProjectFile(string name, string ext)
        {
            return File.ReadAllText(Path.Combine(root, name, name + ext));
        }

        [Fact]
        public void RegisterAndUnregisterCSharpProjectThroughThePrimaryOutput()
        {
            Assert.Equal(0, Start("register", sln, "ExampleAddin"));
            Assert.Equal(new[] { "The ADX project registration succeeded." }, messages);
            Assert.Equal("Example Add-in", AddinValue("Excel", "ExampleAddin.AddinModule", "FriendlyName"));
            Assert.Equal("FIRSTSTART", AddinValue("Outlook", "ExampleAddin.AddinModule", "ADXStartMode"));
            Assert.Contains("RegisterForComInterop=\"True\"", ProjectFile("ExampleAddin", ".csproj"));

            Assert.Equal(0, Start("unregister", sln, "ExampleAddin"));
            Assert.Equal("The ADX project unregistration succeeded.", messages.Last());
            Assert.Null(AddinValue("Excel", "ExampleAddin.AddinModule", "FriendlyName"));
            Assert.Contains("<Configuration Name=\"Debug\" OutputPath=\"bin\\Debug\\\" RegisterForComInterop=\"False\"", ProjectFile("ExampleAddin", ".csproj"));
        }

        [Fact]
        public void RegisterAndUnregisterCppProjectThroughTheRegistrationTool()
        {
            Assert.Equal(0, Start("register", sln, "ExampleAddinCpp"));
            Assert.Equal(new[] { "The ADX project registration succeeded." }, messages);
            Assert.Equal("Example Add-in for all users", AddinValue("PowerPoint", "ExampleAddin.AllUsersModule", "FriendlyName"));
            Assert.Contains("Name=\"VCPostBuildEventTool\" ExcludedFromBuild=\"False\"", ProjectFile("ExampleAddinCpp", ".vcproj"));

            Assert.Equal(0, Start("unregister", sln, "ExampleAddinCpp"));
            Assert.Equal("The ADX project unregistration succeeded.", messages.Last());
            Assert.Null(AddinValue("PowerPoint", "ExampleAddin.AllUsersModule", "FriendlyName"));
            Assert.Contains("Name=\"VCPostBuildEventTool\" ExcludedFromBuild=\"True\"", ProjectFile("ExampleAddinCpp", ".vcproj"));
        }

        // Chrome: the output path comes from the project file's PropertyGroup, the add-in is registered for COM too, and
        // the outputs are copied to the project's Temp folder.
        [Fact]
        public void RegisterAndUnregisterChromeProject()
        {
            Assert.Equal(0, Start("register", sln, "ExampleAddinChrome"));
            Assert.Equal(new[] { "The ADX project registration succeeded." }, messages);
            Assert.Equal("Example Add-in", AddinValue("Excel", "ExampleAddin.AddinModule", "FriendlyName"));
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(@"ExampleAddin.AddinModule\CLSID"))
                Assert.NotNull(k);
            Assert.True(File.Exists(Path.Combine(root, "ExampleAddinChrome", "Temp", "ExampleAddinChrome.dll")));

            Assert.Equal(0, Start("unregister", sln, "ExampleAddinChrome"));
            Assert.Equal("The ADX project unregistration succeeded.", messages.Last());
            Assert.Null(AddinValue("Excel", "ExampleAddin.AddinModule", "FriendlyName"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"ExampleAddin.AddinModule\CLSID"));
        }

        // An add-in made by the wizard with its shim project: after the registration the shim is rebuilt, its post-build
        // event copying it beside the add-in; on unregistration the event is excluded and no copy is left.
        [Fact]
        public void ShimProjectsAreRebuiltAfterTheRegistration()
        {
            string shimSln = Path.Combine(root, "Shim", "Sol.sln"), dir = Path.Combine(root, "Shim", "MyAddin");
            Wizard(shimSln, "/project:MyAddin", "/item:AddinModule1.cs", "/param:WIZARD_NAME = ADDINMODULEWIZ", "/param:WIZARD_UI = FALSE");
            // the user picks the module's host application
            string module = Path.Combine(dir, "AddinModule1.cs"), shim = Path.Combine(dir, "bin/Debug", "MyAddin_AddinModule1Shim.dll");
            File.WriteAllText(module, File.ReadAllText(module).Replace("this.AddinName", "this.SupportedApps = ObroVik.MSO.ADXOfficeHostApp.ohaExcel;\n this.AddinName"));

            Assert.Equal(0, Start("register", shimSln, "MyAddin"));
            Assert.Equal(new[] { "Would you like to add a new Visual C++ Shim Project?", "The ADX project registration succeeded." }, messages);
            Assert.Equal("MyAddin", AddinValue("Excel", "MyAddin.AddinModule1", "FriendlyName"));
            Assert.True(File.Exists(shim));

            Assert.Equal(0, Start("unregister", shimSln, "MyAddin"));
            Assert.Equal("The ADX project unregistration succeeded.", messages.Last());
            Assert.Null(AddinValue("Excel", "MyAddin.AddinModule1", "FriendlyName"));
            Assert.False(File.Exists(shim));
        }

        // The chain a user runs: the wizard makes a C# add-in project and adds an Excel add-in module to it, then the
        // package builds, registers and unregisters that project.
        [Fact]
        public void ProjectMadeByTheWizardRegistersAndUnregisters()
        {
            string madeSln = Path.Combine(root, "Made", "Sol.sln");
            Wizard(madeSln, "/context:newproject", "/project:Made", "/param:WIZARD_NAME = ADXWIZ", "/param:", "/param:WIZARD_UI = FALSE", "/param:",
                "/param:WIZARD_LANGUAGE = VC#");
            Wizard(madeSln, "/project:Made", "/item:XlModule.cs", "/param:WIZARD_NAME = EXCELADDINMODULEWIZ", "/param:WIZARD_UI = FALSE");

            Assert.Equal(0, Start("register", madeSln, "Made"));
            Assert.Equal(new[] { "The ADX project registration succeeded." }, messages);
            Assert.Equal("Made", AddinValue("Excel", "Made.AddinModule", "FriendlyName"));

            Assert.Equal(0, Start("unregister", madeSln, "Made"));
            Assert.Equal("The ADX project unregistration succeeded.", messages.Last());
            Assert.Null(AddinValue("Excel", "Made.AddinModule", "FriendlyName"));
        }

        [Fact]
        public void PackageRegistrationWritesAndRemovesThePackageKeys()
        {
            string pkg = typeof(ADXPackage).GUID.ToString("B");
            using (RegistryKey k = VsKey(@"Packages\" + pkg))
            {
                Assert.Equal("ObroVik.Wizard.ADXPackage", k.GetValue("Class"));
                Assert.Equal(Path.Combine(Bin, "ObroVik.Wizard.dll"), k.GetValue("CodeBase"));
                Assert.Equal(207, k.GetValue("ID"));
            }
            using (RegistryKey k = VsKey(@"InstalledProducts\ObroVik .NET"))
                Assert.Equal(pkg, k.GetValue("Package"));
            using (RegistryKey k = VsKey("Menus"))
                Assert.Equal(", 1000, 1", k.GetValue(pkg));
            using (RegistryKey k = VsKey(@"AutoLoadPackages\{f1536ef8-92ec-443c-9ed7-fdadf150da82}"))
                Assert.Equal(0, k.GetValue(pkg));

            Assert.Equal(0, Start("unregpkg"));
            Assert.Null(VsKey(@"Packages\" + pkg));
            Assert.Null(VsKey(@"InstalledProducts\ObroVik .NET"));
            using (RegistryKey k = VsKey("Menus"))
                Assert.Null(k.GetValue(pkg));
        }

        [Fact]
        public void AboutBoxWithoutTheResourceLibraryGivesEmptyStrings()
        {
            Assert.False(File.Exists(Path.Combine(Bin, "1033", "ObroVik.WizardUI.dll")));
            using (Form main = new Form())
            {
                string[] product = new Dte(Bin, main).InstalledProducts().Single();
                Assert.Equal(new[] { "", "", "", "108" }, product.Skip(1));
            }
            Assert.Empty(messages);
        }

        // The build produced nothing: the package reports the missing output instead of registering.
        [Fact]
        public void MissingOutputIsReported()
        {
            File.AppendAllText(Path.Combine(root, "ExampleAddin", "ExampleAddin.cs"), "not C#");
            Start("register", sln, "ExampleAddin");
            Assert.Equal("The '" + Path.Combine(root, "ExampleAddin", "bin/Debug", "ExampleAddin.dll") + "' assembly doesn't exist in the output directory.", messages.Single());
            Assert.Null(AddinValue("Excel", "ExampleAddin.AddinModule", "FriendlyName"));
        }

        // Register is enabled for exactly one selected project that references an ObroVik runtime library.
        [Fact]
        public void CommandRunsOnlyForOneProjectReferencingTheRuntime()
        {
            using (Form main = new Form())
            {
                Dte dte = new Dte(Bin, main);
                dte.SolutionObj.Open(sln);
                dte.LoadAutoLoadPackages();
                dte.Selection.Add(dte.SolutionObj.Projects.Item("Plain"));
                Answering(() => dte.RunCommand(GuidList.guidADXPackageCmdSet, 256));
                dte.Selection.Clear();
                dte.Selection.Add(dte.SolutionObj.Projects.Item("ExampleAddin"));
                dte.Selection.Add(dte.SolutionObj.Projects.Item("ExampleAddinCpp"));
                Answering(() => dte.RunCommand(GuidList.guidADXPackageCmdSet, 256));
                dte.ClosePackages();
                Assert.Empty(dte.BuildLog);
            }
            Assert.Empty(messages);
            Assert.Null(AddinValue("Excel", "ExampleAddin.AddinModule", "FriendlyName"));
        }
    }
}
