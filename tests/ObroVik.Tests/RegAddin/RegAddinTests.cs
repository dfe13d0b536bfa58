/*
 * Runs the registration tool and checks what it writes to its own file-based registry. Each test
 * copies the example add-in and its dependencies into a fresh root\addin folder. Run starts a tool
 * through ChildRegistry with MONO_IOMAP=all and keeps its console output in output, while Dir,
 * Exists and Value read keys back from folders under root. Office installs the chosen hosts first,
 * since add-in keys are written only for installed hosts. Build compiles further add-ins with
 * CodeDom for cases the example lacks.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.CSharp;
using Xunit;

namespace ObroVik.Tests.RegAddin
{
    // The registration tool (001) run as the wizard and a user run it: ObroVik.RegAddin.2005.exe in a child process
    // with its own registry (MONO_REGISTRY_PATH) and home (HKCU) and MONO_IOMAP=all as in the start command, on a
    // copy of the example add-in, with Office hosts installed by the Office stand-in. The registry is read back from
    // Mono's files.
    public class RegAddinTests : IDisposable
    {
        static readonly string Bin = ChildRegistry.Bin;
        readonly string root = Path.Combine(Path.GetTempPath(), "obrovik-regaddin-" + Guid.NewGuid().ToString("N"));
        readonly string addin;
        string output;

        /// <summary>
        /// The ProgIDs of the example's two modules. The second one also writes machine-wide keys.
        /// </summary>
        const string Module = "ExampleAddin.AddinModule", AllUsers = "ExampleAddin.AllUsersModule";
        /// <summary>
        /// The trailing backslash lets a braced GUID be appended directly to form the key.
        /// </summary>
        const string Actions = @"Software\Microsoft\Office\Common\Smart Tag\Actions\", Recognizers = @"Software\Microsoft\Office\Common\Smart Tag\Recognizers\";
        const string Action = "{65379CC9-F075-4E1E-96A9-8C7804707BC3}", Recognizer = "{C4FB674E-EB01-4434-8069-970DEFF29671}";
        /// <summary>
        /// Keys that registration must remove and never write.
        /// </summary>
        const string ShimAction = "{F5FA6645-366B-4423-AEBF-8246D68FE3EB}", ShimRecognizer = "{30D7A65F-BE3D-44B4-BB29-A508C1820034}";
        const string ModuleClsid = @"CLSID\{DD185D4D-8E8A-429C-BF5B-0ED045CE0DFA}", LibId = @"TypeLib\{A7B94E08-D76B-4FEE-863A-E9BF53C0B944}";

        public RegAddinTests()
        {
            addin = Path.Combine(root, "addin", "ExampleAddin.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(addin));
            foreach (string f in new[] { "ExampleAddin.dll", "ObroVik.MSO.dll", "Extensibility.dll", "ObroVik.SmartTag.dll" })
                File.Copy(Path.Combine(Bin, f), Path.Combine(root, "addin", f));
        }

        public void Dispose()
        {
            try { Directory.Delete(root, true); } catch { }
        }

        void Run(string exe, params string[] args)
        {
            // Output is overwritten by each call, so an assertion always sees only the last run.
            ChildRegistry.Run(root, exe, args, out output, psi => psi.EnvironmentVariables["MONO_IOMAP"] = "all");
        }

        void RegAddin(params string[] args) { Run("ObroVik.RegAddin.2005.exe", args); }
        /// <summary>
        /// Prefixes the install verb to the list of hosts.
        /// </summary>
        void Office(params string[] hosts) { Run("Office.exe", new[] { "install" }.Concat(hosts).ToArray()); }

        string Dir(string hive, string key) { return ChildRegistry.KeyDir(root, hive, key); }

        bool Exists(string hive, string key) { return Directory.Exists(Dir(hive, key)); }

        string Value(string hive, string key, string name = "") { return ChildRegistry.Value(root, hive, key, name); }

        static string AddinKey(string host, string progID) { return @"Software\Microsoft\Office\" + host + @"\AddIns\" + progID; }

        // An add-in built here, for what the example does not show; the runtime stand-ins lie beside it.
        string Build(string name, string source)
        {
            // The new assembly is written next to the example, so its dependencies resolve from
            // that folder.
            string dll = Path.Combine(root, "addin", name + ".dll");
            // Compiled against System.dll and the shared assembly. The prefixed using directives
            // let the source use the COM attributes and ADXAddinModule.
            CompilerResults r = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(
                new[] { "System.dll", Path.Combine(Bin, "ObroVik.MSO.dll") }, dll), "using System.Runtime.InteropServices; using ObroVik.MSO; " + source);
            // Fails with the compiler's errors joined into the message.
            Assert.False(r.Errors.HasErrors, string.Join("\n", r.Errors.Cast<CompilerError>()));
            return dll;
        }

        [Fact]
        public void Regasm1_WritesAddinAndSmartTagKeysForInstalledHosts()
        {
            Office("Excel", "Word");
            // Mode "1" registers and mode "2" unregisters. Empty output means the tool printed no
            // error.
            RegAddin("/regasm", addin, "1");
            Assert.Equal("", output);
            foreach (string host in new[] { "Excel", "Word" })
            {
                string key = AddinKey(host, Module);
                Assert.Equal("Example Add-in", Value("HKCU", key, "FriendlyName"));
                Assert.Equal("Shows the registration of an add-in", Value("HKCU", key, "Description"));
                Assert.Equal("0", Value("HKCU", key, "CommandLineSafe"));
                Assert.Equal("FIRSTSTART", Value("HKCU", key, "ADXStartMode"));
                Assert.Equal("3", Value("HKCU", key, "LoadBehavior"));
            }
            Assert.True(Exists("HKCU", Actions + Action));
            Assert.True(Exists("HKCU", Recognizers + Recognizer));
        }

        [Fact]
        public void Regasm2_RemovesTheKeysAndUninstallsControls()
        {
            Office("Excel", "PowerPoint");
            RegAddin("/regasm", addin, "1");
            // A command bars key is created by hand, so the test can see that unregistering
            // removes it.
            Directory.CreateDirectory(Dir("HKCU", @"Software\ObroVik\CommandBars\" + Module));
            RegAddin("/regasm", addin, "2");
            Assert.Equal("", output);
            Assert.False(Exists("HKCU", AddinKey("Excel", Module)));
            Assert.False(Exists("HKCU", AddinKey("PowerPoint", AllUsers)));
            Assert.False(Exists("HKLM", AddinKey("Excel", AllUsers)));
            Assert.False(Exists("HKCU", Actions + Action));
            Assert.False(Exists("HKCU", Recognizers + Recognizer));
            Assert.False(Exists("HKCU", @"Software\ObroVik\CommandBars\" + Module));
        }

        [Fact]
        public void R_RegistersTheAssemblyForComAndItsTypeLibrary()
        {
            string tlb = Path.Combine(root, "ExampleAddin.tlb");
            RegAddin("/r", addin, tlb);
            Assert.Equal("", output);
            Assert.Equal(Module, Value("HKCR", ModuleClsid + @"\ProgID"));
            Assert.Equal("{DD185D4D-8E8A-429C-BF5B-0ED045CE0DFA}", Value("HKCR", Module + @"\CLSID"));
            Assert.Equal(Module, Value("HKCR", ModuleClsid + @"\InprocServer32", "Class"));
            // The code base is the file URI of the add-in's path.
            Assert.Equal(new Uri(addin).AbsoluteUri, Value("HKCR", ModuleClsid + @"\InprocServer32", "CodeBase"));
            Assert.True(File.Exists(tlb));
            // The type library is registered at the path given, and its help folder is the folder
            // holding that file.
            Assert.Equal(tlb, Value("HKCR", LibId + @"\1.0\0\win32"));
            Assert.Equal(root, Value("HKCR", LibId + @"\1.0\HELPDIR"));
        }

        [Fact]
        public void U_UnregistersTheTypeLibraryAndTheAssembly()
        {
            string tlb = Path.Combine(root, "ExampleAddin.tlb");
            RegAddin("/r", addin, tlb);
            RegAddin("/u", addin, tlb);
            Assert.Equal("", output);
            Assert.False(Exists("HKCR", ModuleClsid));
            Assert.False(Exists("HKCR", Module));
            Assert.False(Exists("HKCR", LibId));

            // a type library that is not registered leaves no COM classes behind either
            RegAddin("/r", addin, tlb);
            // The type library's keys are deleted by hand before /u, so unregistering must still
            // remove the class keys on its own.
            Directory.Delete(Dir("HKCR", LibId), true);
            RegAddin("/u", addin, tlb);
            Assert.Equal("", output);
            Assert.False(Exists("HKCR", ModuleClsid));
        }

        [Fact]
        public void HostBits_SelectTheHostsAndVisioKeepsItsOwnTree()
        {
            Office("Excel", "Word", "Visio");
            // The combined host flags select the hosts. Excel is installed but left out, and no
            // friendly name is set, so the class name is used instead.
            string dll = Build("Bits", "[ComVisible(true), Guid(\"0C4E5A51-3B2A-4B57-9E0D-7E6D2E4A1B01\"), ProgId(\"Bits.Module\")] public class M : ADXAddinModule { public M() { SupportedApps = (ADXOfficeHostApp)(2 | 256); } }");
            RegAddin("/regasm", dll, "1");
            Assert.True(Exists("HKCU", AddinKey("Word", "Bits.Module")));
            // Visio's add-in key sits under its own tree rather than the Office one.
            Assert.True(Exists("HKCU", @"Software\Microsoft\Visio\AddIns\Bits.Module"));
            Assert.False(Exists("HKCU", AddinKey("Excel", "Bits.Module")));
            Assert.Equal("M", Value("HKCU", AddinKey("Word", "Bits.Module"), "FriendlyName"));
        }

        [Fact]
        public void OnlyInstalledHostsAreRegistered_AlsoByVersionedProgID()
        {
            Office("Excel", "Word");
            // With the plain Word.Application key gone, Word must still be detected, so detection
            // cannot rest on that key alone.
            Directory.Delete(Dir("HKCR", "Word.Application"), true);
            RegAddin("/regasm", addin, "1");
            Assert.True(Exists("HKCU", AddinKey("Excel", Module)));
            Assert.True(Exists("HKCU", AddinKey("Word", Module)));
            // Outlook was never installed, so no key is written for it.
            Assert.False(Exists("HKCU", AddinKey("Outlook", Module)));
        }

        [Fact]
        public void AllUsers_AlsoWritesHklmWithoutStartMode()
        {
            Office("Excel", "PowerPoint");
            RegAddin("/regasm", addin, "1");
            Assert.Equal("Example Add-in for all users", Value("HKLM", AddinKey("PowerPoint", AllUsers), "FriendlyName"));
            Assert.Equal("2", Value("HKLM", AddinKey("Excel", AllUsers), "LoadBehavior"));
            // Value returns null for a missing value, so the start mode exists only in the
            // per-user key.
            Assert.Null(Value("HKLM", AddinKey("Excel", AllUsers), "ADXStartMode"));
            Assert.Equal("FIRSTSTART", Value("HKCU", AddinKey("Excel", AllUsers), "ADXStartMode"));
            Assert.False(Exists("HKLM", AddinKey("Excel", Module)));
        }

        [Fact]
        public void UseShim_SmartTagsGetNoKeysAndLoseOldOnes()
        {
            // A key created beforehand at the shim's action GUID must be deleted by registration.
            Directory.CreateDirectory(Dir("HKCU", Actions + ShimAction));
            RegAddin("/regasm", addin, "1");
            Assert.False(Exists("HKCU", Actions + ShimAction));
            Assert.False(Exists("HKCU", Recognizers + ShimRecognizer));
            Assert.True(Exists("HKCU", Actions + Action));
        }

        [Fact]
        public void MscoreePath_IsTheSystemOneUnlessTheClassUsesTheLoader()
        {
            // Plain has no register function. Shimmed's function overwrites its own server path,
            // and the tool must keep that value rather than replace it.
            string dll = Build("Loader", "using Microsoft.Win32; " +
                "[ComVisible(true), Guid(\"0C4E5A51-3B2A-4B57-9E0D-7E6D2E4A1B02\")] public class Plain { } " +
                "[ComVisible(true), Guid(\"0C4E5A51-3B2A-4B57-9E0D-7E6D2E4A1B03\")] public class Shimmed { " +
                "[ComRegisterFunction] static void Reg(System.Type t) { Registry.ClassesRoot.CreateSubKey(@\"CLSID\\\" + t.GUID.ToString(\"B\") + @\"\\InprocServer32\").SetValue(\"\", @\"C:\\Shim\\adxloader.dll\"); } }");
            RegAddin("/r", dll, Path.Combine(root, "Loader.tlb"));
            Assert.Equal("", output);
            // A class without its own loader gets the full path of mscoree.dll in the system
            // folder.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mscoree.dll"),
                Value("HKCR", @"CLSID\{0C4E5A51-3B2A-4B57-9E0D-7E6D2E4A1B02}\InprocServer32"));
            Assert.Equal(@"C:\Shim\adxloader.dll", Value("HKCR", @"CLSID\{0C4E5A51-3B2A-4B57-9E0D-7E6D2E4A1B03}\InprocServer32"));
        }

        [Theory]
        [InlineData("/regasm", "ADDIN")]
        [InlineData("/r", "missing.dll", "x.tlb")]
        public void BadArguments_PrintTheErrorAndChangeNothing(params string[] args)
        {
            // The tokens are replaced with the copied add-in and with a path that does not exist;
            // other arguments pass through unchanged.
            RegAddin(args.Select(a => a == "ADDIN" ? addin : a == "missing.dll" ? Path.Combine(root, a) : a).ToArray());
            Assert.NotEqual("", output.Trim());
            // Neither registry folder exists under root afterwards, showing the tool wrote no key
            // at all.
            Assert.False(Directory.Exists(Path.Combine(root, "reg")));
            Assert.False(Directory.Exists(Path.Combine(root, "home")));
        }
    }
}
