/*
 * Runs the main MDI window of a tool that scans COM ports for devices, keeps a log window and a
 * message tree for each device, and sends messages to them. The constructor checks the runtime and
 * reads ZToolConfig.xml. The Load event then builds the helper forms, shows a splash dialog and
 * starts a scan on a worker thread. That thread hands its results back to the UI thread with
 * BeginInvoke, where UpdateGUI rebuilds the name-to-ZPort map zportColl and sets up each found
 * device. Menu and toolbar commands act on the device named in activeConn, and outgoing messages
 * are routed by device name through zportColl.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using EVTARIX.Toolbox;
using EVTARIX.CommonLib;
using EVTARIX.ZPortLib;
using EVTARIX.ZPI;

namespace EVTARIX.ZTool
{
	public class FormMain : System.Windows.Forms.Form {

		#region Member Variables
		private const string moduleName = "FormMain";

		#region Form Components
		private System.ComponentModel.IContainer components;
		internal System.Windows.Forms.StatusBarPanel StatusBarPanel1;
		internal System.Windows.Forms.StatusBarPanel StatusBarPanel2;
		internal System.Windows.Forms.ToolBar ToolBar1;
		internal System.Windows.Forms.ImageList ImageList1;
		internal System.Windows.Forms.MainMenu MainMenu1;
		internal System.Windows.Forms.MenuItem MI_FILE_EXIT;
		internal System.Windows.Forms.MenuItem MI_HELP_ABOUT;
		private System.Windows.Forms.ToolBarButton SendMsgBtn;
		private System.Windows.Forms.ToolBarButton SettingsBtn;
		internal System.Windows.Forms.MenuItem MenuItem8;
		internal System.Windows.Forms.MenuItem MI_HELP_CONTENTS;
		internal System.Windows.Forms.MenuItem MI_HELP_INDEX;
		private System.Windows.Forms.ToolBarButton ScanDeviceBtn;
		internal System.Windows.Forms.Timer SplashTimer;
		internal System.Timers.Timer ScanDeviceTimer;
		internal System.Windows.Forms.MenuItem MENU_FILE;
		internal System.Windows.Forms.MenuItem MENU_TOOLS;
		private System.Windows.Forms.MenuItem MENU_VIEW;
		private System.Windows.Forms.MenuItem MENU_WINDOW;
		internal System.Windows.Forms.MenuItem MENU_HELP;
		internal System.Windows.Forms.MenuItem MI_TOOLS_CONFIGURATION;
		private System.Windows.Forms.MenuItem MI_FILE_SAVE;
		private System.Windows.Forms.MenuItem MI_FILE_SAVEALL;
		private System.Windows.Forms.MenuItem MI_VIEW_CLEAR;
		internal System.Windows.Forms.MenuItem MI_TOOLS_SCANDEVICES;
		private System.Windows.Forms.MenuItem MI_WINDOW_CASCADE;
		private System.Windows.Forms.MenuItem MI_WINDOW_TILE;
		private System.Windows.Forms.MenuItem MI_TOOLS_SETTINGS;
		private System.Windows.Forms.MenuItem MI_VIEW_CLEARALL;
		private EVTARIX.ZPortLib.Controller zPortLibCtlr;
		private System.Windows.Forms.MenuItem MI_TOOLS_SCRIPTWIN;
		internal System.Windows.Forms.ContextMenu contextMenuMessage;
		private System.Windows.Forms.ContextMenu contextMenuParam;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.PropertyGrid m_xZControlProperties;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Splitter splitter2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.StatusBar MainStatusBar;
		private System.Windows.Forms.StatusBarPanel devPanel;
		private MsgListManager msgListManager;
		private System.Windows.Forms.ToolBarButton ScriptWindowBtn;
		private System.Windows.Forms.ToolBarButton ConfigurationBtn;
		/// <summary>
		/// Maps each device name to its ZPort. It is cleared by RemoveInactive and refilled by
		/// UpdateGUI after every scan, and the send handlers look devices up in it by name.
		/// </summary>
		private System.Collections.Specialized.ListDictionary zportColl;
		#endregion

		protected LogManager logManager;

		protected bool f_xPingManual;
		protected bool f_xPingSuccess;
		protected bool f_xSysVersionManual;

		private const string ZTOOL_LONG_VERSION = "Z-Tool v2.0.6";		// this appears in the About form
		private const string ZTOOL_SHORT_VERSION = "Z-Tool 2.0";	// this appears in the splash form
		private const string ZSTACK_STR = "Z-Stack ";
		private const uint RESPONSE_TIMEOUT = 1000;

		private SharedObjects sharedObjects = new SharedObjects();
		private MsgBox msgBox = new MsgBox();

		/// <summary>
		/// Static so the About and splash dialogs can read expectedStackVersion from the data
		/// loaded in the constructor.
		/// </summary>
		public static ConfigData configData = new ConfigData();

		private FormSettings  formSettings;
		private FormScript    formScript;
		private FormDeviceConfig   formDevCfg;

		/// <summary>
		/// Name of the selected device, or "" after a rescan. The save, clear and configuration
		/// commands act on this device.
		/// </summary>
		private string activeConn;
		/// <summary>
		/// Static because SetBusy is static. It holds the one wait dialog shown while a scan runs.
		/// </summary>
		private static FormWait formWait;

		public delegate void SetCommandGroupsDelegate(short status);
		public SetCommandGroupsDelegate m_SetCommandGroupsDelegate;
		#endregion
/// <summary>
/// Pairs a device name with its SPI format version. MI_TOOLS_CONFIGURATION_Click builds an array of
/// these, one per scanned ZPort, for the device configuration dialog.
/// </summary>
public class DeviceVersionInfo
  {
    private string devName;
    private EVTARIX.ZPortLib.ZPort.SpiFormatVersion spiFmt;
    
    public DeviceVersionInfo(string name, EVTARIX.ZPortLib.ZPort.SpiFormatVersion fmtVer)
    { 
      devName = name;
      spiFmt = fmtVer;
    }
    public string DeviceName
    {
      get{return devName;}
    }
    public EVTARIX.ZPortLib.ZPort.SpiFormatVersion SPIFormatVersion
    {
      get{return spiFmt;}
    }
  }


		#region Constructor/Destructor
		public FormMain() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Created after InitializeComponent and before any Load handler runs, so the scan's
			// UpdateGUI always finds a map to fill.
			zportColl = new System.Collections.Specialized.ListDictionary();
			SharedObjects.mainWin = this;
			SharedObjects.programName = SharedAppObjs.ProgramNameStr;

      string msgString;
      // On either fatal check the constructor returns before attaching the splash and scan Load
      // handlers, so no scan thread is started.
      if(sharedObjects.IsMonoRunning() == true)
      {
        msgString = "This Version Of ZTool Cannot Be Run Under Mono" + "\n";
        msgString += "The Program Cannot Continue To Run" + "\n";
        msgString += "Have A Nice Day" + "\n";
        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Fatal, msgString, moduleName);
        return;
      }

      XmlDataReader xmlDataRd = new XmlDataReader();
      if (!xmlDataRd.Read("ZToolConfig.xml"))
      {
        msgString = "ZTool Cannot Read Config Data File" + "\n";
        msgString += "The Program Cannot Continue To Run" + "\n";
        msgString += "Have A Nice Day" + "\n";
        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Fatal, msgString, moduleName);
        return;
      }
      // Load handlers run in the order they were attached: Main_Load (attached in
      // InitializeComponent), then CallSplash, then ScanDeviceLoad. The splash is modal, so the
      // scan starts only after it closes, and by then Main_Load has created zPortLibCtlr and
      // formSettings, which the scan needs.
      Load += new EventHandler(CallSplash);

			this.Load += new EventHandler(ScanDeviceLoad);
			// force all trace to be flushed immediately
		System.Diagnostics.Debug.AutoFlush = true;
		}
		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing) {
			// disposing is true only for an explicit Dispose, which is when the designer's
			// components, such as the ImageList and splash timer, are released.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion Constructor/Destructor

		#region Initialization
		[System.Diagnostics.DebuggerStepThrough()] 
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.MainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.MENU_FILE = new System.Windows.Forms.MenuItem();
			this.MI_FILE_SAVE = new System.Windows.Forms.MenuItem();
			this.MI_FILE_SAVEALL = new System.Windows.Forms.MenuItem();
			this.MI_FILE_EXIT = new System.Windows.Forms.MenuItem();
			this.MENU_VIEW = new System.Windows.Forms.MenuItem();
			this.MI_VIEW_CLEAR = new System.Windows.Forms.MenuItem();
			this.MI_VIEW_CLEARALL = new System.Windows.Forms.MenuItem();
			this.MENU_TOOLS = new System.Windows.Forms.MenuItem();
			this.MI_TOOLS_SCANDEVICES = new System.Windows.Forms.MenuItem();
			this.MI_TOOLS_CONFIGURATION = new System.Windows.Forms.MenuItem();
			this.MI_TOOLS_SCRIPTWIN = new System.Windows.Forms.MenuItem();
			this.MI_TOOLS_SETTINGS = new System.Windows.Forms.MenuItem();
			this.MENU_WINDOW = new System.Windows.Forms.MenuItem();
			this.MI_WINDOW_CASCADE = new System.Windows.Forms.MenuItem();
			this.MI_WINDOW_TILE = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.MENU_HELP = new System.Windows.Forms.MenuItem();
			this.MI_HELP_CONTENTS = new System.Windows.Forms.MenuItem();
			this.MI_HELP_INDEX = new System.Windows.Forms.MenuItem();
			this.MenuItem8 = new System.Windows.Forms.MenuItem();
			this.MI_HELP_ABOUT = new System.Windows.Forms.MenuItem();
			this.m_xZControlProperties = new System.Windows.Forms.PropertyGrid();
			this.contextMenuParam = new System.Windows.Forms.ContextMenu();
			this.contextMenuMessage = new System.Windows.Forms.ContextMenu();
			this.ImageList1 = new System.Windows.Forms.ImageList(this.components);
			this.StatusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.StatusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.ToolBar1 = new System.Windows.Forms.ToolBar();
			this.SendMsgBtn = new System.Windows.Forms.ToolBarButton();
			this.SettingsBtn = new System.Windows.Forms.ToolBarButton();
			this.ScriptWindowBtn = new System.Windows.Forms.ToolBarButton();
			this.ConfigurationBtn = new System.Windows.Forms.ToolBarButton();
			this.ScanDeviceBtn = new System.Windows.Forms.ToolBarButton();
			this.SplashTimer = new System.Windows.Forms.Timer(this.components);
			this.ScanDeviceTimer = new System.Timers.Timer();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel3 = new System.Windows.Forms.Panel();
			this.splitter2 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.MainStatusBar = new System.Windows.Forms.StatusBar();
			this.devPanel = new System.Windows.Forms.StatusBarPanel();
			this.msgListManager = new MsgListManager();
			this.panel1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// MainMenu1
			// 
			this.MainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MENU_FILE,
            this.MENU_VIEW,
            this.MENU_TOOLS,
            this.MENU_WINDOW,
            this.MENU_HELP});
			resources.ApplyResources(this.MainMenu1, "MainMenu1");
			// 
			// MENU_FILE
			// 
			this.MENU_FILE.Index = 0;
			this.MENU_FILE.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_FILE_SAVE,
            this.MI_FILE_SAVEALL,
            this.MI_FILE_EXIT});
			resources.ApplyResources(this.MENU_FILE, "MENU_FILE");
			// 
			// MI_FILE_SAVE
			// 
			this.MI_FILE_SAVE.Index = 0;
			resources.ApplyResources(this.MI_FILE_SAVE, "MI_FILE_SAVE");
			this.MI_FILE_SAVE.Click += new System.EventHandler(this.MI_FILE_SAVE_Click);
			// 
			// MI_FILE_SAVEALL
			// 
			this.MI_FILE_SAVEALL.Index = 1;
			resources.ApplyResources(this.MI_FILE_SAVEALL, "MI_FILE_SAVEALL");
			this.MI_FILE_SAVEALL.Click += new System.EventHandler(this.MI_FILE_SAVEALL_Click);
			// 
			// MI_FILE_EXIT
			// 
			this.MI_FILE_EXIT.Index = 2;
			resources.ApplyResources(this.MI_FILE_EXIT, "MI_FILE_EXIT");
			this.MI_FILE_EXIT.Click += new System.EventHandler(this.MI_FILE_EXIT_Click);
			// 
			// MENU_VIEW
			// 
			this.MENU_VIEW.Index = 1;
			this.MENU_VIEW.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_VIEW_CLEAR,
            this.MI_VIEW_CLEARALL});
			resources.ApplyResources(this.MENU_VIEW, "MENU_VIEW");
			// 
			// MI_VIEW_CLEAR
			// 
			this.MI_VIEW_CLEAR.Index = 0;
			resources.ApplyResources(this.MI_VIEW_CLEAR, "MI_VIEW_CLEAR");
			this.MI_VIEW_CLEAR.Click += new System.EventHandler(this.MI_VIEW_CLEAR_Click);
			// 
			// MI_VIEW_CLEARALL
			// 
			this.MI_VIEW_CLEARALL.Index = 1;
			resources.ApplyResources(this.MI_VIEW_CLEARALL, "MI_VIEW_CLEARALL");
			this.MI_VIEW_CLEARALL.Click += new System.EventHandler(this.MI_VIEW_CLEARALL_Click);
			// 
			// MENU_TOOLS
			// 
			this.MENU_TOOLS.Index = 2;
			this.MENU_TOOLS.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_TOOLS_SCANDEVICES,
            this.MI_TOOLS_CONFIGURATION,
            this.MI_TOOLS_SCRIPTWIN,
            this.MI_TOOLS_SETTINGS});
			resources.ApplyResources(this.MENU_TOOLS, "MENU_TOOLS");
			// 
			// MI_TOOLS_SCANDEVICES
			// 
			this.MI_TOOLS_SCANDEVICES.Index = 0;
			resources.ApplyResources(this.MI_TOOLS_SCANDEVICES, "MI_TOOLS_SCANDEVICES");
			this.MI_TOOLS_SCANDEVICES.Click += new System.EventHandler(this.MI_TOOLS_SCANDEVICES_Click);
			// 
			// MI_TOOLS_CONFIGURATION
			// 
			this.MI_TOOLS_CONFIGURATION.Index = 1;
			resources.ApplyResources(this.MI_TOOLS_CONFIGURATION, "MI_TOOLS_CONFIGURATION");
			this.MI_TOOLS_CONFIGURATION.Click += new System.EventHandler(this.MI_TOOLS_CONFIGURATION_Click);
			// 
			// MI_TOOLS_SCRIPTWIN
			// 
			this.MI_TOOLS_SCRIPTWIN.Index = 2;
			resources.ApplyResources(this.MI_TOOLS_SCRIPTWIN, "MI_TOOLS_SCRIPTWIN");
			this.MI_TOOLS_SCRIPTWIN.Click += new System.EventHandler(this.MI_TOOLS_SCRIPTWIN_Click);
			// 
			// MI_TOOLS_SETTINGS
			// 
			this.MI_TOOLS_SETTINGS.Index = 3;
			resources.ApplyResources(this.MI_TOOLS_SETTINGS, "MI_TOOLS_SETTINGS");
			this.MI_TOOLS_SETTINGS.Click += new System.EventHandler(this.MI_TOOLS_SETTINGS_Click);
			// 
			// MENU_WINDOW
			// 
			this.MENU_WINDOW.Index = 3;
			this.MENU_WINDOW.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_WINDOW_CASCADE,
            this.MI_WINDOW_TILE,
            this.menuItem1});
			resources.ApplyResources(this.MENU_WINDOW, "MENU_WINDOW");
			// 
			// MI_WINDOW_CASCADE
			// 
			this.MI_WINDOW_CASCADE.Index = 0;
			resources.ApplyResources(this.MI_WINDOW_CASCADE, "MI_WINDOW_CASCADE");
			this.MI_WINDOW_CASCADE.Click += new System.EventHandler(this.MI_WINDOW_CASCADE_Click);
			// 
			// MI_WINDOW_TILE
			// 
			this.MI_WINDOW_TILE.Index = 1;
			resources.ApplyResources(this.MI_WINDOW_TILE, "MI_WINDOW_TILE");
			this.MI_WINDOW_TILE.Click += new System.EventHandler(this.MI_WINDOW_TILE_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 2;
			resources.ApplyResources(this.menuItem1, "menuItem1");
			// 
			// MENU_HELP
			// 
			this.MENU_HELP.Index = 4;
			this.MENU_HELP.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_HELP_CONTENTS,
            this.MI_HELP_INDEX,
            this.MenuItem8,
            this.MI_HELP_ABOUT});
			resources.ApplyResources(this.MENU_HELP, "MENU_HELP");
			// 
			// MI_HELP_CONTENTS
			// 
			this.MI_HELP_CONTENTS.Index = 0;
			resources.ApplyResources(this.MI_HELP_CONTENTS, "MI_HELP_CONTENTS");
			this.MI_HELP_CONTENTS.Click += new System.EventHandler(this.MI_HELP_CONTENTS_Click);
			// 
			// MI_HELP_INDEX
			// 
			this.MI_HELP_INDEX.Index = 1;
			resources.ApplyResources(this.MI_HELP_INDEX, "MI_HELP_INDEX");
			this.MI_HELP_INDEX.Click += new System.EventHandler(this.MI_HELP_INDEX_Click);
			// 
			// MenuItem8
			// 
			this.MenuItem8.Index = 2;
			resources.ApplyResources(this.MenuItem8, "MenuItem8");
			// 
			// MI_HELP_ABOUT
			// 
			this.MI_HELP_ABOUT.Index = 3;
			resources.ApplyResources(this.MI_HELP_ABOUT, "MI_HELP_ABOUT");
			this.MI_HELP_ABOUT.Click += new System.EventHandler(this.MI_HELP_ABOUT_Click);
			// 
			// m_xZControlProperties
			// 
			this.m_xZControlProperties.ContextMenu = this.contextMenuParam;
			this.m_xZControlProperties.Cursor = System.Windows.Forms.Cursors.HSplit;
			resources.ApplyResources(this.m_xZControlProperties, "m_xZControlProperties");
			this.m_xZControlProperties.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.m_xZControlProperties.Name = "m_xZControlProperties";
			this.m_xZControlProperties.PropertySort = System.Windows.Forms.PropertySort.NoSort;
			this.m_xZControlProperties.ToolbarVisible = false;
			this.m_xZControlProperties.ViewBackColor = System.Drawing.Color.Gainsboro;
			// 
			// ImageList1
			// 
			this.ImageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList1.ImageStream")));
			this.ImageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.ImageList1.Images.SetKeyName(0, "");
			this.ImageList1.Images.SetKeyName(1, "");
			this.ImageList1.Images.SetKeyName(2, "");
			this.ImageList1.Images.SetKeyName(3, "");
			this.ImageList1.Images.SetKeyName(4, "");
			this.ImageList1.Images.SetKeyName(5, "");
			this.ImageList1.Images.SetKeyName(6, "");
			this.ImageList1.Images.SetKeyName(7, "");
			this.ImageList1.Images.SetKeyName(8, "");
			this.ImageList1.Images.SetKeyName(9, "");
			this.ImageList1.Images.SetKeyName(10, "");
			this.ImageList1.Images.SetKeyName(11, "");
			this.ImageList1.Images.SetKeyName(12, "");
			this.ImageList1.Images.SetKeyName(13, "");
			// 
			// StatusBarPanel1
			// 
			resources.ApplyResources(this.StatusBarPanel1, "StatusBarPanel1");
			// 
			// StatusBarPanel2
			// 
			resources.ApplyResources(this.StatusBarPanel2, "StatusBarPanel2");
			// 
			// ToolBar1
			// 
			resources.ApplyResources(this.ToolBar1, "ToolBar1");
			this.ToolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.SendMsgBtn,
            this.SettingsBtn,
            this.ScriptWindowBtn,
            this.ConfigurationBtn,
            this.ScanDeviceBtn});
			this.ToolBar1.ImageList = this.ImageList1;
			this.ToolBar1.Name = "ToolBar1";
			this.ToolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolBar1_ButtonClick);
			// 
			// SendMsgBtn
			// 
			resources.ApplyResources(this.SendMsgBtn, "SendMsgBtn");
			this.SendMsgBtn.Name = "SendMsgBtn";
			// 
			// SettingsBtn
			// 
			resources.ApplyResources(this.SettingsBtn, "SettingsBtn");
			this.SettingsBtn.Name = "SettingsBtn";
			// 
			// ScriptWindowBtn
			// 
			resources.ApplyResources(this.ScriptWindowBtn, "ScriptWindowBtn");
			this.ScriptWindowBtn.Name = "ScriptWindowBtn";
			// 
			// ConfigurationBtn
			// 
			resources.ApplyResources(this.ConfigurationBtn, "ConfigurationBtn");
			this.ConfigurationBtn.Name = "ConfigurationBtn";
			// 
			// ScanDeviceBtn
			// 
			resources.ApplyResources(this.ScanDeviceBtn, "ScanDeviceBtn");
			this.ScanDeviceBtn.Name = "ScanDeviceBtn";
			// 
			// ScanDeviceTimer
			// 
			this.ScanDeviceTimer.Interval = 500;
			this.ScanDeviceTimer.SynchronizingObject = this;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panel3);
			this.panel1.Controls.Add(this.splitter2);
			this.panel1.Controls.Add(this.panel2);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.msgListManager);
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Name = "panel3";
			// 
			// splitter2
			// 
			resources.ApplyResources(this.splitter2, "splitter2");
			this.splitter2.Name = "splitter2";
			this.splitter2.TabStop = false;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.m_xZControlProperties);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// splitter1
			// 
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.splitter1.TabStop = false;
			// 
			// MainStatusBar
			// 
			resources.ApplyResources(this.MainStatusBar, "MainStatusBar");
			this.MainStatusBar.Name = "MainStatusBar";
			this.MainStatusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.devPanel});
			this.MainStatusBar.ShowPanels = true;
			// 
			// devPanel
			// 
			resources.ApplyResources(this.devPanel, "devPanel");
			// 
			// msgListManager
			// 
			this.msgListManager.BackColor = System.Drawing.Color.Gainsboro;
			this.msgListManager.ContextMenu = this.contextMenuMessage;
			resources.ApplyResources(this.msgListManager, "msgListManager");
			this.msgListManager.HideSelection = false;
			this.msgListManager.ItemHeight = 16;
			this.msgListManager.Name = "msgListManager";
			// 
			// FormMain
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.MainStatusBar);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ToolBar1);
			this.IsMdiContainer = true;
			this.Menu = this.MainMenu1;
			this.Name = FormMain.moduleName;
			this.Closed += new System.EventHandler(this.ZFormMain_Closed);
			this.Load += new System.EventHandler(this.Main_Load);
			this.panel1.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}//InitializeComponent

		/// <summary>
		/// Wires the helper objects together before the scan starts. The message list sends without
		/// waiting through SendMessageToDevice. The configuration dialog uses
		/// SendMessageToDeviceWait, which returns the device's response object.
		/// </summary>
		private void Main_Load(object sender, System.EventArgs e) {
			this.Text = Application.ProductName;

			CenterOnScreen(this);
			logManager = new LogManager();
			logManager.OnLogSelectedHandler += new LogManager.LogSelectedEventHandler(this.OnDeviceSelectedHandler);

		msgListManager.Initialize(this.m_xZControlProperties, ImageList1);
			msgListManager.OnSendMessageHandler += new MsgListManager.SendMessageEventHandler(SendMessageToDevice);

			//instantiate controller object
			zPortLibCtlr = EVTARIX.ZPortLib.Controller.Instance;

			formSettings = new FormSettings();
			// Gives the settings form the controller's COM port list, so GetEnabledConnections has
			// ports to choose from when the scan asks.
			formSettings.SetSysComs(this.zPortLibCtlr.COMPortList);

			formScript = new FormScript();
			formScript.Initialize(ImageList1);

			formDevCfg = new FormDeviceConfig();
			formDevCfg.OnSendMessageHandler += new FormDeviceConfig.SendMessageEventHandler(SendMessageToDeviceWait);
		}
		#endregion Initialization

		#region Message Controls
		/// <summary>
		/// May be called from a worker thread, in which case it reposts itself to the UI thread and
		/// returns. A device gets a log window, a Window menu entry and a message tree only the
		/// first time its name is seen. Its log is cleared and the warning shown on every call, and
		/// the device then becomes the selection.
		/// </summary>
		protected void InitializeDeviceView(ZPort zp) {
			if (this.InvokeRequired) {
				object[] parameters = new object[] { zp };
				this.BeginInvoke(new InitializeDeviceView_Delegate(InitializeDeviceView), parameters);
				return;
			}
	
			if(!logManager.Contains(zp.Name)) {
				logManager.AddLog(ZPortToTitle(zp), zp, this);
	
				// add item to menu
				MenuItem logItem = new MenuItem();
				logItem.Enabled = true;
				logItem.Text = ZPortToTitle(zp);
				logItem.Click += new System.EventHandler(MI_WINDOW_LOG_Click);
				MENU_WINDOW.MenuItems.Add(logItem);
		
				// Re-arranges the child windows each time a new log window is added.
				this.LayoutMdi(MdiLayout.Cascade);
			}
	
			logManager.ClearLog(zp.Name);
			logManager.DisplayWarning(zp.Name);
	
			if(!msgListManager.Contains(zp.Name)) {
				msgListManager.CreateMessageTree(zp.Name, ZPortToTitle(zp), zp.Capabilities, zp.SpiVersion);
			}
	
			OnDeviceSelectedHandler(zp);
		}
	
		/// <summary>
		/// Example: name "COM3" with alias "Coord" gives "COM3 - Coord". TitleToZPort and
		/// RemoveInactive match menu text by its "COM3 - " start, since the alias may change later.
		/// </summary>
		private string ZPortToTitle(ZPort zp) {
			return zp.Name + " - " + formSettings.GetAliasName(zp.Name);
		}

		/// <summary>
		/// Finds the device whose title starts with "name - ", the way ZPortToTitle builds it. The
		/// map is cleared at the start of every rescan, so a title for a device missing from the
		/// latest scan finds no match.
		/// </summary>
		private ZPort TitleToZPort(string title) {
			foreach (EVTARIX.ZPortLib.ZPort zp in zportColl.Values) {
				if (title.StartsWith(zp.Name + " - ")) {
					return zp;
				}
			}
			// Returns null when no device gives this title.
			return null;	// we should never get here
		}
		#endregion Message Controls

		#region Startup/Shutdown
		/// <summary>
		/// Center the form Window on the display.
		/// </summary>
		/// <param name="Window"></param>
		void CenterOnScreen(Form Window) {
			// Example: a 1920x1080 screen and an 800x600 form give a desktop location of (560,
			// 240).
			int screenWidth  = Screen.PrimaryScreen.Bounds.Width;
			int screenHeight = Screen.PrimaryScreen.Bounds.Height;

			//center the form width and height          
			this.SetDesktopLocation((screenWidth - this.Width) /2 , (screenHeight - this.Height) /2);
		}
		#endregion Startup/Shutdown

		#region Event Handlers
		private void MI_FILE_EXIT_Click(object sender, System.EventArgs e) {
			this.Close();
			// Close raises Closed, and ZFormMain_Closed also calls Exit(0), so the process ends
			// either way.
			System.Environment.Exit(0);
		}

		private void MI_HELP_ABOUT_Click(object sender, System.EventArgs e) {
			EVTARIX.CommonLib.FormAbout formAbout = new EVTARIX.CommonLib.FormAbout(Application.ProductName, ZTOOL_LONG_VERSION, ZSTACK_STR + configData.cfgData.expectedStackVersion);
			formAbout.ShowDialog();
		}

		private void ToolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
			// Picks the action by comparing the clicked button's position in the toolbar with each
			// known button's position. Each button reuses the matching menu handler, except
			// SendMsgBtn, which goes to the message list.
			if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(SendMsgBtn)) {
				msgListManager.ContextMenuMsg_OnClick(sender, e);
			}
			else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(SettingsBtn)) {
				MI_TOOLS_SETTINGS_Click(sender, e);
			}
			else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(ScriptWindowBtn)) {
				MI_TOOLS_SCRIPTWIN_Click(sender, e);
			}
			else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(ConfigurationBtn)) {
				MI_TOOLS_CONFIGURATION_Click(sender, e);
			}
			else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(ScanDeviceBtn)) {
				MI_TOOLS_SCANDEVICES_Click(sender, e);
			}
		}

		private void ZFormMain_Closed(object sender, System.EventArgs e) {
			/* force a complete stop here to ensure we kill off everything */

			System.Environment.Exit(0);
		}

		private void MI_HELP_CONTENTS_Click(object sender, System.EventArgs e) {
			try {
				Help.ShowHelp(this, System.Environment.CurrentDirectory + "\\\\Z-ToolHelp.chm");
			}
			catch {
				// Any exception from opening the help file lands here, not only a missing file.
				MessageBox.Show("Unable to find help file, ZTool.chm");
			}
		}

		private void MI_HELP_INDEX_Click(object sender, System.EventArgs e) {
			try {
				Help.ShowHelpIndex(this, System.Environment.CurrentDirectory + "\\\\Z-ToolHelp.chm");
			}
			catch {
				MessageBox.Show("Unable to find help file, ZTool.chm");
			}
		}

		private void ScanDeviceLoad(object sender, System.EventArgs e) {
			// Runs the scan off the UI thread so the window keeps painting while ManualScan runs.
			// The scan menu item and toolbar button start a new thread the same way.
			Thread scanDeviceThread = new Thread( new ThreadStart( DoScanDevice ) );
			scanDeviceThread.Start();
		}

		private void DoScanDevice() {
			// BeginInvoke queues these calls in order on the UI thread: disable messaging (which
			// shows the wait dialog), enable it again, then UpdateGUI. The controls therefore stay
			// locked while ManualScan runs on this thread.
			this.EnableMessaging(false);
			formSettings.SetSysComs(this.zPortLibCtlr.COMPortList);
			zPortLibCtlr.ManualScan(formSettings.GetEnabledConnections());
			this.EnableMessaging(true);

			// DoScanManual takes significant time, so we need to update GUI from that thread.
			UpdateGUI();
		}

		/// <summary>
		/// true creates and shows a new wait dialog. false disposes the one created last, so each
		/// true call must be followed by one false call.
		/// </summary>
		public static void SetBusy(bool busyFlag) {
			if (busyFlag) {
				formWait = new FormWait();
				formWait.Show();
			}
			else {
				formWait.Dispose();
			}
		}

		private delegate void EnableMessaging_Delegate(bool flag);
		private delegate void InitializeDeviceView_Delegate(ZPort zp);
		private delegate void UpdateGUI_Delegate();

      private void UpdateGUI()
		{
			if (this.InvokeRequired) {
				this.BeginInvoke(new UpdateGUI_Delegate(UpdateGUI), new object[] {});
				return;
			}

			// Drops the devices that the scan did not return, then empties zportColl. Example:
			// before the scan COM3 and COM4 are known, and the scan finds only COM3. COM4's menu
			// entry, log and message tree are removed, and COM3 is added back to the map below
			// while keeping its existing log window.
			this.RemoveInactive(zPortLibCtlr.ZPortList);
			foreach(ZPort zp in zPortLibCtlr.ZPortList) {
				// ListDictionary.Add throws on a duplicate key, so this depends on the map having
				// been cleared by RemoveInactive just above.
				zportColl.Add(zp.Name, zp);
				// Heartbeat is switched off for every device found.
				zp.SetHeartbeat(false);
				this.InitializeDeviceView(zp);
			}
			if (zportColl.Count == 0) {
				MessageBox.Show("No devices found");
			}
		}

		public void RemoveInactive(ZPort[] activeList) {
			// Removes only the menu entry, log and message tree of each device that is not in
			// activeList. The whole message tree and the map are then cleared, and activeConn is
			// reset to "" so the next OnDeviceSelectedHandler call for any device is treated as a
			// change.
			foreach(String key in zportColl.Keys) {
				bool foundKey = false;

				foreach (ZPort zp in activeList) {
					if (zp.Name == key) {
						foundKey = true;
					}
				}
				if (!foundKey) {
					//remove log
					foreach (MenuItem mi in MENU_WINDOW.MenuItems) {
						// Entries are matched by their "name - " prefix because the alias part of
						// the title comes from settings and can differ. The null check covers
						// entries that hold no item.
						if (mi != null && mi.Text.StartsWith(key + " - ")) {
							MENU_WINDOW.MenuItems.Remove(mi);
							break;
						}
					}
					logManager.Remove(key);
					msgListManager.Remove(key);
				}
			}
			activeConn = "";
			msgListManager.Nodes.Clear();
			this.zportColl.Clear();
		}

		private void MI_WINDOW_LOG_Click(object sender, System.EventArgs e) {
			// The menu text is the title built by ZPortToTitle, so it maps back to a ZPort through
			// zportColl.
			this.OnDeviceSelectedHandler(TitleToZPort(((MenuItem)sender).Text));
		}

		private void MI_TOOLS_SCANDEVICES_Click(object sender, System.EventArgs e) {
			ScanDeviceLoad(sender, e);
		}

		private void EnableMessaging(bool flag) {
			// Called from the scan thread, so it reposts itself to the UI thread, where the
			// controls can be changed.
			if (this.InvokeRequired) {
				this.BeginInvoke(new EnableMessaging_Delegate(EnableMessaging), new object[] { flag });
				return;
			}

			// Clears the status bar text so a stale "Active Device" line does not stay up while a
			// scan is running.
			this.devPanel.Text = ""; // clear this so we don't have annoying combo with time taken from ping
			SetBusy(!flag);
			msgListManager.Enabled = flag;
			MENU_FILE.Enabled = flag;
			MENU_TOOLS.Enabled = flag;
			MENU_VIEW.Enabled = flag;
			MENU_WINDOW.Enabled = flag;
			MENU_HELP.Enabled = flag;
			ToolBar1.Enabled = flag;
		}

		private void CallSplash(object sender, System.EventArgs e) {
			// The splash text uses configData's expected stack version, which was loaded in the
			// constructor before Load could fire.
			EVTARIX.CommonLib.FormSplash formSplash = new EVTARIX.CommonLib.FormSplash(Application.ProductName, ZTOOL_SHORT_VERSION, ZSTACK_STR + configData.cfgData.expectedStackVersion, 500);
			formSplash.ShowDialog();
		}
		#endregion

		#region Main Functions
		/// <summary>
		/// The main entry point for the application.
		/// </summary>

		[STAThread]
		public static void Main() {
			// These two calls must come before Application.Run creates the first window.
			// [STAThread] gives the UI thread the single-threaded apartment that WinForms dialogs
			// need.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormMain());                                            
		}
		#endregion

		private void MI_FILE_SAVE_Click(object sender, System.EventArgs e)
		{
			// activeConn is "" until a device is selected after a scan, and the log manager is
			// given that value as it is.
			logManager.SaveLog(activeConn);
		}

		private void MI_FILE_SAVEALL_Click(object sender, System.EventArgs e)
		{
			logManager.SaveAllLogs();
		}

		private void MI_VIEW_CLEAR_Click(object sender, System.EventArgs e)
		{
			logManager.ClearLog(activeConn);
		}

		private void MI_VIEW_CLEARALL_Click(object sender, System.EventArgs e)
		{
			logManager.ClearAllLogs();
		}

		private void MI_TOOLS_CONFIGURATION_Click(object sender, System.EventArgs e)
		{
			// The array has one entry per scanned port, in ZPortList order. activeConn is passed
			// along with it as the currently selected device.
			DeviceVersionInfo[] devVersions = new DeviceVersionInfo[this.zPortLibCtlr.ZPortList.Length];
			for(int index = 0; index < this.zPortLibCtlr.ZPortList.Length; index++)
				devVersions[index] = new DeviceVersionInfo(zPortLibCtlr.ZPortList[index].Name, zPortLibCtlr.ZPortList[index].SpiVersion);
			formDevCfg.SetDevList(devVersions, activeConn);
			formDevCfg.ShowDialog();
		}

		private void MI_TOOLS_SETTINGS_Click(object sender, System.EventArgs e) {
			formSettings.SetSysComs(this.zPortLibCtlr.COMPortList);
			formSettings.GetEnabledConnections();   // just so our display is initialized when formSettings is displayed

			formSettings.ShowDialog();
		}

		private void MI_WINDOW_CASCADE_Click(object sender, System.EventArgs e)
		{
			this.LayoutMdi(MdiLayout.Cascade);
		}

		private void MI_WINDOW_TILE_Click(object sender, System.EventArgs e)
		{
			this.LayoutMdi(MdiLayout.TileVertical);
		}

		private void OnDeviceSelectedHandler(EVTARIX.ZPortLib.ZPort zp) {
			// Runs only when the selection changes. Example: a device with ID 0x1A2B shows
			// "0x0000000000001A2B" in the status bar, because "X16" pads the ID to 16 hex digits.
			if (activeConn != zp.Name) {
				activeConn = zp.Name;
				logManager.SelectLog(zp.Name);
				msgListManager.SelectDevice(zp.Name);
				devPanel.Text = "Active Device: " + zp.Name + ", 0x" + zp.ID.ToString("X16") + ", " + zp.DeviceType;
			}
		}

		/// <summary>
		/// Looks the device up by name in zportColl and sends the message without waiting for a
		/// response.
		/// </summary>
		private void SendMessageToDevice(string devName, object msg) {
			((ZPort)zportColl[devName]).SendMsg(msg);
		}
		
		private object SendMessageToDeviceWait(string devName, object msg) {
			// Waits up to RESPONSE_TIMEOUT for the reply and returns its ResponseObject to the
			// configuration dialog.
			return ((ZPort)zportColl[devName]).SendMsg(msg, RESPONSE_TIMEOUT).ResponseObject;
		}

		private void MI_TOOLS_SCRIPTWIN_Click(object sender, System.EventArgs e)
		{
			try {
				// Pushes the current script paths and editor path from settings before each
				// showing, so changes made in the settings dialog take effect. Any exception
				// during the script session is reported with a restart message.
				formScript.UpdateSettings(formSettings.ScriptPaths, formSettings.EditorPath);
				formScript.ShowDialog();
			}
			catch {
				MessageBox.Show("An error occurred during execution of Script Engine.  Restart Z-Tool.");
			}
		}
}//class

}
