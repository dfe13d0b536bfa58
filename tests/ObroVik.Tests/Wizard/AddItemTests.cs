/*
 * Exercises the wizard's add-item path as the host runs it, on a solution folder on disk, and
 * checks the files, project entries and message texts that result. xUnit builds a new
 * AddItemTests, and with it a new AddItemHost and folder, for each test, and calls Dispose
 * afterwards. Tests that expect the wizard to go ahead set licence state 1 first. One test writes
 * its own solution before Add, and the CheckName theory calls the private method directly by
 * reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using TemplateGeneratorStandIn;
using Xunit;

namespace ObroVik.Tests.Wizard
{
    /// <summary>
    /// The add-item context of the wizard (ADXNET.ADXNETWizard) as Visual Studio runs it: through the Visual Studio
    /// stand-in's start, in a solution on disk.
    /// </summary>
    public class AddItemTests : IDisposable
    {
        readonly AddItemHost host = new AddItemHost();

        public void Dispose()
        {
            host.Dispose();
        }

        // Each item kind once, spread over the five languages. The files are rendered with their placeholders filled,
        // added to the saved project with the references, and the solution is saved.
        [Theory]
        [InlineData("CSharp", "CsProj", "PropPage1.cs", "OLPROPERTYPAGEWIZ", "namespace CsProj|public class PropPage1 |ProgId(\"CsProj.PropPage1\")")]
        [InlineData("VB", "VbProj", "AddinModule1.vb", "ADDINMODULEWIZ", "Public Class AddinModule1|'AddinModule1:|ProgId(\"VbProj.AddinModule1\")|AddinName = \"VbProj\"")]
        [InlineData("CPP", "CppProj", "Additional1.cpp", "ADDINADDITIONALMODULEWIZ", "namespace CppProj|ref class Additional1 |ProgId(\"CppProj.Additional1\")")]
        [InlineData("JSharp", "JsProj", "Excel1.jsl", "EXCELADDINMODULEWIZ", "package JsProj;|public class Excel1 extends|ProgId(\"JsProj.Excel1\")")]
        [InlineData("Chrome", "ChProj", "Items1.pas", "OLITEMSEVENTSCLASSWIZ", "namespace ChProj;|Items1 = public class(ADXOutlookItemsEvents)")]
        [InlineData("CSharp", "CsProj", "Folders1.cs", "OLFOLDERSEVENTSCLASSWIZ", "namespace CsProj|class Folders1 : ObroVik.MSO.ADXOutlookFoldersEvents")]
        [InlineData("VB", "VbProj", "Item1.vb", "OLITEMEVENTSCLASSWIZ", "Public Class Item1")]
        [InlineData("CPP", "CppProj", "SheetEvents1.cpp", "XLWORKSHEETEVENTSCLASSWIZ", "namespace CppProj|ref class SheetEvents1 : public ObroVik::MSO::ADXExcelSheetEvents")]
        [InlineData("JSharp", "JsProj", "Sheet1.jsl", "XLWORKSHEETMODULEWIZ", "public class Sheet1 extends|ProgId(\"JsProj.Sheet1\")")]
        [InlineData("Chrome", "ChProj", "Doc1.pas", "WDDOCUMENTMODULEWIZ", "namespace ChProj;|Doc1 = public class(ADXWordDocumentModule)|ProgId('ChProj.Doc1')")]
        public void AddsEachItemKind(string lang, string project, string item, string wizardName, string expected)
        {
            TemplateGenerator.SetLicenceStateForTest(1);

            Assert.Equal(wizardResult.wizardResultSuccess, host.Add(lang, project, item, wizardName));

            // For C++ the class lives in the header, so the fragments are looked for in the .h of
            // the same name, e.g. Additional1.cpp gives CppProj/Additional1.h; the .cpp itself is
            // checked further down.
            string file = Path.Combine(project, lang == "CPP" ? Path.ChangeExtension(item, ".h") : item);
            string text = host.File(file);
            // Each '|'-separated fragment must appear; a value with no bar, such as "Public Class
            // Item1", is checked whole.
            foreach (string part in expected.Split('|'))
                Assert.Contains(part, text);
            // No %SAFE_ placeholder may survive rendering, and with the shim question answered No
            // no ShimProgID may be written.
            Assert.DoesNotContain("%SAFE_", text);
            Assert.DoesNotContain("ShimProgID", text);
            // Assert.All passes on an empty list, so items that raise no box pass, while any box
            // other than the shim question fails the test.
            Assert.All(host.Messages, m => Assert.Equal("Would you like to add a new Visual C++ Shim Project?", m));
            // The project file is named after the project with the extension from entry 3 of the
            // language's row in VSStandIn.Dte.
            string prj = host.File(Path.Combine(project, project + VSStandIn.Dte.LanguageRow(lang, 3)));
            Assert.Contains("Include=\"" + item + "\"", prj);
            Assert.Contains("Name=\"ObroVik.MSO.2005\"", prj);
            Assert.Contains("Name=\"Extensibility\"", prj);
            Assert.Contains("Name=\"" + project + "\"", host.File("Sol.sln"));
            if (lang == "CPP")
            {
                // For C++ both the .cpp and its header join the project, and the .cpp must include
                // the header by its bare name.
                Assert.Contains("Include=\"" + Path.ChangeExtension(item, ".h") + "\"", prj);
                string cpp = host.File(Path.Combine(project, item));
                Assert.Contains("#include \"" + Path.ChangeExtension(item, ".h") + "\"", cpp);
                Assert.DoesNotContain("%SAFE_", cpp);
            }
        }

        // Yes to the shim question: key file, AssemblyKeyFile in AssemblyInfo, and the C++ shim project with its files,
        // configured, saved and in the saved solution.
        [Fact]
        public void AddinModuleWithShimAddsShimProject()
        {
            TemplateGenerator.SetLicenceStateForTest(1);
            // Answer now clicks Yes on the shim question, which leads to the key file and the shim
            // project checked below.
            host.ShimAnswer = DialogResult.Yes;

            Assert.Equal(wizardResult.wizardResultSuccess, host.Add("CSharp", "MyAddin", "AddinModule1.cs", "ADDINMODULEWIZ"));

            Assert.Equal(new[] { "Would you like to add a new Visual C++ Shim Project?" }, host.Messages.ToArray());
            Assert.Contains("this.ShimProgID = \"MyAddin_AddinModule1Shim.Proxy\";", host.File(@"MyAddin/AddinModule1.cs"));
            Assert.True(host.Exists(@"MyAddin/MyAddin.snk"));
            Assert.Contains("Include=\"MyAddin.snk\"", host.File(@"MyAddin/MyAddin.csproj"));
            // After C# unescaping the file must hold ..\\..\\MyAddin.snk with doubled backslashes,
            // itself an escaped literal in the generated AssemblyInfo.cs.
            Assert.Contains("[assembly: AssemblyKeyFile(\"..\\\\..\\\\MyAddin.snk\")]", host.File(@"MyAddin/AssemblyInfo.cs"));

            // The shim project sits in a folder named project_itemShim under the project, and the
            // paths below are relative to it.
            string shim = @"MyAddin/MyAddin_AddinModule1Shim/";
            Assert.Contains("Path=\"" + shim + "MyAddin_AddinModule1Shim.vcproj\"", host.File("Sol.sln"));
            string vcproj = host.File(shim + "MyAddin_AddinModule1Shim.vcproj");
            foreach (string f in new[] { "Loader.cpp", "Loader.h", "MyAddin_AddinModule1Shim.cpp", "MyAddin_AddinModule1Shim.def",
                "MyAddin_AddinModule1Shim.idl", "Proxy.cpp", "Proxy.h", "Proxy.rgs", "Config.cpp", "Config.h", "StdAfx.cpp", "StdAfx.h",
                "MyAddin_AddinModule1Shim.rc", "Resource.h", "msaddndr.idl", "msaddndr_i.c", "MyAddin_AddinModule1Shim_i.c", "Pre-Link.bat", "Post-Build.bat" })
            {
                // The file name is the assertion message, so a failure names the missing file;
                // each file must also be listed in the vcproj.
                Assert.True(host.Exists(shim + f), f);
                Assert.Contains("Include=\"" + f + "\"", vcproj);
            }
            Assert.Contains("ConfigurationType=\"2\"", vcproj);
            // In the vcproj XML &quot; is a double quote: the post-build step calls Post-Build.bat
            // with the built target and the C# project's ..\bin\Debug folder.
            Assert.Contains("CommandLine=\"call &quot;$(ProjectDir)Post-Build.bat&quot; &quot;$(TargetPath)&quot; &quot;$(ProjectDir)..\\bin\\Debug&quot;\"", vcproj);
            Assert.Contains("Description=\"Performing registration...\" ExcludedFromBuild=\"1\"", vcproj);

            // Config.cpp names the add-in class and the token of the project's key
            AssemblyName key = new AssemblyName();
            // The expected token is derived from the .snk the wizard wrote: its public key is set
            // on an AssemblyName, which reduces it to an 8-byte token.
            key.SetPublicKey(new StrongNameKeyPair(System.IO.File.ReadAllBytes(Path.Combine(host.Dir, @"MyAddin/MyAddin.snk"))).PublicKey);
            string config = host.File(shim + "Config.cpp");
            // BitConverter gives hyphenated upper-case hex such as "AB-01"; dropping hyphens and
            // lower-casing turns that into "ab01", so the 8-byte token becomes 16 characters.
            Assert.Contains("PublicKeyToken=" + BitConverter.ToString(key.GetPublicKeyToken()).Replace("-", "").ToLowerInvariant(), config);
            Assert.Contains("L\"MyAddin.AddinModule1\"", config);
            Assert.Contains("MyAddin_AddinModule1Shim.Proxy = s 'Proxy Class'", host.File(shim + "Proxy.rgs"));
            Assert.Contains("regsvr32 /s", host.File(shim + "Post-Build.bat"));
        }

        // C++ has its own shim path: the key comes from sn and AssemblyInfo.cpp's empty attribute is filled in.
        [Fact]
        public void CppAddinModuleWithShimFillsKeyAttribute()
        {
            TemplateGenerator.SetLicenceStateForTest(1);
            host.ShimAnswer = DialogResult.Yes;

            Assert.Equal(wizardResult.wizardResultSuccess, host.Add("CPP", "CppAddin", "AddinModule1.cpp", "ADDINMODULEWIZ"));

            // Unlike the C# case, the key file is named in AssemblyInfo.cpp bare, with no relative
            // path.
            Assert.Contains("[assembly:AssemblyKeyFileAttribute(\"CppAddin.snk\")];", host.File(@"CppAddin/AssemblyInfo.cpp"));
            Assert.Contains("AddinModule1::AddinModule1()", host.File(@"CppAddin/AddinModule1.cpp"));
            // ShimProgID is set in the .cpp, next to the constructor, while the class declaration
            // stays in the header.
            Assert.Contains("this->ShimProgID = S\"CppAddin_AddinModule1Shim.Proxy\";", host.File(@"CppAddin/AddinModule1.cpp"));
            Assert.Contains("public ref class AddinModule1 ", host.File(@"CppAddin/AddinModule1.h"));
            Assert.Contains("CppAddin_AddinModule1Shim.vcproj", host.File("Sol.sln"));
            // The post-build target folder here is the project's ..\Debug, not the ..\bin\Debug
            // used for C#.
            Assert.Contains("&quot;$(ProjectDir)..\\Debug&quot;", host.File(@"CppAddin/CppAddin_AddinModule1Shim/CppAddin_AddinModule1Shim.vcproj"));
        }

        // As shipped the library is not activated: the wizard says so and changes nothing on disk.
        [Fact]
        public void NotActivatedStopsAndChangesNothing()
        {
            // This first Add's result is not checked; it leaves the project, solution and
            // AssemblyInfo.vb that the second Add must not change, and Module1.vb is asserted
            // absent below as well.
            host.Add("VB", "VbProj", "Module1.vb", "OLITEMEVENTSCLASSWIZ");
            string before = host.File(@"VbProj/VbProj.vbproj") + host.File("Sol.sln") + host.File(@"VbProj/AssemblyInfo.vb");
            // Clearing drops any box from the first Add, so Messages[0] is the second Add's.
            host.Messages.Clear();

            Assert.Equal(wizardResult.wizardResultFailure, host.Add("VB", "VbProj", "Module2.vb", "OLITEMEVENTSCLASSWIZ"));

            Assert.Equal("ObroVik library is not activated!", host.Messages[0]);
            Assert.False(host.Exists(@"VbProj/Module1.vb") || host.Exists(@"VbProj/Module2.vb"));
            Assert.Equal(before, host.File(@"VbProj/VbProj.vbproj") + host.File("Sol.sln") + host.File(@"VbProj/AssemblyInfo.vb"));
            // The baseline itself lacks the Extensibility reference, so the first Add added no
            // references either.
            Assert.DoesNotContain("Extensibility", before);
        }

        // An item name that is not letters and digits backs out with Execute's message.
        [Fact]
        public void InvalidItemNameBacksOut()
        {
            TemplateGenerator.SetLicenceStateForTest(1);

            // The hyphen makes the name fail CheckName, so the wizard backs out before writing any
            // file.
            Assert.Equal(wizardResult.wizardResultBackOut, host.Add("CSharp", "CsProj", "My-Module.cs", "OLITEMEVENTSCLASSWIZ"));

            Assert.Equal(new[] { "The item name 'My-Module.cs' is not valid. You can use letters and digits only." }, host.Messages.ToArray());
            Assert.False(host.Exists(@"CsProj/My-Module.cs"));
        }

        // A project of a kind the wizard does not know makes Execute throw.
        [Fact]
        public void UnknownProjectKindIsUnsupported()
        {
            TemplateGenerator.SetLicenceStateForTest(1);
            // The project folder and a minimal solution listing it exist before Add, so the wizard
            // meets an existing project whose Kind it does not handle instead of creating one.
            Directory.CreateDirectory(Path.Combine(host.Dir, "Web"));
            System.IO.File.WriteAllText(Path.Combine(host.Dir, @"Web/Web.proj"), "<Project Name=\"Web\" Kind=\"{E24C65DC-7377-472B-9ABA-BC803B73C61A}\" />");
            System.IO.File.WriteAllText(host.Sln, "<Solution><Project Name=\"Web\" Path=\"Web/Web.proj\" /></Solution>");

            // ThrowsAny accepts any exception type, so only the message is pinned; Run's finally
            // still disposes the timer.
            Exception ex = Assert.ThrowsAny<Exception>(() => host.Add("CSharp", "Web", "Page1.cs", "OLITEMEVENTSCLASSWIZ"));

            Assert.Equal("Unsupported project type.", ex.Message);
        }

        // CheckName: letters and digits only, before the file extension an item name carries.
        [Theory]
        [InlineData("AddinModule1.cs", true)]
        [InlineData("MyAddin", true)]
        [InlineData("Add_in1.cs", false)]
        [InlineData("My Module.vb", false)]
        [InlineData(".cs", false)]
        public void CheckNameAllowsLettersAndDigitsOnly(string name, bool valid)
        {
            // CheckName is private, so it is fetched by reflection and invoked on a new DorbeTro,
            // and Invoke's boxed bool is compared with the expected value; ".cs" fails because
            // nothing is left before the extension, while "MyAddin" passes with none.
            MethodInfo check = typeof(ObroVik.Wizard.DorbeTro).GetMethod("CheckName", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(valid, check.Invoke(new ObroVik.Wizard.DorbeTro(), new object[] { name }));
        }
    }
}
