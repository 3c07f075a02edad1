/*
 * Checks the rules the keyboard jobs rest on, using the same shared Form1. These cover a list file
 * keeping every field and failing as a whole, the tree turning into levels and back, which items
 * the journal takes, journal merging, preference defaults, and the edge cases of moving, empty
 * selection and minimizing.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace VeltaNor.Tests
{
	/// <summary>
	/// The rules the jobs rest on: the list file, tree and list, the journal, the preferences.
	/// </summary>
	[Collection("Form1")]
	public class RuleTests
	{
		private AppFixture app;

		public RuleTests(AppFixture app)
		{
			this.app = app;
		}

		/// <summary>
		/// Returns a plain, expanded, unchecked to-do item with no children, at the given level and
		/// completion time.
		/// </summary>
		private static ToDoItem newItem(String text, int level, DateTime completed)
		{
			ToDoItem item = new ToDoItem(ToDoItem.TYPE_TODO, text, false, level, true, false);
			item.DateMarkedComplete = completed;
			return item;
		}

		private static String texts(ToDoItems items)
		{
			return String.Join(",", items.list.Cast<ToDoItem>().Select(i => i.Text));
		}

		[Fact]
		public void aListFileKeepsEveryFieldOfItsItemsInAnyCulture()
		{
			DateTime when = new DateTime(2026, 3, 4, 5, 6, 7, 89);
			ToDoItems items = new ToDoItems();
			ToDoItem mail = new ToDoItem(ToDoItem.TYPE_EMAIL, "mail", true, 0, false, true);
			mail.DateMarkedComplete = when;
			mail.LedColor = 3;
			mail.FileName = "1001";
			items.add(mail);
			items.add(newItem("child", 1, when));
			// A '#', a space and "%20" in the name check that the path is used as given and not
			// read as a URI.
			String file = app.dataFolder + "round#trip %20.cmtdx";
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The list is stored under en-US and loaded under de-DE, which write dates and decimal
			// numbers differently, so the file must not depend on the current culture. The
			// thread's culture is set back afterwards.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			Assert.True(items.store(file));
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			ToDoItems loaded = ToDoItems.load(file);
			Thread.CurrentThread.CurrentCulture = culture;
			ToDoItem first = (ToDoItem) loaded.list[0];
			Assert.Equal(new object[] { 1, "mail", true, 0, false, true, when, 3, "1001" },
				new object[] { first.Type, first.Text, first.HasChildren, first.Level, first.IsExpanded, first.IsChecked, first.DateMarkedComplete, first.LedColor, first.FileName });
			Assert.Equal(1, ((ToDoItem) loaded.list[1]).Level);
			Assert.Empty(ToDoItems.load(app.dataFolder + "missing.cmtdx").list);
		}

		[Fact]
		public void aListFileThatCannotBeWrittenOrReadWholeFails()
		{
			ToDoItems items = new ToDoItems();
			items.add(newItem("a", 0, DateTime.Now));
			// store reports a folder that does not exist by returning false rather than throwing.
			Assert.False(items.store(app.dataFolder + "no folder" + Path.DirectorySeparatorChar + "a.cmtdx"));

			String file = app.dataFolder + "broken.cmtdx";
			items.store(file);
			// A level that is not a number makes load throw, rather than return the items around
			// it.
			File.WriteAllText(file, File.ReadAllText(file).Replace("<Level>0</Level>", "<Level>x</Level>"));
			Assert.ThrowsAny<Exception>(() => ToDoItems.load(file));
		}

		[Fact]
		public void theTreeBecomesAListOfLevelsAndBackAndATooDeepLevelIsFixed()
		{
			// e, at three dashes under d (a level-0 item), has no parent at level 2, so it becomes
			// d's child and comes back from the tree as level 1: the levels are 0,1,2,0,1.
			app.load("a", "-b", "--c", "d", "---e");
			Assert.Equal("a(b(c)),d(e)", app.shape());

			ToDoItems items = (ToDoItems) app.call("convertTreeViewToItemList");
			Assert.Equal(new[] { 0, 1, 2, 0, 1 }, items.list.Cast<ToDoItem>().Select(i => i.Level));
			Assert.Equal(new[] { true, true, false, true, false }, items.list.Cast<ToDoItem>().Select(i => i.HasChildren));

			// A backslash in a text does not change its level: a\b and -c\d come back as levels 0
			// and 1.
			app.load("a\\b", "-c\\d");
			items = (ToDoItems) app.call("convertTreeViewToItemList");
			Assert.Equal(new[] { 0, 1 }, items.list.Cast<ToDoItem>().Select(i => i.Level));
		}

		[Fact]
		public void theJournalTakesItemsCompletedBeforeTodayWhoseChildrenAreAllDone()
		{
			String journalFile = (String) app.field("journalFile");
			File.Delete(journalFile);
			// Dates are set after checking, so any time stamped by the check is overwritten.
			// Trace: old goes; today stays because it was completed now; parent stays because its
			// child open is unchecked; done and doneToo go together. The journal is sorted before
			// comparing, so only which items it holds is checked.
			app.load("old", "today", "parent", "-open", "done", "-doneToo");
			DateTime yesterday = DateTime.Now.AddDays(-1);
			app.onUi(() =>
			{
				foreach(String text in new[] { "old", "today", "parent", "done", "doneToo" })
				{
					app.select(text).Checked = true;
				}
				foreach(String text in new[] { "old", "parent", "done", "doneToo" })
				{
					((ToDoItem) app.select(text).Tag).DateMarkedComplete = yesterday;
				}
				return null;
			});
			app.call("moveCompletedToJournal", false);

			Assert.Equal("today,parent(open)", app.shape());
			Assert.Equal(new[] { "done", "doneToo", "old" }, ToDoItems.load(journalFile).list.Cast<ToDoItem>().Select(i => i.Text).OrderBy(t => t));
		}

		[Fact]
		public void mergingAddsTheOtherJournalsItemsInDateOrder()
		{
			String into = app.dataFolder + "into.cmjx";
			String from = app.dataFolder + "from.cmjx";
			ToDoItems a = new ToDoItems();
			// into holds the first and third days and from holds the second. The merge must put
			// second between them and leave from unchanged.
			a.add(newItem("first", 0, new DateTime(2026, 1, 1)));
			a.add(newItem("third", 0, new DateTime(2026, 1, 3)));
			a.store(into);
			ToDoItems b = new ToDoItems();
			b.add(newItem("second", 0, new DateTime(2026, 1, 2)));
			b.store(from);

			Journal.mergeJournal(from, into);
			Assert.Equal("first,second,third", texts(ToDoItems.load(into)));
			Assert.Equal("second", texts(ToDoItems.load(from)));
		}

		[Fact]
		public void preferencesComeBackAsStoredAndDefaultWithoutAFile()
		{
			String file = app.dataFolder + "test.prefsx";
			File.Delete(file);
			Prefs defaults = Prefs.load(file);
			Assert.Equal(new Rectangle(100, 100, 300, 400), defaults.DesktopBounds);
			Assert.Equal(defaults.DesktopBounds, defaults.DefaultBounds);

			defaults.DesktopBounds = new Rectangle(10, 20, 330, 440);
			defaults.ShowLeds = true;
			defaults.MinToTray = true;
			defaults.store(file);
			Prefs loaded = Prefs.load(file);
			Assert.Equal(new Rectangle(10, 20, 330, 440), loaded.DesktopBounds);
			// DefaultBounds stays at the default after a store and load, even though DesktopBounds
			// changed. AutoJournal keeps its default of false.
			Assert.Equal(new Rectangle(100, 100, 300, 400), loaded.DefaultBounds);
			Assert.Equal(new[] { true, false, true }, new[] { loaded.ShowLeds, loaded.AutoJournal, loaded.MinToTray });
		}

		[Fact]
		public void movingPastAParentsEndsLeavesTheItemNextToTheParent()
		{
			// Ctrl+Down on b, the last child of a, puts it just after a. Ctrl+Up on b, the first
			// child of p in a(x,p(b)), puts it just before p, giving a(x,b,p).
			app.load("a", "-b");
			app.select("b");
			app.key(System.Windows.Forms.Keys.Down | System.Windows.Forms.Keys.Control);
			Assert.Equal("a,b", app.shape());

			app.load("a", "-x", "-p", "--b");
			app.select("b");
			app.key(System.Windows.Forms.Keys.Up | System.Windows.Forms.Keys.Control);
			Assert.Equal("a(x,b,p)", app.shape());
		}

		[Fact]
		public void aCtrlArrowKeyGoingDownLeavesTheSelectionForTheMove()
		{
			app.load("a", "b");
			app.select("b");
			// PreviewKeyDown sees b selected, and the selection then moves to a before KeyDown.
			// The KeyUp move must act on b, the item selected when the key went down, so b moves
			// above a, giving b,a.
			app.call("treeViewMain_PreviewKeyDown", app.tree, new System.Windows.Forms.PreviewKeyDownEventArgs(System.Windows.Forms.Keys.Up | System.Windows.Forms.Keys.Control));
			app.select("a"); // as Mono's tree does on an arrow key, before KeyDown
			app.call("treeViewMain_KeyDown", app.tree, new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Up | System.Windows.Forms.Keys.Control));
			app.key(System.Windows.Forms.Keys.Up | System.Windows.Forms.Keys.Control);
			Assert.Equal("b,a", app.shape());
		}

		[Fact]
		public void theTreesLeaveAndAfterSelectDoNothingWithNoItemSelected()
		{
			app.load("a");
			// With no node selected, Leave and AfterSelect must neither throw nor change the tree.
			app.onUi(() => { app.tree.SelectedNode = null; return null; });
			app.call("treeViewMain_Leave", app.tree, EventArgs.Empty);
			app.call("treeViewMain_AfterSelect", app.tree, new System.Windows.Forms.TreeViewEventArgs(null));
			Assert.Equal("a", app.shape());
		}

		[Fact]
		public void minimizingWithoutASystemCommandStillGoesToTheTrayAndTheTrayIconShowsTheWindow()
		{
			Prefs prefs = (Prefs) app.field("prefs");
			prefs.MinToTray = true;
			// Whether the form hid is read before MinToTray and the minimized state are set back.
			// This way later tests start from a normal window even if an assert fails.
			app.markMinimized(true); // as the window manager minimizes it under Mono, with no WM_SYSCOMMAND
			bool hidden = !app.form.Visible;
			prefs.MinToTray = false;
			app.markMinimized(false);
			app.call("notifyIcon_Click", null, EventArgs.Empty);
			Assert.True(hidden);
			Assert.True(app.form.Visible);
		}
	}
}
