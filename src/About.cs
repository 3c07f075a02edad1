/*
 * Builds and shows, from its constructor, a fixed-size modal box with a bold centred name label
 * and one OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaNor
{
	/// <summary>
	/// The About box: the program's name and an OK button.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		public About()
		{
			Label labelName = new Label();
			labelName.Text = "DraveTec To Do";
			labelName.Font = new Font(labelName.Font, FontStyle.Bold);
			labelName.TextAlign = ContentAlignment.MiddleCenter;
			labelName.SetBounds(8, 16, 224, 24);

			Button buttonOK = new Button();
			buttonOK.Text = "OK";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new Point(82, 56);

			this.Controls.Add(labelName);
			this.Controls.Add(buttonOK);
			// Enter and Escape both press OK, so either key closes the box with DialogResult.OK.
			this.AcceptButton = buttonOK;
			this.CancelButton = buttonOK;
			this.ClientSize = new Size(240, 92);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "About DraveTec To Do";
			// Because ShowDialog runs inside the constructor, new About() does not return until
			// the box is closed.
			this.ShowDialog();
		}
	}
}
