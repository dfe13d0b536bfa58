using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using Microsoft.Win32;
using TemplateGeneratorStandIn;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    /// <summary>
    /// The new-project context of the wizard as Visual Studio runs it: through the Visual Studio stand-in's start, on a
    /// machine where the Office stand-in has installed Excel and Word (type libraries and interop assemblies in the GAC
    /// folder, which on Mono lies next to the working folder).
    /// </summary>
    public class NewProjectTests : IDisposable
    {
        readonly AddItemHost host = new AddItemHost();
        readonly string cwd = Directory.GetCurrentDirectory();

        public NewProjectTests()
        {
            Directory.CreateDirectory(Path.Combine(host.Dir, "sys"));
            Directory.SetCurrentDirectory(Path.Combine(host.Dir, "sys"));
            Office.Setup.Install("Excel");
            Office.Setup.Install("Word");
            TemplateGenerator.SetLicenceStateForTest(1);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(cwd);
            host.Dispose();
        }

        wizardResult New(string project, string wizardName, string language)
        {
            List<string> args = new List<string> { host.Sln, "/context:newproject", "/project:" + project, "/param:WIZARD_NAME = " + wizardName, "/param:", "/param:WIZARD_UI = FALSE", "/param:" };
            if (language != null)
                args.Add("/param:WIZARD_LANGUAGE = " + language);
            return host.Run(args.ToArray());
        }

        // ADXWIZ without a language: a C# add-in project with the add-in references, the interop assemblies of the
        // installed hosts (all hosts are targeted; PowerPoint has no type library here) and the module naming them.
        [Fact]
        public void AddinProjectInCSharp()
        {
            Assert.Equal(wizardResult.wizardResultSuccess, New("MyAddin", "ADXWIZ", null));

            string prj = host.File(@"MyAddin/MyAddin.csproj");
            foreach (string name in new[] { "Extensibility", "System.Configuration.Install", "Microsoft.Office.Interop.Excel", "Microsoft.Office.Interop.Word", "office", "Microsoft.Vbe.Interop" })
                Assert.Contains("Name=\"" + name + "\"", prj);
            string library = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PublicAssemblies", "ObroVik.MSO.2005.dll");
            Assert.Contains("Name=\"ObroVik.MSO.2005\" Path=\"" + library + "\" CopyLocal=\"False\" SpecificVersion=\"False\"", prj);
            Assert.Contains("Include=\"AddinModule.cs\"", prj);
            Assert.Contains("Include=\"AssemblyInfo.cs\"", prj);
            Assert.True(host.Exists(@"MyAddin/OfficePIAs/Microsoft.Office.Interop.Excel.dll"));
            Assert.False(host.Exists(@"MyAddin/OfficePIAs/Microsoft.Office.Interop.PowerPoint.dll"));
            string module = host.File(@"MyAddin/AddinModule.cs");
            Assert.Contains("ProgId(\"MyAddin.AddinModule\")", module);
            Assert.Contains("this.SupportedApps = ((ObroVik.MSO.ADXOfficeHostApp)(", module);
            Assert.Contains("ObroVik.MSO.ADXOfficeHostApp.ohaPublisher \r\n", module);
            Assert.DoesNotContain("%SAFE_", module);
            Assert.Contains("Name=\"MyAddin\"", host.File("Sol.sln"));
            Assert.Empty(host.Messages);
        }

        // ADXRTDWIZ in VB: the RTD library only, and Excel's interop assemblies (an RTD server runs in Excel).
        [Fact]
        public void RtdServerProjectInVB()
        {
            Assert.Equal(wizardResult.wizardResultSuccess, New("MyRtd", "ADXRTDWIZ", "VB"));

            string prj = host.File(@"MyRtd/MyRtd.vbproj");
            Assert.Contains("Name=\"ObroVik.RTD.2005\"", prj);
            Assert.DoesNotContain("Name=\"Extensibility\"", prj);
            Assert.Contains("Name=\"Microsoft.Office.Interop.Excel\"", prj);
            Assert.DoesNotContain("Name=\"Microsoft.Office.Interop.Word\"", prj);
            Assert.Contains("Include=\"RTDServerModule.vb\"", prj);
            string module = host.File(@"MyRtd/RTDServerModule.vb");
            Assert.Contains("Inherits ObroVik.RTD.ADXRTDServerModule", module);
            Assert.Contains("ProgId(\"MyRtd.RTDServerModule\")", module);
            Assert.Contains("Name=\"MyRtd\"", host.File("Sol.sln"));
        }

        // ADXSTWIZ in C++: the smart-tag library, header and implementation, and Excel's and Word's interop assemblies.
        [Fact]
        public void SmartTagProjectInCpp()
        {
            Assert.Equal(wizardResult.wizardResultSuccess, New("MyTags", "ADXSTWIZ", "VC"));

            string prj = host.File(@"MyTags/MyTags.vcproj");
            Assert.Contains("Name=\"ObroVik.SmartTag.2005\"", prj);
            Assert.Contains("Name=\"Microsoft.Office.Interop.Word\"", prj);
            Assert.Contains("Include=\"SmartTagModule.h\" FileType=\"1\"", prj);
            Assert.Contains("Include=\"SmartTagModule.cpp\"", prj);
            Assert.Contains("ref class SmartTagModule : public ObroVik::SmartTag::ADXSmartTagModule", host.File(@"MyTags/SmartTagModule.h"));
            Assert.Contains("SmartTagModule::SmartTagModule()", host.File(@"MyTags/SmartTagModule.cpp"));
            Assert.Contains("Name=\"MyTags\"", host.File("Sol.sln"));
        }

        // WIZARD_LANGUAGE picks the project kind and the module's language; Oxygene writes its own SupportedApps.
        [Fact]
        public void LanguageChoosesTheProjectKind()
        {
            Assert.Equal(wizardResult.wizardResultSuccess, New("MyChrome", "ADXWIZ", "Chrome"));

            Assert.Contains("Kind=\"{656346D9-4656-40DA-A068-22D5425D4639}\"", host.File(@"MyChrome/MyChrome.chrome"));
            string module = host.File(@"MyChrome/AddinModule.pas");
            Assert.Contains("System, System.Runtime.InteropServices, ObroVik.MSO;", module);
            Assert.Contains("self.SupportedApps := (", module);
            Assert.False(host.Exists(@"MyChrome/AddinModule.cs"));
        }

        // A type library with a registered primary interop assembly: the GAC copy is referenced. Without one (an older
        // Office): tlbimp makes the interop assembly from the type library.
        [Fact]
        public void PiaFromGacOrTlbimp()
        {
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(@"TypeLib\{00020905-0000-0000-C000-000000000046}\10.0", true))
                k.DeleteValue("PrimaryInteropAssemblyName");

            Assert.Equal(wizardResult.wizardResultSuccess, New("MyPias", "ADXSTWIZ", "VC#"));

            string gac = Path.GetFullPath(Path.Combine(host.Dir, @"assembly/GAC/Microsoft.Office.Interop.Excel"));
            string gacFile = Path.Combine(Directory.GetDirectories(gac)[0], "Microsoft.Office.Interop.Excel.dll");
            Assert.Equal(File.ReadAllBytes(gacFile), File.ReadAllBytes(Path.Combine(host.Dir, @"MyPias/OfficePIAs/Microsoft.Office.Interop.Excel.dll")));
            Assert.Equal("Interop.Word", System.Reflection.AssemblyName.GetAssemblyName(Path.Combine(host.Dir, @"MyPias/OfficePIAs/Interop.Word.dll")).Name);
            string prj = host.File(@"MyPias/MyPias.csproj");
            Assert.Contains("Name=\"Microsoft.Office.Interop.Excel\"", prj);
            Assert.Contains("Name=\"Interop.Word\"", prj);
            Assert.Empty(host.Messages);
        }

        // A project name that is not letters and digits backs out with Execute's message and creates no project.
        [Fact]
        public void InvalidNameBacksOut()
        {
            Assert.Equal(wizardResult.wizardResultBackOut, New("My Addin", "ADXWIZ", "VB"));

            Assert.Equal(new[] { "The project name 'My Addin' is not valid. You can use letters and digits only." }, host.Messages);
            Assert.False(Directory.Exists(Path.Combine(host.Dir, "My Addin")));
            Assert.DoesNotContain("<Project", host.File("Sol.sln"));
        }
    }
}
