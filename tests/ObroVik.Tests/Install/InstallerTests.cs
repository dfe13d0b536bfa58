/*
 * Runs the setup installer's host against copies of the example add-in, then reads back what it
 * wrote. Each test gets its own root folder, with a "sys" subfolder holding a copy of regsvr32.exe
 * that serves as the child's working folder. Host starts InstallHost.exe through ChildRegistry and
 * keeps its exit code and output. ClassesRoot, KeyExists, MsoReferences and TlbFolderExists then
 * inspect the child's registry and files under that root. AssertInstalled and AssertRemoved bundle
 * these checks, and Dispose deletes the root once the test ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace ObroVik.Tests.Install
{
    // The setup installer (005) run as setup runs it, through its host (stubs/InstallHost), on copies of the example
    // add-in. Each job runs in a child process with its own registry, home and working folder (Mono's system and
    // common files folders, so the assembly cache, the type library folder and regsvr32 live there), without
    // MONO_IOMAP (it maps the backslashes of the type library folder for some calls only) and without a display, so an unexpected error dialog fails the job instead of waiting. The error dialog tests run the host
    // in-process and answer the dialog.
    public class InstallerTests : IDisposable
    {
        static readonly string Bin = ChildRegistry.Bin;
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh root named by a new
        /// GUID.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "obrovik-install-" + Guid.NewGuid().ToString("N"));
        readonly string sys;
        string output;

        public InstallerTests()
        {
            sys = Path.Combine(root, "sys");
            Directory.CreateDirectory(sys);
            // The copy placed in the working folder is the one the host's registration calls
            // reach. It records what it registered in a text file there.
            File.Copy(Path.Combine(Bin, "regsvr32.exe"), Path.Combine(sys, "regsvr32.exe"));
        }

        public void Dispose()
        {
            // Errors are swallowed so that a locked or missing folder cannot fail teardown.
            try { Directory.Delete(root, true); } catch { }
        }

        // A folder holding the example add-in and what it needs; returns the add-in's path.
        string AddinFolder(string name)
        {
            string dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            // Dependencies are copied next to the add-in. Tests delete one of them to trigger the
            // dependency check.
            foreach (string f in new[] { "ExampleAddin.dll", "ObroVik.MSO.dll", "Extensibility.dll", "ObroVik.SmartTag.dll" })
                File.Copy(Path.Combine(Bin, f), Path.Combine(dir, f));
            return Path.Combine(dir, "ExampleAddin.dll");
        }

        int Host(params string[] args)
        {
            // The child's output goes into the output field, which later serves as the failure
            // message. The environment changes apply only to the child's process settings.
            return ChildRegistry.Run(root, "InstallHost.exe", args, out output, psi =>
            {
                psi.WorkingDirectory = sys;
                psi.EnvironmentVariables.Remove("MONO_IOMAP");
                psi.EnvironmentVariables.Remove("DISPLAY");
            });
        }

        /// <summary>
        /// An empty name reads the key's default value.
        /// </summary>
        string ClassesRoot(string key, string name = "") { return ChildRegistry.Value(root, "HKCR", key, name); }

        bool KeyExists(string key) { return Directory.Exists(ChildRegistry.KeyDir(root, "HKCR", key)); }

        /// <summary>
        /// Loaded once for the class. It takes the first exported type whose direct base class is
        /// ADXAddinModule, and throws at type setup if there is none.
        /// </summary>
        static readonly Type AddinType = Assembly.LoadFrom(Path.Combine(Bin, "ExampleAddin.dll")).GetExportedTypes().First(t => t.BaseType.FullName == "ObroVik.MSO.ADXAddinModule");
        /// <summary>
        /// The "B" format wraps the GUID in braces, matching how the keys are named.
        /// </summary>
        static readonly string AddinClsid = @"CLSID\" + AddinType.GUID.ToString("B");
        static readonly Assembly Mso = Assembly.LoadFrom(Path.Combine(Bin, "ObroVik.MSO.dll"));
        static readonly string MsoTypeLib = @"TypeLib\" + ComStandIn.Com.GetTypeLibGuidForAssembly(Mso).ToString("B");

        // The add-ins that hold the shared assembly in the cache (<Windows>\assembly, the working folder on Mono).
        string[] MsoReferences()
        {
            string name = Mso.GetName().Name;
            string dir = Path.Combine(sys, "assembly", "GAC_MSIL", name);
            // The reference list is found anywhere under the assembly's cache folder. A missing
            // folder or file yields an empty array, which is what AssertRemoved expects.
            string refs = Directory.Exists(dir) ? Directory.GetFiles(dir, "references", SearchOption.AllDirectories).FirstOrDefault() : null;
            return refs == null ? new string[0] : File.ReadAllLines(refs);
        }

        // The type library folder <CommonProgramFiles>\ObroVik\ObroVik .NET\<full name>: one folder with backslashes in
        // its name on Mono. Listed, not opened by name (this process runs with MONO_IOMAP, which would map them).
        string TlbFolder
        {
            // The combined name keeps its backslashes as literal characters. It is only compared
            // against directory listings, never opened.
            get { return Path.Combine(sys, "ObroVik\\ObroVik .NET\\" + Mso.FullName); }
        }

        bool TlbFolderExists
        {
            // The match is an exact string comparison of full paths as they are listed.
            get { return Directory.GetDirectories(sys).Contains(TlbFolder); }
        }

        void AssertInstalled(string addin)
        {
            // The class must be registered to load through mscoree.dll, with its code base
            // pointing at the exact copy that was installed.
            Assert.Equal(AddinType.FullName, ClassesRoot(AddinClsid + @"\InprocServer32", "Class"));
            Assert.Equal(addin, new Uri(ClassesRoot(AddinClsid + @"\InprocServer32", "CodeBase")).LocalPath);
            Assert.Equal("mscoree.dll", ClassesRoot(AddinClsid + @"\InprocServer32"));
            Assert.Contains(addin, MsoReferences());
            Assert.True(KeyExists(MsoTypeLib));
            // Exactly one type library may exist anywhere under sys, and it must be inside that
            // folder.
            Assert.Equal(new[] { Path.Combine(TlbFolder, Mso.GetName().Name + ".tlb") }, Directory.GetFiles(sys, "*.tlb", SearchOption.AllDirectories));
        }

        void AssertRemoved()
        {
            Assert.False(KeyExists(AddinClsid));
            Assert.Empty(MsoReferences());
            Assert.False(KeyExists(MsoTypeLib));
            Assert.False(TlbFolderExists);
        }

        [Fact]
        public void InstallRegistersTheAddinAndCachesTheSharedAssembly()
        {
            string addin = AddinFolder("app");
            // The child's output is the failure message, so a failing job shows what the host
            // printed.
            Assert.True(0 == Host("/Addin=" + addin, "/GAC=MSO", "/RegAsm=1", "/Check=1", "install"), output);
            AssertInstalled(addin);
        }

        [Fact]
        public void UninstallRemovesWhatInstallWrote()
        {
            string addin = AddinFolder("app");
            Assert.True(0 == Host("/Addin=" + addin, "/GAC=MSO", "/RegAsm=1", "/Check=1", "install"), output);
            Assert.True(0 == Host("/Addin=" + addin, "/GAC=MSO", "/RegAsm=1", "uninstall"), output);
            AssertRemoved();
        }

        [Fact]
        public void RollbackRemovesWhatInstallWrote()
        {
            string addin = AddinFolder("app");
            Assert.True(0 == Host("/Addin=" + addin, "/GAC=MSO", "/RegAsm=1", "/Check=1", "install"), output);
            Assert.True(0 == Host("/Addin=" + addin, "/GAC=MSO", "/RegAsm=1", "rollback"), output);
            AssertRemoved();
        }

        [Fact]
        public void ShimIsRegisteredWithRegsvr32()
        {
            string addin = AddinFolder("app");
            string shim = Path.Combine(Path.GetDirectoryName(addin), "ExampleAddinShim.dll");
            // An empty file is enough, because the shim is only registered by path here.
            File.WriteAllText(shim, "");
            string list = Path.Combine(sys, "registered-servers.txt");
            Assert.True(0 == Host("/Shim=" + shim, "/Check=1", "install"), output);
            // After install the server list holds the shim's path; uninstall must leave it empty.
            Assert.Equal(new[] { shim }, File.ReadAllLines(list));
            Assert.True(0 == Host("/Shim=" + shim, "uninstall"), output);
            Assert.Empty(File.ReadAllLines(list));
        }

        // In-process: answers the error dialog with the named button, giving back the details it showed.
        static int AnswerDialog(string button, out string details, params string[] args)
        {
            // This stays null when no matching dialog appears, and that null is passed back as the
            // details.
            string shown = null;
            using (Timer timer = new Timer() { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        Button b = form.Controls.OfType<Button>().FirstOrDefault(c => c.Text == button);
                        if (b == null)
                            continue;
                        // The timer is stopped first so each dialog is answered only once. Single
                        // throws if the form does not hold exactly one text box.
                        timer.Stop();
                        shown = form.Controls.OfType<TextBox>().Single().Text;
                        b.PerformClick();
                    }
                };
                timer.Start();
                // The host runs on this thread. Its modal dialog pumps messages, which lets the
                // timer ticks above run and press the button.
                int rc = InstallHost.Program.Run(args);
                details = shown;
                return rc;
            }
        }

        [Fact]
        public void MissingDependencyShowsTheErrorDialogAndCancelFailsTheInstall()
        {
            string addin = AddinFolder("app");
            File.Delete(Path.Combine(Path.GetDirectoryName(addin), "Extensibility.dll"));
            string details;
            // Cancel makes the host return 1, and the dialog's text names the missing file.
            Assert.Equal(1, AnswerDialog("Cancel", out details, "/Addin=" + addin, "/Check=1", "install"));
            Assert.Contains("Extensibility.dll", details);
        }

        [Fact]
        public void ErrorDialogOkGoesOnWithTheInstall()
        {
            string addin = AddinFolder("app");
            File.Delete(Path.Combine(Path.GetDirectoryName(addin), "Extensibility.dll"));
            string details;
            Assert.Equal(0, AnswerDialog("OK", out details, "/Addin=" + addin, "/Check=1", "install"));
            Assert.NotNull(details);
            // The in-process run writes to this process's own registry, so the class key is read
            // directly from there.
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(AddinClsid))
                Assert.NotNull(k);
            // Uninstalls again, so this test leaves no class key behind in the process registry.
            InstallHost.Program.Run(new[] { "/Addin=" + addin, "uninstall" });
        }

        [Fact]
        public void DependencyCheckLooksForTheShimsManagedAddin()
        {
            string addin = AddinFolder("app");
            string shim = Path.Combine(Path.GetDirectoryName(addin), "ExampleAddinShim.dll");
            File.WriteAllText(shim, "");
            // The shim stays but its managed add-in is removed. The check must work out the
            // add-in's path from the shim's and report it.
            File.Delete(addin);
            string details;
            Assert.Equal(1, AnswerDialog("Cancel", out details, "/Shim=" + shim, "/Check=1", "install"));
            Assert.Contains(addin, details);
        }

        [Fact]
        public void SharedAssemblyStaysWhileAnotherAddinHoldsIt()
        {
            string first = AddinFolder("app1"), second = AddinFolder("app2");
            // Return codes are not checked on these calls; the reference list and the final
            // AssertRemoved cover them.
            Host("/Addin=" + first, "/GAC=MSO", "/RegAsm=1", "install");
            Host("/Addin=" + second, "/GAC=MSO", "/RegAsm=1", "install");
            // Each install appends its add-in to the list in order.
            Assert.Equal(new[] { first, second }, MsoReferences());
            Assert.True(0 == Host("/Addin=" + first, "/GAC=MSO", "/RegAsm=1", "uninstall"), output);
            Assert.Equal(new[] { second }, MsoReferences());
            // With one holder still listed, uninstall must keep the type library key and folder.
            Assert.True(KeyExists(MsoTypeLib));
            Assert.True(TlbFolderExists);
            Host("/Addin=" + second, "/GAC=MSO", "/RegAsm=1", "uninstall");
            AssertRemoved();
        }
    }
}
