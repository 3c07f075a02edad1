/*
 * Shows the three preference flags of a Prefs as check boxes, each starting from its Prefs value.
 * The dialog never writes back to Prefs. OK and Cancel only set DialogResult, and the constructor
 * does not show the form. The three properties report the boxes' state, for reading once the
 * dialog has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaNor
{
	/// <summary>
	/// The Preferences dialog: one check box for each option of Prefs, with OK and Cancel.
	/// </summary>
	public class PrefsDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox checkAutoArchive;
		private System.Windows.Forms.CheckBox checkShowLeds;
		private System.Windows.Forms.CheckBox checkMinToTray;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		public PrefsDialog(Prefs prefs)
		{
			// Each box sits 28 pixels below the one before (12, 40, 68). The Automatic Archive box
			// starts from prefs.AutoJournal and is read back through AutoArchive.
			checkAutoArchive = newCheckBox("Automatic Archive", 12, prefs.AutoJournal);
			checkShowLeds = newCheckBox("LEDs and Icons", 40, prefs.ShowLeds);
			checkMinToTray = newCheckBox("Minimize to System Tray", 68, prefs.MinToTray);

			buttonOK = new Button();
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new Point(56, 104);
			buttonCancel = new Button();
			buttonCancel.Text = "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point(140, 104);

			this.Controls.Add(buttonOK);
			this.Controls.Add(buttonCancel);
			// Enter closes with OK and Escape with Cancel, so a caller can tell them apart by
			// DialogResult.
			this.AcceptButton = buttonOK;
			this.CancelButton = buttonCancel;
			this.ClientSize = new Size(228, 140);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Preferences";
		}

		/// <summary>
		/// Adds the box to the form before returning it, so callers must not add it again.
		/// </summary>
		private CheckBox newCheckBox(String text, int top, bool isChecked)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			box.Checked = isChecked;
			box.Location = new Point(16, top);
			box.Size = new Size(200, 24);
			this.Controls.Add(box);
			return box;
		}

		/// <summary>
		/// Reads the live check state, so the value includes any change the user made rather than
		/// the Prefs value it started from.
		/// </summary>
		public bool AutoArchive
		{
			get { return checkAutoArchive.Checked; }
		}

		public bool ShowLeds
		{
			get { return checkShowLeds.Checked; }
		}

		public bool MinToTray
		{
			get { return checkMinToTray.Checked; }
		}
	}
}
