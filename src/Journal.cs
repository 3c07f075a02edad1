using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaNor
{
	/// <summary>
	/// A window that lists the items of a journal file, each with the date it was completed.
	/// </summary>
	public class Journal : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView listViewItems;

		public Journal(String journalFile)
		{
			listViewItems = new ListView();
			listViewItems.Dock = DockStyle.Fill;
			listViewItems.View = View.Details;
			listViewItems.FullRowSelect = true;
			listViewItems.Columns.Add("Completed", 140, HorizontalAlignment.Left);
			listViewItems.Columns.Add("Item", 260, HorizontalAlignment.Left);

			ToDoItems items = ToDoItems.load(journalFile);
			foreach(ToDoItem item in items.list)
			{
				ListViewItem row = new ListViewItem(item.DateMarkedComplete.ToString());
				row.SubItems.Add(item.Text);
				listViewItems.Items.Add(row);
			}

			this.Controls.Add(listViewItems);
			this.ClientSize = new Size(420, 400);
			this.Text = "Journal - " + journalFile;
			this.Show();
		}

		/// <summary>
		/// Adds the items of fromFile to those of intoFile, sorted by completion date, and stores
		/// the result in intoFile.
		/// </summary>
		public static void mergeJournal(String fromFile, String intoFile)
		{
			ToDoItems fromItems = ToDoItems.load(fromFile);
			ToDoItems intoItems = ToDoItems.load(intoFile);
			foreach(ToDoItem item in fromItems.list)
			{
				intoItems.add(item);
			}
			intoItems.sort();
			intoItems.store(intoFile);
		}
	}
}
