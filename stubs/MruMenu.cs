// Stand-in for the outside MRU (most recently used files) menu library, which no package
// registry serves. Only the members Form1 calls: the list is kept under a key of
// HKEY_CURRENT_USER (Mono keeps the registry in files) and shown as menu items in place of
// the "Recent Files" item.
using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VeltaNor
{
	public class MruMenu
	{
		public delegate void ClickedHandler(int number, String filename);

		private MenuItem recentFileMenuItem;
		private ClickedHandler clickedHandler;
		private String registryKeyName;
		private int maxEntries;
		private ArrayList files = new ArrayList();
		private ArrayList menuItems = new ArrayList();

		public MruMenu(MenuItem recentFileMenuItem, ClickedHandler clickedHandler, String registryKeyName, int maxEntries)
		{
			this.recentFileMenuItem = recentFileMenuItem;
			this.clickedHandler = clickedHandler;
			this.registryKeyName = registryKeyName;
			this.maxEntries = maxEntries;
			RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKeyName);
			if(key != null)
			{
				for(int i = 0; i < maxEntries; i++)
				{
					String file = key.GetValue("File" + (i+1)) as String;
					if(file != null)
					{
						files.Add(file);
					}
				}
				key.Close();
			}
			showFiles();
		}

		public int NumEntries
		{
			get { return files.Count; }
		}

		public String GetFileAt(int number)
		{
			return (String) files[number];
		}

		/// <summary>
		/// A new file goes to the top; a file already in the list stays where it is, so that the
		/// number a click hands on still names it for SetFirstFile.
		/// </summary>
		public void AddFile(String filename)
		{
			if(files.Contains(filename))
			{
				return;
			}
			files.Insert(0, filename);
			if(files.Count > maxEntries)
			{
				files.RemoveAt(maxEntries);
			}
			showFiles();
		}

		public void SetFirstFile(int number)
		{
			Object file = files[number];
			files.RemoveAt(number);
			files.Insert(0, file);
			showFiles();
		}

		public void RemoveAll()
		{
			files.Clear();
			showFiles();
		}

		public void SaveToRegistry()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKeyName);
			for(int i = 0; i < maxEntries; i++)
			{
				if(i < files.Count)
				{
					key.SetValue("File" + (i+1), files[i]);
				}
				else
				{
					key.DeleteValue("File" + (i+1), false);
				}
			}
			key.Close();
		}

		private void showFiles()
		{
			Menu parent = recentFileMenuItem.Parent;
			foreach(MenuItem item in menuItems)
			{
				parent.MenuItems.Remove(item);
			}
			menuItems.Clear();
			for(int i = 0; i < files.Count; i++)
			{
				MenuItem item = new MenuItem("&" + (i+1) + " " + files[i], new EventHandler(menuItem_Click));
				parent.MenuItems.Add(recentFileMenuItem.Index + 1 + i, item);
				menuItems.Add(item);
			}
			recentFileMenuItem.Visible = (files.Count == 0);
		}

		private void menuItem_Click(object sender, EventArgs e)
		{
			int number = menuItems.IndexOf(sender);
			clickedHandler(number, (String) files[number]);
		}
	}

	public class MruMenuInline : MruMenu
	{
		public MruMenuInline(MenuItem recentFileMenuItem, ClickedHandler clickedHandler, String registryKeyName, int maxEntries)
			: base(recentFileMenuItem, clickedHandler, registryKeyName, maxEntries)
		{
		}
	}
}
