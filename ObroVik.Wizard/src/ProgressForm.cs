using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Wizard
{
    /// <summary>
    /// Shown while a project is registered or unregistered: one step before the build, one after
    /// it, one per shim and one at the end, so Maximum starts at 3 and grows by the shim count.
    /// </summary>
    public class ProgressForm : Form
    {
        public Label ProgressLabel;
        public ProgressBar Progress;

        public ProgressForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.ProgressLabel = new Label();
            this.Progress = new ProgressBar();
            this.SuspendLayout();
            this.ProgressLabel.Location = new Point(12, 12);
            this.ProgressLabel.Size = new Size(376, 32);
            this.Progress.Location = new Point(12, 50);
            this.Progress.Size = new Size(376, 20);
            this.Progress.Minimum = 0;
            this.Progress.Maximum = 3;
            this.Progress.Value = 0;
            this.ClientSize = new Size(400, 84);
            this.Controls.Add(this.ProgressLabel);
            this.Controls.Add(this.Progress);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ObroVik .NET";
            this.ResumeLayout(false);
        }
    }
}
