using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VeltaNor.Tests
{
	/// <summary>
	/// One Form1 for the whole run, built and run on its own thread as Main does; tests reach it
	/// on that thread. Its data folder and registry live under the HOME that test.runsettings sets.
	/// </summary>
	public class AppFixture
	{
		public const int PORT = 18027;
		private const BindingFlags ANY = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		public Form1 form;
		public String dataFolder;

		public AppFixture()
		{
			String home = Environment.GetEnvironmentVariable("HOME");
			if(home != "/tmp/veltanor-tests")
			{
				throw new InvalidOperationException("Run the tests with test.runsettings.");
			}
			if(Directory.Exists(home))
			{
				Directory.Delete(home, true);
			}
			dataFolder = Path.GetDirectoryName(Application.UserAppDataPath) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dataFolder);
			File.WriteAllText(dataFolder + "port", PORT + "\n");
			// Started outside the program's folder, as a user may start it.
			Directory.SetCurrentDirectory(dataFolder);

			ManualResetEvent shown = new ManualResetEvent(false);
			Thread ui = new Thread(() =>
			{
				form = new Form1();
				form.Load += (s, e) => shown.Set();
				Application.Run(form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			if(!shown.WaitOne(60000))
			{
				throw new TimeoutException("Form1 did not start.");
			}
		}

		public object onUi(Func<object> f)
		{
			if(!form.InvokeRequired)
			{
				return f();
			}
			IAsyncResult result = form.BeginInvoke(f);
			if(!result.AsyncWaitHandle.WaitOne(30000))
			{
				throw new TimeoutException("Form1 did not answer.");
			}
			return form.EndInvoke(result);
		}

		public object call(String method, params object[] args)
		{
			return onUi(() => typeof(Form1).GetMethod(method, ANY).Invoke(form, args));
		}

		public object field(String name)
		{
			return typeof(Form1).GetField(name, ANY).GetValue(form);
		}

		public TreeView tree
		{
			get { return (TreeView) field("treeViewMain"); }
		}

		public void key(Keys keys)
		{
			call("treeViewMain_KeyUp", tree, new KeyEventArgs(keys));
		}

		/// <summary>
		/// Loads a list into the tree the way Form1 loads a file: one item a line, a leading '-'
		/// for each level.
		/// </summary>
		public void load(params String[] lines)
		{
			ToDoItems items = new ToDoItems();
			for(int i = 0; i < lines.Length; i++)
			{
				int level = lines[i].TakeWhile(c => c == '-').Count();
				bool hasChildren = i + 1 < lines.Length && lines[i + 1].TakeWhile(c => c == '-').Count() > level;
				items.add(new ToDoItem(ToDoItem.TYPE_TODO, lines[i].Substring(level), hasChildren, level, true, false));
			}
			onUi(() =>
			{
				tree.Nodes.Clear();
				typeof(Form1).GetMethod("convertItemListToTreeView", ANY).Invoke(form, new object[] { items, tree });
				return null;
			});
		}

		/// <summary>The tree as "a(b,c),d".</summary>
		public String shape()
		{
			return (String) onUi(() => shapeOf(tree.Nodes));
		}

		private static String shapeOf(TreeNodeCollection nodes)
		{
			return String.Join(",", nodes.Cast<TreeNode>().Select(n =>
				n.Text + (n.Nodes.Count > 0 ? "(" + shapeOf(n.Nodes) + ")" : "")));
		}

		public TreeNode select(String text)
		{
			return (TreeNode) onUi(() =>
			{
				TreeNode node = find(tree.Nodes, text);
				tree.SelectedNode = node;
				return node;
			});
		}

		private static TreeNode find(TreeNodeCollection nodes, String text)
		{
			foreach(TreeNode node in nodes)
			{
				TreeNode found = (node.Text == text ? node : find(node.Nodes, text));
				if(found != null)
				{
					return found;
				}
			}
			return null;
		}

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")]
		private static extern IntPtr XInternAtom(IntPtr display, String name, bool onlyIfExists);
		[DllImport("libX11.so.6")]
		private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
		[DllImport("libX11.so.6")]
		private static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, IntPtr[] data, int count);
		[DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);

		/// <summary>
		/// Marks Form1's window minimized or not in _NET_WM_STATE, as a window manager does, and
		/// waits till Mono's WindowState reads it; the tests' display has no window manager.
		/// </summary>
		public void markMinimized(bool minimized)
		{
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			IntPtr root, frame, children;
			int count;
			XQueryTree(display, (IntPtr) onUi(() => form.Handle), out root, out frame, out children, out count);
			IntPtr[] hidden = { XInternAtom(display, "_NET_WM_STATE_HIDDEN", false) };
			XChangeProperty(display, frame, XInternAtom(display, "_NET_WM_STATE", false), XInternAtom(display, "ATOM", false), 32, 0, hidden, minimized ? 1 : 0);
			XCloseDisplay(display);
			FormWindowState wanted = (minimized ? FormWindowState.Minimized : FormWindowState.Normal);
			for(int i = 0; i < 50 && (FormWindowState) onUi(() => form.WindowState) != wanted; i++)
			{
				Thread.Sleep(100);
			}
		}
	}

	[CollectionDefinition("Form1")]
	public class Form1Collection : ICollectionFixture<AppFixture>
	{
	}
}
