/*
 * Hosts a script list on the left and a read-only log on the right, and runs the chosen script on
 * a worker thread through a shared static ZScript engine. Picking a script in the list writes its
 * name into the file status panel, and ScriptThread later passes that panel text to the engine as
 * the script to run. Engine pause, trace and transfer events, plus the final result, can arrive
 * off the UI thread, so each handler re-posts itself with BeginInvoke before it touches controls.
 * Initialize must run after construction and before any Run, Close or Dispose, because those paths
 * use zScript without a null check. SetReady and SetRunButtons keep the toolbar buttons, Control
 * menu items and state panel in step across the ready, running, paused and aborting states.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using TI.ZScript;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Window that lists, runs and monitors scripts.
	/// </summary>
	public class FormScript : System.Windows.Forms.Form
	{
		#region ##### MEMBERS #####

		// Constants...

		/// <summary>
		/// Local config file name.
		/// </summary>
		private const string LOCAL_FILE_NAME = "GlobalConfig.xml";

		private System.ComponentModel.IContainer components;
		internal System.Windows.Forms.ImageList FormScriptImages;
		internal System.Windows.Forms.ToolBar ToolBar1;
		internal System.Windows.Forms.ToolBarButton RunBtn;
		internal System.Windows.Forms.ToolBarButton ClearBtn;
		internal System.Windows.Forms.StatusBar StatusBar1;
		internal System.Windows.Forms.StatusBarPanel StatusBarPanelFile;
		internal System.Windows.Forms.StatusBarPanel StatusBarPanelState;
		internal System.Windows.Forms.MainMenu MainMenuScript;
		internal System.Windows.Forms.MenuItem MI_SCRIPT_FILE_CLOSE;
		internal System.Windows.Forms.MenuItem MI_SCRIPT_FILE;
		internal System.Windows.Forms.ToolBarButton AbortBtn;
		private System.Windows.Forms.Panel panel1;
        private EVTARIX.ZTool.ScriptListManager scriptListManager;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.RichTextBox DebugTB;
		public System.Windows.Forms.ImageList NodeImages;
		internal System.Windows.Forms.MenuItem MI_SCRIPT_CONTROL;
		internal System.Windows.Forms.MenuItem MI_SCRIPT_CONTROL_RUN;
		internal System.Windows.Forms.MenuItem MI_SCRIPT_CONTROL_ABORT;

		internal System.Windows.Forms.ContextMenu contextMenuScript;
		private System.Windows.Forms.MenuItem menuItemLoad;
		internal System.Windows.Forms.MenuItem MI_SCRIPT_CONTROL_CLEAR;
		internal System.Windows.Forms.MenuItem MenuItem1;

		/// <summary>
		/// Thread
		/// </summary>
		protected static Thread f_xThreadScript;

		/// <summary>
		/// Text to display.
		/// </summary>
		protected static string f_xDebugTextString;

		/// <summary>
		/// Text Color.
		/// </summary>
		protected static Color f_xDebugTextColor;

		/// <summary>
		/// Z-Script instance.
		/// </summary>
		private static TI.ZScript.ZScript zScript;


		// Delegates for thread-safe GUI updates.
        private delegate void UpdateScreen_Delegate(TI.ZScript.ZScript.TEST_RESULT result);
		/// <summary>
		/// Each delegate has the same signature as the handler of the same name, so that handler
		/// can re-queue itself on the UI thread when InvokeRequired is true.
		/// </summary>
		private delegate void RunScript_Delegate();
		private delegate void UpdateSettings_Delegate(string[] folders, string editor);
		private delegate void DisplayScript_Delegate(string scriptName);
		private delegate void zScript_OnScriptPaused_Delegate();
		private delegate void zScript_OnTraceMessage_Delegate(string traceMsg);
		private delegate void zScript_OnTransferMessage_Delegate(string transferMsgHtml, string transferMsgTxt);
		#endregion

		/// <summary>
		/// Only builds the controls; the engine and the list's events are wired later by
		/// Initialize.
		/// </summary>
		public FormScript()
		{
			InitializeComponent();
		}

		#region ##### METHODS #####

		public void Initialize(ImageList il)
		{
			// Initialize & Setup Z-Script instance.
            zScript = new TI.ZScript.ZScript();
            // The engine raises these events during Run, which executes on the script thread,
            // hence the InvokeRequired checks in each handler.
            zScript.OnScriptPaused += new TI.ZScript.ZScript.ScriptPausedEventHandler(zScript_OnScriptPaused);
            zScript.OnTraceMessage += new TI.ZScript.ZScript.TraceMessageEventHandler(zScript_OnTraceMessage);
            zScript.OnTransferMessage += new TI.ZScript.ZScript.TransferMessageEventHandler(zScript_OnTransferMessage);
			

			// Initialize and hook-up Script manager control.
            scriptListManager.Initialize(il);
			// A run request from the list goes straight to RunScript, and a selection sets the
			// file panel text that ScriptThread later reads as the script path.
			scriptListManager.OnRunScriptHandler += new ScriptListManager.RunScriptEventHandler(RunScript);
			scriptListManager.OnScriptSelectedHandler += new ScriptListManager.ScriptSelectedEventHandler(DisplayScript);

			// Ready.
			StatusBarPanelState.Text = "Ready";
		}


		public void UpdateSettings(string[] folders, string editor)
		{
			// Settings may be pushed from another thread; the call is queued and returns at once,
			// before the list is updated.
			if (this.InvokeRequired)
			{
				UpdateSettings_Delegate d = new UpdateSettings_Delegate(UpdateSettings);
				this.BeginInvoke(d, new object[]{folders, editor});
				return;
			}

			SetReady();
			DebugTB.Clear();

            scriptListManager.UpdateSettings(folders, editor);

		}

		/// <summary>
		/// Dispose of this form.
		/// </summary>
		/// <param name="disposing">True if really disposing.</param>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
            	// zScript is static, so disposing one form disposes the engine every FormScript
            	// instance shares.
            	zScript.Dispose();
				if (components != null)
				{
					components.Dispose();
				}
				base.Dispose( disposing );
			}
 		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormScript));
			this.FormScriptImages = new System.Windows.Forms.ImageList(this.components);
			this.ToolBar1 = new System.Windows.Forms.ToolBar();
			this.RunBtn = new System.Windows.Forms.ToolBarButton();
			this.AbortBtn = new System.Windows.Forms.ToolBarButton();
			this.ClearBtn = new System.Windows.Forms.ToolBarButton();
			this.StatusBar1 = new System.Windows.Forms.StatusBar();
			this.StatusBarPanelFile = new System.Windows.Forms.StatusBarPanel();
			this.StatusBarPanelState = new System.Windows.Forms.StatusBarPanel();
			this.MainMenuScript = new System.Windows.Forms.MainMenu(this.components);
			this.MI_SCRIPT_FILE = new System.Windows.Forms.MenuItem();
			this.menuItemLoad = new System.Windows.Forms.MenuItem();
			this.MI_SCRIPT_FILE_CLOSE = new System.Windows.Forms.MenuItem();
			this.MI_SCRIPT_CONTROL = new System.Windows.Forms.MenuItem();
			this.MI_SCRIPT_CONTROL_RUN = new System.Windows.Forms.MenuItem();
			this.MI_SCRIPT_CONTROL_ABORT = new System.Windows.Forms.MenuItem();
			this.MenuItem1 = new System.Windows.Forms.MenuItem();
			this.MI_SCRIPT_CONTROL_CLEAR = new System.Windows.Forms.MenuItem();
			this.NodeImages = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.contextMenuScript = new System.Windows.Forms.ContextMenu();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.DebugTB = new System.Windows.Forms.RichTextBox();
			this.scriptListManager = new EVTARIX.ZTool.ScriptListManager();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// FormScriptImages
			// 
			this.FormScriptImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("FormScriptImages.ImageStream")));
			this.FormScriptImages.TransparentColor = System.Drawing.Color.Transparent;
			this.FormScriptImages.Images.SetKeyName(0, "");
			this.FormScriptImages.Images.SetKeyName(1, "");
			this.FormScriptImages.Images.SetKeyName(2, "");
			this.FormScriptImages.Images.SetKeyName(3, "");
			this.FormScriptImages.Images.SetKeyName(4, "");
			this.FormScriptImages.Images.SetKeyName(5, "");
			// 
			// ToolBar1
			// 
			this.ToolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.ToolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.RunBtn,
																						this.AbortBtn,
																						this.ClearBtn});
			this.ToolBar1.ButtonSize = new System.Drawing.Size(16, 16);
			this.ToolBar1.DropDownArrows = true;
			this.ToolBar1.ImageList = this.FormScriptImages;
			this.ToolBar1.Location = new System.Drawing.Point(0, 0);
			this.ToolBar1.Name = "ToolBar1";
			this.ToolBar1.ShowToolTips = true;
			this.ToolBar1.Size = new System.Drawing.Size(749, 28);
			this.ToolBar1.TabIndex = 0;
			this.ToolBar1.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
			this.ToolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolBar1_ButtonClick);
			// 
			// RunBtn
			// 
			this.RunBtn.ImageIndex = 3;
			this.RunBtn.Name = "RunBtn";
			this.RunBtn.Text = "Run        ";
			this.RunBtn.ToolTipText = "Run Script";
			// 
			// AbortBtn
			// 
			this.AbortBtn.Enabled = false;
			this.AbortBtn.ImageIndex = 4;
			this.AbortBtn.Name = "AbortBtn";
			this.AbortBtn.Text = "Abort";
			this.AbortBtn.ToolTipText = "Abort Script";
			// 
			// ClearBtn
			// 
			this.ClearBtn.ImageIndex = 0;
			this.ClearBtn.Name = "ClearBtn";
			this.ClearBtn.Text = "Clear";
			this.ClearBtn.ToolTipText = "Clear Window";
			// 
			// StatusBar1
			// 
			this.StatusBar1.Location = new System.Drawing.Point(0, 161);
			this.StatusBar1.Name = "StatusBar1";
			this.StatusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.StatusBarPanelFile,
																						  this.StatusBarPanelState});
			this.StatusBar1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.StatusBar1.ShowPanels = true;
			this.StatusBar1.Size = new System.Drawing.Size(749, 24);
			this.StatusBar1.SizingGrip = false;
			this.StatusBar1.TabIndex = 2;
			this.StatusBar1.Text = "Status";
			// 
			// StatusBarPanelFile
			// 
			this.StatusBarPanelFile.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.StatusBarPanelFile.Name = "StatusBarPanelFile";
			this.StatusBarPanelFile.ToolTipText = "JScript Filename";
			this.StatusBarPanelFile.Width = 10;
			// 
			// StatusBarPanelState
			// 
			this.StatusBarPanelState.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.StatusBarPanelState.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.StatusBarPanelState.Name = "StatusBarPanelState";
			this.StatusBarPanelState.ToolTipText = "JScript State";
			this.StatusBarPanelState.Width = 10;
			// 
			// MainMenuScript
			// 
			this.MainMenuScript.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.MI_SCRIPT_FILE,
																						   this.MI_SCRIPT_CONTROL});
			// 
			// MI_SCRIPT_FILE
			// 
			this.MI_SCRIPT_FILE.Index = 0;
			this.MI_SCRIPT_FILE.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItemLoad,
																						   this.MI_SCRIPT_FILE_CLOSE});
			this.MI_SCRIPT_FILE.Text = "File";
			// 
			// menuItemLoad
			// 
			this.menuItemLoad.Index = 0;
			this.menuItemLoad.Text = "Load";
			this.menuItemLoad.Click += new System.EventHandler(this.menuItemLoad_Click);
			// 
			// MI_SCRIPT_FILE_CLOSE
			// 
			this.MI_SCRIPT_FILE_CLOSE.Index = 1;
			this.MI_SCRIPT_FILE_CLOSE.Text = "Close";
			this.MI_SCRIPT_FILE_CLOSE.Click += new System.EventHandler(this.MI_SCRIPT_FILE_CLOSE_Click);
			// 
			// MI_SCRIPT_CONTROL
			// 
			this.MI_SCRIPT_CONTROL.Index = 1;
			this.MI_SCRIPT_CONTROL.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.MI_SCRIPT_CONTROL_RUN,
																							  this.MI_SCRIPT_CONTROL_ABORT,
																							  this.MenuItem1,
																							  this.MI_SCRIPT_CONTROL_CLEAR});
			this.MI_SCRIPT_CONTROL.Text = "Control";
			// 
			// MI_SCRIPT_CONTROL_RUN
			// 
			this.MI_SCRIPT_CONTROL_RUN.Index = 0;
			this.MI_SCRIPT_CONTROL_RUN.Text = "Run";
			this.MI_SCRIPT_CONTROL_RUN.Click += new System.EventHandler(this.MI_SCRIPT_CONTROL_RUN_Click);
			// 
			// MI_SCRIPT_CONTROL_ABORT
			// 
			this.MI_SCRIPT_CONTROL_ABORT.Enabled = false;
			this.MI_SCRIPT_CONTROL_ABORT.Index = 1;
			this.MI_SCRIPT_CONTROL_ABORT.Text = "Abort";
			this.MI_SCRIPT_CONTROL_ABORT.Click += new System.EventHandler(this.MI_SCRIPT_CONTROL_ABORT_Click);
			// 
			// MenuItem1
			// 
			this.MenuItem1.Index = 2;
			this.MenuItem1.Text = "-";
			// 
			// MI_SCRIPT_CONTROL_CLEAR
			// 
			this.MI_SCRIPT_CONTROL_CLEAR.Index = 3;
			this.MI_SCRIPT_CONTROL_CLEAR.Text = "Clear";
			this.MI_SCRIPT_CONTROL_CLEAR.Click += new System.EventHandler(this.MI_SCRIPT_CONTROL_CLEAR_Click);
			// 
			// NodeImages
			// 
			this.NodeImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("NodeImages.ImageStream")));
			this.NodeImages.TransparentColor = System.Drawing.Color.Transparent;
			this.NodeImages.Images.SetKeyName(0, "");
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.scriptListManager);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 28);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(200, 133);
			this.panel1.TabIndex = 3;
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(200, 28);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 133);
			this.splitter1.TabIndex = 4;
			this.splitter1.TabStop = false;
			// 
			// DebugTB
			// 
			this.DebugTB.BackColor = System.Drawing.Color.White;
			this.DebugTB.Cursor = System.Windows.Forms.Cursors.Default;
			this.DebugTB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DebugTB.Location = new System.Drawing.Point(203, 28);
			this.DebugTB.Name = "DebugTB";
			this.DebugTB.ReadOnly = true;
			this.DebugTB.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
			this.DebugTB.Size = new System.Drawing.Size(546, 133);
			this.DebugTB.TabIndex = 5;
			this.DebugTB.Text = "";
			// 
			// scriptListManager
			// 
			this.scriptListManager.BackColor = System.Drawing.Color.Gainsboro;
			this.scriptListManager.ContextMenu = this.contextMenuScript;
			this.scriptListManager.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scriptListManager.ForeColor = System.Drawing.Color.Black;
			this.scriptListManager.HideSelection = false;
			this.scriptListManager.Location = new System.Drawing.Point(0, 0);
			this.scriptListManager.Name = "scriptListManager";
			this.scriptListManager.Size = new System.Drawing.Size(200, 133);
			this.scriptListManager.TabIndex = 2;
			// 
			// FormScript
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(749, 185);
			this.Controls.Add(this.DebugTB);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.ToolBar1);
			this.Controls.Add(this.StatusBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.MainMenuScript;
			this.MinimumSize = new System.Drawing.Size(600, 200);
			this.Name = "FormScript";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "   Script Control";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormScript_Closing);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Events

		private void ToolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are matched by their index in the toolbar collection. Run goes through the
			// menu handler so that it becomes Resume while the script is paused.
			if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(this.RunBtn))
			{
				this.MI_SCRIPT_CONTROL_RUN_Click(sender, e);
			}
			else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(this.AbortBtn))
			{
				this.AbortScript();
			}
			else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(this.ClearBtn))
			{
				this.DebugTB.Clear();
			}
		}

		private void MI_SCRIPT_FILE_CLOSE_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Set state to Ready.
		/// Called from various places so that the state is handled in one consistent method.
		/// </summary>
		private void SetReady()
		{
			// SelectionColor sets the colour of text appended after it, so later log lines default
			// to dark blue.
			this.DebugTB.SelectionColor = Color.DarkBlue;
			this.StatusBarPanelState.Text = "Ready";
			this.AbortBtn.Enabled = false;
			this.MI_SCRIPT_CONTROL_ABORT.Enabled = false;
			// Passing false restores the "Run" label and re-enables both Run controls.
			this.SetRunButtons(false);

		}

		/// <summary>
		/// Runs on the worker thread and blocks inside zScript.Run until the script ends. The path
		/// comes from the file panel text, not from SelectedScript.
		/// </summary>
		public void ScriptThread()
		{
			// Run Z-Script.
			TI.ZScript.ZScript.TEST_RESULT runResult = zScript.Run(StatusBarPanelFile.Text, LOCAL_FILE_NAME, false, false);

			// Display result.
			UpdateScreen(runResult);
		}

		private void UpdateScreen(TI.ZScript.ZScript.TEST_RESULT result)
		{
			if (this.InvokeRequired)
			{
				UpdateScreen_Delegate d = new UpdateScreen_Delegate(UpdateScreen);
				this.BeginInvoke(d, new object[]{result});
				return;
			}

			// On failure, the engine's ErrorMessage is logged, then the enum name with underscores
			// turned into spaces; a value named A_B would print as "*** A B ***".
			if (result != TI.ZScript.ZScript.TEST_RESULT.ZSCRIPT_SUCCESS)
			{
				DebugTB.SelectionColor = Color.Red;
				this.DebugTB.AppendText("\n" + zScript.ErrorMessage + "\n*** " + result.ToString().Replace("_", " ") + " ***\n\n");
			}
			else
			{
				DebugTB.SelectionColor = Color.Green;
				DebugTB.AppendText("\n*** SCRIPT COMPLETE ***\n\n");
			}

			// Both outcomes end in SetReady, which re-enables Run and disables Abort.
			SetReady();
		}

		public  void DisplayScript(string scriptName)
		{
			if (this.InvokeRequired)
			{
				DisplayScript_Delegate d = new DisplayScript_Delegate(DisplayScript);
				this.BeginInvoke(d, new object[]{scriptName});
				return;
			}

			this.StatusBarPanelFile.Text = scriptName;

		}

		public void RunScript()
		{
			if (this.InvokeRequired)
			{
				RunScript_Delegate d = new RunScript_Delegate(RunScript);
				this.BeginInvoke(d);
				return;
			}

			// With nothing selected, the call does nothing and no thread is started.
			if (this.scriptListManager.SelectedScript != null)
			{
				this.DebugTB.SelectionColor = Color.Green;
				this.DebugTB.AppendText("*** SCRIPT STARTED : " + this.scriptListManager.SelectedScript + " ***\n");
				this.DebugTB.SelectionColor = Color.DarkBlue;
				this.StatusBarPanelState.Text = "Running";
				// Run is disabled and Abort enabled before the thread starts; UpdateScreen or
				// AbortScript later reverses this through SetReady.
				this.RunBtn.Enabled = false;
				this.MI_SCRIPT_CONTROL_RUN.Enabled = false;
				this.AbortBtn.Enabled = true;
				this.MI_SCRIPT_CONTROL_ABORT.Enabled = true;

				// Create thread that runs script.
				// This is so we can properly end the thread when we abort.
				f_xThreadScript = new Thread(new ThreadStart(ScriptThread));
				f_xThreadScript.Name = "Run Script";
				f_xThreadScript.Priority = ThreadPriority.Normal;
				// Start returns at once; the result comes back later through UpdateScreen on the
				// UI thread.
				f_xThreadScript.Start();

			}

		}

		/// <summary>
		/// Has no InvokeRequired check and touches controls directly, so it is called here only
		/// from UI event handlers. It returns to Ready without waiting for the worker thread to
		/// end.
		/// </summary>
		public  void AbortScript()
		{
			this.AbortBtn.Enabled = false;
			this.MI_SCRIPT_CONTROL_ABORT.Enabled = false;
			DebugTB.SelectionColor = Color.DarkBlue;
			this.DebugTB.AppendText("*** SCRIPT ABORTING... ***\n");
			this.DebugTB.SelectionColor = Color.DarkBlue;
			this.StatusBarPanelState.Text = "Aborting...";
			this.SetRunButtons(false);

			// Terminate script.
			this.TerminateScript();

			// Back to ready.
			this.SetReady();
		}

		/// <summary>
		/// Terminate the script.
		/// </summary>
		private void TerminateScript()
		{
			// Set state.
			zScript.Terminate();

			// The thread is aborted only in exactly Running or WaitSleepJoin. A finished thread,
			// or one in any other or combined state, is left alone and no abort line is logged.
			if (f_xThreadScript != null)
			{
				if ((f_xThreadScript.ThreadState == System.Threading.ThreadState.Running) ||
					(f_xThreadScript.ThreadState == System.Threading.ThreadState.WaitSleepJoin)) 
				{
					f_xThreadScript.Abort();
					DebugTB.SelectionColor = Color.Red;
					this.DebugTB.AppendText("\n*** USER ABORTED ***\n\n");
				}
			}

		}

		public void ResumeScript()
		{
			// Acts only while the engine reports a pause; otherwise it does nothing.
			if (zScript.IsPaused)
			{
				this.SetRunButtons(false);
				this.StatusBarPanelState.Text = "Running";
				zScript.Resume();
			}
		}

		private void SetRunButtons(bool isPaused)
		{
			// True turns the Run controls into Resume; either way both controls end up enabled.
			if (isPaused == true)
			{
				this.MI_SCRIPT_CONTROL_RUN.Text = "Resume";
				this.RunBtn.Text = "Resume";
			}
			else
			{
				this.MI_SCRIPT_CONTROL_RUN.Text = "Run";
				this.RunBtn.Text = "Run        ";
			}
			this.MI_SCRIPT_CONTROL_RUN.Enabled = true;
			this.RunBtn.Enabled = true;
		}

		private void MI_SCRIPT_CONTROL_RUN_Click(object sender, System.EventArgs e)
		{
			// One control serves as both Run and Resume, chosen by the engine's IsPaused state
			// rather than by the button label.
			if (zScript.IsPaused)
			{
				this.ResumeScript();
			}
			else
			{
				this.RunScript();
			}
		}

		private void MI_SCRIPT_CONTROL_ABORT_Click(object sender, System.EventArgs e)
		{
			this.AbortScript();
		}

		private void MI_SCRIPT_CONTROL_CLEAR_Click(object sender, System.EventArgs e)
		{
			this.DebugTB.Clear();
		}

		private void zScript_OnScriptPaused()
		{
			if (InvokeRequired)
			{
				zScript_OnScriptPaused_Delegate d = new zScript_OnScriptPaused_Delegate(zScript_OnScriptPaused);
				this.BeginInvoke(d);
				return;
			}

			this.DebugTB.SelectionColor = Color.DarkBlue;
			this.DebugTB.AppendText("*** PAUSE TRIGGERED BY SCRIPT.  CLICK RESUME TO CONTINUE. ***\n");

			// Switches Run to Resume, which MI_SCRIPT_CONTROL_RUN_Click then routes to
			// ResumeScript.
			this.SetRunButtons(true);
			this.StatusBarPanelState.Text = "Paused";
		}

		private void zScript_OnTraceMessage(string traceMsg)
		{
			if (InvokeRequired)
			{
				zScript_OnTraceMessage_Delegate d = new zScript_OnTraceMessage_Delegate(zScript_OnTraceMessage);
				this.BeginInvoke(d, new object[]{traceMsg});
				return;
			}

			// Trace lines that arrive while the form is hidden are dropped, not buffered.
			if (this.Visible)
			{
				this.DebugTB.SelectionColor = Color.Black;
				this.DebugTB.AppendText(traceMsg + "\n");
			}
		}

		private void zScript_OnTransferMessage(string transferMsgHtml, string transferMsgTxt)
		{
			if (InvokeRequired)
			{
				zScript_OnTransferMessage_Delegate d = new zScript_OnTransferMessage_Delegate(zScript_OnTransferMessage);
				this.BeginInvoke(d, new object[]{transferMsgHtml, transferMsgTxt});
				return;
			}

			if (this.Visible)
			{
				this.DebugTB.SelectionColor = Color.Black;
				// Only the plain-text form is logged; the HTML form is ignored.
				this.DebugTB.AppendText(transferMsgTxt + "\n");
			}
		}

		private void FormScript_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is never cancelled. Any running script is terminated first, so no worker
			// thread keeps writing to a closed form.
			this.TerminateScript();
			this.DebugTB.Clear();
		}

		private void menuItemLoad_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();

			openFileDialog.Title = "Load Script";
			openFileDialog.Filter = "Exe files (*.zjs)|*.zjs|All files (*.*)|*.*";
			openFileDialog.FilterIndex = 1;
			openFileDialog.RestoreDirectory = true;

			DialogResult result = openFileDialog.ShowDialog();
			if (result == DialogResult.OK)
			{
                // SafeFileName is passed alongside the full FileName path. The filter defaults to
                // index 1, the *.zjs entry.
                scriptListManager.AddFile(scriptListManager.Nodes, openFileDialog.SafeFileName, openFileDialog.FileName);
			}

		}

		#endregion

		#endregion
	}

}
