/*
 * Builds a dialog that works like a message box for an error, shows it modally and returns the
 * DialogResult of the button pressed. The MessageBoxButtons value is first turned into an ordered
 * array of results, and each result becomes a button labelled with its enum name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.Install
{
	/// <summary>
	/// The installer's error dialog: what happened, the user's message, a "Details" box with the
	/// exception text, and the buttons of a message box. Buttons fill three right-aligned slots,
	/// Button1 being the leftmost slot (for OKCancel, Button2 is OK and Button3 is Cancel).
	/// </summary>
	public class ADXExceptionManager
	{
		/// <summary>
		/// Default selects the leftmost visible button; Button1 to Button3 name slots, so their
		/// value minus one is the slot index.
		/// </summary>
		public enum UserErrorDefaultButton
		{
			Default,
			Button1,
			Button2,
			Button3
		}

		public static DialogResult ShowDialog(string title, string message, Exception exception, MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
		{
			DialogResult[] results;
			switch(buttons)
			{
				case MessageBoxButtons.OKCancel: results = new DialogResult[] { DialogResult.OK, DialogResult.Cancel }; break;
				case MessageBoxButtons.AbortRetryIgnore: results = new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
				case MessageBoxButtons.YesNoCancel: results = new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
				case MessageBoxButtons.YesNo: results = new DialogResult[] { DialogResult.Yes, DialogResult.No }; break;
				case MessageBoxButtons.RetryCancel: results = new DialogResult[] { DialogResult.Retry, DialogResult.Cancel }; break;
				// OK and any value not listed get a single OK button.
				default: results = new DialogResult[] { DialogResult.OK }; break;
			}
			using(Form form = new Form())
			{
				form.Text = title;
				form.ClientSize = new Size(520, 330);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.MinimizeBox = false;
				form.MaximizeBox = false;
				form.ShowInTaskbar = false;

				Icon systemIcon = null;
				switch(icon)
				{
					case MessageBoxIcon.Error: systemIcon = SystemIcons.Error; break;
					case MessageBoxIcon.Warning: systemIcon = SystemIcons.Warning; break;
					case MessageBoxIcon.Information: systemIcon = SystemIcons.Information; break;
					case MessageBoxIcon.Question: systemIcon = SystemIcons.Question; break;
				}
				if(systemIcon != null)
					form.Controls.Add(new PictureBox() { Image = systemIcon.ToBitmap(), Bounds = new Rectangle(12, 12, 32, 32) });

				form.Controls.Add(new Label() { Text = message, Bounds = new Rectangle(56, 12, 452, 60) });
				form.Controls.Add(new Label() { Text = "Details:", Bounds = new Rectangle(12, 78, 200, 16) });
				// A null exception leaves the details box empty.
				form.Controls.Add(new TextBox() { Text = exception != null ? exception.ToString() : String.Empty, Multiline = true, ReadOnly = true,
					ScrollBars = ScrollBars.Both, WordWrap = false, Bounds = new Rectangle(12, 96, 496, 186) });

				Button[] slots = new Button[3];
				for(int i = 0; i < results.Length; i++)
				{
					Button button = new Button();
					button.Text = results[i].ToString();
					button.DialogResult = results[i];
					// Buttons are right-aligned: with two results they take slots 1 and 2, placed
					// at x 352 and 434.
					int slot = 3 - results.Length + i;
					button.Bounds = new Rectangle(270 + slot * 82, 294, 75, 25);
					slots[slot] = button;
					form.Controls.Add(button);
				}
				Button accept = slots[3 - results.Length];
				// A default that names an empty slot is ignored. For example, with YesNo, Button1
				// points at slot 0, which is null, so Yes in slot 1 stays the accept button.
				if(defaultButton != UserErrorDefaultButton.Default && slots[(int)defaultButton - 1] != null)
					accept = slots[(int)defaultButton - 1];
				form.AcceptButton = accept;
				form.ActiveControl = accept;
				// The using block disposes the form and its controls after the dialog closes.
				return form.ShowDialog();
			}
		}
	}
}
