using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace VeltaNor
{
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each BUTTON_ value is a position in toolBar1.Buttons, and separators count as positions.
		/// The separators sit at 1, 5 and 10, so those numbers have no constant and are ignored by
		/// toolBar1_ButtonClick.
		/// </summary>
		private const int BUTTON_SAVE = 0;
		private const int BUTTON_ADD_ITEM = 2;
		private const int BUTTON_DELETE_ITEM = 3;
		private const int BUTTON_EDIT_ITEM = 4;
		private const int BUTTON_UP_ITEM = 6;
		private const int BUTTON_DOWN_ITEM = 7;
		private const int BUTTON_RIGHT_ITEM = 8;
		private const int BUTTON_LEFT_ITEM = 9;
		private const int BUTTON_JOURNAL = 11;
		/// <summary>
		/// The LED_ values are image indices in imageListNode for plain items. The ICON_ values are
		/// the email icons, and each one equals its LED value plus 4. For example LED_RED 2 maps to
		/// ICON_RED_EMAIL 6, and LED_OFF 1 maps to ICON_WHITE_EMAIL 5.
		/// </summary>
		private const int LED_TRANSPARENT = 0;
		private const int LED_OFF = 1;
		private const int LED_RED = 2;
		private const int LED_YELLOW = 3;
		private const int LED_GREEN = 4;
		private const int ICON_WHITE_EMAIL = 5;
		private const int ICON_RED_EMAIL = 6;
		private const int ICON_YELLOW_EMAIL = 7;
		private const int ICON_GREEN_EMAIL = 8;
		/// <summary>
		/// These are Win32 message and system-command values that WndProc compares against to catch
		/// a minimize request.
		/// </summary>
		private const int WM_SYSCOMMAND = 274;
		private const int SC_MINIMIZE = 61472;
		
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuFileExit;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton toolBarAddItem;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolBarButton toolBarDeleteItem;
		private System.Windows.Forms.ToolBarButton toolBarUpItem;
		private System.Windows.Forms.ToolBarButton toolBarDownItem;
		private System.Windows.Forms.ToolBarButton toolBarLeftItem;
		private System.Windows.Forms.ToolBarButton toolBarEditItem;
		private System.Windows.Forms.TreeView treeViewMain;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelDate;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.ToolBarButton toolBarSave;
		private System.Windows.Forms.ToolBarButton toolBarSeparator2;
		private System.Windows.Forms.ToolBarButton toolBarSeparator1;
		private System.Windows.Forms.ImageList imageListNode;
		private System.Windows.Forms.MenuItem menuItemPrintPreview;
		private System.Windows.Forms.MenuItem menuItemPrint;
		private System.Windows.Forms.MenuItem menuFileSeparator4;
		private System.Windows.Forms.MenuItem menuItemSave;
		private System.Windows.Forms.MenuItem menuFileSeparator2;
		private System.Windows.Forms.MenuItem menuHelp;
		private System.Windows.Forms.MenuItem menuHelpContents;
		private System.Windows.Forms.MenuItem menuHelpAbout;
		private System.Windows.Forms.ToolBarButton toolBarSeparator3;
		private System.Windows.Forms.ToolBarButton toolBarJournal;
		private System.Windows.Forms.ToolBarButton toolBarRightItem;
		private System.Windows.Forms.MenuItem menuView;
		private System.Windows.Forms.MenuItem menuResetSizeAndLoc;
		private System.Windows.Forms.MenuItem menuItemSaveAs;
		private System.Windows.Forms.MenuItem menuItemOpen;
		private System.Windows.Forms.MenuItem menuFileSeparator1;
		
		/// <summary>
		/// This is the per-user data folder with a trailing separator. It is built in the
		/// constructor and prefixed directly to file names such as "cmtd.prefsx" and
		/// "master.cmtdx".
		/// </summary>
		public string appDataLoc;
		public string appLoc;
		private System.Windows.Forms.MenuItem menuFileSeparator3;
		private System.Windows.Forms.MenuItem menuFileRecentFile;
		
		/// <summary>
		/// openFile is the list file in use, or "Untitled" for a new list. journalFile is always
		/// rewritten from it by setOpenFile, so the two must change together.
		/// </summary>
		public string openFile;
		public string journalFile;
		private System.Windows.Forms.MenuItem menuItemJournal;
		private System.Windows.Forms.MenuItem menuViewJournal;
		private System.Windows.Forms.MenuItem menuMergeJournal;
		private System.Windows.Forms.MenuItem menuItemNew;
		private System.Windows.Forms.MenuItem menuLEDs;
		private System.Windows.Forms.MenuItem menuAutoJournal;
		private System.Windows.Forms.MenuItem menuList;
		private System.Windows.Forms.MenuItem menuItemCheckAll;
		private System.Windows.Forms.MenuItem menuItemUncheckAll;
		
		/// <summary>
		/// Counter that only numbers the default label of the next new item ("To Do Item 0", "To Do
		/// Item 1", ...). It starts at zero on each run.
		/// </summary>
		int nextItem = 0;
		private MruMenu mruMenu;
		Prefs prefs = null;
		RemoteCMTD remoteCMTD;
		/// <summary>
		/// Default TCP port for the remoting channel. configRemoting replaces it only when
		/// getPortNum returns a positive number from the "port" file.
		/// </summary>
		int portNum = 8027;
		public static Form1 mainForm;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.MenuItem menuItemViewPrefs;
		private System.Windows.Forms.ContextMenu itemMenu;
		private System.Windows.Forms.MenuItem miDeleteItem;
		private System.Windows.Forms.MenuItem miOpenEmail;
		/// <summary>
		/// Set in PreviewKeyDown when Ctrl is held with an arrow key, and cleared in KeyDown. While
		/// it is true, treeViewMain_BeforeSelect cancels any selection change.
		/// </summary>
		private bool ctrlArrowDown = false;
		
		/// <summary>
		/// With the tray option on, a minimize system command is swallowed and the form is hidden
		/// instead. Returning before base.WndProc keeps the window from actually minimizing.
		/// Clicking the notify icon is then the way back.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if(prefs.MinToTray)
			{
				if (m.Msg == WM_SYSCOMMAND)
				{
					IntPtr wParam = m.WParam;
					int cmd = wParam.ToInt32();
					if (cmd == SC_MINIMIZE)
					{
						this.Hide();
						return;						
					}
				}
			}
			base.WndProc(ref m);
		}
		/// <summary>
		/// Restores the form hidden by WndProc or Form1_Resize. WindowState is reset because a form
		/// hidden while minimized would otherwise reappear minimized.
		/// </summary>
		private void notifyIcon_Click(object sender, EventArgs e)
		{
			this.Show();
			this.WindowState = FormWindowState.Normal;
		}
		/// <summary>
		/// Catches minimizes that do not arrive as the intercepted system command. Once the window
		/// is already minimized, it is hidden so only the tray icon remains.
		/// </summary>
		private void Form1_Resize(object sender, System.EventArgs e)
		{
			if(prefs.MinToTray && this.WindowState == FormWindowState.Minimized)
				this.Hide();
		}

		public Form1()
		{
			// A static reference to this window, set before anything else in the constructor.
			mainForm = this;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// UserAppDataPath ends in a version folder. Cutting at its last separator and keeping
			// that separator gives the parent folder, so "...\Product\<version>" becomes
			// "...\Product\", and plain concatenation with file names works.
			int end = System.Windows.Forms.Application.UserAppDataPath.LastIndexOf(Path.DirectorySeparatorChar);
			appDataLoc = System.Windows.Forms.Application.UserAppDataPath.Substring(0, end+1);
			appLoc = stripFile(System.Windows.Forms.Application.ExecutablePath);
			
			// This must run before the prefs and list files are read, so that a list copied out of
			// isolated storage already exists in appDataLoc.
			fileCopyCheck();
			
			prefs = Prefs.load(appDataLoc + "cmtd.prefsx");
			
			notifyIcon = new NotifyIcon();
			notifyIcon.Icon = new Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.ico"));
			notifyIcon.Text = "DraveTec ToDo";
			notifyIcon.Visible=prefs.MinToTray;
			notifyIcon.Click += new EventHandler(notifyIcon_Click);
			
			
			if(prefs.ShowLeds)
			{
				menuLEDs.Checked = true;
				treeViewMain.ImageList = imageListNode;
				treeViewMain.ImageIndex = LED_OFF;
				treeViewMain.SelectedImageIndex = LED_OFF;
			}
			else
			{
				treeViewMain.ImageList = null;
				menuLEDs.Checked = false;
			}
			if(prefs.AutoJournal)
			{
				menuAutoJournal.Checked = true;
			}
			else
			{
				menuAutoJournal.Checked = false;
			}
			
			this.WindowState = FormWindowState.Normal;
			int screenXMax = Dll.USER32.GetSystemMetrics(0);
			int screenYMax = Dll.USER32.GetSystemMetrics(1);
			
			// The saved bounds are rejected when any edge falls outside the screen limits. For
			// example X 1800 with Width 300 on a 1920-wide screen gives 2100 > 1920, so the
			// default bounds are used instead.
			if(prefs.DesktopBounds.X < 0 || prefs.DesktopBounds.Y < 0 ||
			   (prefs.DesktopBounds.X + prefs.DesktopBounds.Width > screenXMax) ||
			   (prefs.desktopBounds.Y + prefs.desktopBounds.Height > screenYMax) )
			{
				this.DesktopBounds = prefs.defaultBounds;
			}
			else
			{
				this.DesktopBounds = prefs.DesktopBounds;
			}

			this.treeViewMain.LabelEdit = true;
			System.DateTime d = System.DateTime.Now;
			labelDate.Text = d.ToLongDateString();
			
			// The MRU menu must exist before any setOpenFile call, because setOpenFile adds each
			// file to it. It keeps up to 5 entries under the given registry key.
			mruMenu = new MruMenuInline(menuFileRecentFile,
				new MruMenu.ClickedHandler(this.OnMenuFileMru), "SOFTWARE\\DraveTec\\CMTD\\MRU", 5);
			
			
			string lastFile;
			// Start file choice: the most recent MRU entry if that file still exists on disk,
			// otherwise "master.cmtdx" in the data folder. The empty-name check covers an MRU
			// entry that yields no usable name.
			if (mruMenu.NumEntries > 0)
			{
				lastFile = mruMenu.GetFileAt(0);
				if (!System.IO.File.Exists(lastFile))
				{
					setOpenFile(appDataLoc + "master.cmtdx");
				}
				else
				{
					setOpenFile(lastFile);
					if ((openFile == null) || (openFile.Length == 0))
					{
						setOpenFile(appDataLoc + "master.cmtdx");
					}
				}
			}
			else
			{
				setOpenFile(appDataLoc + "master.cmtdx");
			}
			
			ToDoItems itemsList = ToDoItems.load(openFile);
			// BeginUpdate/EndUpdate wrap both the rebuild and the optional archive pass, so the
			// tree redraws once. The archive pass passes false, so items completed today stay in
			// the list.
			treeViewMain.BeginUpdate();
			
			convertItemListToTreeView(itemsList, treeViewMain);
			
			if(prefs.AutoJournal)
			{
				moveCompletedToJournal(false);
			}
			
			treeViewMain.EndUpdate();
			treeViewMain.SelectedNode = null;
			// Remoting is set up last. Any event it raises adds nodes to a tree that is already
			// populated.
			configRemoting();
		}
		/// <summary>
		/// On first run this creates the "files" folder and seeds a "NextItemNum" file with 1000.
		/// Every failure shows a message and returns early. Then Folder is never set, the
		/// RemoteEvent handler is never attached and no channel is registered. The channel itself
		/// listens on portNum, refuses connections from other machines (rejectRemoteRequests), uses
		/// the binary formatter with TypeFilterLevel.Low, and publishes remoteCMTD under the URI
		/// "remoteCMTD".
		/// </summary>
		private void configRemoting()
			{
				remoteCMTD = new RemoteCMTD();
				string folderPath = appDataLoc + "files";
				
				if (!Directory.Exists(folderPath))
				{
					try
					{
						Directory.CreateDirectory(folderPath);
						
						StreamWriter sw;
						
						try
						{
							sw = new StreamWriter(folderPath+ "\\NextItemNum");
						}
						catch (Exception)
						{
							MessageBox.Show(@"Could not open the NextItemNum file for writing.", @"DraveTec To Do");
							return;
						}
						
						try
						{
							sw.WriteLine("1000"); // one thousand seems like an unlikely following number
						}
						catch ( Exception)
						{
							MessageBox.Show(@"Could not write data to the NextItemNum file.", @"DraveTec To Do");
							return;
						}
						finally
						{
							sw.Close();
						}
					}
					catch(Exception)
					{
						MessageBox.Show(@"Cannot create folder for attachment files.", @"DraveTec To Do");
						return;
					}
				}
				// Folder is read later by openEmail to build attachment paths. Setting it only
				// after the folder exists or was created keeps those paths pointing at a real
				// directory.
				remoteCMTD.Folder = folderPath;
				remoteCMTD.RemoteEvent += new RemoteCMTD.RemoteEventHandler(Form1_RemoteEvent);
				
				try
				{
					int prefsPortNum = this.getPortNum();
					if (prefsPortNum > 0)
					{
						this.portNum = prefsPortNum;
					}
					IDictionary channelProps = new Hashtable();
					channelProps["port"] = portNum;
					channelProps["rejectRemoteRequests"] = true;
					BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
					serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
					TcpChannel chan = new TcpChannel(channelProps, null, serverProvider);
					ChannelServices.RegisterChannel(chan);
					RemotingServices.Marshal(remoteCMTD, "remoteCMTD");
				}	
				catch (Exception)
				{
					MessageBox.Show(@"Cannot establish connection with Outlook plugin.", @"DraveTec To Do");
					return;
				}
						
			}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuItemNew = new System.Windows.Forms.MenuItem();
			this.menuItemOpen = new System.Windows.Forms.MenuItem();
			this.menuFileSeparator1 = new System.Windows.Forms.MenuItem();
			this.menuItemSave = new System.Windows.Forms.MenuItem();
			this.menuItemSaveAs = new System.Windows.Forms.MenuItem();
			this.menuFileSeparator2 = new System.Windows.Forms.MenuItem();
			this.menuItemPrintPreview = new System.Windows.Forms.MenuItem();
			this.menuItemPrint = new System.Windows.Forms.MenuItem();
			this.menuFileSeparator3 = new System.Windows.Forms.MenuItem();
			this.menuFileRecentFile = new System.Windows.Forms.MenuItem();
			this.menuFileSeparator4 = new System.Windows.Forms.MenuItem();
			this.menuFileExit = new System.Windows.Forms.MenuItem();
			this.menuView = new System.Windows.Forms.MenuItem();
			this.menuResetSizeAndLoc = new System.Windows.Forms.MenuItem();
			this.menuLEDs = new System.Windows.Forms.MenuItem();
			this.menuItemViewPrefs = new System.Windows.Forms.MenuItem();
			this.menuList = new System.Windows.Forms.MenuItem();
			this.menuItemCheckAll = new System.Windows.Forms.MenuItem();
			this.menuItemUncheckAll = new System.Windows.Forms.MenuItem();
			this.menuItemJournal = new System.Windows.Forms.MenuItem();
			this.menuViewJournal = new System.Windows.Forms.MenuItem();
			this.menuMergeJournal = new System.Windows.Forms.MenuItem();
			this.menuAutoJournal = new System.Windows.Forms.MenuItem();
			this.menuHelp = new System.Windows.Forms.MenuItem();
			this.menuHelpContents = new System.Windows.Forms.MenuItem();
			this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarSave = new System.Windows.Forms.ToolBarButton();
			this.toolBarSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarAddItem = new System.Windows.Forms.ToolBarButton();
			this.toolBarDeleteItem = new System.Windows.Forms.ToolBarButton();
			this.toolBarEditItem = new System.Windows.Forms.ToolBarButton();
			this.toolBarSeparator2 = new System.Windows.Forms.ToolBarButton();
			this.toolBarUpItem = new System.Windows.Forms.ToolBarButton();
			this.toolBarDownItem = new System.Windows.Forms.ToolBarButton();
			this.toolBarRightItem = new System.Windows.Forms.ToolBarButton();
			this.toolBarLeftItem = new System.Windows.Forms.ToolBarButton();
			this.toolBarSeparator3 = new System.Windows.Forms.ToolBarButton();
			this.toolBarJournal = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.treeViewMain = new System.Windows.Forms.TreeView();
			this.itemMenu = new System.Windows.Forms.ContextMenu();
			this.miDeleteItem = new System.Windows.Forms.MenuItem();
			this.miOpenEmail = new System.Windows.Forms.MenuItem();
			this.labelDate = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.imageListNode = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuFile,
																					  this.menuView,
																					  this.menuList,
																					  this.menuItemJournal,
																					  this.menuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemNew,
																					 this.menuItemOpen,
																					 this.menuFileSeparator1,
																					 this.menuItemSave,
																					 this.menuItemSaveAs,
																					 this.menuFileSeparator2,
																					 this.menuItemPrintPreview,
																					 this.menuItemPrint,
																					 this.menuFileSeparator3,
																					 this.menuFileRecentFile,
																					 this.menuFileSeparator4,
																					 this.menuFileExit});
			this.menuFile.Text = "&File";
			// 
			// menuItemNew
			// 
			this.menuItemNew.Index = 0;
			this.menuItemNew.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
			this.menuItemNew.Text = "&New...";
			this.menuItemNew.Click += new System.EventHandler(this.menuItemNew_Click);
			// 
			// menuItemOpen
			// 
			this.menuItemOpen.Index = 1;
			this.menuItemOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuItemOpen.Text = "&Open...";
			this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
			// 
			// menuFileSeparator1
			// 
			this.menuFileSeparator1.Index = 2;
			this.menuFileSeparator1.Text = "-";
			// 
			// menuItemSave
			// 
			this.menuItemSave.Index = 3;
			this.menuItemSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItemSave.Text = "&Save";
			this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
			// 
			// menuItemSaveAs
			// 
			this.menuItemSaveAs.Index = 4;
			this.menuItemSaveAs.Text = "Save &As...";
			this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
			// 
			// menuFileSeparator2
			// 
			this.menuFileSeparator2.Index = 5;
			this.menuFileSeparator2.Text = "-";
			// 
			// menuItemPrintPreview
			// 
			this.menuItemPrintPreview.Index = 6;
			this.menuItemPrintPreview.Text = "Print Pre&view";
			this.menuItemPrintPreview.Click += new System.EventHandler(this.menuItemPrintPreview_Click);
			// 
			// menuItemPrint
			// 
			this.menuItemPrint.Index = 7;
			this.menuItemPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
			this.menuItemPrint.Text = "&Print...";
			this.menuItemPrint.Click += new System.EventHandler(this.menuItemPrint_Click);
			// 
			// menuFileSeparator3
			// 
			this.menuFileSeparator3.Index = 8;
			this.menuFileSeparator3.Text = "-";
			// 
			// menuFileRecentFile
			// 
			this.menuFileRecentFile.Enabled = false;
			this.menuFileRecentFile.Index = 9;
			this.menuFileRecentFile.Text = "Recent Files";
			// 
			// menuFileSeparator4
			// 
			this.menuFileSeparator4.Index = 10;
			this.menuFileSeparator4.Text = "-";
			// 
			// menuFileExit
			// 
			this.menuFileExit.Index = 11;
			this.menuFileExit.Text = "E&xit";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuView
			// 
			this.menuView.Index = 1;
			this.menuView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuResetSizeAndLoc,
																					   this.menuLEDs,
																					   this.menuItemViewPrefs});
			this.menuView.Text = "View";
			// 
			// menuResetSizeAndLoc
			// 
			this.menuResetSizeAndLoc.Index = 0;
			this.menuResetSizeAndLoc.Shortcut = System.Windows.Forms.Shortcut.F8;
			this.menuResetSizeAndLoc.Text = "Reset Window Size and Location";
			this.menuResetSizeAndLoc.Click += new System.EventHandler(this.menuResetSizeAndLoc_Click);
			// 
			// menuLEDs
			// 
			this.menuLEDs.Index = 1;
			this.menuLEDs.Text = "LEDs and Icons";
			this.menuLEDs.Click += new System.EventHandler(this.menuLEDs_Click);
			// 
			// menuItemViewPrefs
			// 
			this.menuItemViewPrefs.Index = 2;
			this.menuItemViewPrefs.Text = "Preferences...";
			this.menuItemViewPrefs.Click += new System.EventHandler(this.menuItemViewPrefs_Click);
			// 
			// menuList
			// 
			this.menuList.Index = 2;
			this.menuList.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItemCheckAll,
																					   this.menuItemUncheckAll});
			this.menuList.Text = "List";
			// 
			// menuItemCheckAll
			// 
			this.menuItemCheckAll.Index = 0;
			this.menuItemCheckAll.Text = "Mark All Items Complete";
			this.menuItemCheckAll.Click += new System.EventHandler(this.menuItemCheckAll_Click);
			// 
			// menuItemUncheckAll
			// 
			this.menuItemUncheckAll.Index = 1;
			this.menuItemUncheckAll.Text = "Mark All Items Incomplete";
			this.menuItemUncheckAll.Click += new System.EventHandler(this.menuItemUncheckAll_Click);
			// 
			// menuItemJournal
			// 
			this.menuItemJournal.Index = 3;
			this.menuItemJournal.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuViewJournal,
																							this.menuMergeJournal,
																							this.menuAutoJournal});
			this.menuItemJournal.Text = "&Journal";
			// 
			// menuViewJournal
			// 
			this.menuViewJournal.Index = 0;
			this.menuViewJournal.Text = "View";
			this.menuViewJournal.Click += new System.EventHandler(this.menuViewJournal_Click);
			// 
			// menuMergeJournal
			// 
			this.menuMergeJournal.Index = 1;
			this.menuMergeJournal.Text = "&Merge...";
			this.menuMergeJournal.Click += new System.EventHandler(this.menuMergeJournal_Click);
			// 
			// menuAutoJournal
			// 
			this.menuAutoJournal.Index = 2;
			this.menuAutoJournal.Text = "Automatic Archive";
			this.menuAutoJournal.Click += new System.EventHandler(this.menuAutoJournal_Click);
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 4;
			this.menuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuHelpContents,
																					  this.menuHelpAbout});
			this.menuHelp.Text = "Help";
			// 
			// menuHelpContents
			// 
			this.menuHelpContents.Index = 0;
			this.menuHelpContents.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.menuHelpContents.Text = "Help Contents";
			this.menuHelpContents.Click += new System.EventHandler(this.menuHelpContents_Click);
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Index = 1;
			this.menuHelpAbout.Text = "About DraveTec To Do ";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarSave,
																						this.toolBarSeparator1,
																						this.toolBarAddItem,
																						this.toolBarDeleteItem,
																						this.toolBarEditItem,
																						this.toolBarSeparator2,
																						this.toolBarUpItem,
																						this.toolBarDownItem,
																						this.toolBarRightItem,
																						this.toolBarLeftItem,
																						this.toolBarSeparator3,
																						this.toolBarJournal});
			this.toolBar1.ButtonSize = new System.Drawing.Size(16, 16);
			this.toolBar1.Divider = false;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList1;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(248, 26);
			this.toolBar1.TabIndex = 0;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarSave
			// 
			this.toolBarSave.ImageIndex = 0;
			this.toolBarSave.ToolTipText = "Save Your List";
			// 
			// toolBarSeparator1
			// 
			this.toolBarSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarAddItem
			// 
			this.toolBarAddItem.ImageIndex = 1;
			this.toolBarAddItem.ToolTipText = "Add a New ToDo Item";
			// 
			// toolBarDeleteItem
			// 
			this.toolBarDeleteItem.ImageIndex = 2;
			this.toolBarDeleteItem.ToolTipText = "Delete the Selected ToDo Item";
			// 
			// toolBarEditItem
			// 
			this.toolBarEditItem.ImageIndex = 3;
			this.toolBarEditItem.ToolTipText = "Edit the Selected ToDo Item";
			// 
			// toolBarSeparator2
			// 
			this.toolBarSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarUpItem
			// 
			this.toolBarUpItem.ImageIndex = 4;
			this.toolBarUpItem.ToolTipText = "Move the Selected ToDo Item Up";
			// 
			// toolBarDownItem
			// 
			this.toolBarDownItem.ImageIndex = 5;
			this.toolBarDownItem.ToolTipText = "Move the Selected ToDo Item Down";
			// 
			// toolBarRightItem
			// 
			this.toolBarRightItem.ImageIndex = 6;
			this.toolBarRightItem.ToolTipText = "Increase the Indent of the Selected ToDo Item";
			// 
			// toolBarLeftItem
			// 
			this.toolBarLeftItem.ImageIndex = 7;
			this.toolBarLeftItem.ToolTipText = "Decrease the Indent of the Selected ToDo Item";
			// 
			// toolBarSeparator3
			// 
			this.toolBarSeparator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarJournal
			// 
			this.toolBarJournal.ImageIndex = 8;
			this.toolBarJournal.ToolTipText = "Open the Journal";
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// treeViewMain
			// 
			this.treeViewMain.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.treeViewMain.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.treeViewMain.CheckBoxes = true;
			this.treeViewMain.ContextMenu = this.itemMenu;
			this.treeViewMain.ImageIndex = -1;
			this.treeViewMain.Location = new System.Drawing.Point(0, 64);
			this.treeViewMain.Name = "treeViewMain";
			this.treeViewMain.SelectedImageIndex = -1;
			this.treeViewMain.ShowLines = false;
			this.treeViewMain.Size = new System.Drawing.Size(240, 409);
			this.treeViewMain.TabIndex = 1;
			this.treeViewMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewMain_MouseDown);
			this.treeViewMain.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.treeViewMain_KeyPress);
			this.treeViewMain.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeViewMain_AfterCheck);
			this.treeViewMain.Validating += new System.ComponentModel.CancelEventHandler(this.treeViewMain_Validating);
			this.treeViewMain.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeViewMain_KeyUp);
			this.treeViewMain.DoubleClick += new System.EventHandler(this.treeViewMain_DoubleClick);
			this.treeViewMain.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.treeViewMain_PreviewKeyDown);
			this.treeViewMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeViewMain_KeyDown);
			this.treeViewMain.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewMain_BeforeSelect);
			this.treeViewMain.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewMain_AfterSelect);
			this.treeViewMain.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeViewMain_AfterLabelEdit);
			this.treeViewMain.Leave += new System.EventHandler(this.treeViewMain_Leave);
			// 
			// itemMenu
			// 
			this.itemMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miDeleteItem,
																					 this.miOpenEmail});
			// 
			// miDeleteItem
			// 
			this.miDeleteItem.Index = 0;
			this.miDeleteItem.Text = "Delete Item";
			this.miDeleteItem.Click += new System.EventHandler(this.miDeleteItem_Click);
			// 
			// miOpenEmail
			// 
			this.miOpenEmail.Index = 1;
			this.miOpenEmail.Text = "Open Email";
			this.miOpenEmail.Click += new System.EventHandler(this.miOpenEmail_Click);
			// 
			// labelDate
			// 
			this.labelDate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.labelDate.BackColor = System.Drawing.SystemColors.Control;
			this.labelDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelDate.ForeColor = System.Drawing.SystemColors.Highlight;
			this.labelDate.Location = new System.Drawing.Point(8, 32);
			this.labelDate.Name = "labelDate";
			this.labelDate.Size = new System.Drawing.Size(232, 24);
			this.labelDate.TabIndex = 2;
			this.labelDate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 60000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// imageListNode
			// 
			this.imageListNode.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageListNode.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListNode.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListNode.ImageStream")));
			this.imageListNode.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(248, 474);
			this.Controls.Add(this.labelDate);
			this.Controls.Add(this.treeViewMain);
			this.Controls.Add(this.toolBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "DraveTec To Do";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.Resize += new System.EventHandler(this.Form1_Resize);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}


		/// <summary>
		/// Saves the list and the MRU entries and hides the tray icon before closing. Close also
		/// raises Form1_Closing, which runs the same steps.
		/// </summary>
		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			saveFile();
			this.mruMenu.SaveToRegistry();
			notifyIcon.Visible = false;
			this.Close();
		}
		/// <summary>
		/// A list still named "Untitled" has no file yet, so it is routed to the Save As dialog.
		/// Otherwise the tree is flattened and written to openFile. The window bounds go into
		/// prefs, and prefs are written, only while the window is in the Normal state, so minimized
		/// or maximized bounds are never stored.
		/// </summary>
		private void saveFile()
		{
			if(this.openFile.Equals("Untitled"))
			{
				saveAs();
			}
			else
			{
				treeViewMain.BeginUpdate();
				ToDoItems itemList = convertTreeViewToItemList();
				itemList.store(openFile);
				if(this.WindowState == FormWindowState.Normal)
				{
					prefs.DesktopBounds = this.DesktopBounds;
					prefs.store(appDataLoc + @"cmtd.prefsx");
				}
				treeViewMain.EndUpdate();
			}			
		}
		private void editItem()
		{
			if(treeViewMain.SelectedNode != null)
			    treeViewMain.SelectedNode.BeginEdit();
		}

		private void addItem()
		{
			TreeNode node = null;
			string text = "To Do Item " + nextItem++;
			node = new TreeNode(text);
			TreeNode currentNode = treeViewMain.SelectedNode;
			TreeNode parentNode = null;
			int index = 0;
			ToDoItem item = new ToDoItem(ToDoItem.TYPE_TODO, text, false, 0, true, false);
			node.Tag = item;
			if (currentNode != null)
			{
				index = currentNode.Index;
				parentNode = currentNode.Parent;
				if(parentNode == null)
				{
					treeViewMain.Nodes.Insert(index+1, node);
				}
				else
				{
					parentNode.Nodes.Insert(index+1, node);
				}
			}
			else
			{
				treeViewMain.Nodes.Add (node);
			}
			treeViewMain.SelectedNode = node;
			node.BeginEdit();
		}
		
		/// <summary>
		/// Lets Form1_RemoteEvent pass addItemAsEmail to Control.Invoke with a typed signature.
		/// </summary>
		private delegate void addItemAsEmailDelegate (ToDoItem item);

		/// <summary>
		/// Remote events arrive on a remoting worker thread, and tree nodes may only be touched on
		/// the UI thread. Invoke runs addItemAsEmail there and blocks the caller until it finishes.
		/// </summary>
		private void Form1_RemoteEvent(object sender, RemoteEventArgs e)
		{	
			addItemAsEmailDelegate ai =
				new addItemAsEmailDelegate(this.addItemAsEmail);

			Object[] args = new Object[1];
			args[0] = e.Item;
			this.Invoke(ai, args);
			
		}

		/// <summary>
		/// Places the incoming item the same way addItem does, as the next sibling of the selection
		/// or at the root. It gives the node the white email icon (5), which syncItemFromNode later
		/// reads back as TYPE_EMAIL.
		/// </summary>
		public void addItemAsEmail(ToDoItem item)
		{
			TreeNode node = null;
			string name = item.Text;
			node = new TreeNode (name);
			TreeNode currentNode = treeViewMain.SelectedNode;
			TreeNode parentNode = null;
			int index = 0;
			node.Tag = item;
			if (currentNode != null)
			{
				index = currentNode.Index;
				parentNode = currentNode.Parent;
				if(parentNode == null)
				{
					treeViewMain.Nodes.Insert(index+1, node);
				}
				else
				{
					parentNode.Nodes.Insert(index+1, node);
				}

			}
			else
			{
				treeViewMain.Nodes.Add (node);
			}
			treeViewMain.SelectedNode = node;
			node.SelectedImageIndex = ICON_WHITE_EMAIL;
			node.ImageIndex = ICON_WHITE_EMAIL;
		}

		private void deleteItem()
		{		
			TreeNode node = treeViewMain.SelectedNode;
			if(node != null)
			{
				node.Remove();
			}		
		}

		/// <summary>
		/// Swaps the selected node one place down among its siblings. If it is already the last
		/// child, it leaves its parent instead. A last child shows just above the parent's next
		/// sibling, so it is inserted at parent index + 2, below that sibling, and the row really
		/// moves down. Example: roots P, Q, R with the node last under P gives P, Q, node, R.
		/// Math.Min clamps the index when the parent has no next sibling. A last node at the root
		/// stays where it is.
		/// </summary>
		private void downItem()
		{
			TreeNode node = treeViewMain.SelectedNode;
			TreeNode parent = null;
			int index = 0;
			if(node != null)
			{
				parent = node.Parent;
				if(parent == null)
				{
					index = node.Index;
					if(index < treeViewMain.Nodes.Count - 1)
					{
						node.Remove();
						treeViewMain.Nodes.Insert(index+1, node);
						treeViewMain.SelectedNode = node;
					}
				}
				else
				{
					index = node.Index;
					if(index < parent.Nodes.Count - 1)
					{
						node.Remove();
						parent.Nodes.Insert(index+1, node);
						treeViewMain.SelectedNode = node;
					}
					else 
					{
						// move item into parent's level
						TreeNode parentsParent = parent.Parent;
						if(parentsParent == null)
						{
							index = parent.Index;
							node.Remove();
							treeViewMain.Nodes.Insert(Math.Min(index+2, treeViewMain.Nodes.Count), node);
							treeViewMain.SelectedNode = node;
						}
						else
						{
							index = parent.Index;
							node.Remove();
							parentsParent.Nodes.Insert(Math.Min(index+2, parentsParent.Nodes.Count), node);
							treeViewMain.SelectedNode = node;

						}
						
					}
				}
			}
		}

		/// <summary>
		/// The mirror of downItem. A first child is inserted at its parent's own index, so it lands
		/// just before the parent, one row up. A first node at the root does not move.
		/// </summary>
		private void upItem()
		{
			TreeNode node = treeViewMain.SelectedNode;
			TreeNode parent = null;
			int index = 0;
			if(node != null)
			{
				parent = node.Parent;
				if(parent == null)
				{
					index = node.Index;
					if(index > 0)
					{
						node.Remove();
						treeViewMain.Nodes.Insert(index-1, node);
						treeViewMain.SelectedNode = node;
					}
				}
				else
				{
					index = node.Index;
					if(index > 0)
					{
						node.Remove();
						parent.Nodes.Insert(index-1, node);
						treeViewMain.SelectedNode = node;
					}
					else
					{
						// move item into parent's level
						TreeNode parentsParent = parent.Parent;
						if(parentsParent == null)
						{
							index = parent.Index;
							node.Remove();
							treeViewMain.Nodes.Insert(index, node);
							treeViewMain.SelectedNode = node;
						}
						else
						{
							index = parent.Index;
							node.Remove();
							parentsParent.Nodes.Insert(index, node);
							treeViewMain.SelectedNode = node;

						}
						
					}
				}
			}

		}
		
		/// <summary>
		/// Outdents the selected node so it becomes the sibling right after its former parent. Root
		/// nodes are left alone. Its own children move with it.
		/// </summary>
		private void leftItem()
		{
			TreeNode node = treeViewMain.SelectedNode;
			TreeNode parent = null;
			int index = 0;
			if(node != null)
			{
				index = node.Index;
				parent = node.Parent;
				if(parent != null)
				{
					TreeNode parentsParent = parent.Parent;
					if(parentsParent == null)
					{
						index = parent.Index;
						node.Remove();
						treeViewMain.Nodes.Insert(index+1, node);
						treeViewMain.SelectedNode = node;
					}
					else
					{
						index = parent.Index;
						node.Remove();
						parentsParent.Nodes.Insert(index+1, node);
						treeViewMain.SelectedNode = node;
					}
				}
			}
		}
		
		/// <summary>
		/// Indents the selected node by making it the last child of the sibling just above it. The
		/// first node of any level has no such sibling and stays put.
		/// </summary>
		private void rightItem()
		{
			TreeNode node = treeViewMain.SelectedNode;
			TreeNode parent = null;
			int index = 0;
			TreeNode newParent = null;
			if(node != null)
			{
				index = node.Index;
				if(index > 0)
				{
					parent = node.Parent;
					if(parent == null)
					{
						newParent = treeViewMain.Nodes[index-1];
					}
					else
					{
						newParent = parent.Nodes[index-1];
					}
					
					node.Remove();
					newParent.Nodes.Add(node);
					treeViewMain.SelectedNode = node;
				}
			}
		
		}

		private void viewJournal()
		{
			new Journal(journalFile);
		}
		 
		/// <summary>
		/// Setting Checked from code raises AfterCheck with Action Unknown, which
		/// treeViewMain_AfterCheck ignores. So this method stamps the completion date and repaints
		/// the node itself. Unchecking keeps the earlier date.
		/// </summary>
		private void toggleChecked()
		{
			TreeNode cur = treeViewMain.SelectedNode;
			if(cur != null)
			{
				if(cur.Checked)
				{
					cur.Checked = false;
					paintNode(cur);
				}
				else
				{
					cur.Checked = true;
					((ToDoItem) cur.Tag).DateMarkedComplete = System.DateTime.Now;
					paintNode(cur);
				}
			}
		}
		/// <summary>
		/// Stores the chosen color on the item. Plain items show the LED image directly. Items with
		/// an attached file show the matching email icon at color + 4, with transparent treated as
		/// off. Example: Keys.R gives 2 for a plain item and 6 for an email item, and Keys.N gives
		/// 0 or 5.
		/// </summary>
		private void itemColor(int color)
		{
			TreeNode cur = treeViewMain.SelectedNode;
			if(cur != null)
			{
				ToDoItem item = (ToDoItem) cur.Tag;
				item.LedColor = color;
				if (item.FileName.Length == 0)
				{
					cur.ImageIndex = color;
					cur.SelectedImageIndex = color;
				}
				else
				{
					if (color == LED_TRANSPARENT)
					{
						color = LED_OFF;
					}
					cur.ImageIndex = color+4;
					cur.SelectedImageIndex = color+4;
				}
				
				paintNode(cur);
			}
		}		

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			TreeNode node = null;
			// The button's position in the collection, separators included, is what the BUTTON_
			// constants match.
			int index = toolBar1.Buttons.IndexOf(e.Button);
			bool shift = false;
			if((ModifierKeys & Keys.Shift) == Keys.Shift) 
			{
				shift = true;
			}
			
			node = treeViewMain.SelectedNode;
			// A label edit still open is committed (EndEdit(false) does not cancel it) before the
			// action runs, so moves and saves see the typed text.
			if(node != null && node.IsEditing)
			{
				node.EndEdit(false);
			}
			
			switch (index) {
				case BUTTON_SAVE:
					saveFile();
					break;
				case BUTTON_ADD_ITEM:
					this.addItem();
					// Shift-add moves the new item above the former selection and then reopens
					// label editing on it at its new place.
					if(shift)
					{
						this.upItem();
						this.editItem();
					}
					break;
				case BUTTON_DELETE_ITEM:
					this.deleteItem();
					break;
				case BUTTON_UP_ITEM:
					this.upItem();
					break;
				case BUTTON_DOWN_ITEM:					
					this.downItem();
					break;
				case BUTTON_RIGHT_ITEM:
					this.rightItem();
					break;
				case BUTTON_LEFT_ITEM:
					this.leftItem();
					break;
				case BUTTON_EDIT_ITEM:
					this.editItem();
					break;
				case BUTTON_JOURNAL:
					this.viewJournal();
					break;
			}		
		}
		
		/// <summary>
		/// Checked items are drawn gray with strikeout and unchecked ones black and regular. Each
		/// call builds a new Font from the node's current font, or from the tree's font when the
		/// node has none. The replaced node font is then disposed, but the tree's own font is not.
		/// </summary>
		private void paintNode(TreeNode node)
		{
			Font f = node.NodeFont;
			if (f == null)
				f = treeViewMain.Font;
			if(node.Checked)
			{
				Font f2 = new Font(f, FontStyle.Strikeout);
				node.ForeColor = Color.Gray;
				node.NodeFont = f2;
			}
			else
			{
				Font f2 = new Font(f, FontStyle.Regular);
				node.ForeColor = Color.Black;
				node.NodeFont = f2;
			}
			if (f != treeViewMain.Font)
				f.Dispose();
		}
		/// <summary>
		/// Only user clicks on a checkbox are handled here. Changes made from code carry Action
		/// Unknown and do their own date and paint work. The completion date is set only on
		/// checking.
		/// </summary>
		private void treeViewMain_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{

			if(e.Action != TreeViewAction.Unknown)
			{
				TreeNode n = e.Node;
				
				if(n.Checked)
				{
					ToDoItem item = (ToDoItem) n.Tag;
					item.DateMarkedComplete = System.DateTime.Now;
				}
				
				paintNode(n);
			}			
		}
		
		private int getLevel(TreeNode node)
		{
			return node.Level;
		}

		/// <summary>
		/// Flattens the tree depth-first, parent before children, syncing each Tag item from its
		/// node. This order, with the Level and HasChildren values, is what
		/// convertItemListToTreeView needs to rebuild the same tree.
		/// </summary>
		private ToDoItems convertTreeViewToItemList()
		{
			ToDoItems itemList = new ToDoItems();
			TreeNodeCollection nodeList = treeViewMain.Nodes;
			
			foreach (TreeNode node in nodeList)
			{
				processNode(node, itemList);
			}
			
			return itemList;
		}
		
		private void processNode(TreeNode node, ToDoItems itemList)
		{
			ToDoItem item = (ToDoItem)node.Tag;
			
			syncItemFromNode(item, node);
			
			itemList.add(item);

			foreach (TreeNode child in node.Nodes)
			{
				processNode(child, itemList);
			}
		}
		
		/// <summary>
		/// Copies label, child flag, depth, expansion and check state from the node into its item.
		/// The type is inferred from the icon: indices 5 through 8 mark an email item, and any
		/// other index marks a plain to-do.
		/// </summary>
		private void syncItemFromNode(ToDoItem item, TreeNode node)
		{
			item.Text = node.Text;
			item.HasChildren = (node.GetNodeCount(false) > 0);
			item.Level = getLevel (node);
			item.IsExpanded = node.IsExpanded;
			item.IsChecked = node.Checked;
			if(node.ImageIndex >= ICON_WHITE_EMAIL && node.ImageIndex <= ICON_GREEN_EMAIL)
			{
				item.Type = ToDoItem.TYPE_EMAIL;
			}
			else
			{
				item.Type = ToDoItem.TYPE_TODO;
			}
		}
		

		/// <summary>
		/// Rebuilds nesting from a flat depth-first list with a stack of open parents. Each item
		/// first pops (prevLevel − Level) entries, is added under the stack top (or at the root
		/// when the stack is empty), and is pushed if HasChildren. Example: A(0, has children),
		/// B(1), C(0). A goes to the root and is pushed. B goes under A. C pops A and goes to the
		/// root.
		/// </summary>
		private void convertItemListToTreeView(ToDoItems itemList, TreeView treeViewMain)
		{
			IEnumerator list_enum = itemList.list.GetEnumerator();
			
			Stack nodeStack = new Stack();
			int prevLevel = 0;
			
			TreeNode peek = null;
			TreeNode curr = null;
			while(list_enum.MoveNext())
			{
				ToDoItem item = (ToDoItem) list_enum.Current;
				// A level more than one deeper than the previous item cannot be nested from the
				// stack. It is clamped to one level below the previous item.
				if (item.Level > prevLevel + 1)
				{
					System.Console.Out.WriteLine("FIXING BAD LEVEL!!!");
					item.Level = prevLevel + 1;
				}
				curr = new TreeNode();
				curr.Tag = item;
		
				curr.Text = item.Text;
				
				if(item.IsExpanded)
				{
					curr.Expand();
				}
				else
				{
					curr.Collapse();
				}
				
				if(item.IsChecked)
				{
					curr.Checked = true;
				}
				else
				{
					curr.Checked = false;
				}
				
				int color = item.LedColor;
				// Plain items use the LED index as is. Email items use LED + 4, with transparent
				// shown as the white email icon, the same mapping as itemColor.
				if (item.Type == ToDoItem.TYPE_TODO)
				{
					curr.ImageIndex = color;
				}
				else if (item.Type == ToDoItem.TYPE_EMAIL)
				{
					if ( color == LED_TRANSPARENT)
					{
						color = LED_OFF;
					}
					curr.ImageIndex = color+4;
				}
				
				paintNode(curr);
				
				int	diff = prevLevel - item.Level;
				for(int i = 0; i < diff; i++)
				{
					nodeStack.Pop();
				}
				prevLevel = item.Level;
				
				if (nodeStack.Count > 0 )
				{
					peek = (TreeNode)nodeStack.Peek();
				}
				else
				{
					peek = null;
				}
				if (item.HasChildren == true)
				{
					nodeStack.Push(curr);
				}
				if (peek != null)
				{
					peek.Nodes.Add(curr);
				}
				else
				{
					treeViewMain.Nodes.Add(curr);
				}
			}
			
		}
		
		

		/// <summary>
		/// The timer fires every 60 seconds. The date label is refreshed on each tick. The
		/// automatic archive runs only between 00:00 and 00:01:59. That two-minute window catches
		/// one or two ticks, and it keeps items completed on the new day, which is today.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			labelDate.Text = System.DateTime.Now.ToLongDateString();
			if(!prefs.AutoJournal)
			{
				return;
			}
			System.DateTime curr = System.DateTime.Now;
			if(curr.Hour == 0 && curr.Minute < 2)
			{
				labelDate.Text = curr.ToLongDateString();
				moveCompletedToJournal(false);
			}
		}

		/// <summary>
		/// Saves the list and the MRU entries whenever the form closes, including closes that do
		/// not go through the Exit menu.
		/// </summary>
		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			saveFile();
			this.mruMenu.SaveToRegistry();
			notifyIcon.Visible = false;
		}

		private void treeViewMain_DoubleClick(object sender, System.EventArgs e)
		{
			editItem();
		}

		private void menuItemPrintPreview_Click(object sender, System.EventArgs e)
		{
			PrintUtility pu = new PrintUtility();
			pu.PrintPreviewTree(treeViewMain, labelDate.Text);
		}

		private void menuItemPrint_Click(object sender, System.EventArgs e)
		{
			PrintUtility pu = new PrintUtility();
			pu.PrintTree(treeViewMain, labelDate.Text);			
		}

		private void menuItemSave_Click(object sender, System.EventArgs e)
		{
			saveFile();
		}

		/// <summary>
		/// Archives completed items into the journal file of the current list. journalNode copies
		/// the qualifying items into the loaded journal, which is then sorted and stored. The
		/// matching nodes are first collected and only then removed, since removing them while
		/// enumerating the tree's collections would change those collections mid-loop. With
		/// moveTodayTasks false, items completed today stay in the list.
		/// </summary>
		private void moveCompletedToJournal(bool moveTodayTasks)
		{
			if (openFile.Length == 0)
			{
				return;
			}
			ToDoItems journalList = ToDoItems.load(journalFile);
			
			TreeNodeCollection nodeList = treeViewMain.Nodes;
			foreach (TreeNode node in nodeList)
			{
				journalNode(node, journalList, moveTodayTasks);
			}
			journalList.sort();
			journalList.store(journalFile);	
			
			ArrayList deleteList = new ArrayList();
			foreach (TreeNode node in nodeList)
			{
				deleteMarked(node, deleteList);
			}
			foreach (TreeNode node in deleteList)
			{
				deleteNode(node);
			}
		}
		
		/// <summary>
		/// An item qualifies when it is checked and none of its descendants is unchecked, and,
		/// unless moveTodayTasks is set, when its completion date is not today. Dates are compared
		/// as short-date strings. Qualifying items are also marked for deletion, so deleteMarked
		/// can find their nodes afterwards.
		/// </summary>
		private void journalNode(TreeNode node, ToDoItems items, bool moveTodayTasks)
		{
			ToDoItem item = (ToDoItem)node.Tag;
			syncItemFromNode(item, node);
			
			System.DateTime d = item.DateMarkedComplete;
			string s = d.ToShortDateString();
			bool shouldJournal = false;
			DateTime now = DateTime.Today;
			string today  = now.ToShortDateString();
			bool isMarkedToday = today.CompareTo(s) == 0;
			bool hasUncheckedChildren = this.hasUncheckedChildren(node);
			if(moveTodayTasks)
			{
				shouldJournal = node.Checked && !hasUncheckedChildren;
			}
			else
			{
				shouldJournal = node.Checked && !isMarkedToday && !hasUncheckedChildren;
			}
			if(shouldJournal)
			{
				items.add(item);
				item.markForDelete();
			}
			
			foreach (TreeNode childNode in node.Nodes)
			{
				journalNode(childNode, items, moveTodayTasks);
			}
		
		}
		
		/// <summary>
		/// Visits children before their parent, so the deletion list holds nested nodes ahead of
		/// their ancestors.
		/// </summary>
		private void deleteMarked(TreeNode node, ArrayList nodesToDelete)
		{
			foreach (TreeNode childNode in node.Nodes)
			{
				deleteMarked(childNode, nodesToDelete);
			}
			ToDoItem item = (ToDoItem)node.Tag;
			if(item.isMarkedForDelete())
			{
				nodesToDelete.Add(node);
			}
			
		}
		
		private void deleteNode(TreeNode node)
		{
			if(node != null)
			{
				node.Remove();
			}
		}
		
		/// <summary>
		/// Returns true when any descendant at any depth is unchecked, and false for a leaf.
		/// </summary>
		private bool hasUncheckedChildren(TreeNode node)
		{
			if(node.GetNodeCount(false) == 0)
			{
				return false;
			}
			foreach (TreeNode childNode in node.Nodes)
			{
				if(!childNode.Checked || hasUncheckedChildren(childNode))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Marking every character as handled keeps the tree's own keystroke handling from acting
		/// on the letter keys that treeViewMain_KeyUp uses as shortcuts.
		/// </summary>
		private void treeViewMain_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			e.Handled = true;
		}
		
		/// <summary>
		/// All keyboard shortcuts act on key release. Arrow keys move the item only with Ctrl held,
		/// and plain arrows just navigate. Ctrl+J archives completed items including today's, J
		/// alone opens the journal, F7 empties the recent-file list, and R, Y, G, O and N set the
		/// LED color.
		/// </summary>
		private void treeViewMain_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.F2)
			{
				this.editItem();
			}
			else if(e.KeyCode == Keys.F7)
			{
				mruMenu.RemoveAll();
			}
			else if(e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add)
			{
				addItem();
				if(e.Shift)
				{
					upItem();
					editItem();
				}
			}
			else if(e.KeyCode == Keys.Delete)
			{
				deleteItem();
			}
			else if(e.KeyCode == Keys.Down)
			{
				if(e.Control)
				{
					downItem();
				}
			}
			else if(e.KeyCode == Keys.Up)
			{
				if(e.Control)
				{
					upItem();
				}
			}
			else if(e.KeyCode == Keys.Left)
			{
				if(e.Control)
				{
					leftItem();
				}
			}
			else if(e.KeyCode == Keys.Right)
			{
				if(e.Control)
				{
					rightItem();
				}
			}
			else if(e.KeyCode == Keys.D)
			{
				if(e.Control)
				{
					dump();
				}
			}
			else if(e.KeyCode == Keys.J)
			{
				if(e.Control)
				{
					moveCompletedToJournal(true);
				}
				else
				{
					viewJournal();
				}
			}
			else if(e.KeyCode == Keys.X)
			{
				toggleChecked();
			}
			else if(e.KeyCode == Keys.R)
			{
				itemColor(LED_RED);
			}
			else if(e.KeyCode == Keys.Y)
			{
				itemColor(LED_YELLOW);
			}
			else if(e.KeyCode == Keys.G)
			{
				itemColor(LED_GREEN);
			}
			else if(e.KeyCode == Keys.O)
			{
				itemColor(LED_OFF);
			}
			else if(e.KeyCode == Keys.N)
			{
				itemColor(LED_TRANSPARENT);
			}
			else if(e.KeyCode == Keys.E)
			{
				openEmail();
			}
		}

		private void menuHelpContents_Click(object sender, System.EventArgs e)
		{
			openDocument(appLoc + "help" + Path.DirectorySeparatorChar + "help.html");
		}

		/// <summary>
		/// Hands the path to the shell, which opens it with the program registered for its type.
		/// </summary>
		private void openDocument(string path)
		{
			System.Diagnostics.ProcessStartInfo psi = 
				new System.Diagnostics.ProcessStartInfo(path);
			if(Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// Mono cannot hand a document to its program: xdg-open stands where Windows' file associations stand
				psi = new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + path + "\"");
				psi.UseShellExecute = false;
			}
			System.Diagnostics.Process.Start(psi);
		}

		private void menuHelpAbout_Click(object sender, System.EventArgs e)
		{
			new About();
		}
		
		/// <summary>
		/// Writes each node's label, check state and completion date to the console, depth-first,
		/// for the Ctrl+D shortcut.
		/// </summary>
		private void dump()
		{
			TreeNodeCollection nodeList = treeViewMain.Nodes;
			foreach(TreeNode n in nodeList)
			{
				dumpNode(n);
			}
		}
		private void dumpNode(TreeNode node)
		{
			string nodeStr = "";
			ToDoItem item = (ToDoItem) node.Tag;
			nodeStr = "***\r\n";
			nodeStr += "Node: "; 
			nodeStr += "[" + node.Text + "]";
			if(node.Checked)
			{
				nodeStr += " is checked.\r\n";
				nodeStr += "Marked complete on: " + item.DateMarkedComplete + "\r\n";
			}
			else
			{
				nodeStr += " is not checked.\r\n";
			}
			System.Console.Write(nodeStr);
			
			foreach (TreeNode childNode in node.Nodes)
			{
				dumpNode(childNode);
			}
		}

		private void treeViewMain_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
		}

		private void treeViewMain_Leave(object sender, System.EventArgs e)
		{
			if(treeViewMain.SelectedNode == null)
			{
				return;
			}
			System.Console.Out.Write("Leave: ");
			System.Console.Out.WriteLine(treeViewMain.SelectedNode.Text);
		}

		private void treeViewMain_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			System.Console.Out.WriteLine("Validating");
		}

		private void menuResetSizeAndLoc_Click(object sender, System.EventArgs e)
		{
			this.WindowState = FormWindowState.Normal;
			this.DesktopBounds = prefs.DefaultBounds;
		}
		/// <summary>
		/// Does nothing when "master.cmtd" already exists in the data folder. Otherwise it reads
		/// that file from isolated storage with the binary formatter and writes the same object to
		/// the data folder. Any failure to open, read or write ends the method silently.
		/// </summary>
		private void fileCopyCheck()
		{
			IFormatter formatter = new BinaryFormatter();
			
			
			IsolatedStorageFileStream fileCheck;
			ToDoItems typicalItems = null;
			
			if(File.Exists(appDataLoc + @"master.cmtd"))
			{
				return;
			}
			
			try
			{
				fileCheck = new IsolatedStorageFileStream(@"master.cmtd", FileMode.Open);
			}
			catch (Exception)
			{
				
				return;
			}
			
			
			
			try
			{
				typicalItems = (ToDoItems) formatter.Deserialize(fileCheck);
			}
			catch (Exception)
			{
				fileCheck.Close();
				return;
			}
	
			fileCheck.Close();
			try
			{
				
				Stream openFileStream = new FileStream(appDataLoc + @"master.cmtd",
				                                        FileMode.Create,
				                                        FileAccess.Write, FileShare.None);
				
				formatter.Serialize(openFileStream, typicalItems);
				openFileStream.Close();
				
			}
			catch (Exception)
			{
				
			}
		}

		private void menuItemSaveAs_Click(object sender, System.EventArgs e)
		{
			saveAs();
		}
		
		/// <summary>
		/// Writing to a different name stores the flattened tree there and switches openFile, and
		/// with it the journal path, to the new file. Choosing the file already open goes through
		/// saveFile instead.
		/// </summary>
		private void saveAs()
		{
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			
			saveFileDialog1.InitialDirectory = appDataLoc;
			saveFileDialog1.Filter = @"DraveTec To Do XML files (*.cmtdx)|*.cmtdx|DraveTec To Do files (*.cmtd)|*.cmtd";
			saveFileDialog1.FilterIndex = 0 ;
			saveFileDialog1.FileName = "*.cmtdx";
			
			if(saveFileDialog1.ShowDialog() ==  DialogResult.OK)
			{
				if(saveFileDialog1.FileName != this.openFile)
				{
					treeViewMain.BeginUpdate();
					ToDoItems itemList = convertTreeViewToItemList();
					itemList.store(saveFileDialog1.FileName);
					
					this.setOpenFile(saveFileDialog1.FileName);
					treeViewMain.EndUpdate();

				}
				else
				{
					treeViewMain.BeginUpdate();
					saveFile();
					treeViewMain.EndUpdate();
				}
			}
		}
		/// <summary>
		/// The item list is loaded before setOpenFile and before the tree is cleared. Nodes.Clear
		/// empties the tree before the rebuild, because convertItemListToTreeView only adds nodes.
		/// </summary>
		private void menuItemOpen_Click(object sender, System.EventArgs e)
		{
			if(this.openFile.Length > 0)
			{
				if(System.Windows.Forms.MessageBox.Show("Save the current To Do list?", "Save File?", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					saveFile();
				}
			}
			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			
			openFileDialog1.InitialDirectory = appDataLoc;
			openFileDialog1.Filter = @"DraveTec To Do XML files (*.cmtdx)|*.cmtdx|DraveTec Todo files (*.cmtd)|*.cmtd";
			openFileDialog1.FilterIndex = 0 ;
			
			if(openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				ToDoItems itemList = ToDoItems.load(openFileDialog1.FileName);
				this.setOpenFile(openFileDialog1.FileName);
				treeViewMain.BeginUpdate();
				treeViewMain.Nodes.Clear();
				convertItemListToTreeView(itemList, treeViewMain);
				treeViewMain.EndUpdate();
				treeViewMain.SelectedNode = null;	
				
			}     
		}
		
		/// <summary>
		/// Keeps the text after the last directory separator. With no separator, LastIndexOf gives
		/// −1, so the whole string is returned; "Untitled" stays "Untitled".
		/// </summary>
		private string stripDir(string fullPath)
		{
			int lastBS = fullPath.LastIndexOf(Path.DirectorySeparatorChar);
			return fullPath.Substring(lastBS+1);
		}
		
		/// <summary>
		/// Keeps the text up to and including the last separator, for example "C:\lists\work.cmtdx"
		/// gives "C:\lists\". With no separator it gives an empty string.
		/// </summary>
		private string stripFile(string fullPath)
		{
			int lastBS = fullPath.LastIndexOf(Path.DirectorySeparatorChar);
			return fullPath.Substring(0, lastBS+1);
		}
		
		/// <summary>
		/// Cuts at the last dot only, so "a.b.cmtdx" becomes "a.b", and a name without a dot is
		/// returned unchanged.
		/// </summary>
		private string stripExt(string fileName)
		{
			int lastDot = fileName.LastIndexOf('.');
			if(lastDot >= 0)
			{
				return fileName.Substring(0, lastDot);
			}
			else
			{
				return fileName;
			}
		}
		
		/// <summary>
		/// Same flow as the Open menu, but for a file picked from the recent list. SetFirstFile
		/// then moves that entry to the top of the list.
		/// </summary>
		private void OnMenuFileMru(int number, string filename)
		{		
			if(this.openFile.Length > 0)
			{
				if(System.Windows.Forms.MessageBox.Show("Save the current To Do list?", "Save File?", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					saveFile();
				}
			}
    		ToDoItems itemList = ToDoItems.load(filename);
			this.setOpenFile(filename);
			treeViewMain.BeginUpdate();
			treeViewMain.Nodes.Clear();
			convertItemListToTreeView(itemList, treeViewMain);
			treeViewMain.EndUpdate();
			treeViewMain.SelectedNode = null;			
			mruMenu.SetFirstFile(number);
		}
		
		/// <summary>
		/// Sets the title and derives the journal path from the list path. "C:\lists\work.cmtdx"
		/// gives the title "DraveTec To Do - work.cmtdx" and the journal "C:\lists\work.cmjx". For
		/// "Untitled" the journal becomes "Untitled.cmjx" with no folder. Every name passed in is
		/// also added to the MRU menu.
		/// </summary>
		private void setOpenFile(string fileName)
		{
			openFile = fileName;
			this.Text = "DraveTec To Do";
			string justFile = stripDir(openFile);
			string strippedFileName = stripExt(justFile);
			if(openFile.Length > 0)
			{
				this.Text = this.Text + " - " + justFile;
			}
			journalFile = stripFile(openFile)+strippedFileName+".cmjx";
			mruMenu.AddFile(openFile);
			
		}

		private void menuViewJournal_Click(object sender, System.EventArgs e)
		{
			viewJournal();
		}

		private void menuMergeJournal_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Title = "Select the file to merge into the current journal file";
			ofd.InitialDirectory = appDataLoc;
			ofd.Filter = "CMTD Journal files (*.cmjx)|*.cmjx|CMTD Old Journal files (journal.cmtd)|journal.cmtd";
			ofd.FilterIndex = 0 ;
			if(ofd.ShowDialog() == DialogResult.OK)
			{
				// The selected journal is merged into this list's own journal file, as set by
				// setOpenFile.
				Journal.mergeJournal(ofd.FileName, this.journalFile);
			}
		}

		/// <summary>
		/// Offers to save, clears the tree and names the list "Untitled", so the next save goes
		/// through the Save As dialog.
		/// </summary>
		private void menuItemNew_Click(object sender, System.EventArgs e)
		{
			if(this.openFile != null && this.openFile.Length > 0)
			{
				if(System.Windows.Forms.MessageBox.Show("Save the current To Do list?", "Save File?", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					saveFile();
				}
			}
			treeViewMain.BeginUpdate();
			treeViewMain.Nodes.Clear();
			treeViewMain.EndUpdate();
			treeViewMain.SelectedNode = null;			
			this.setOpenFile("Untitled");
			
		}
		
		/// <summary>
		/// Turning LEDs off just detaches the image list. Turning them on reattaches it and
		/// recomputes the icon indices of the top-level nodes with the same LED + 4 email mapping.
		/// The choice is stored in prefs, which are written to disk by saveFile.
		/// </summary>
		private void menuLEDs_Click(object sender, System.EventArgs e)
		{
			if(menuLEDs.Checked)
			{
				
				treeViewMain.ImageList = null;
				prefs.ShowLeds = false;
				menuLEDs.Checked = false;
			}
			else
			{
				treeViewMain.ImageList = imageListNode;
				TreeNodeCollection nodeList = treeViewMain.Nodes;
				foreach (TreeNode node in nodeList)
				{
					ToDoItem item = (ToDoItem) node.Tag;
					int index =  item.LedColor;
					if (item.FileName.Length > 0)
						index = (index == LED_TRANSPARENT ? LED_OFF : index) + 4;
					node.ImageIndex = index;
					node.SelectedImageIndex = index;
				}
				prefs.ShowLeds = true;
				menuLEDs.Checked = true;
			}
			
		}

		private void treeViewMain_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
		{
			// Ctrl with an arrow key moves the selected item (treeViewMain_KeyUp), not the selection;
			// Mono's tree selects another item on an arrow key before KeyDown whatever the modifiers.
			ctrlArrowDown = e.Control && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right);
		}

		private void treeViewMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyDown arrives after the tree's own arrow handling, so clearing the flag here ends
			// the block, and later selection changes by mouse or plain keys go through.
			ctrlArrowDown = false;
		}

		private void treeViewMain_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			e.Cancel = ctrlArrowDown;
		}

		/// <summary>
		/// The selected node keeps showing its own LED or email icon, not the tree's default
		/// selected image.
		/// </summary>
		private void treeViewMain_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode node = treeViewMain.SelectedNode;
			if(node == null)
			{
				return;
			}
			node.SelectedImageIndex = node.ImageIndex;
		}

		/// <summary>
		/// Only the in-memory pref and the menu check mark change here. The timer reads
		/// prefs.AutoJournal on each tick.
		/// </summary>
		private void menuAutoJournal_Click(object sender, System.EventArgs e)
		{
			if(menuAutoJournal.Checked)
			{
				prefs.AutoJournal = false;
				menuAutoJournal.Checked = false;
				
			}
			else
			{
				prefs.AutoJournal = true;
				menuAutoJournal.Checked = true;
				
			}
		}

		/// <summary>
		/// After confirmation every node at every depth is checked through checkNode. checkAll also
		/// runs on a fresh flattened item list, which syncs every item from its node first.
		/// </summary>
		private void menuItemCheckAll_Click(object sender, System.EventArgs e)
		{
			
			if (System.Windows.Forms.MessageBox.Show("Are you sure you want to mark all items complete?", 
				"Are You Sure?", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;
			ToDoItems itemList = convertTreeViewToItemList();
			itemList.checkAll();

			treeViewMain.BeginUpdate();
			foreach(TreeNode node in treeViewMain.Nodes)
			{
				checkNode(node);
			}
			treeViewMain.EndUpdate();
		}
		
		private void menuItemUncheckAll_Click(object sender, System.EventArgs e)
		{
			if (System.Windows.Forms.MessageBox.Show("Are you sure you want to mark all items incomplete?", 
				"Are You Sure?", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;

			ToDoItems itemList = convertTreeViewToItemList();
			itemList.uncheckAll();
			
			treeViewMain.BeginUpdate();
			foreach(TreeNode node in treeViewMain.Nodes)
			{
				uncheckNode(node);
			}
			treeViewMain.EndUpdate();
			
		}
		/// <summary>
		/// The completion date is stamped only on nodes that were not already checked, so earlier
		/// completion dates are kept. Setting Checked from code does not go through
		/// treeViewMain_AfterCheck, so the repaint is done here.
		/// </summary>
		private void checkNode(TreeNode n)
		{
			if(!n.Checked)
				((ToDoItem) n.Tag).DateMarkedComplete = System.DateTime.Now;
			n.Checked = true;
			paintNode(n);
			if(n.GetNodeCount(true) > 0)
			{
				foreach(TreeNode nn in n.Nodes)
				{
					checkNode(nn);
				}
			}
		}

		/// <summary>
		/// Clears the check and repaints recursively. Completion dates stay on the items.
		/// </summary>
		private void uncheckNode(TreeNode n)
		{
			n.Checked = false;
			paintNode(n);
			if(n.GetNodeCount(true) > 0)
			{
				foreach(TreeNode nn in n.Nodes)
				{
					uncheckNode(nn);
				}
			}
		}

		/// <summary>
		/// After the dialog, the menu checks, the node image list and the tray icon are brought
		/// into line with whatever the dialog left in prefs. The icon indices of the top-level
		/// nodes are recomputed as in menuLEDs_Click.
		/// </summary>
		private void menuItemViewPrefs_Click(object sender, System.EventArgs e)
		{
			prefs.showDialog();
			
			menuAutoJournal.Checked = prefs.AutoJournal;
			if(prefs.ShowLeds)
			{
				menuLEDs.Checked = true;
				treeViewMain.ImageList = imageListNode;
				TreeNodeCollection nodeList = treeViewMain.Nodes;
				foreach (TreeNode node in nodeList)
				{
					ToDoItem item = (ToDoItem) node.Tag;
					int index =  item.LedColor;
					if (item.FileName.Length > 0)
						index = (index == LED_TRANSPARENT ? LED_OFF : index) + 4;
					node.ImageIndex = index;
					node.SelectedImageIndex = index;
				}
			}
			else
			{
				menuLEDs.Checked = false;
				treeViewMain.ImageList = null;
			}
			notifyIcon.Visible = prefs.MinToTray;
		}

		private void miDeleteItem_Click(object sender, System.EventArgs e)
		{
			deleteItem();
		}

		/// <summary>
		/// A right click selects the node under the cursor, so the context menu acts on it. Delete
		/// is disabled when the click hits empty space, and Open Email is enabled only for items
		/// with an attached file name.
		/// </summary>
		private void treeViewMain_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				TreeNode tn = treeViewMain.GetNodeAt(e.X, e.Y);
				treeViewMain.SelectedNode = tn;
				if(tn == null)
				{
					miDeleteItem.Enabled = false;
				}
				else
				{
					miDeleteItem.Enabled = true;
					ToDoItem item = (ToDoItem) tn.Tag;
					if(item.FileName.Length > 0)
					{
						miOpenEmail.Enabled = true;
					}
					else
					{
						miOpenEmail.Enabled = false;
					}
				}
			}
		}

		private void miOpenEmail_Click(object sender, System.EventArgs e)
		{
			openEmail();
		}
		
		/// <summary>
		/// The message file lives in the remoting folder as "email" + FileName + ".msg". For
		/// example FileName "X" gives "&lt;Folder&gt;\emailX.msg", which is then opened with
		/// openDocument.
		/// </summary>
		private void openEmail()
		{
			TreeNode node = treeViewMain.SelectedNode;
			if (node == null)
			{
				return;
			}
			ToDoItem item = (ToDoItem) node.Tag;
			string fileName = item.FileName;
			if (fileName.Length == 0)
			{
				MessageBox.Show(@"Could not locate the email attached to this item.", 
				       @"DraveTec To Do");
				return;
			}
			string pathToEmail = remoteCMTD.Folder + Path.DirectorySeparatorChar + "email" + fileName + ".msg";
			
			openDocument(pathToEmail);
		}
		/// <summary>
		/// Reads the first line of the "port" file in the data folder as an integer. A missing
		/// file, an unreadable line or an unparsable number all return 0, and configRemoting then
		/// keeps its default port.
		/// </summary>
		private int getPortNum()
		{
			StreamReader sr;
			int retVal = 0;
			FileInfo fi = new FileInfo(appDataLoc+"port");
			
			try
			{
				sr = fi.OpenText();
			}
			catch (Exception)
			{
				return 0;
			}
			
			try
			{
				String s;
				s = sr.ReadLine();
				retVal = Int32.Parse(s);
			}
			catch ( Exception)
			{
				return 0;
			}
			finally
			{
				sr.Close();
			}
			
			return retVal;
		}
	}
}
