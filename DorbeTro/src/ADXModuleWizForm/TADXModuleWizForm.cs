/*
 * Runs a dialog that collects a name, a location and a ProgID for a new add-in project, and
 * remembers the last location under a key in the current user's registry. Load takes the location
 * from that key or from the working directory, makes an uppercase GUID and assigns DefaultName. It
 * then appends a number to the name until <location>\<name> is not an existing folder. The two
 * TextChanged handlers keep the ProgID and the displayed project path in step with the name and
 * location, and Browse opens a folder browser that preselects a folder through its Initialized
 * event. Closing validates only an OK result and then stores the location, and DefaultName and
 * DefaultProgID must be set before the form is shown because Load and TbName_TextChanged read
 * them.
 */
using System;

using System.Windows.Forms;
using Borland.Studio.ToolsAPI;
using Borland.Delphi;

namespace ADXModuleWizForm
{
	[Borland.Delphi.TUnitName("ADXModuleWizForm")]
	public class TADXModuleWizForm: System.Windows.Forms.Form
	{
		
		
		private System.ComponentModel.Container Components;
		
        private System.Windows.Forms.PictureBox PictureBox1;
        private System.Windows.Forms.Panel Panel1;
        private System.Windows.Forms.Splitter Splitter1;
        private System.Windows.Forms.Button BtnFinish;
        private System.Windows.Forms.Button BtnCancel;
        private System.Windows.Forms.Panel FirstPanel;
        private System.Windows.Forms.Label Label2;
        private System.Windows.Forms.Label Label3;
        private System.Windows.Forms.Label Label4;
        private System.Windows.Forms.TextBox TbName;
        private System.Windows.Forms.Button BtnBrowse;
        private System.Windows.Forms.Label Label5;
        private System.Windows.Forms.TextBox TbGuid;
        private System.Windows.Forms.Button Button1;
        private System.Windows.Forms.Label Label6;
        private System.Windows.Forms.TextBox TbProgID;
        private System.Windows.Forms.TextBox TbLocation;
        private System.Windows.Forms.Label LbFullLocation;
        private System.Windows.Forms.Label Label7;
		
		/// <summary>
		/// Holds the folder browser only while BtnBrowse_Click runs; FolderBrowser_Initialized acts
		/// only while it is non-null.
		/// </summary>
		internal ShellFolderBrowser.TShellFolderBrowser DirDialog;
		internal string FDefaultName;
		/// <summary>
		/// Suffix of the ProgID, which TbName_TextChanged builds as
		/// &lt;name&gt;.&lt;FDefaultProgID&gt;; with name MyAddin and suffix AddinModule the ProgID
		/// is MyAddin.AddinModule.
		/// </summary>
		internal string FDefaultProgID;
		/// <summary>
		/// Public, so code outside the form can replace the note text shown above the name field.
		/// </summary>
		public System.Windows.Forms.Label LbNote;
		
		#region InitializeComponent
		/// <summary>
		/// Lays out a picture docked left, a button panel docked at the bottom and FirstPanel
		/// filling the rest. The GUID and ProgID fields, their labels and the New button are
		/// created hidden, so the user edits only the name and the location. Finish carries
		/// DialogResult.OK and is the accept button, and Cancel carries DialogResult.Cancel; the
		/// Closing handler checks that result.
		/// </summary>
		void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TADXModuleWizForm));
			this.PictureBox1 = new System.Windows.Forms.PictureBox();
			this.Panel1 = new System.Windows.Forms.Panel();
			this.BtnCancel = new System.Windows.Forms.Button();
			this.BtnFinish = new System.Windows.Forms.Button();
			this.Button1 = new System.Windows.Forms.Button();
			this.Label6 = new System.Windows.Forms.Label();
			this.TbGuid = new System.Windows.Forms.TextBox();
			this.TbProgID = new System.Windows.Forms.TextBox();
			this.Label5 = new System.Windows.Forms.Label();
			this.FirstPanel = new System.Windows.Forms.Panel();
			this.Label7 = new System.Windows.Forms.Label();
			this.LbFullLocation = new System.Windows.Forms.Label();
			this.Splitter1 = new System.Windows.Forms.Splitter();
			this.BtnBrowse = new System.Windows.Forms.Button();
			this.TbLocation = new System.Windows.Forms.TextBox();
			this.TbName = new System.Windows.Forms.TextBox();
			this.Label4 = new System.Windows.Forms.Label();
			this.Label3 = new System.Windows.Forms.Label();
			this.LbNote = new System.Windows.Forms.Label();
			this.Label2 = new System.Windows.Forms.Label();
			this.Panel1.SuspendLayout();
			this.FirstPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// PictureBox1
			// 
			this.PictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
			this.PictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("PictureBox1.Image")));
			this.PictureBox1.Location = new System.Drawing.Point(0, 0);
			this.PictureBox1.Name = "PictureBox1";
			this.PictureBox1.Size = new System.Drawing.Size(160, 380);
			this.PictureBox1.TabIndex = 0;
			this.PictureBox1.TabStop = false;
			// 
			// Panel1
			// 
			this.Panel1.Controls.Add(this.BtnCancel);
			this.Panel1.Controls.Add(this.BtnFinish);
			this.Panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.Panel1.Location = new System.Drawing.Point(0, 380);
			this.Panel1.Name = "Panel1";
			this.Panel1.Size = new System.Drawing.Size(534, 60);
			this.Panel1.TabIndex = 1;
			// 
			// BtnCancel
			// 
			this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnCancel.Location = new System.Drawing.Point(424, 16);
			this.BtnCancel.Name = "BtnCancel";
			this.BtnCancel.TabIndex = 6;
			this.BtnCancel.Text = "Cancel";
			// 
			// BtnFinish
			// 
			this.BtnFinish.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BtnFinish.Location = new System.Drawing.Point(336, 16);
			this.BtnFinish.Name = "BtnFinish";
			this.BtnFinish.TabIndex = 5;
			this.BtnFinish.Text = "Finish";
			// 
			// Button1
			// 
			this.Button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.Button1.Location = new System.Drawing.Point(312, 216);
			this.Button1.Name = "Button1";
			this.Button1.Size = new System.Drawing.Size(48, 23);
			this.Button1.TabIndex = 3;
			this.Button1.Text = "New";
			this.Button1.Visible = false;
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			// 
			// Label6
			// 
			this.Label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.Label6.Location = new System.Drawing.Point(5, 248);
			this.Label6.Name = "Label6";
			this.Label6.Size = new System.Drawing.Size(48, 23);
			this.Label6.TabIndex = 16;
			this.Label6.Text = " ProgID:";
			this.Label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Label6.Visible = false;
			// 
			// TbGuid
			// 
			this.TbGuid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.TbGuid.Location = new System.Drawing.Point(64, 216);
			this.TbGuid.Name = "TbGuid";
			this.TbGuid.ReadOnly = true;
			this.TbGuid.Size = new System.Drawing.Size(240, 20);
			this.TbGuid.TabIndex = 5;
			this.TbGuid.TabStop = false;
			this.TbGuid.Text = "";
			this.TbGuid.Visible = false;
			this.TbGuid.WordWrap = false;
			// 
			// TbProgID
			// 
			this.TbProgID.Location = new System.Drawing.Point(64, 248);
			this.TbProgID.Name = "TbProgID";
			this.TbProgID.Size = new System.Drawing.Size(240, 20);
			this.TbProgID.TabIndex = 4;
			this.TbProgID.Text = "";
			this.TbProgID.Visible = false;
			// 
			// Label5
			// 
			this.Label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.Label5.Location = new System.Drawing.Point(8, 216);
			this.Label5.Name = "Label5";
			this.Label5.Size = new System.Drawing.Size(48, 23);
			this.Label5.TabIndex = 13;
			this.Label5.Text = "GUID:";
			this.Label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.Label5.Visible = false;
			// 
			// FirstPanel
			// 
			this.FirstPanel.BackColor = System.Drawing.SystemColors.Window;
			this.FirstPanel.Controls.Add(this.Label7);
			this.FirstPanel.Controls.Add(this.LbFullLocation);
			this.FirstPanel.Controls.Add(this.Splitter1);
			this.FirstPanel.Controls.Add(this.BtnBrowse);
			this.FirstPanel.Controls.Add(this.TbLocation);
			this.FirstPanel.Controls.Add(this.TbName);
			this.FirstPanel.Controls.Add(this.Label4);
			this.FirstPanel.Controls.Add(this.Label3);
			this.FirstPanel.Controls.Add(this.LbNote);
			this.FirstPanel.Controls.Add(this.Label2);
			this.FirstPanel.Controls.Add(this.Button1);
			this.FirstPanel.Controls.Add(this.Label6);
			this.FirstPanel.Controls.Add(this.TbGuid);
			this.FirstPanel.Controls.Add(this.TbProgID);
			this.FirstPanel.Controls.Add(this.Label5);
			this.FirstPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FirstPanel.Location = new System.Drawing.Point(160, 0);
			this.FirstPanel.Name = "FirstPanel";
			this.FirstPanel.Size = new System.Drawing.Size(374, 380);
			this.FirstPanel.TabIndex = 0;
			// 
			// Label7
			// 
			this.Label7.Location = new System.Drawing.Point(8, 280);
			this.Label7.Name = "Label7";
			this.Label7.TabIndex = 19;
			this.Label7.Text = "Project location:";
			this.Label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// LbFullLocation
			// 
			this.LbFullLocation.Location = new System.Drawing.Point(8, 312);
			this.LbFullLocation.Name = "LbFullLocation";
			this.LbFullLocation.Size = new System.Drawing.Size(360, 48);
			this.LbFullLocation.TabIndex = 18;
			// 
			// Splitter1
			// 
			this.Splitter1.BackColor = System.Drawing.Color.Green;
			this.Splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.Splitter1.Enabled = false;
			this.Splitter1.Location = new System.Drawing.Point(0, 377);
			this.Splitter1.Name = "Splitter1";
			this.Splitter1.Size = new System.Drawing.Size(374, 3);
			this.Splitter1.TabIndex = 17;
			this.Splitter1.TabStop = false;
			// 
			// BtnBrowse
			// 
			this.BtnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.BtnBrowse.Location = new System.Drawing.Point(296, 136);
			this.BtnBrowse.Name = "BtnBrowse";
			this.BtnBrowse.Size = new System.Drawing.Size(64, 23);
			this.BtnBrowse.TabIndex = 1;
			this.BtnBrowse.Text = "Browse";
			this.BtnBrowse.Click += new System.EventHandler(this.BtnBrowse_Click);
			// 
			// TbLocation
			// 
			this.TbLocation.Location = new System.Drawing.Point(64, 168);
			this.TbLocation.Name = "TbLocation";
			this.TbLocation.Size = new System.Drawing.Size(296, 20);
			this.TbLocation.TabIndex = 2;
			this.TbLocation.Text = "";
			this.TbLocation.TextChanged += new System.EventHandler(this.TbLocation_TextChanged);
			// 
			// TbName
			// 
			this.TbName.Location = new System.Drawing.Point(64, 136);
			this.TbName.Name = "TbName";
			this.TbName.Size = new System.Drawing.Size(216, 20);
			this.TbName.TabIndex = 0;
			this.TbName.Text = "";
			this.TbName.TextChanged += new System.EventHandler(this.TbName_TextChanged);
			// 
			// Label4
			// 
			this.Label4.Location = new System.Drawing.Point(8, 168);
			this.Label4.Name = "Label4";
			this.Label4.Size = new System.Drawing.Size(48, 23);
			this.Label4.TabIndex = 9;
			this.Label4.Text = "Location:";
			// 
			// Label3
			// 
			this.Label3.Location = new System.Drawing.Point(8, 136);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(64, 23);
			this.Label3.TabIndex = 8;
			this.Label3.Text = "Name:";
			// 
			// LbNote
			// 
			this.LbNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.LbNote.Location = new System.Drawing.Point(8, 88);
			this.LbNote.Name = "LbNote";
			this.LbNote.Size = new System.Drawing.Size(360, 40);
			this.LbNote.TabIndex = 7;
			this.LbNote.Text = "This will create a COM Add-in Project based on ObroVik .NET.";
			// 
			// Label2
			// 
			this.Label2.Dock = System.Windows.Forms.DockStyle.Top;
			this.Label2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 204);
			this.Label2.Location = new System.Drawing.Point(0, 0);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(374, 80);
			this.Label2.TabIndex = 6;
			this.Label2.Text = "Welcome to the ObroVik .NET Wizard";
			this.Label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TADXModuleWizForm
			// 
			this.AcceptButton = this.BtnFinish;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.BtnCancel;
			this.ClientSize = new System.Drawing.Size(534, 440);
			this.Controls.Add(this.FirstPanel);
			this.Controls.Add(this.PictureBox1);
			this.Controls.Add(this.Panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "TADXModuleWizForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ObroVik .NET Wizard: New Add-in Module";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.TADXModuleWizForm_Closing);
			this.Load += new System.EventHandler(this.TADXModuleWizForm_Load);
			this.Panel1.ResumeLayout(false);
			this.FirstPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion InitializeComponent
		
		/// <summary>
		/// The order of the assignments below matters, because each Text assignment fires its
		/// TextChanged handler at once.
		/// </summary>
		private void TADXModuleWizForm_Load(object sender, System.EventArgs e)
		{
			string Loc = GetKeyLocation();
			
			if (System.String.Compare(Loc, "") != 0)
			{
                // Setting TbLocation first raises TbLocation_TextChanged while TbName is still
                // empty, so its uniqueness loop tests the location folder itself and may write
                // digits into the name before the default name replaces it.
                this.TbLocation.Text = Loc;
			}
			else
			{
                // With nothing remembered, the process's current directory is offered.
                this.TbLocation.Text = System.IO.Directory.GetCurrentDirectory();
			}
			
			// A GUID made once per dialog; get_Guid returns it unchanged unless Button1_Click
			// replaces it.
			this.TbGuid.Text = System.Guid.NewGuid().ToString().ToUpper();
            // Assigning TbName fires TbName_TextChanged, which fills TbProgID and LbFullLocation,
            // so the ProgID follows the default name before any user edit.
            this.TbName.Text = DefaultName;
			// Counting starts at 1, so the first alternative name is <name>1.
			int suffix = 1;
			string baseName;

            if (System.String.Compare(get_Location(), "") != 0)
            {
                baseName = this.TbName.Text;

                // Appends 1, 2, 3... to the original name until <location>\<name> is not an
                // existing folder, e.g. "MyAddin" becomes "MyAddin2" when MyAddin and MyAddin1
                // exist. Each assignment re-runs TbName_TextChanged.
                while (System.IO.Directory.Exists(get_Location()))
                {
                    this.TbName.Text = baseName + suffix.ToString();
                    suffix = suffix + 1;
                }
            }
		}
		
		private void BtnBrowse_Click(object sender, System.EventArgs e)
		{
			// A fresh browser is created per click and released afterwards, so no dialog state
			// carries over between browses.
			DirDialog = new ShellFolderBrowser.TShellFolderBrowser();
			
			// Subscribed before ShowDialog, so the browser can preselect a folder as soon as it is
			// ready.
			DirDialog.Initialized += new System.EventHandler(FolderBrowser_Initialized);
			DirDialog.Title = "Project Location";
			DirDialog.BrowseFlags = ShellFolderBrowser.TBrowseFlags.dlgAllowCreateDir | ShellFolderBrowser.TBrowseFlags.dlgOnlyFileSystem | ShellFolderBrowser.TBrowseFlags.dlgEditBox | ShellFolderBrowser.TBrowseFlags.dlgShowWarning;
			ShellFolderBrowser.TNullWindow browserOwner = new ShellFolderBrowser.TNullWindow();

            // If the user cancels the browser, ShowDialog returns false and the location stays as
            // it was.
            if (DirDialog.ShowDialog(browserOwner))
            {
                // Changing TbLocation here re-runs the name uniqueness check for the new folder.
                this.TbLocation.Text = DirDialog.FolderPath;
            }
			
			// Clearing the field after Dispose turns any later Initialized call into a no-op.
			DirDialog.Dispose();
			DirDialog = null;
		}
		
		/// <summary>
		/// Replaces the GUID with a new one; its button starts hidden in the layout.
		/// </summary>
		private void Button1_Click(object sender, System.EventArgs e)
		{
			this.TbGuid.Text = System.Guid.NewGuid().ToString().ToUpper();
		}
		
		/// <summary>
		/// Returns "" when the key or value is absent or reading fails, which callers treat as "no
		/// remembered folder".
		/// </summary>
		internal string GetKeyLocation()
		{
			Microsoft.Win32.RegistryKey RegKey = null;
			string Result = "";
			
			try
			{
				// Opened read-only; a missing key gives null and leaves Result empty.
				RegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\ObroVik\\RunTimeData\\ADXNETWiz_D2006", false);
				if (RegKey != null)
				{
                    // Uses "" as the default when the value is absent; ToString turns a non-string
                    // value into text.
                    Result = RegKey.GetValue("ProjectLocation", "").ToString();
					RegKey.Close();
				}
			}
			catch (System.Exception)
			{
                // Returns whatever was read before the failure, which is "" if the value was never
                // read.
                RegKey?.Close();
                return Result;
            }
            return Result;
		}

        /// <summary>
        /// Called by the folder browser once it is ready; reads the remembered folder first so that
        /// it can serve as the fallback selection.
        /// </summary>
        internal void FolderBrowser_Initialized(System.Object Sender, System.EventArgs E)
        {
            string Loc;

            Loc = GetKeyLocation();
            // The browser's Initialized event may fire while DirDialog is set; after
            // BtnBrowse_Click clears it the handler does nothing.
            if (DirDialog != null)
            {
                // Preselects the folder typed in the dialog if it exists, otherwise falls back to
                // the remembered registry folder.
                if (System.String.Compare(TbLocation.Text.Trim(), "") != 0 && System.IO.Directory.Exists(TbLocation.Text.Trim()))
                {
                    DirDialog.SetSelection(TbLocation.Text.Trim());
                }
                else if (System.String.Compare(Loc, "") != 0)
                {
                    DirDialog.SetSelection(Loc);
                }
            }
        }
		
		private void TADXModuleWizForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Validation runs only for the OK result from Finish; Cancel or the close box close
			// without checks. Setting e.Cancel keeps the dialog open for correction.
			if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
                // The checks run in the order name, location, ProgID, and only the first failure
                // is reported. The name is the cleaned value from get_Name, so "   " or ".txt"
                // counts as empty.
                if (System.String.Compare(get_Name(), "") == 0)
				{
					System.Windows.Forms.MessageBox.Show("Project name is empty.", "ObroVik .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					e.Cancel = true;
				}
                else if (System.String.Compare(TbLocation.Text.Trim(), "") == 0)
				{
					System.Windows.Forms.MessageBox.Show("Project location is empty.", "ObroVik .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					e.Cancel = true;
				}
                else if (System.String.Compare(get_ProgID(), "") == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Project progId is empty.", "ObroVik .NET", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
					e.Cancel = true;
				}
				else{
                    Microsoft.Win32.RegistryKey RegKey = null;
                    try
                    {
                        // The trimmed location is remembered only after all checks pass, so
                        // GetKeyLocation offers it on the next run.
                        RegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\ObroVik\\RunTimeData\\ADXNETWiz_D2006");
                        if (RegKey != null)
                        {
                            // Stores the trimmed location text, not the combined project path.
                            RegKey.SetValue("ProjectLocation", this.TbLocation.Text.Trim());
                            RegKey.Close();
                        }
                    }
					catch (System.Exception)
					{
                        // A failed save is ignored, and the dialog still closes with OK.
                        RegKey?.Close();
                    }
				}
			}
		}
		
		/// <summary>
		/// Fired by every change to TbName.Text, including the assignments from Load and from the
		/// suffix loop in TbLocation_TextChanged.
		/// </summary>
		private void TbName_TextChanged(object sender, System.EventArgs e)
		{
            // The ProgID is always rebuilt from the name, so a hand edit of TbProgID is lost on
            // the next name change. An empty name gives a ProgID starting with ".".
            this.TbProgID.Text = get_Name() + "." + FDefaultProgID;
            // The displayed path is <location>\<name>\<name>.bdsproj; get_Name strips any
            // extension the user types.
            this.LbFullLocation.Text = System.IO.Path.Combine(TbLocation.Text, get_Name() + "\\" + get_Name() + ".bdsproj");
        }
		
		/// <summary>
		/// Fired when the user types and when Load or BtnBrowse_Click sets the location; each
		/// TbName change inside the loop also fires TbName_TextChanged.
		/// </summary>
		private void TbLocation_TextChanged(object sender, System.EventArgs e)
		{
			int suffix = 1;
			if (System.String.Compare(get_Location(), "") != 0)
			{
				string baseName = get_Name();

				// The loop always restarts from the current name less any extension, so an already
				// numbered name gains a further suffix, e.g. "MyAddin1" becomes "MyAddin11".
				while (System.IO.Directory.Exists(get_Location()))
				{
					TbName.Text = baseName + suffix.ToString();
					suffix = suffix + 1;
				}
			}
			// Example: location C:\Work and name MyAddin give C:\Work\MyAddin\MyAddin.bdsproj.
			LbFullLocation.Text = System.IO.Path.Combine(TbLocation.Text, get_Name() + "\\" + get_Name() + ".bdsproj");
		}
		
		#region Dispose
        /// <summary>
        /// Disposes Components only when Disposing is true; base.Dispose then releases the form and
        /// its controls.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (Disposing && Components != null)
            {
                Components.Dispose();
            }
            base.Dispose(Disposing);
        }
		#endregion Dispose
		
		#region Methods
		/// <summary>
		/// Only builds the controls; none of the fields gets its starting value until Load.
		/// </summary>
		public TADXModuleWizForm()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Example: location " C:\Work " and name MyAddin.dll give C:\Work\MyAddin. Load and
        /// TbLocation_TextChanged test this path for an existing folder.
        /// </summary>
        public string get_Location()
        {
            string OBDELIXResult;

            // Path.Combine with an empty location returns just the name, so this is empty only
            // when both parts are empty.
            OBDELIXResult = System.IO.Path.Combine(TbLocation.Text.Trim(), get_Name());

            return OBDELIXResult;
        }

        public string get_Name()
        {
            // Trims and drops any extension, so "Foo.Bar" yields "Foo"; Finish-time checks and the
            // folder test both use this value, not the raw text. A name with characters that a path
            // cannot hold yields "", an empty name.
            string OBDELIXResult;
            try { OBDELIXResult = System.IO.Path.GetFileNameWithoutExtension(TbName.Text.Trim()); }
            catch (System.ArgumentException) { OBDELIXResult = ""; }
            return OBDELIXResult;
        }

        /// <summary>
        /// Returns the text exactly as shown, without trimming.
        /// </summary>
        public string get_Guid()
        {
            string OBDELIXResult = this.TbGuid.Text;
            return OBDELIXResult;
        }

        /// <summary>
        /// Trimmed, so a ProgID made only of spaces counts as empty in the Closing checks.
        /// </summary>
        public string get_ProgID()
        {
			string OBDELIXResult = this.TbProgID.Text.Trim();
			return OBDELIXResult;
		}
		#endregion Methods
		
		#region Properties
		/// <summary>
		/// Hidden from the designer's property grid; Load reads it once to fill the name field.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string DefaultName
		{
			get
			{
				string OBDELIXResult = FDefaultName;
				return OBDELIXResult;
			}
			set
			{
				FDefaultName = value;
			}
		}
		
		/// <summary>
		/// Hidden from the property grid. It is read at every name change, so a value set after
		/// Load takes effect at the next name edit.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string DefaultProgID
		{
			get
			{
				string OBDELIXResult = FDefaultProgID;
				return OBDELIXResult;
			}
			set
			{
				FDefaultProgID = value;
			}
		}
		#endregion Properties
	}
}
