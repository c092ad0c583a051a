/*
 * Shows a read-only rich text log as an MDI child window, and other code appends colored lines to
 * it through WriteMessageToLog. When that call comes from another thread, it re-posts itself to
 * the UI thread with BeginInvoke, and it drops messages while logging is off. The m_xLogOnOff
 * property is where the on/off flag is changed in step with the UI: it keeps the toolbar button
 * and the two settings-menu check marks matching the flag. The toolbar, both menu items and the
 * Load handler all switch logging through it. SetText replaces the whole log and is used by Load
 * and Clear to restart it with a start-time line. Save writes the log to a chosen file, and the
 * font menu replaces the log's font.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EVTARIX.ZTool {
    public class FormLog : Form {

        /// <summary>
        /// Default log font, applied by UpdateDefaultLogFont; the MDI constructor calls it after
        /// the controls exist.
        /// </summary>
        private const string LOG_FONT_NAME = "Tahoma";
        private const Single LOG_FONT_SIZE = 8;

        private System.ComponentModel.IContainer components;

        internal System.Windows.Forms.ImageList FormLogImages;

        internal System.Windows.Forms.ToolBar ToolBar1;
        internal System.Windows.Forms.ContextMenu LogContextMenu;
        internal System.Windows.Forms.MenuItem MenuItem2;
        internal System.Windows.Forms.MenuItem MI_LOG_FILE_CLOSE;
        internal System.Windows.Forms.MenuItem MenuItem6;
        internal System.Windows.Forms.MenuItem MenuItem7;
        internal System.Windows.Forms.MenuItem MI_LOG_OPTIONS_DISP_HEX;
        internal System.Windows.Forms.MenuItem MI_LOG_OPTIONS_DISP_DEC;
        internal System.Windows.Forms.MenuItem MI_LOG_OPTIONS_ERRORS;
        internal System.Windows.Forms.ToolBarButton OnOffBtn;
        internal System.Windows.Forms.ToolBarButton ClearBtn;
        internal System.Windows.Forms.ToolBarButton SaveBtn;
        internal System.Windows.Forms.MenuItem MI_LOG_ENABLED;
        internal System.Windows.Forms.MenuItem MI_LOG_DISABLED;
        internal System.Windows.Forms.ContextMenu SettingsMenu;
        internal System.Windows.Forms.MenuItem MenuItem3;
        internal System.Windows.Forms.MenuItem MenuItem4;
        internal System.Windows.Forms.MenuItem MI_LOG_FONT;
        internal System.Windows.Forms.ToolBarButton PrintBtn;
        internal System.Windows.Forms.PrintDialog PrintDialog1;
        internal System.Windows.Forms.RichTextBox LogTB;

        protected static string f_xLogTextString;
        /// <summary>
        /// Read directly by WriteMessageToLog on the calling thread; change it through m_xLogOnOff
        /// so the toolbar and menu show the same state.
        /// </summary>
        protected bool f_xLogOnOff = true;

        public FormLog() {
            InitializeComponent();
        }

        //constructor to use in Z-Tool
        public FormLog(string name, string title, Form mdiParent) : this() {
            // this() has already run InitializeComponent, so LogTB exists before the font is set,
            // and Show comes last so the window appears already named, titled and parented.
            this.Name = name;
            this.Text = title;
            this.MdiParent = mdiParent;
            this.UpdateDefaultLogFont();
            this.Show();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLog));
            this.FormLogImages = new System.Windows.Forms.ImageList(this.components);
            this.SettingsMenu = new System.Windows.Forms.ContextMenu();
            this.MI_LOG_ENABLED = new System.Windows.Forms.MenuItem();
            this.MI_LOG_DISABLED = new System.Windows.Forms.MenuItem();
            this.MenuItem3 = new System.Windows.Forms.MenuItem();
            this.MI_LOG_FONT = new System.Windows.Forms.MenuItem();
            this.MenuItem4 = new System.Windows.Forms.MenuItem();
            this.OnOffBtn = new System.Windows.Forms.ToolBarButton();
            this.ClearBtn = new System.Windows.Forms.ToolBarButton();
            this.SaveBtn = new System.Windows.Forms.ToolBarButton();
            this.ToolBar1 = new System.Windows.Forms.ToolBar();
            this.PrintBtn = new System.Windows.Forms.ToolBarButton();
            this.LogContextMenu = new System.Windows.Forms.ContextMenu();
            this.MenuItem2 = new System.Windows.Forms.MenuItem();
            this.MI_LOG_FILE_CLOSE = new System.Windows.Forms.MenuItem();
            this.MenuItem6 = new System.Windows.Forms.MenuItem();
            this.MenuItem7 = new System.Windows.Forms.MenuItem();
            this.MI_LOG_OPTIONS_DISP_HEX = new System.Windows.Forms.MenuItem();
            this.MI_LOG_OPTIONS_DISP_DEC = new System.Windows.Forms.MenuItem();
            this.MI_LOG_OPTIONS_ERRORS = new System.Windows.Forms.MenuItem();
            this.PrintDialog1 = new System.Windows.Forms.PrintDialog();
            this.LogTB = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // FormLogImages
            // 
            this.FormLogImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("FormLogImages.ImageStream")));
            this.FormLogImages.TransparentColor = System.Drawing.Color.Magenta;
            this.FormLogImages.Images.SetKeyName(0, "");
            this.FormLogImages.Images.SetKeyName(1, "");
            this.FormLogImages.Images.SetKeyName(2, "");
            this.FormLogImages.Images.SetKeyName(3, "");
            this.FormLogImages.Images.SetKeyName(4, "");
            // 
            // SettingsMenu
            // 
            this.SettingsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_LOG_ENABLED,
            this.MI_LOG_DISABLED,
            this.MenuItem3,
            this.MI_LOG_FONT,
            this.MenuItem4});
            // 
            // MI_LOG_ENABLED
            // 
            this.MI_LOG_ENABLED.Checked = true;
            this.MI_LOG_ENABLED.DefaultItem = true;
            this.MI_LOG_ENABLED.Index = 0;
            this.MI_LOG_ENABLED.Text = "Log Enabled";
            this.MI_LOG_ENABLED.Click += new System.EventHandler(this.MI_LOG_ON_Click);
            // 
            // MI_LOG_DISABLED
            // 
            this.MI_LOG_DISABLED.Index = 1;
            this.MI_LOG_DISABLED.Text = "Log Disabled";
            this.MI_LOG_DISABLED.Click += new System.EventHandler(this.MI_LOG_OFF_Click);
            // 
            // MenuItem3
            // 
            this.MenuItem3.Index = 2;
            this.MenuItem3.Text = "-";
            // 
            // MI_LOG_FONT
            // 
            this.MI_LOG_FONT.Index = 3;
            this.MI_LOG_FONT.Text = "Font...";
            this.MI_LOG_FONT.Click += new System.EventHandler(this.MI_LOG_FONT_Click);
            // 
            // MenuItem4
            // 
            this.MenuItem4.Enabled = false;
            this.MenuItem4.Index = 4;
            this.MenuItem4.Text = "Format...";
            // 
            // OnOffBtn
            // 
            this.OnOffBtn.DropDownMenu = this.SettingsMenu;
            this.OnOffBtn.ImageIndex = 0;
            this.OnOffBtn.Name = "OnOffBtn";
            this.OnOffBtn.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.OnOffBtn.Text = "Log Enabled";
            this.OnOffBtn.ToolTipText = "Enable/Disable Toggle";
            // 
            // ClearBtn
            // 
            this.ClearBtn.ImageIndex = 3;
            this.ClearBtn.Name = "ClearBtn";
            this.ClearBtn.Text = "Clear";
            this.ClearBtn.ToolTipText = "Clear Window";
            // 
            // SaveBtn
            // 
            this.SaveBtn.ImageIndex = 2;
            this.SaveBtn.Name = "SaveBtn";
            this.SaveBtn.Text = "Save";
            this.SaveBtn.ToolTipText = "Save Log File";
            // 
            // ToolBar1
            // 
            this.ToolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.ToolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.OnOffBtn,
            this.ClearBtn,
            this.SaveBtn,
            this.PrintBtn});
            this.ToolBar1.ButtonSize = new System.Drawing.Size(16, 16);
            this.ToolBar1.DropDownArrows = true;
            this.ToolBar1.ImageList = this.FormLogImages;
            this.ToolBar1.Location = new System.Drawing.Point(0, 0);
            this.ToolBar1.Name = "ToolBar1";
            this.ToolBar1.ShowToolTips = true;
            this.ToolBar1.Size = new System.Drawing.Size(648, 36);
            this.ToolBar1.TabIndex = 0;
            this.ToolBar1.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.ToolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolBar1_ButtonClick);
            // 
            // PrintBtn
            // 
            this.PrintBtn.ImageIndex = 4;
            this.PrintBtn.Name = "PrintBtn";
            this.PrintBtn.Text = "Print";
            this.PrintBtn.ToolTipText = "Print contents of log window";
            this.PrintBtn.Visible = false;
            // 
            // LogContextMenu
            // 
            this.LogContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItem2,
            this.MenuItem6});
            // 
            // MenuItem2
            // 
            this.MenuItem2.Index = 0;
            this.MenuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_LOG_FILE_CLOSE});
            this.MenuItem2.Text = "File";
            // 
            // MI_LOG_FILE_CLOSE
            // 
            this.MI_LOG_FILE_CLOSE.Index = 0;
            this.MI_LOG_FILE_CLOSE.Text = "Close";
            // 
            // MenuItem6
            // 
            this.MenuItem6.Index = 1;
            this.MenuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MenuItem7,
            this.MI_LOG_OPTIONS_ERRORS});
            this.MenuItem6.Text = "Options...";
            // 
            // MenuItem7
            // 
            this.MenuItem7.Index = 0;
            this.MenuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.MI_LOG_OPTIONS_DISP_HEX,
            this.MI_LOG_OPTIONS_DISP_DEC});
            this.MenuItem7.Text = "Display...";
            // 
            // MI_LOG_OPTIONS_DISP_HEX
            // 
            this.MI_LOG_OPTIONS_DISP_HEX.Index = 0;
            this.MI_LOG_OPTIONS_DISP_HEX.Text = "Hex Values";
            // 
            // MI_LOG_OPTIONS_DISP_DEC
            // 
            this.MI_LOG_OPTIONS_DISP_DEC.Index = 1;
            this.MI_LOG_OPTIONS_DISP_DEC.Text = "Decimal Values";
            // 
            // MI_LOG_OPTIONS_ERRORS
            // 
            this.MI_LOG_OPTIONS_ERRORS.Index = 1;
            this.MI_LOG_OPTIONS_ERRORS.Text = "Errors...";
            // 
            // LogTB
            // 
            this.LogTB.BackColor = System.Drawing.Color.Gainsboro;
            this.LogTB.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LogTB.HideSelection = false;
            this.LogTB.Location = new System.Drawing.Point(0, 36);
            this.LogTB.MaxLength = 2000000;
            this.LogTB.Name = "LogTB";
            this.LogTB.ReadOnly = true;
            this.LogTB.Size = new System.Drawing.Size(648, 298);
            this.LogTB.TabIndex = 1;
            this.LogTB.Text = "";
            // 
            // FormLog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(648, 334);
            this.ControlBox = false;
            this.Controls.Add(this.LogTB);
            this.Controls.Add(this.ToolBar1);
            this.ForeColor = System.Drawing.Color.Transparent;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FormLog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Log";
            this.TransparencyKey = System.Drawing.Color.Transparent;
            this.Load += new System.EventHandler(this.ZFormLog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region "Properties"
        /// <summary>
        /// Log Settings control data type
        /// </summary>
        /// <remarks></remarks>
        public bool m_xLogOnOff {
            get {
                return this.f_xLogOnOff;
            }
            // The flag is stored first, then image 0 or 1 of FormLogImages, the button text and
            // both check marks are set, so the button and menu always agree. Setting the same
            // value again only repeats these updates.
            set {
                this.f_xLogOnOff = value;
                if (value) {
                    this.OnOffBtn.ImageIndex = 0;
                    this.OnOffBtn.Text = "Log Enabled";
                    this.MI_LOG_ENABLED.Checked = true;
                    this.MI_LOG_DISABLED.Checked = false;

                }
                else {
                    this.OnOffBtn.ImageIndex = 1;
                    this.OnOffBtn.Text = "Log Disabled";
                    this.MI_LOG_ENABLED.Checked = false;
                    this.MI_LOG_DISABLED.Checked = true;

                }
            }
        }

        #endregion

        #region "Events"
        /// <summary>
        /// Forces logging on even if it was switched off before the form loaded, then replaces any
        /// text with the start time followed by a blank line.
        /// </summary>
        private void ZFormLog_Load(Object sender, System.EventArgs e) {
            //initialize the log control
            this.m_xLogOnOff = true;
            this.SetText("Start Time: " + DateTime.Now + "\n" + "\n");
        }

        private void ToolBar1_ButtonClick(System.Object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {

            // The on/off button's face toggles logging, as its tooltip says; clicks on Print do
            // nothing.
            if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(this.OnOffBtn)) {
                // Going through the property updates the button face and menu checks along with
                // the flag.
                this.m_xLogOnOff = !this.m_xLogOnOff;
            }
            else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(this.ClearBtn)) {
                ClearLogFile();
            }
            else if (this.ToolBar1.Buttons.IndexOf(e.Button) == this.ToolBar1.Buttons.IndexOf(this.SaveBtn)) {
                SaveLogFile();
            }
        }
        #endregion

        #region "Dialogs Section"
        /// <summary>
        /// Has the same signature as WriteMessageToLog, so that method can queue a call to itself
        /// on the UI thread.
        /// </summary>
        private delegate void WriteMessageToLog_Delegate(string text, Color clr);

        #region "Main Buttons Functions"
        /// <summary>
        /// used to clear the log 
        /// </summary>
        /// <remarks></remarks>
        public void ClearLogFile() {
            // Replaces all text, colors included, but follows the timestamp with one newline where
            // Load uses two.
            this.SetText("Start Time: " + DateTime.Now + "\n");
        }

        /// <summary>
        /// Save the contents of the log file
        /// </summary>
        /// <remarks></remarks>
        public void SaveLogFile() {
            // open a save_as dialog
            System.Windows.Forms.SaveFileDialog fid = new System.Windows.Forms.SaveFileDialog();
            fid.DefaultExt = "rtf";
            fid.AddExtension = true;
            fid.Filter = "Log files (*.rtf, *.txt)|*.rtf;*.txt|All files (*.*)|*.*";
            fid.Title = "Save Log File";
            // The suggested name is the form's Name; with AddExtension and DefaultExt set, a name
            // typed without an extension gets ".rtf" added.
            fid.FileName = this.Name;
            if(fid.ShowDialog() == DialogResult.OK) {
                // store the contents of the log in a hard file
                using (StreamWriter LogFile = new StreamWriter(fid.FileName)) {
                    // Text holds only the characters, so the per-message colors and the font are
                    // not written.
                    LogFile.Write(LogTB.Text);
                    LogFile.Close();
                }
            }
        }
        #endregion

        #region "Writing to Log Subs"

        /// <summary>
        /// writes string to log
        /// </summary>
        /// <param name="text">String to write to log.</param>
        public void WriteMessageToLog(string text, Color clr) {
            // Messages sent while logging is off are discarded, not queued for later.
            if(f_xLogOnOff) {
                if(this.InvokeRequired) {
                    WriteMessageToLog_Delegate d = new WriteMessageToLog_Delegate(WriteMessageToLog);
                    // BeginInvoke returns without waiting; the queued call re-enters this method
                    // on the UI thread, where InvokeRequired is false and the text is appended.
                    this.BeginInvoke(d, new object[] { text, clr });
                } else {
                    try {
                        // The caret goes to the end and the color is set before appending, so that
                        // the appended text takes it and a selection the user made keeps its own.
                        this.LogTB.Select(this.LogTB.TextLength, 0);
                        this.LogTB.SelectionColor = clr;
                        // Each message gets a trailing newline, so writing "A" then "B" shows them
                        // on two lines.
                        this.LogTB.AppendText(text + "\n");
                    } catch { }
                }
            }
        }

        /// <summary>
        /// Ignores the on/off flag and has no InvokeRequired check, unlike WriteMessageToLog, so it
        /// must be called on the UI thread.
        /// </summary>
        public void SetText(string p_strText) {
            this.LogTB.Clear();
            this.LogTB.AppendText(p_strText);
        }
        #endregion

        #region "Log Settings Menu Sub"
        /// <summary>
        /// Public and wired to the menu item; calling it directly has the same effect as choosing
        /// the item.
        /// </summary>
        public void MI_LOG_ON_Click(System.Object sender, System.EventArgs e) {
            m_xLogOnOff = true;
        }

        public void MI_LOG_OFF_Click(System.Object sender, System.EventArgs e) {
            m_xLogOnOff = false;
        }
        #endregion

        #region "Log Font Menu Sub"
        public void UpdateDefaultLogFont() {
            // Builds a new Font object on every call.
            this.LogTB.Font = new Font(LOG_FONT_NAME, LOG_FONT_SIZE);
        }

        /// <summary>
        /// Effects and color are hidden in the dialog because each message's color comes from
        /// WriteMessageToLog; on Cancel the current font is kept.
        /// </summary>
        private void MI_LOG_FONT_Click(System.Object sender, System.EventArgs e) {
            System.Windows.Forms.FontDialog dialog = new System.Windows.Forms.FontDialog();
            dialog.ShowApply = false;
            dialog.ShowEffects = false;
            dialog.ShowColor = false;

            DialogResult result = dialog.ShowDialog();

            if(result == DialogResult.OK) {
                this.LogTB.Font = dialog.Font;
            }
        }
        #endregion

        #endregion
    }
}
