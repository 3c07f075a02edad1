/*
 * Drives the one Form1 that AppFixture runs, with one test for each job, done as a user would:
 * keys go through the tree's KeyUp handler and menu actions through their Click handlers, all
 * invoked by reflection on the UI thread. Each test loads its own list with app.load. Tests that
 * switch the open file set it back to master.cmtdx, which the start test expects.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Xunit;

namespace VeltaNor.Tests
{
	/// <summary>
	/// One test a job, through the Form1 that the fixture runs as Main does.
	/// </summary>
	[Collection("Form1")]
	public class JobTests
	{
		private AppFixture app;

		public JobTests(AppFixture app)
		{
			this.app = app;
		}

		private ToDoItem item(String text)
		{
			return (ToDoItem) app.select(text).Tag;
		}

		[Fact]
		public void startShowsTodayAndOpensTheMasterListInTheDataFolder()
		{
			Assert.Equal(DateTime.Now.ToLongDateString(), ((Label) app.field("labelDate")).Text);
			Assert.Equal(app.dataFolder, app.field("appDataLoc"));
			Assert.Equal(app.dataFolder + "master.cmtdx", app.field("openFile"));
			Assert.Equal("DraveTec To Do - master.cmtdx", app.form.Text);
		}

		[Fact]
		public void addPutsANewItemAfterTheSelectedOneOrAboveItWithShiftAndEditsIt()
		{
			// With a then b, Oemplus on a inserts the new node at index 1, between them, and
			// leaves it in label editing.
			app.load("a", "b");
			app.select("a");
			app.key(Keys.Oemplus);
			TreeNode added = app.tree.SelectedNode;
			Assert.Equal(1, added.Index);
			Assert.True(added.IsEditing);
			app.onUi(() => { added.EndEdit(true); return null; });

			app.select("b");
			// The tree is now a, new, b. Shift with the keypad plus puts a second new node above b
			// at index 2, which pushes b to index 3.
			app.key(Keys.Add | Keys.Shift);
			Assert.Equal(2, app.tree.SelectedNode.Index);
			Assert.Equal("b", app.tree.Nodes[3].Text);
		}

		[Fact]
		public void f2EditsTheSelectedItem()
		{
			app.load("a");
			TreeNode node = app.select("a");
			app.key(Keys.F2);
			Assert.True(node.IsEditing);
			app.onUi(() => { node.EndEdit(true); return null; });
		}

		[Fact]
		public void deleteTakesANestedItemAndItsChildrenOutOfTheTree()
		{
			app.load("a", "-b", "--c", "d");
			app.select("b");
			// Deleting b from a(b(c)),d takes c with it and leaves a,d.
			app.key(Keys.Delete);
			Assert.Equal("a,d", app.shape());
		}

		[Fact]
		public void ctrlUpAndDownMoveAnItemAndOutOfItsParentAtTheEnds()
		{
			app.load("a", "-b", "-c", "d");
			app.select("b");
			// From a(b,c),d the first Ctrl+Down moves b below c. The second, with b already last
			// in a, takes it out of a and past d. Ctrl+Up then moves it back above d.
			app.key(Keys.Down | Keys.Control);
			Assert.Equal("a(c,b),d", app.shape());
			app.key(Keys.Down | Keys.Control);
			Assert.Equal("a(c),d,b", app.shape());
			app.key(Keys.Up | Keys.Control);
			Assert.Equal("a(c),b,d", app.shape());
		}

		[Fact]
		public void ctrlRightIndentsAndCtrlLeftOutdents()
		{
			app.load("a", "-p", "b");
			app.select("b");
			// From a(p),b the first Ctrl+Right makes b the last child of a, the sibling above it.
			// The second makes it a child of p, and Ctrl+Left lifts it back one level.
			app.key(Keys.Right | Keys.Control);
			Assert.Equal("a(p,b)", app.shape());
			app.key(Keys.Right | Keys.Control);
			Assert.Equal("a(p(b))", app.shape());
			app.key(Keys.Left | Keys.Control);
			Assert.Equal("a(p,b)", app.shape());
		}

		[Fact]
		public void xMarksAnItemCompleteInGreyStrikeOutWithTheTimeAndBack()
		{
			app.load("a");
			ToDoItem done = item("a");
			// Starting from MinValue means the one-minute check below can pass only if X wrote the
			// current time.
			done.DateMarkedComplete = DateTime.MinValue;
			app.key(Keys.X);
			TreeNode node = app.tree.SelectedNode;
			Assert.True(node.Checked);
			Assert.Equal(Color.Gray, node.ForeColor);
			Assert.True(node.NodeFont.Strikeout);
			Assert.True(DateTime.Now - done.DateMarkedComplete < TimeSpan.FromMinutes(1));

			app.key(Keys.X);
			Assert.False(node.Checked);
			Assert.Equal(Color.Black, node.ForeColor);
			Assert.False(node.NodeFont.Strikeout);
		}

		[Fact]
		public void ledKeysSetTheColourAndAnEmailItemTakesTheEmailIcon()
		{
			app.load("a", "mail");
			// Selects a so that R acts on it. R sets colour 2 and, for this plain item, the same
			// image index 2.
			item("a");
			app.key(Keys.R);
			Assert.Equal(2, item("a").LedColor);
			Assert.Equal(2, app.tree.SelectedNode.ImageIndex);

			// With a FileName, the same colour keys give other image indexes: 5 for N and 8 for G.
			item("mail").FileName = "1000";
			app.key(Keys.N);
			Assert.Equal(5, app.tree.SelectedNode.ImageIndex);
			app.key(Keys.G);
			Assert.Equal(8, app.tree.SelectedNode.ImageIndex);
			// Turning LEDs off and on again must rebuild the mail item's icon as 8, not as the
			// plain colour index.
			app.call("menuLEDs_Click", null, EventArgs.Empty);
			app.call("menuLEDs_Click", null, EventArgs.Empty);
			Assert.Equal(8, app.select("mail").ImageIndex);
		}

		[Fact]
		public void saveWritesTheListAndTheWindowPreferences()
		{
			app.load("a", "-b");
			// b is checked on the node itself, so the saved IsChecked must come from the tree.
			app.onUi(() => { app.select("b").Checked = true; return null; });
			app.call("saveFile");

			ToDoItems saved = ToDoItems.load(app.dataFolder + "master.cmtdx");
			Assert.Equal(new[] { "a", "b" }, saved.list.Cast<ToDoItem>().Select(i => i.Text));
			Assert.Equal(1, ((ToDoItem) saved.list[1]).Level);
			Assert.True(((ToDoItem) saved.list[1]).IsChecked);
			Prefs prefs = Prefs.load(app.dataFolder + "cmtd.prefsx");
			Assert.Equal(app.onUi(() => app.form.DesktopBounds), prefs.DesktopBounds);
		}

		[Fact]
		public void anOpenedFileNamesTheTitleAndTheJournalBesideIt()
		{
			// The journal name is derived from the list name: the same folder, with .cmjx in place
			// of .cmtdx.
			app.call("setOpenFile", app.dataFolder + "work.cmtdx");
			Assert.Equal("DraveTec To Do - work.cmtdx", app.form.Text);
			Assert.Equal(app.dataFolder + "work.cmjx", app.field("journalFile"));
			app.call("setOpenFile", app.dataFolder + "master.cmtdx");
		}

		[Fact]
		public void recentFilesShowInTheFileMenuAndF7ClearsThem()
		{
			MenuItem menuFile = (MenuItem) app.field("menuFile");
			app.call("setOpenFile", app.dataFolder + "work.cmtdx");
			Assert.Contains("&1 " + app.dataFolder + "work.cmtdx", menuFile.MenuItems.Cast<MenuItem>().Select(m => m.Text));

			// F7 empties the recent list and removes its numbered items from the File menu.
			app.key(Keys.F7);
			Assert.Equal(0, ((MruMenu) app.field("mruMenu")).NumEntries);
			Assert.DoesNotContain(menuFile.MenuItems.Cast<MenuItem>(), m => m.Text.StartsWith("&1 "));
			app.call("setOpenFile", app.dataFolder + "master.cmtdx");
		}

		[Fact]
		public void printingPutsItemsThatDoNotFitOnTheNextPage()
		{
			// 150 items, each at least a line high, cannot fit on one page, so PrintPage must set
			// HasMorePages.
			app.load(Enumerable.Range(0, 150).Select(i => "item " + i).ToArray());
			PrintUtility pu = new PrintUtility();
			// newDocument is reached by reflection to get the document without the print dialog
			// that PrintTree opens.
			MethodInfo newDocument = typeof(PrintUtility).GetMethod("newDocument", BindingFlags.NonPublic | BindingFlags.Instance);
			System.Drawing.Printing.PreviewPrintController preview = new System.Drawing.Printing.PreviewPrintController();
			app.onUi(() =>
			{
				System.Drawing.Printing.PrintDocument doc = (System.Drawing.Printing.PrintDocument) newDocument.Invoke(pu, new object[] { app.tree, "heading" });
				doc.PrintController = preview;
				doc.Print();
				return null;
			});
			Assert.True(preview.GetPreviewPageInfo().Length > 1);
		}

		[Fact]
		public void viewMenuResetsTheWindowAndTurnsLedsOnAndOff()
		{
			Prefs prefs = (Prefs) app.field("prefs");
			app.onUi(() => { app.form.DesktopBounds = new Rectangle(300, 300, 500, 500); return null; });
			app.call("menuResetSizeAndLoc_Click", null, EventArgs.Empty);
			Assert.Equal(prefs.DefaultBounds.Location, app.onUi(() => app.form.DesktopBounds.Location));

			bool ledsWereOn = prefs.ShowLeds;
			// LEDs on means the tree has an ImageList and off means it has none. The second click
			// restores the setting the test found.
			app.call("menuLEDs_Click", null, EventArgs.Empty);
			Assert.Equal(!ledsWereOn, prefs.ShowLeds);
			Assert.Equal(!ledsWereOn, app.tree.ImageList != null);
			app.call("menuLEDs_Click", null, EventArgs.Empty);
			Assert.Equal(ledsWereOn, prefs.ShowLeds);
		}

		[Fact]
		public void markAllCompleteAndIncompleteReachNestedItems()
		{
			app.load("a", "-b", "c");
			item("b").DateMarkedComplete = DateTime.MinValue;
			// app.call runs directly here because onUi is already on the UI thread. Calling
			// checkNode only on top-level nodes and still reaching b shows that it recurses.
			app.onUi(() => { foreach(TreeNode n in app.tree.Nodes) { app.call("checkNode", n); } return null; });
			Assert.True(app.select("b").Checked && app.select("c").Checked);
			Assert.True(DateTime.Now - item("b").DateMarkedComplete < TimeSpan.FromMinutes(1));
			app.onUi(() => { foreach(TreeNode n in app.tree.Nodes) { app.call("uncheckNode", n); } return null; });
			Assert.False(app.select("a").Checked || app.select("b").Checked);
		}

		[Fact]
		public void ctrlJMovesCompletedItemsIntoTheJournalThatViewShows()
		{
			String journalFile = (String) app.field("journalFile");
			File.Delete(journalFile);
			app.load("a", "-b", "c");
			app.onUi(() => { app.select("a").Checked = true; app.select("c").Checked = true; return null; });
			app.key(Keys.J | Keys.Control);
			// c is moved out, while a stays because its child b is not checked.
			Assert.Equal("a(b)", app.shape());

			Form journal = (Form) app.onUi(() => new Journal(journalFile));
			ListView list = journal.Controls.OfType<ListView>().Single();
			Assert.Equal(new[] { "c" }, list.Items.Cast<ListViewItem>().Select(r => r.SubItems[1].Text));
			app.onUi(() => { journal.Close(); return null; });
		}

		[Fact]
		public void helpContentsLiesWhereTheProgramLooksForIt()
		{
			// stripFile must keep the trailing separator of the program's folder, since "help" is
			// appended straight to it.
			String programFolder = (String) app.call("stripFile", new Uri(typeof(Form1).Assembly.CodeBase).LocalPath);
			Assert.True(File.Exists(programFolder + "help" + Path.DirectorySeparatorChar + "help.html"));
		}

		[Fact]
		public void minimizingGoesToTheTrayWhenSetAndTheTrayIconShowsTheWindow()
		{
			Prefs prefs = (Prefs) app.field("prefs");
			prefs.MinToTray = true;
			app.onUi(() =>
			{
				// A message is built for the form's handle and passed straight to WndProc by
				// reflection. With MinToTray set, the form must then hide.
				Message minimize = Message.Create(app.form.Handle, 274, new IntPtr(61472), IntPtr.Zero);
				typeof(Form1).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app.form, new object[] { minimize });
				return null;
			});
			prefs.MinToTray = false;
			Assert.False(app.form.Visible);
			app.call("notifyIcon_Click", null, EventArgs.Empty);
			Assert.True(app.form.Visible);
		}

		[Fact]
		public void ctrlDPrintsTheListToTheConsole()
		{
			app.load("a");
			app.select("a");
			StringWriter output = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				app.key(Keys.D | Keys.Control);
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("Node: [a] is not checked.", output.ToString());
		}

		[Fact]
		public void anEmailSentOverRemotingAppearsAfterTheSelectedItem()
		{
			app.load("a", "b");
			app.select("a");
			ICMTD remote = (ICMTD) Activator.GetObject(typeof(ICMTD), "tcp://localhost:" + AppFixture.PORT + "/remoteCMTD");
			Assert.True(remote.alive());
			Assert.Equal(app.dataFolder + "files", remote.userFolder());
			// Subject and item number travel as one string split at "////". The new node goes
			// after the selected a, at index 1, with icon 5 and the number as its FileName.
			remote.sendItem("Lunch////1000");

			TreeNode node = app.tree.Nodes[1];
			Assert.Equal("Lunch", node.Text);
			Assert.Equal(5, node.ImageIndex);
			Assert.Equal("1000", ((ToDoItem) node.Tag).FileName);
		}
	}
}
