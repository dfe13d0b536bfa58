/*
 * Tests the IDE expert end to end through one IDE object per process. The Ide property creates it
 * lazily, registering the template generator and loading the expert the first time any test asks
 * for it. Tests run gallery wizards through RunWizard, where a WinForms timer answers the wizard's
 * windows while Execute blocks the test thread. They then check the files written into a fresh
 * temporary folder and the IDE's active project, menu and gallery. Because the IDE is shared,
 * state such as the active project, open modules and remembered location carries over between
 * tests, so each test asserts only on what it just created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BorlandStudio;
using DorbeTro;
using Microsoft.Win32;
using TemplateGeneratorStandIn;
using ADXModuleWizForm;
using Xunit;

namespace ObroVik.Tests.Delphi
{
    // The Delphi IDE expert, driven through the IDE stand-in as the IDE drives it. One IDE per process:
    // it registers the template generator (as the installer does) and loads the expert once.
    public class DelphiExpertTests
    {
        /// <summary>
        /// Backing field for Ide; it stays null until the first test touches the property.
        /// </summary>
        static Ide ide;

        static Ide Ide
        {
            get
            {
                // The null check makes registration and expert loading happen once per process.
                // The first test shows that a second IDERegister call throws, so setup must never
                // repeat.
                if (ide == null)
                {
                    // The generator's assembly is registered before the expert is loaded, so it is
                    // already in place when the expert sets itself up.
                    new ComStandIn.RegistrationServices().RegisterAssembly(typeof(TemplateGenerator).Assembly, AssemblyRegistrationFlags.SetCodeBase);
                    ide = new Ide();
                    ide.LoadExpert(typeof(TADXProjectWizard).Assembly.Location);
                }
                return ide;
            }
        }

        static string NewFolder()
        {
            // The GUID in "N" form gives 32 hex digits without dashes, so every call yields a new
            // folder. Tests sharing the IDE never write into each other's projects, and the
            // folders are not deleted afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "obrovik-delphi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Searches the whole control tree, including nested containers, and takes the first match.
        /// It throws if no control has that name, which fails the step.
        /// </summary>
        static Control C(Form form, string name) { return form.Controls.Find(name, true)[0]; }

        // Runs a gallery wizard while a timer answers its windows: each message box is recorded and
        // closed; each time the dialog is free, the next step acts on it. Gives the messages shown,
        // then the message of the exception that ended the wizard, if any.
        static List<string> RunWizard(int index, int licence, params Action<Form>[] steps)
        {
            List<string> messages = new List<string>();
            Queue<Action<Form>> queue = new Queue<Action<Form>>(steps);
            // The current licence state is read first, so the finally block can put it back even
            // when Execute throws something other than ApplicationException.
            int previous = new TemplateGenerator().IsRegistered();
            TemplateGenerator.SetLicenceStateForTest(licence);
            // A Windows Forms timer ticks on the UI message loop, and that loop keeps running
            // inside the wizard's modal dialog and any message box it opens, so the handler runs
            // while Execute is blocked.
            using (Timer timer = new Timer { Interval = 150 })
            {
                timer.Tick += delegate
                {
                    // Copied to an array because closing a form changes Application.OpenForms
                    // during the loop.
                    Form[] forms = Application.OpenForms.Cast<Form>().ToArray();
                    // Message boxes are matched by type name, and their text is read through
                    // reflection from a non-public field. If that field is missing, GetField
                    // returns null and the tick throws.
                    Form box = forms.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    // Only a visible dialog counts; once Finish or Cancel hides it, no further
                    // step is posted.
                    Form dialog = forms.OfType<TADXModuleWizForm>().FirstOrDefault(f => f.Visible);
                    // An open box always wins. Each tick either closes one box or posts one step,
                    // so a step never runs while an earlier message is still showing.
                    if (box != null)
                    {
                        messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                    else if (dialog != null && queue.Count > 0)
                    {
                        // posted, so that a message box it opens does not block this timer
                        Action<Form> step = queue.Dequeue();
                        // BeginInvoke queues the step on the dialog's thread and returns at once,
                        // so this tick finishes before the step can open a message box.
                        dialog.BeginInvoke((Action)(() => step(dialog)));
                    }
                };
                timer.Start();
                // Execute returns only when the wizard ends. The given steps must therefore close
                // the dialog by Finish or Cancel, or the run never returns.
                try { Ide.Wizards.Items[index].Wizard.Execute(); }
                catch (ApplicationException e) { messages.Add(e.Message); }
                finally { TemplateGenerator.SetLicenceStateForTest(previous); }
            }
            // For an expired trial this holds two entries: the text of the box that was closed,
            // then the message of the exception that ended the wizard.
            return messages;
        }

        static Action<Form> Finish(string location, string name)
        {
            // A single step that fills in both fields and presses Finish. The tests then find the
            // project in a subfolder of location named after the project, for example dir\Sales.
            return f => { C(f, "TbLocation").Text = location; C(f, "TbName").Text = name; ((Button)C(f, "BtnFinish")).PerformClick(); };
        }

        /// <summary>
        /// After a wizard runs, the project it created is the active one, so tests read that
        /// project's file name and references here.
        /// </summary>
        static Project Active { get { return (Project)Ide.Modules.MainProjectGroup.ActiveProject; } }

        static string Read(string dir, string file)
        {
            // Every generated file read through this helper is also checked for a leftover "[!"
            // sequence, so each content assertion covers that as well.
            string text = File.ReadAllText(Path.Combine(dir, file));
            Assert.DoesNotContain("[!", text);
            return text;
        }

        [Fact]
        public void IDERegister_AddsSplashAboutWizardsMenuItemsAndNotification_Once()
        {
            // Touching Ide performs the one-time registration if no earlier test did, so these
            // assertions hold in any test order.
            Ide ide = Ide;
            Assert.Contains("Loading ObroVik .NET", ide.Splash.Messages);
            Assert.Equal("ObroVik .NET", ide.Splash.Bitmaps.Single().Title);
            Assert.Equal("ObroVik .NET v2.7.0.0", ide.About.Entries.Single().Title);
            Assert.Equal(24, ide.About.Entries.Single().BitmapSize.Width);
            // This order fixes the index RunWizard takes: 0 is the add-in wizard, 1 the unit
            // wizard, 2 the RTD server and 3 the smart tag wizard.
            Assert.Equal(new[] { "ObroVik.AddinWizard.2.7", "ObroVik.UnitWizard.2.7", "ObroVik.RTDServerWizard.2.7", "ObroVik.SmartTagWizard.2.7" }, ide.Wizards.Items.Select(i => i.IDString));
            Assert.All(ide.Wizards.Items, i => Assert.Equal(16, i.GlyphSize.Width));
            Assert.Equal("ObroVik .NET RTD Server", ide.Wizards.Items[2].Name);
            string[] names = ide.Menu.Items.Select(i => i.Name).ToArray();
            // The register item must sit directly after RunParametersItem in the menu.
            Assert.Equal("OBDELIXRegister", names[Array.IndexOf(names, "RunParametersItem") + 1]);
            Assert.Equal("Unregister OBDELIX project", ide.Menu.GetMenuItem("OBDELIXUnregister").Text);
            // A second setup throws, and the count check below shows it added no wizards.
            ApplicationException e = Assert.Throws<ApplicationException>(() => TADXProjectWizard.IDERegister());
            Assert.Equal("ADXNETWiz_D2006 must be setup just once.", e.Message);
            Assert.Equal(4, ide.Wizards.Items.Count);
        }

        [Fact]
        public void AddinWizard_WritesProjectAndUnit_WithReferences_AndRemembersLocation()
        {
            string dir = NewFolder();
            // An empty list means no message box was shown and no exception ended the wizard.
            Assert.Empty(RunWizard(0, 1, Finish(dir, "Sales")));
            string project = Path.Combine(dir, "Sales");
            Assert.StartsWith("library Sales;", Read(project, "Sales.dpr"));
            string unit = Read(project, "AddinModule.pas");
            Assert.Contains("PROGID_Sales = 'Sales.AddinModule'", unit);
            // The class GUID must appear in braces in its 36-character upper-case form.
            Assert.Matches("CLASS_Sales: TGUID = '\\{[0-9A-F-]{36}\\}'", unit);
            Assert.Equal(Path.Combine(project, "Sales.bdsproj"), Active.FileName);
            Assert.Contains("ObroVik.MSO.dll", Active.GetReferences());
            Assert.Equal(8, Active.GetReferences().Length);
            Assert.Contains("FileName=\"AddinModule.pas\"", Read(project, "Sales.bdsproj"));
            // The wizard stores the last location under HKCU. The dialog test relies on this value
            // being offered again, and GetValue would fail here if the key were missing.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\ObroVik\\RunTimeData\\ADXNETWiz_D2006"))
                Assert.Equal(dir, key.GetValue("ProjectLocation"));
        }

        [Fact]
        public void RTDServerWizard_WritesProjectAndModule()
        {
            string dir = NewFolder();
            Assert.Empty(RunWizard(2, 1, Finish(dir, "Quotes")));
            Assert.Contains("PROGID_RTDServer = 'Quotes.RTDServerModule'", Read(Path.Combine(dir, "Quotes"), "RTDServerModule.pas"));
            Assert.Contains("ObroVik.RTD.dll", Active.GetReferences());
        }

        [Fact]
        public void SmartTagWizard_WritesModuleAndResourceUnit()
        {
            string dir = NewFolder();
            Assert.Empty(RunWizard(3, 1, Finish(dir, "Tags")));
            string project = Path.Combine(dir, "Tags");
            string module = Read(project, "SmartTagModule.pas");
            Assert.Contains("'urn:tags#tag'", module);
            Assert.Contains("SmartTagCaption = 'Tags'", module);
            // Splitting on '{' and cutting each piece at '}' collects every braced value in order;
            // the first two must differ.
            string[] guids = Read(project, "SmartTagResources.pas").Split('{').Skip(1).Select(l => l.Split('}')[0]).ToArray();
            Assert.NotEqual(guids[0], guids[1]);
            Assert.Contains("ObroVik.SmartTag.dll", Active.GetReferences());
            // The module written last is the one left in front in the editor.
            Assert.Equal(Path.Combine(project, "SmartTagModule.pas"), Ide.FrontModule.FileName);
        }

        [Fact]
        public void UnitWizard_AddsUnitsUnderFreeNames()
        {
            string dir = NewFolder();
            RunWizard(0, 1, Finish(dir, "Host"));
            // Each unit wizard run adds one unit to the active Host project. The second run finds
            // Unit.pas taken and writes Unit1.pas.
            RunWizard(1, 1);
            RunWizard(1, 1);
            string project = Path.Combine(dir, "Host");
            Assert.Contains("PROGID_Unit = 'Host.Unit'", Read(project, "Unit.pas"));
            Assert.Contains("PROGID_Unit1 = 'Host.Unit1'", Read(project, "Unit1.pas"));
            Assert.True(Active.FileInProject(Path.Combine(project, "Unit1.pas")));
        }

        [Fact]
        public void EveryWizard_StopsWhenTheTrialIsExpired()
        {
            // The count of open modules is taken first, so the test can prove that no expired run
            // opened anything.
            int before = Ide.Modules.OpenModules.Count;
            for (int i = 0; i < 4; i++)
                Assert.Equal(new[] { "The trial period of ObroVik .NET is expired.", "ObroVik library is not activated." }, RunWizard(i, 2));
            Assert.Equal(before, Ide.Modules.OpenModules.Count);
        }

        [Fact]
        public void Dialog_RefusesEmptyName_NumbersTakenNames_OffersRememberedLocation()
        {
            string dir = NewFolder();
            // This first run stores dir as the remembered location for the next dialog.
            RunWizard(2, 1, Finish(dir, "First"));
            // A folder with the default name already exists, so the dialog must offer MyRTDServer1
            // instead.
            Directory.CreateDirectory(Path.Combine(dir, "MyRTDServer"));
            string offeredLocation = null, offeredName = null, dottedName = null;
            bool stayedOpen = false;
            List<string> messages = RunWizard(2, 1,
                f =>
                {
                    offeredLocation = C(f, "TbLocation").Text; offeredName = C(f, "TbName").Text;
                    // a name with an extension, numbered when the location is set again
                    C(f, "TbName").Text = "MyRTDServer.Bar"; C(f, "TbLocation").Text = dir + Path.DirectorySeparatorChar; dottedName = C(f, "TbName").Text;
                    // A blank name makes Finish show "Project name is empty." and leaves the
                    // dialog open. The second step is posted only after that box has been closed.
                    C(f, "TbName").Text = " "; ((Button)C(f, "BtnFinish")).PerformClick();
                },
                f => { stayedOpen = f.Visible; ((Button)C(f, "BtnCancel")).PerformClick(); });
            Assert.Equal(dir, offeredLocation);
            Assert.Equal("MyRTDServer1", offeredName);
            Assert.Equal("MyRTDServer1", dottedName);
            Assert.Equal(new[] { "Project name is empty." }, messages);
            Assert.True(stayedOpen);
            // Only the first project's folder and the one made by hand exist, which shows the
            // cancelled wizard created nothing.
            Assert.Equal(new[] { "First", "MyRTDServer" }, Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void UnitNames_TakeTheFirstFreeSuffix_AndIndexFourIsTheResourceUnit()
        {
            string dir = NewFolder();
            RunWizard(0, 1, Finish(dir, "Names"));
            string project = Path.Combine(dir, "Names");
            // Adding Unit.pas and Unit1.pas to the project marks both names as taken, so the
            // creator must move on to the next suffix.
            Active.AddFile(Path.Combine(project, "Unit.pas"));
            Active.AddFile(Path.Combine(project, "Unit1.pas"));
            Assert.Equal(Path.Combine(project, "Unit2.pas"), new TADXUnitCreator(1, "", project).ImplFileName);
            // Index 4 always maps to the fixed resource unit name. Index 0 gets suffix 1 because
            // the wizard already put AddinModule.pas into this project.
            Assert.Equal(Path.Combine(project, "SmartTagResources.pas"), new TADXUnitCreator(4, "", project).ImplFileName);
            Assert.Equal(Path.Combine(project, "AddinModule1.pas"), new TADXUnitCreator(0, "", project).ImplFileName);
        }

        [Fact]
        public void GalleryCategories_OnePathSharedByAllWizards()
        {
            Gallery gallery = Ide.Gallery;
            Assert.All(Ide.Wizards.Items, i => Assert.Equal("Delphi for .NET Projects\\ObroVik .NET", i.Category));
            // Categories are looked up by the parent and child names joined with no separator,
            // while each wizard reports a path joined with a backslash.
            Borland.Studio.ToolsAPI.IOTAGalleryCategory leaf = gallery.FindCategory("Delphi for .NET ProjectsObroVik .NET"), top = gallery.FindCategory("Delphi for .NET Projects");
            Assert.Same(top, leaf.Parent);
            Assert.Null(top.Parent);
            Assert.Equal("ObroVik .NET", leaf.DisplayName);
            // All wizards share one category object rather than each creating its own.
            Assert.Same(Ide.Wizards.Items[0].Wizard.GalleryCategory, Ide.Wizards.Items[3].Wizard.GalleryCategory);
            Assert.Equal(3, gallery.Categories.Count);
        }

        [Fact]
        public void MenuItems_FollowTheActiveProject()
        {
            string dir = NewFolder();
            RunWizard(0, 1, Finish(dir, "Menu"));
            // The item is enabled while the active project is the one the wizard made.
            Assert.True(Ide.Menu.GetMenuItem("OBDELIXRegister").Enabled);
            string plain = Path.Combine(dir, "Plain.bdsproj");
            // A minimal project with the same personality whose only reference is System.dll, so
            // nothing marks it as the expert's own project.
            File.WriteAllText(plain, "<BorlandProject><Delphi.Personality Personality=\"Delphi.Net.Personality\"><File FileName=\"System.dll\" ContainerId=\"Reference\" /></Delphi.Personality></BorlandProject>");
            Project other = Ide.OpenProject(plain);
            Assert.False(Ide.Menu.GetMenuItem("OBDELIXRegister").Enabled);
            Assert.False(Ide.Menu.GetMenuItem("OBDELIXUnregister").Enabled);
            // Closing the plain project makes the wizard's project active again, and the items
            // follow it back to enabled.
            other.Close(true);
            Assert.True(Ide.Menu.GetMenuItem("OBDELIXUnregister").Enabled);
        }

        // The registration tool runs as a child process: it and the Office stand-in get a registry of their own.
        [Fact]
        public void RegisterAndUnregister_TheExampleAddinOutput()
        {
            // The home folder will serve as the child processes' HKCU store, kept inside the
            // test's own folder.
            string dir = NewFolder(), home = Path.Combine(dir, "home");
            string bin = Path.GetDirectoryName(typeof(TADXProjectWizard).Assembly.Location);
            RunWizard(0, 1, Finish(dir, "ExampleAddin"));
            string output = Path.Combine(dir, "ExampleAddin", "bin");
            Directory.CreateDirectory(output);
            // The example add-in is copied under the project's name together with its
            // dependencies, so registration finds ExampleAddin.dll in the output folder.
            foreach (string file in new[] { "ExampleAddin.dll", "ObroVik.MSO.dll", "ObroVik.SmartTag.dll", "Extensibility.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(output, file));
            // A relative output folder, which must resolve against the project folder to reach the
            // copies made above.
            Active.Options["OutputDir"] = "bin";
            // Child processes inherit these variables, so the old values are saved and restored in
            // finally to keep other tests on their own registry.
            string oldHome = Environment.GetEnvironmentVariable("HOME"), oldRegistry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
            try
            {
                // Installs these hosts into the child registry first, because add-in keys are
                // written only for installed hosts. WaitForExit makes sure they exist before
                // Register runs.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Path.Combine(bin, "Office.exe"), "install Excel Word Outlook") { UseShellExecute = false }).WaitForExit();
                // The registry is kept as folders on disk, with lower-case key names, so a key's
                // presence can be tested as a directory.
                string key = Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/office/excel/addins/exampleaddin.addinmodule");
                Assert.True(((BorlandStudio.MenuItem)Ide.Menu.GetMenuItem("OBDELIXRegister")).Click());
                Assert.True(Directory.Exists(key));
                // Registration also writes a type library next to the add-in in the output folder.
                Assert.True(File.Exists(Path.Combine(output, "ExampleAddin.tlb")));
                Assert.True(((BorlandStudio.MenuItem)Ide.Menu.GetMenuItem("OBDELIXUnregister")).Click());
                Assert.False(Directory.Exists(key));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", oldHome);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", oldRegistry);
            }
        }

        [Fact]
        public void Register_ReportsTheToolsError_WhenTheOutputIsMissing()
        {
            string dir = NewFolder();
            RunWizard(0, 1, Finish(dir, "Unbuilt"));
            // Nothing was copied into the output folder, so the tool fails. Click surfaces this as
            // an ApplicationException whose message carries the fixed prefix.
            ApplicationException e = Assert.Throws<ApplicationException>(() => ((BorlandStudio.MenuItem)Ide.Menu.GetMenuItem("OBDELIXRegister")).Click());
            Assert.StartsWith("ObroVik .NET error. ", e.Message);
        }
    }
}
