/*
 * Runs the wizard end to end in this process and plays the user: Add turns its arguments into
 * command-line options, Run passes them to VSStandIn.Program.Run while a timer polls the open
 * forms, and Answer clicks each message box and keeps its text in Messages. File and Exists read
 * results relative to Dir, and Dispose resets the licence state so it does not carry into the next
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using TemplateGeneratorStandIn;

namespace ObroVik.Tests.Wizard
{
    /// <summary>
    /// Runs the Visual Studio stand-in's start in this process (so a test's own call can set the licence state) in a
    /// fresh solution folder, answering the wizard's message boxes and recording their texts.
    /// </summary>
    public class AddItemHost : IDisposable
    {
        /// <summary>
        /// A fresh GUID, in its 32-digit form without hyphens, gives every host its own solution
        /// folder.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "obrovik-additem-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Only the shim question gets this answer, and its ToString, Yes or No, must match the
        /// caption of the button to click.
        /// </summary>
        public DialogResult ShimAnswer = DialogResult.No;

        public string Sln
        {
            get { return Path.Combine(Dir, "Sol.sln"); }
        }

        public string File(string relative)
        {
            return System.IO.File.ReadAllText(Path.Combine(Dir, relative));
        }

        public bool Exists(string relative)
        {
            return System.IO.File.Exists(Path.Combine(Dir, relative));
        }

        /// <summary>Adds item to project (created on first use) through the start and the wizard.</summary>
        public wizardResult Add(string lang, string project, string item, string wizardName)
        {
            return Run(Sln, "/lang:" + lang, "/project:" + project, "/item:" + item, "/param:WIZARD_NAME = " + wizardName, "/param:WIZARD_UI = FALSE");
        }

        public wizardResult Run(params string[] args)
        {
            // A Windows Forms timer ticks on the UI thread's message loop, so it still fires while
            // a modal message box holds up the call to Run.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate { Answer(); };
            timer.Start();
            try
            {
                return VSStandIn.Program.Run(args);
            }
            finally
            {
                // Disposed in finally so no timer keeps ticking after Run returns or throws.
                timer.Dispose();
            }
        }

        void Answer()
        {
            // Forms and controls are copied first because clicking a button closes its box and
            // changes the collections being walked.
            foreach (Form f in new List<Form>(EachForm()))
                if (f.GetType().Name == "MessageBoxForm")
                {
                    string text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    string button = text.Contains("Shim Project?") ? ShimAnswer.ToString() : "OK";
                    foreach (Control c in new List<Control>(EachControl(f)))
                        if (c is Button && c.Text.Replace("&", "") == button)
                        {
                            Messages.Add(text);
                            ((Button)c).PerformClick();
                        }
                }
        }

        static IEnumerable<Form> EachForm()
        {
            foreach (Form f in Application.OpenForms)
                yield return f;
        }

        static IEnumerable<Control> EachControl(Form f)
        {
            foreach (Control c in f.Controls)
                yield return c;
        }

        public void Dispose()
        {
            TemplateGenerator.SetLicenceStateForTest(2);
        }
    }
}
