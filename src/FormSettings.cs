/*
 * A settings dialog that reads script folders, the editor path, serial and socket device rows and
 * two auto-scan choices from the local-machine registry when it is built. It lets the user edit
 * them, saves them back to the registry on OK or Apply, and writes GlobalConfig.xml from the
 * current rows. Serial rows keep their line settings as a FormSerialInfo.ComPortSettings in the
 * item's Tag. Rows are stored in the registry as '*'-separated strings whose field positions are
 * the index constants below. SetSysComs must supply the system's port names before
 * GetEnabledConnections runs, because that method and UpdateComList iterate that array.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Xml;
using System.Text;
using System.Xml.XPath;
using EVTARIX.ZPortLib;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Summary description for FormSettings.
	/// </summary>
	public partial class FormSettings : System.Windows.Forms.Form
	{
		// types of information referenced within the Ctrl.CommandText
		private const int CONN_NAME_INDEX = 0;
		/// <summary>
		/// Indexes 0 to 2 are both positions in a list view row's SubItems (subitem 0 is the item's
		/// own text) and fields of a stored '*'-separated row.
		/// </summary>
		private const int ALIAS_NAME_INDEX = 1;
		private const int CONN_STATE_INDEX = 2;
		/// <summary>
		/// Indexes 3 to 7 exist only in stored serial rows, in the order SaveComs writes them: data
		/// bits, rate, parity, handshake, stop bits.
		/// </summary>
		private const int COM_DATABITS_INDEX = 3;
		private const int COM_RATE_INDEX = 4;
		private const int COM_PARITY_INDEX = 5;
		private const int COM_HANDSHAKE_INDEX = 6;
		private const int COM_STOPBITS_INDEX = 7;

        /// <summary>
        /// A relative path, so the XML file is created in the process's current working directory.
        /// </summary>
        private const string GLOBAL_XML_NAME = "GlobalConfig.xml";
        private System.Windows.Forms.Button btnSerialEdit;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox foldersLB;
        private System.Windows.Forms.GroupBox GroupBox1;
        private System.Windows.Forms.GroupBox GroupBox2;
        private System.Windows.Forms.Button BrowseBtn;
        private System.Windows.Forms.TextBox EditorTB;
        private System.Windows.Forms.Button OKBtn;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.TabPage ScriptsPage;
		private System.Windows.Forms.FontDialog FontDlg;
		private System.Windows.Forms.FolderBrowserDialog FolderBrowserDlg;
		private System.Windows.Forms.OpenFileDialog OpenFileDlg;
		private System.Windows.Forms.TabControl SettingsTab;
        private System.Windows.Forms.TabPage SerialDevs;
        private System.Windows.Forms.TabPage SocketDevs;
        private System.Windows.Forms.GroupBox GroupBoxSerialDevs;
        private System.Windows.Forms.GroupBox GroupBoxSocketDevs;
        private System.Windows.Forms.ListView listViewSocketDevs;
        private System.Windows.Forms.ListView listViewSerialDevs;
        private System.Windows.Forms.ColumnHeader comName;
        private System.Windows.Forms.ColumnHeader comAlias;
        private System.Windows.Forms.ColumnHeader comStatus;
        private System.Windows.Forms.ColumnHeader socketName;
        private System.Windows.Forms.ColumnHeader socketAlias;
        private System.Windows.Forms.GroupBox groupBoxComAutoScan;
        private System.Windows.Forms.CheckBox checkBoxComAutoScan;
        private System.Windows.Forms.GroupBox groupBoxSocketAutoScan;
        private System.Windows.Forms.CheckBox checkBoxSocketAutoScan;
        private System.Windows.Forms.Button btnScriptRemove;
        private System.Windows.Forms.Button btnScriptAdd;
        private System.Windows.Forms.Button btnSerialEnable;
        private System.Windows.Forms.Button btnSerialDisable;
        private System.Windows.Forms.Button btnSocketAdd;
        private System.Windows.Forms.Button btnSocketEdit;
        private System.Windows.Forms.Button btnSocketRemove;
        private System.Windows.Forms.Button ApplyBtn;
        /// <summary>
        /// Set only through SetSysComs; GetEnabledConnections and UpdateComList walk it, so it must
        /// be set before either runs.
        /// </summary>
        private string[] systemComPorts;

        /// <summary>
        /// Registry path segment under HKLM SOFTWARE\CalteZa; the Paths and Settings subkeys sit
        /// below it and Application.ProductName.
        /// </summary>
        string REG_FOLDER_NAME = "ZStack-Apps-1.2.0";

		public FormSettings()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Runs after InitializeComponent because it fills the controls that call creates; it
            // is called directly and not through the Load event.
            FormSettings_Load();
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
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private void InitializeComponent()
		{
            this.SettingsTab = new System.Windows.Forms.TabControl();
            this.ScriptsPage = new System.Windows.Forms.TabPage();
            this.GroupBox2 = new System.Windows.Forms.GroupBox();
            this.BrowseBtn = new System.Windows.Forms.Button();
            this.EditorTB = new System.Windows.Forms.TextBox();
            this.btnScriptRemove = new System.Windows.Forms.Button();
            this.btnScriptAdd = new System.Windows.Forms.Button();
            this.foldersLB = new System.Windows.Forms.ListBox();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.SerialDevs = new System.Windows.Forms.TabPage();
            this.groupBoxComAutoScan = new System.Windows.Forms.GroupBox();
            this.checkBoxComAutoScan = new System.Windows.Forms.CheckBox();
            this.GroupBoxSerialDevs = new System.Windows.Forms.GroupBox();
            this.btnSerialEdit = new System.Windows.Forms.Button();
            this.btnSerialDisable = new System.Windows.Forms.Button();
            this.btnSerialEnable = new System.Windows.Forms.Button();
            this.listViewSerialDevs = new System.Windows.Forms.ListView();
            this.comName = new System.Windows.Forms.ColumnHeader();
            this.comAlias = new System.Windows.Forms.ColumnHeader();
            this.comStatus = new System.Windows.Forms.ColumnHeader();
            this.SocketDevs = new System.Windows.Forms.TabPage();
            this.GroupBoxSocketDevs = new System.Windows.Forms.GroupBox();
            this.btnSocketRemove = new System.Windows.Forms.Button();
            this.btnSocketEdit = new System.Windows.Forms.Button();
            this.btnSocketAdd = new System.Windows.Forms.Button();
            this.listViewSocketDevs = new System.Windows.Forms.ListView();
            this.socketName = new System.Windows.Forms.ColumnHeader();
            this.socketAlias = new System.Windows.Forms.ColumnHeader();
            this.groupBoxSocketAutoScan = new System.Windows.Forms.GroupBox();
            this.checkBoxSocketAutoScan = new System.Windows.Forms.CheckBox();
            this.OKBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.FontDlg = new System.Windows.Forms.FontDialog();
            this.FolderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog();
            this.OpenFileDlg = new System.Windows.Forms.OpenFileDialog();
            this.ApplyBtn = new System.Windows.Forms.Button();
            this.SettingsTab.SuspendLayout();
            this.ScriptsPage.SuspendLayout();
            this.GroupBox2.SuspendLayout();
            this.SerialDevs.SuspendLayout();
            this.groupBoxComAutoScan.SuspendLayout();
            this.GroupBoxSerialDevs.SuspendLayout();
            this.SocketDevs.SuspendLayout();
            this.GroupBoxSocketDevs.SuspendLayout();
            this.groupBoxSocketAutoScan.SuspendLayout();
            this.SuspendLayout();
            // 
            // SettingsTab
            // 
            this.SettingsTab.Controls.Add(this.ScriptsPage);
            this.SettingsTab.Controls.Add(this.SerialDevs);
            this.SettingsTab.Controls.Add(this.SocketDevs);
            this.SettingsTab.Location = new System.Drawing.Point(14, 10);
            this.SettingsTab.Name = "SettingsTab";
            this.SettingsTab.SelectedIndex = 0;
            this.SettingsTab.Size = new System.Drawing.Size(412, 302);
            this.SettingsTab.TabIndex = 0;
            // 
            // ScriptsPage
            // 
            this.ScriptsPage.Controls.Add(this.GroupBox2);
            this.ScriptsPage.Controls.Add(this.btnScriptRemove);
            this.ScriptsPage.Controls.Add(this.btnScriptAdd);
            this.ScriptsPage.Controls.Add(this.foldersLB);
            this.ScriptsPage.Controls.Add(this.GroupBox1);
            this.ScriptsPage.Location = new System.Drawing.Point(4, 22);
            this.ScriptsPage.Name = "ScriptsPage";
            this.ScriptsPage.Size = new System.Drawing.Size(404, 276);
            this.ScriptsPage.TabIndex = 2;
            this.ScriptsPage.Text = "Scripts";
            this.ScriptsPage.ToolTipText = "Script Settings";
            // 
            // GroupBox2
            // 
            this.GroupBox2.Controls.Add(this.BrowseBtn);
            this.GroupBox2.Controls.Add(this.EditorTB);
            this.GroupBox2.Location = new System.Drawing.Point(14, 174);
            this.GroupBox2.Name = "GroupBox2";
            this.GroupBox2.Size = new System.Drawing.Size(376, 88);
            this.GroupBox2.TabIndex = 11;
            this.GroupBox2.TabStop = false;
            this.GroupBox2.Text = "Script Editor";
            // 
            // BrowseBtn
            // 
            this.BrowseBtn.Location = new System.Drawing.Point(293, 56);
            this.BrowseBtn.Name = "BrowseBtn";
            this.BrowseBtn.TabIndex = 1;
            this.BrowseBtn.Text = "Browse...";
            this.BrowseBtn.Click += new System.EventHandler(this.BrowseBtn_Click);
            // 
            // EditorTB
            // 
            this.EditorTB.Location = new System.Drawing.Point(8, 24);
            this.EditorTB.Name = "EditorTB";
            this.EditorTB.Size = new System.Drawing.Size(360, 20);
            this.EditorTB.TabIndex = 0;
            this.EditorTB.Text = "notepad.exe";
            // 
            // btnScriptRemove
            // 
            this.btnScriptRemove.Location = new System.Drawing.Point(116, 135);
            this.btnScriptRemove.Name = "btnScriptRemove";
            this.btnScriptRemove.TabIndex = 9;
            this.btnScriptRemove.Text = "&Remove";
            this.btnScriptRemove.Click += new System.EventHandler(this.btnScriptRemove_Click);
            // 
            // btnScriptAdd
            // 
            this.btnScriptAdd.Location = new System.Drawing.Point(22, 135);
            this.btnScriptAdd.Name = "btnScriptAdd";
            this.btnScriptAdd.TabIndex = 6;
            this.btnScriptAdd.Text = "&Add...";
            this.btnScriptAdd.Click += new System.EventHandler(this.btnScriptAdd_Click);
            // 
            // foldersLB
            // 
            this.foldersLB.HorizontalScrollbar = true;
            this.foldersLB.Location = new System.Drawing.Point(22, 30);
            this.foldersLB.Name = "foldersLB";
            this.foldersLB.Size = new System.Drawing.Size(360, 95);
            this.foldersLB.TabIndex = 5;
            // 
            // GroupBox1
            // 
            this.GroupBox1.Location = new System.Drawing.Point(16, 6);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(377, 158);
            this.GroupBox1.TabIndex = 10;
            this.GroupBox1.TabStop = false;
            this.GroupBox1.Text = "Add / Remove Script Folders";
            // 
            // SerialDevs
            // 
            this.SerialDevs.Controls.Add(this.groupBoxComAutoScan);
            this.SerialDevs.Controls.Add(this.GroupBoxSerialDevs);
            this.SerialDevs.Location = new System.Drawing.Point(4, 22);
            this.SerialDevs.Name = "SerialDevs";
            this.SerialDevs.Size = new System.Drawing.Size(404, 276);
            this.SerialDevs.TabIndex = 3;
            this.SerialDevs.Text = "Serial Devices";
            // 
            // groupBoxComAutoScan
            // 
            this.groupBoxComAutoScan.Controls.Add(this.checkBoxComAutoScan);
            this.groupBoxComAutoScan.Location = new System.Drawing.Point(16, 216);
            this.groupBoxComAutoScan.Name = "groupBoxComAutoScan";
            this.groupBoxComAutoScan.Size = new System.Drawing.Size(376, 56);
            this.groupBoxComAutoScan.TabIndex = 1;
            this.groupBoxComAutoScan.TabStop = false;
            this.groupBoxComAutoScan.Text = "Auto Scan";
            // 
            // checkBoxComAutoScan
            // 
            this.checkBoxComAutoScan.Checked = true;
            this.checkBoxComAutoScan.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxComAutoScan.Location = new System.Drawing.Point(24, 24);
            this.checkBoxComAutoScan.Name = "checkBoxComAutoScan";
            this.checkBoxComAutoScan.Size = new System.Drawing.Size(336, 16);
            this.checkBoxComAutoScan.TabIndex = 0;
            this.checkBoxComAutoScan.Text = "Scan all Enabled com ports (startup and manual scan)";
            // 
            // GroupBoxSerialDevs
            // 
            this.GroupBoxSerialDevs.Controls.Add(this.btnSerialEdit);
            this.GroupBoxSerialDevs.Controls.Add(this.btnSerialDisable);
            this.GroupBoxSerialDevs.Controls.Add(this.btnSerialEnable);
            this.GroupBoxSerialDevs.Controls.Add(this.listViewSerialDevs);
            this.GroupBoxSerialDevs.Location = new System.Drawing.Point(16, 8);
            this.GroupBoxSerialDevs.Name = "GroupBoxSerialDevs";
            this.GroupBoxSerialDevs.Size = new System.Drawing.Size(376, 200);
            this.GroupBoxSerialDevs.TabIndex = 0;
            this.GroupBoxSerialDevs.TabStop = false;
            this.GroupBoxSerialDevs.Text = "Modify Serial Devices";
            // 
            // btnSerialEdit
            // 
            this.btnSerialEdit.Location = new System.Drawing.Point(200, 168);
            this.btnSerialEdit.Name = "btnSerialEdit";
            this.btnSerialEdit.Size = new System.Drawing.Size(72, 24);
            this.btnSerialEdit.TabIndex = 3;
            this.btnSerialEdit.Text = "Edit";
            this.btnSerialEdit.Click += new System.EventHandler(this.btnSerialEdit_Click);
            // 
            // btnSerialDisable
            // 
            this.btnSerialDisable.Location = new System.Drawing.Point(104, 168);
            this.btnSerialDisable.Name = "btnSerialDisable";
            this.btnSerialDisable.Size = new System.Drawing.Size(72, 24);
            this.btnSerialDisable.TabIndex = 2;
            this.btnSerialDisable.Text = "Disable";
            this.btnSerialDisable.Click += new System.EventHandler(this.btnSerialDisable_Click);
            // 
            // btnSerialEnable
            // 
            this.btnSerialEnable.Location = new System.Drawing.Point(8, 168);
            this.btnSerialEnable.Name = "btnSerialEnable";
            this.btnSerialEnable.Size = new System.Drawing.Size(75, 24);
            this.btnSerialEnable.TabIndex = 1;
            this.btnSerialEnable.Text = "Enable";
            this.btnSerialEnable.Click += new System.EventHandler(this.btnSerialEnable_Click);
            // 
            // listViewSerialDevs
            // 
            this.listViewSerialDevs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.comName,
            this.comAlias,
            this.comStatus});
            this.listViewSerialDevs.FullRowSelect = true;
            this.listViewSerialDevs.Location = new System.Drawing.Point(8, 16);
            this.listViewSerialDevs.MultiSelect = false;
            this.listViewSerialDevs.Name = "listViewSerialDevs";
            this.listViewSerialDevs.Size = new System.Drawing.Size(360, 144);
            this.listViewSerialDevs.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewSerialDevs.TabIndex = 0;
            this.listViewSerialDevs.View = System.Windows.Forms.View.Details;
            this.listViewSerialDevs.DoubleClick += new System.EventHandler(this.listViewSerialDevs_DoubleClick);
            // 
            // comName
            // 
            this.comName.Text = "COM Port Name";
            this.comName.Width = 123;
            // 
            // comAlias
            // 
            this.comAlias.Text = "Device Alias";
            this.comAlias.Width = 171;
            // 
            // comStatus
            // 
            this.comStatus.Text = "Status";
            // 
            // SocketDevs
            // 
            this.SocketDevs.Controls.Add(this.GroupBoxSocketDevs);
            this.SocketDevs.Controls.Add(this.groupBoxSocketAutoScan);
            this.SocketDevs.Location = new System.Drawing.Point(4, 22);
            this.SocketDevs.Name = "SocketDevs";
            this.SocketDevs.Size = new System.Drawing.Size(404, 276);
            this.SocketDevs.TabIndex = 0;
            this.SocketDevs.Text = "Socket Devices";
            this.SocketDevs.ToolTipText = "Logs Settings";
            // 
            // GroupBoxSocketDevs
            // 
            this.GroupBoxSocketDevs.Controls.Add(this.btnSocketRemove);
            this.GroupBoxSocketDevs.Controls.Add(this.btnSocketEdit);
            this.GroupBoxSocketDevs.Controls.Add(this.btnSocketAdd);
            this.GroupBoxSocketDevs.Controls.Add(this.listViewSocketDevs);
            this.GroupBoxSocketDevs.Location = new System.Drawing.Point(16, 7);
            this.GroupBoxSocketDevs.Name = "GroupBoxSocketDevs";
            this.GroupBoxSocketDevs.Size = new System.Drawing.Size(375, 202);
            this.GroupBoxSocketDevs.TabIndex = 0;
            this.GroupBoxSocketDevs.TabStop = false;
            this.GroupBoxSocketDevs.Text = "Modify Socket Devices";
            // 
            // btnSocketRemove
            // 
            this.btnSocketRemove.Location = new System.Drawing.Point(105, 170);
            this.btnSocketRemove.Name = "btnSocketRemove";
            this.btnSocketRemove.TabIndex = 4;
            this.btnSocketRemove.Text = "Remove";
            this.btnSocketRemove.Click += new System.EventHandler(this.btnSocketRemove_Click);
            // 
            // btnSocketEdit
            // 
            this.btnSocketEdit.Location = new System.Drawing.Point(201, 169);
            this.btnSocketEdit.Name = "btnSocketEdit";
            this.btnSocketEdit.TabIndex = 3;
            this.btnSocketEdit.Text = "Edit";
            this.btnSocketEdit.Click += new System.EventHandler(this.btnSocketEdit_Click);
            // 
            // btnSocketAdd
            // 
            this.btnSocketAdd.Location = new System.Drawing.Point(8, 171);
            this.btnSocketAdd.Name = "btnSocketAdd";
            this.btnSocketAdd.TabIndex = 2;
            this.btnSocketAdd.Text = "Add";
            this.btnSocketAdd.Click += new System.EventHandler(this.btnSocketAdd_Click);
            // 
            // listViewSocketDevs
            // 
            this.listViewSocketDevs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.socketName,
            this.socketAlias});
            this.listViewSocketDevs.FullRowSelect = true;
            this.listViewSocketDevs.Location = new System.Drawing.Point(7, 17);
            this.listViewSocketDevs.MultiSelect = false;
            this.listViewSocketDevs.Name = "listViewSocketDevs";
            this.listViewSocketDevs.Size = new System.Drawing.Size(360, 144);
            this.listViewSocketDevs.TabIndex = 0;
            this.listViewSocketDevs.View = System.Windows.Forms.View.Details;
            this.listViewSocketDevs.DoubleClick += new System.EventHandler(this.listViewSocketDevs_DoubleClick);
            // 
            // socketName
            // 
            this.socketName.Text = "Socket Name";
            this.socketName.Width = 193;
            // 
            // socketAlias
            // 
            this.socketAlias.Text = "Device Alias";
            this.socketAlias.Width = 162;
            // 
            // groupBoxSocketAutoScan
            // 
            this.groupBoxSocketAutoScan.Controls.Add(this.checkBoxSocketAutoScan);
            this.groupBoxSocketAutoScan.Location = new System.Drawing.Point(16, 216);
            this.groupBoxSocketAutoScan.Name = "groupBoxSocketAutoScan";
            this.groupBoxSocketAutoScan.Size = new System.Drawing.Size(376, 56);
            this.groupBoxSocketAutoScan.TabIndex = 1;
            this.groupBoxSocketAutoScan.TabStop = false;
            this.groupBoxSocketAutoScan.Text = "Auto Scan";
            // 
            // checkBoxSocketAutoScan
            // 
            this.checkBoxSocketAutoScan.Checked = true;
            this.checkBoxSocketAutoScan.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSocketAutoScan.Location = new System.Drawing.Point(24, 22);
            this.checkBoxSocketAutoScan.Name = "checkBoxSocketAutoScan";
            this.checkBoxSocketAutoScan.Size = new System.Drawing.Size(331, 20);
            this.checkBoxSocketAutoScan.TabIndex = 0;
            this.checkBoxSocketAutoScan.Text = "Scan all socket connections (startup and manual scan)";
            // 
            // OKBtn
            // 
            this.OKBtn.Location = new System.Drawing.Point(176, 320);
            this.OKBtn.Name = "OKBtn";
            this.OKBtn.TabIndex = 10;
            this.OKBtn.Text = "OK";
            this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Location = new System.Drawing.Point(264, 320);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.TabIndex = 9;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // ApplyBtn
            // 
            this.ApplyBtn.Location = new System.Drawing.Point(352, 320);
            this.ApplyBtn.Name = "ApplyBtn";
            this.ApplyBtn.TabIndex = 11;
            this.ApplyBtn.Text = "Apply";
            this.ApplyBtn.Click += new System.EventHandler(this.ApplyBtn_Click);
            // 
            // FormSettings
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(440, 349);
            this.Controls.Add(this.ApplyBtn);
            this.Controls.Add(this.OKBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.SettingsTab);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSettings";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "   Settings";
            this.TopMost = true;
            this.SettingsTab.ResumeLayout(false);
            this.ScriptsPage.ResumeLayout(false);
            this.GroupBox2.ResumeLayout(false);
            this.SerialDevs.ResumeLayout(false);
            this.groupBoxComAutoScan.ResumeLayout(false);
            this.GroupBoxSerialDevs.ResumeLayout(false);
            this.SocketDevs.ResumeLayout(false);
            this.GroupBoxSocketDevs.ResumeLayout(false);
            this.groupBoxSocketAutoScan.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Returns the text box contents as they stand, which may not yet be saved to the registry.
        /// </summary>
        public string EditorPath
        {
            get { return EditorTB.Text; }
        }

        public string[] ScriptPaths
        {
            get
            {
                // A new array is built on each call, in list box order, so callers get a snapshot.
                string[] scripts = new string[foldersLB.Items.Count];
                for (int index = 0; index < foldersLB.Items.Count; index++)
                {
                    scripts[index] = foldersLB.Items[index].ToString();
                }
                return scripts;
            }
        }

        /// <summary>
        /// The buffer is an upper bound: each system port adds at most one entry and each socket
        /// row one. With 3 system ports, 2 serial rows and 1 socket row, its size is 6 and at most
        /// 4 slots fill; the unused tail is trimmed at the end.
        /// </summary>
        public PortSettings[] GetEnabledConnections()
        {
            int enabledConns = 0;
            PortSettings[] allConnections = new PortSettings[ systemComPorts.Length + listViewSerialDevs.Items.Count +
                                                              listViewSocketDevs.Items.Count ];
            bool isEnabledSerial;
            ListViewItem lvItem;

            // check com port connections
            foreach (string sysCom in systemComPorts)
            {
                // A system port that has no row yet counts as enabled.
                isEnabledSerial = true;
                // Matches on the port name in subitem 0 with a case-sensitive comparison.
                lvItem = FindItem(listViewSerialDevs, sysCom);
                if (lvItem != null)
                {
                    // if item was disabled then dont enable
                    if (!lvItem.SubItems[CONN_STATE_INDEX].Text.Equals("Enabled"))
                        isEnabledSerial = false;
                }
                else
                {
                    // lvItem is null item & system com port was not present
                    lvItem = new ListViewItem(sysCom, 0);
                    // A newly seen port gets its own name as alias, status Enabled and default
                    // line settings. It is added even when auto-scan is off, so the list grows to
                    // cover every system port.
                    lvItem.SubItems.Add(sysCom);
                    lvItem.SubItems.Add("Enabled");
                    lvItem.Tag = new FormSerialInfo.ComPortSettings();
                    listViewSerialDevs.Items.Add(lvItem);
                }

                // With auto-scan off, no serial port is returned, but rows are still added above
                // and pruned by UpdateComList below.
                if (checkBoxComAutoScan.Checked)
                {
                    if (isEnabledSerial)
                    {
                        // The row's Tag supplies data bits, rate, parity, handshake and stop bits
                        // for the PortSettings.
                        allConnections[enabledConns++] =
                            this.MakeSettingsObj(sysCom, true,
                            (lvItem.Tag as FormSerialInfo.ComPortSettings));
                    }
                }
            }

            // check if any com port lv items should be removed
            UpdateComList();
            
            // check socket connections
            if (checkBoxSocketAutoScan.Checked)
            {
                // Every socket row is returned, because socket rows carry no enabled state; only
                // the name in subitem 0 is used.
                foreach (ListViewItem lvItemSck in this.listViewSocketDevs.Items)
                {
                    allConnections[enabledConns++] =
                        this.MakeSettingsObj(lvItemSck.SubItems[CONN_NAME_INDEX].Text, false, null);
                }
            }

            // copy all connections
            PortSettings[] enabledConnections = new PortSettings[enabledConns];
            // Copies only the filled slots. For example, with enabledConns at 4 in a buffer of 6,
            // the result has 4 entries and no trailing nulls.
            for (int index = 0; index < enabledConns; index++)
                enabledConnections[index] = allConnections[index];

            return enabledConnections;
        }

        /// <summary>
        /// Anything other than "5" to "8", including null, falls back to 8 data bits.
        /// </summary>
        private PortSettings.DataBitsValue StringToDataBits(string sDataBits)
        {
            switch (sDataBits)
            {
                case "5":
                    return PortSettings.DataBitsValue.DATABITS_5;
                case "6":
                    return PortSettings.DataBitsValue.DATABITS_6;
                case "7":
                    return PortSettings.DataBitsValue.DATABITS_7;
                case "8":
                    return PortSettings.DataBitsValue.DATABITS_8;
                default:
                    return PortSettings.DataBitsValue.DATABITS_8;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "even" or any unknown text yields no parity.
        /// </summary>
        private PortSettings.ParityValue StringToParity(string sParity)
        {
            switch (sParity)
            {
                case "Even":
                    return PortSettings.ParityValue.PARITY_EVEN;
                case "Mark":
                    return PortSettings.ParityValue.PARITY_MARK;
                case "None":
                    return PortSettings.ParityValue.PARITY_NONE;
                case "Odd":
                    return PortSettings.ParityValue.PARITY_ODD;
                case "Space":
                    return PortSettings.ParityValue.PARITY_SPACE;
                default:
                    return PortSettings.ParityValue.PARITY_NONE;
            }
        }

        /// <summary>
        /// Only "1" and "2" are recognised; any other text, such as "1.5", yields one stop bit.
        /// </summary>
        private PortSettings.StopBitsValue StringToStopBits(string sStopBits)
        {
            switch (sStopBits)
            {
                case "1":
                    return PortSettings.StopBitsValue.STOPBITS_1;
                case "2":
                    return PortSettings.StopBitsValue.STOPBITS_2;
                default:
                    return PortSettings.StopBitsValue.STOPBITS_1;
            }
        }

        /// <summary>
        /// For serial ports, builds a full PortSettings from the row's text settings. Rate text
        /// that is not numeric makes Convert.ToInt32 throw, and the exception leaves
        /// GetEnabledConnections. For sockets, only the name is used and cps is ignored.
        /// </summary>
        private PortSettings MakeSettingsObj(string sysCom, bool isSerial, FormSerialInfo.ComPortSettings cps)
        {
            if (isSerial)
            {
                bool dsr = false;
                bool rts = false;

                // The two checks are exact string matches, so at most one flag is set; any other
                // handshake text leaves both false.
                if (cps.handshake.Equals("RTS/CTS"))
                    rts = true;
                if (cps.handshake.Equals("DSR/DTR"))
                    dsr = true;

                return new PortSettings(sysCom, true,
                                        this.StringToDataBits(cps.dataBits),
                                        this.StringToParity(cps.parity),
                                        Convert.ToInt32(cps.rate),
                                        this.StringToStopBits(cps.stopBits),
                                        dsr, rts);
            }
            else
                return new PortSettings(sysCom, false);
        }

        /// <summary>
        /// Serial rows are searched first, so a name present in both lists returns the serial
        /// alias; null means neither list has it.
        /// </summary>
        public string GetAliasName(string connName)
        {
            ListViewItem lvItem = FindItem(listViewSerialDevs, connName);
            if (lvItem == null)
            {
                lvItem = FindItem(listViewSocketDevs, connName);
            }

            if (lvItem != null)
                return lvItem.SubItems[ALIAS_NAME_INDEX].Text;
            else
                return null;
        }

        public void SetSysComs(string[] sysComs)
        {
            // Keeps the array reference as given; the array is not copied.
            this.systemComPorts = sysComs;
        }

        /// <summary>
        /// Linear search that returns the first row whose subitem 0 equals itemName exactly
        /// (ordinal, case-sensitive), or null.
        /// </summary>
        private ListViewItem FindItem(ListView itemList, string itemName)
        {
            foreach (ListViewItem item in itemList.Items)
            {
                if (itemName.Equals(item.SubItems[CONN_NAME_INDEX].Text))
                {
                    return item;
                }
            }
            return null;
        }

        private void UpdateComList()
        {
            bool isPresent;
            // A copy is walked, since removing from the live collection skips the next row.
            foreach (ListViewItem lvItem in new System.Collections.ArrayList(listViewSerialDevs.Items))
            {
                // Each row is checked against every system port name, so the cost is rows times
                // ports.
                isPresent = false;
                foreach (string sysCom in systemComPorts)
                {
                    if (sysCom.Equals(lvItem.SubItems[CONN_NAME_INDEX].Text))
                    {
                        isPresent = true;
                        break;
                    }
                }

                // Dropping the row discards its alias, status and line settings; if the port shows
                // up again, GetEnabledConnections recreates it with defaults.
                if (!isPresent)
                    listViewSerialDevs.Items.Remove(lvItem);
            }
        }

        private void btnScriptAdd_Click(object sender, System.EventArgs e)
        {
            // Set before each showing, since the same dialog instance is reused.
            FolderBrowserDlg.Description = "Add Script Folder";
            DialogResult dlgRes = FolderBrowserDlg.ShowDialog();

            if (dlgRes == DialogResult.OK)
            {
                // Add the folder to the list unless it is already there.
                AddScriptPaths(FolderBrowserDlg.SelectedPath);
            }
        }

        private void btnScriptRemove_Click(object sender, System.EventArgs e)
        {
            // Changes only the list; the registry is written on OK or Apply.
            foldersLB.Items.Remove(foldersLB.SelectedItem);
        }

        /// <summary>
        /// Lets the user pick the editor executable; the text box keeps its value when the dialog
        /// is cancelled.
        /// </summary>
        private void BrowseBtn_Click(object sender, System.EventArgs e)
        {
            OpenFileDlg.Title = "Edit Script";
            OpenFileDlg.Filter = "Exe files (*.exe)|*.exe|All files (*.*)|*.*";
            // FilterIndex is 1-based, so the "Exe files" filter is preselected.
            OpenFileDlg.FilterIndex = 1 ;
            // Restores the working directory after the dialog closes, which keeps
            // GlobalConfig.xml's relative path pointing where it did.
            OpenFileDlg.RestoreDirectory = true ;

            DialogResult dlgRes = OpenFileDlg.ShowDialog();

            if (dlgRes == DialogResult.OK)
            {
                // File selected so save it
                this.EditorTB.Text = OpenFileDlg.FileName;
            }
        }

        /// <summary>
        /// SaveSettings sets DialogResult to OK, which closes the modal dialog after this handler
        /// returns. The XML file is rewritten even when the registry save fails, because
        /// SaveSettings catches that failure.
        /// </summary>
        private void OKBtn_Click(object sender, System.EventArgs e)
        {
            // save user changes
            this.SaveSettings(OKBtn);

            // save user changes to global config
            this.WriteGlobalXML();
        }

        private void CancelBtn_Click(object sender, System.EventArgs e)
        {
            // Closes the dialog without writing anything; edits made so far stay only in the
            // controls.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Adds a folder unless an identical string is already listed. The comparison is
        /// case-sensitive, so "C:\Tests" and "c:\tests" both get added.
        /// </summary>
        private void AddScriptPaths(string strPath)
        {
            int itemCount = foldersLB.Items.Count;

            if (itemCount != 0)
            {
                for (int iCount = 0; iCount < itemCount; iCount++)
                {
                    if (foldersLB.Items[iCount].ToString() == strPath)
                        return;
                    else
                        continue;
                }

                foldersLB.Items.Add(strPath);
            }
            else
            {
                foldersLB.Items.Add(strPath);
            }
        }

        /// <summary>
        /// Loads script folders and the editor from the Paths key, which is opened writable. If the
        /// key is missing, it is created with an empty TestScripts value and the editor is set to
        /// notepad.exe.
        /// </summary>
        private void GetScript()
        {
            RegistryKey appregKey;

            appregKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalteZa\" + 
                        REG_FOLDER_NAME + @"\" + Application.ProductName + @"\Paths", true);

            if (appregKey == null)
            {
                appregKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalteZa\" + 
                            REG_FOLDER_NAME + @"\" + Application.ProductName + @"\Paths");
                appregKey.SetValue("TestScripts", new string[] {});
                this.EditorTB.Text = "notepad.exe";
            }
            else
            {
                object myObj = appregKey.GetValue("TestScripts");
                // When the key exists but TestScripts does not, an empty list is written and
                // Editor is not read, so the text box keeps the designer default.
                if (myObj == null)
                    appregKey.SetValue("TestScripts", new string[] {});
                else
                {
                    // The value must be a multi-string; any other registry type makes this cast
                    // throw.
                    string[] temp = (string[])appregKey.GetValue("TestScripts");

                    if (temp != null)
                    {
                        for (int i = 0; i < temp.Length; i++)
                            foldersLB.Items.Add(temp[i]);
                    }

                    // A missing Editor value falls back to notepad.exe.
                    if (appregKey.GetValue("Editor") == null)
                        EditorTB.Text = "notepad.exe";
                    else
                        EditorTB.Text = Convert.ToString(appregKey.GetValue("Editor"));
                }
            }

            // Reached on every path, since the key is either opened or created above.
            appregKey.Close();
        }

        private void SaveScript()
        {
            int iCount;
            // Snapshot of the folders in display order, written as one multi-string value that
            // GetScript casts back to string[].
            string[] temp = new string[foldersLB.Items.Count];
            
            for (iCount = 0; iCount < foldersLB.Items.Count; iCount++)
            {
                temp[iCount] = foldersLB.Items[iCount].ToString();
            }

            RegistryKey appregKey;
            appregKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalteZa\" + 
                        REG_FOLDER_NAME + @"\" + Application.ProductName + @"\Paths", true);

            // Creates the key when it is absent; any exception, such as lacking write access to
            // HKLM, propagates to SaveSettings.
            if (appregKey == null)
            {
                appregKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalteZa\" + 
                            REG_FOLDER_NAME + @"\" + Application.ProductName + @"\Paths");
            }

            // Both values are overwritten on every save.
            appregKey.SetValue("Editor", this.EditorTB.Text);
            appregKey.SetValue("TestScripts", temp);
            appregKey.Close();
        }

        private void SaveComs()
        {
            // One '*'-separated string per row in the field order GetComs reads: name, alias,
            // status, then the five ComPortSettings fields.
            string[] temp = new string[listViewSerialDevs.Items.Count];
            for (int i = 0; i < listViewSerialDevs.Items.Count; i++)
            {
                ListViewItem lvi = listViewSerialDevs.Items[i];
                // Each row must hold a ComPortSettings in its Tag. Otherwise the cast throws, and
                // SaveSettings catches and reports the failure.
                FormSerialInfo.ComPortSettings cps = (FormSerialInfo.ComPortSettings)lvi.Tag;
                // No field may contain '*', because GetComs splits on it without escaping, and an
                // extra field would shift the later ones.
                temp[i] = string.Join("*", new string[] { lvi.SubItems[CONN_NAME_INDEX].Text,
                                                          lvi.SubItems[ALIAS_NAME_INDEX].Text,
                                                          lvi.SubItems[CONN_STATE_INDEX].Text,
                                                          cps.dataBits, cps.rate, cps.parity,
                                                          cps.handshake, cps.stopBits });
            }
            // Stores the serial rows and the auto-scan choice under the Settings key.
            SaveList("ComAutoScan", checkBoxComAutoScan, "ComsInfo", temp);
        }

        private void SaveSockets()
        {
            string[] temp = new string[listViewSocketDevs.Items.Count];
            for (int i = 0; i < listViewSocketDevs.Items.Count; i++)
            {
                // Only the name and alias are stored; the third subitem that btnSocketAdd adds is
                // not saved.
                temp[i] = listViewSocketDevs.Items[i].SubItems[CONN_NAME_INDEX].Text + "*" +
                          listViewSocketDevs.Items[i].SubItems[ALIAS_NAME_INDEX].Text;
            }
            SaveList("SocketAutoScan", checkBoxSocketAutoScan, "SocketsInfo", temp);
        }

        /// <summary>
        /// Writes a list and its auto scan choice to the key that GetComs and GetSockets read,
        /// creating it when missing.
        /// </summary>
        private void SaveList(string autoScanName, CheckBox autoScan, string listName, string[] list)
        {
            // CreateSubKey opens the key writable if it exists and creates it otherwise, so no
            // separate null check is needed.
            RegistryKey appregKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CalteZa\" +
                        REG_FOLDER_NAME + @"\" + Application.ProductName + @"\Settings");
            // The bool is stored as the text "True" or "False", which Convert.ToBoolean parses
            // back when loading.
            appregKey.SetValue(autoScanName, autoScan.Checked.ToString());
            appregKey.SetValue(listName, list);
            appregKey.Close();
        }

        /// <summary>
        /// Order matters: the controls are filled from the registry first, so WriteGlobalXML writes
        /// the loaded rows. systemComPorts is not set yet, so no new ports appear in the file at
        /// this stage.
        /// </summary>
        private void FormSettings_Load()
        {
            this.GetScript();
            this.GetComs();
            this.GetSockets();
            this.WriteGlobalXML();
        }

        /// <summary>
        /// Returns false only when the Settings key is missing; FormSettings_Load ignores the
        /// result.
        /// </summary>
        private bool GetComs()
        {
            RegistryKey appregKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalteZa\" + REG_FOLDER_NAME + @"\" + Application.ProductName + @"\Settings");

            if (appregKey != null)
            {
                // A missing value leaves the designer default, which is checked.
                if (appregKey.GetValue("ComAutoScan") != null)
                    checkBoxComAutoScan.Checked = Convert.ToBoolean(appregKey.GetValue("ComAutoScan"));

                string[] temp = (string[]) appregKey.GetValue("ComsInfo");
                if (temp != null)
                {
                    for (int i = 0; i < temp.Length; i++)
                    {
                        // A stored row needs at least 8 fields, or the indexing below throws,
                        // uncaught. For example, "COM3*Modem*Enabled*8*115200*None*None*1" gives
                        // name COM3, alias Modem, status Enabled, 8 data bits, rate 115200, no
                        // parity, handshake None and 1 stop bit.
                        string[] portInfo = temp[i].Split(new char[] {'*'});
                        // The constructor fills subitem 0, so the two Adds land at
                        // ALIAS_NAME_INDEX and CONN_STATE_INDEX.
                        ListViewItem lvi = new ListViewItem(portInfo[CONN_NAME_INDEX]);

                        lvi.SubItems.Add(portInfo[ALIAS_NAME_INDEX]);
                        lvi.SubItems.Add(portInfo[CONN_STATE_INDEX]);
                        lvi.Tag = new FormSerialInfo.ComPortSettings(   portInfo[COM_DATABITS_INDEX], portInfo[COM_RATE_INDEX],
                                                                        portInfo[COM_PARITY_INDEX],
                                                                        portInfo[COM_HANDSHAKE_INDEX],
                                                                        portInfo[COM_STOPBITS_INDEX]     );
                        this.listViewSerialDevs.Items.Add(lvi);
                    }
                }
                appregKey.Close();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same pattern as GetComs, but each stored row needs only two fields: name and alias.
        /// </summary>
        private bool GetSockets()
        {
            RegistryKey appregKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalteZa\" + REG_FOLDER_NAME + @"\" + Application.ProductName + @"\Settings");

            if (appregKey != null)
            {
                if (appregKey.GetValue("SocketAutoScan") != null)
                    checkBoxSocketAutoScan.Checked = Convert.ToBoolean(appregKey.GetValue("SocketAutoScan"));

                string[] temp = (string[]) appregKey.GetValue("SocketsInfo");
                if (temp != null)
                {
                    for (int i = 0; i < temp.Length; i++)
                    {
                        // A row with no '*' yields one field, and reading the alias then throws.
                        string[] portInfo = temp[i].Split(new char[] {'*'});
                        ListViewItem lvi = new ListViewItem(portInfo[CONN_NAME_INDEX]);

                        lvi.SubItems.Add(portInfo[ALIAS_NAME_INDEX]);
                        this.listViewSocketDevs.Items.Add(lvi);
                    }
                }
                appregKey.Close();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Only a control named "OKBtn" sets DialogResult, so Apply leaves the dialog open.
        /// DialogResult is set before saving, so the dialog closes even if saving fails.
        /// </summary>
        private void SaveSettings(Control btn)
        {
            if (btn.Name == "OKBtn")
                this.DialogResult = DialogResult.OK;

            // The saves run in order; an exception in SaveScript skips the serial and socket
            // saves. Every exception is caught and reported with the same permissions message.
            try
            {
                this.SaveScript();
                this.SaveComs();
                this.SaveSockets();
            }
            catch
            {
                MessageBox.Show("Unable to save settings to registry.  You must have administrative priviledges");
            }
        }

        /// <summary>
        /// Saves to the registry only; GlobalConfig.xml is not rewritten until OK.
        /// </summary>
        private void ApplyBtn_Click(object sender, System.EventArgs e)
        {
            this.SaveSettings(ApplyBtn);
        }

        private void btnSocketAdd_Click(object sender, System.EventArgs e)
        {
            FormSocketInfo frmSocketInfo = new FormSocketInfo();
            frmSocketInfo.Text = "Add Socket";

            // The row is added only on OK; the third subitem "No" is display text that
            // SaveSettings does not store.
            if (frmSocketInfo.ShowDialog() == DialogResult.OK)
            {
                ListViewItem lvItem = new ListViewItem(frmSocketInfo.SocketName, 0);
                lvItem.SubItems.Add(frmSocketInfo.Alias);
                lvItem.SubItems.Add("No");
                this.listViewSocketDevs.Items.Add(lvItem);
            }
            // Modal dialogs are not disposed when they close, so this releases it explicitly,
            // whatever the result.
            frmSocketInfo.Dispose();
        }

        private void btnSocketEdit_Click(object sender, System.EventArgs e)
        {
            // MultiSelect is off, so SelectedItems holds at most one row.
            if (this.listViewSocketDevs.SelectedItems.Count > 0)
            {
                FormSocketInfo frmSocketInfo = new FormSocketInfo();
                frmSocketInfo.Text = "Edit Socket";
                frmSocketInfo.SocketName = this.listViewSocketDevs.SelectedItems[0].SubItems[CONN_NAME_INDEX].Text;
                frmSocketInfo.Alias = this.listViewSocketDevs.SelectedItems[0].SubItems[ALIAS_NAME_INDEX].Text;

                // The row is changed only when the user confirms.
                if (frmSocketInfo.ShowDialog() == DialogResult.OK)
                {
                    this.listViewSocketDevs.SelectedItems[0].SubItems[CONN_NAME_INDEX].Text = frmSocketInfo.SocketName;
                    this.listViewSocketDevs.SelectedItems[0].SubItems[ALIAS_NAME_INDEX].Text = frmSocketInfo.Alias;
                }
                frmSocketInfo.Dispose();
            }
        }

        private void btnSocketRemove_Click(object sender, System.EventArgs e)
        {
            // Does nothing without a selection; the removal is saved on OK or Apply.
            if (this.listViewSocketDevs.SelectedItems.Count > 0)
            {
                this.listViewSocketDevs.Items.Remove(
                    this.listViewSocketDevs.SelectedItems[0]);
            }
        }

        private void btnSerialEnable_Click(object sender, System.EventArgs e)
        {
            // Only a row whose status reads exactly "Disabled" changes; GetEnabledConnections
            // treats any text other than "Enabled" as disabled.
            if (     this.listViewSerialDevs.SelectedItems.Count > 0
                  && this.listViewSerialDevs.SelectedItems[0].SubItems[CONN_STATE_INDEX].Text.Equals("Disabled") )
            {
                this.listViewSerialDevs.SelectedItems[0].SubItems[CONN_STATE_INDEX].Text = "Enabled";
            }
        }

        private void btnSerialDisable_Click(object sender, System.EventArgs e)
        {
            // Only a row whose status reads exactly "Enabled" changes.
            if (     this.listViewSerialDevs.SelectedItems.Count > 0
                  && this.listViewSerialDevs.SelectedItems[0].SubItems[CONN_STATE_INDEX].Text.Equals("Enabled") )
            {
                this.listViewSerialDevs.SelectedItems[0].SubItems[CONN_STATE_INDEX].Text = "Disabled";
            }
        }

        private void btnSerialEdit_Click(object sender, System.EventArgs e)
        {
            if (this.listViewSerialDevs.SelectedItems.Count > 0)
            {
                // The port name is passed in but never written back; only the alias and line
                // settings can change.
                FormSerialInfo frmSerialInfo = new FormSerialInfo();

                frmSerialInfo.SetDefaultValues(
                    this.listViewSerialDevs.SelectedItems[0].Text,
                    this.listViewSerialDevs.SelectedItems[0].SubItems[ALIAS_NAME_INDEX].Text,
                    (this.listViewSerialDevs.SelectedItems[0].Tag as FormSerialInfo.ComPortSettings));

                // On OK, the alias and Tag are replaced from the dialog, and SaveComs later casts
                // that Tag to ComPortSettings.
                if (frmSerialInfo.ShowDialog() == DialogResult.OK)
                {
                    this.listViewSerialDevs.SelectedItems[0].SubItems[ALIAS_NAME_INDEX].Text = frmSerialInfo.GetAliasName();
                    this.listViewSerialDevs.SelectedItems[0].Tag = frmSerialInfo.GetSettings();
                }
                frmSerialInfo.Dispose();
            }
        }

		/// <summary>
		/// Rebuilds the file from scratch on each call. The writer creates an empty
		/// GlobalConfigurations document, which is then reloaded so that Channel, Timeout and a
		/// DeviceList can be added with the DOM. Each Device holds an ID (the alias), a Connection
		/// (the name) and a DeviceType.
		/// </summary>
		private void WriteGlobalXML()
		{
			//
			// create global configuration file from user preferences		// always creates... and overwrites the global.xml file	...
			//
			XmlTextWriter tw = new XmlTextWriter(FormSettings.GLOBAL_XML_NAME, System.Text.Encoding.UTF8);
			// Close ends the still-open root element, leaving a well-formed document that Load can
			// parse.
			tw.Formatting = System.Xml.Formatting.Indented;
			tw.WriteProcessingInstruction("xml","version='1.0' encoding='UTF-8'");
			tw.WriteStartElement("GlobalConfigurations");
			tw.Close();

			// reopen the created document
			//
			XmlDocument doc = new XmlDocument();
			doc.Load(FormSettings.GLOBAL_XML_NAME);
			XmlNode root		= doc.DocumentElement;
			XmlElement channelElement	= doc.CreateElement("Channel");	
			// Channel and Timeout are fixed at 0 and 10; no control sets them.
			channelElement.InnerText = "0";

			XmlElement timeoutElement	= doc.CreateElement("Timeout");	
			timeoutElement.InnerText = "10";

			//
			// give global config the channel and timeout
			//
            root.AppendChild(channelElement);
            root.AppendChild(timeoutElement);
	
			// create the device list element
			XmlElement deviceListElement	= doc.CreateElement("DeviceList");	

			//
			// Add com devs
			//
            if (this.checkBoxComAutoScan.Checked)
            {
                // Every serial row is written, whatever its Enabled or Disabled status.
                for (int iCount = 0; iCount < this.listViewSerialDevs.Items.Count; iCount++)
                {
                    // add device under global device list
                    //
                    XmlElement deviceElement = doc.CreateElement("Device");

                    // create child elements
                    XmlElement IDElement			= doc.CreateElement("ID");
                    XmlElement ConnectionElement	= doc.CreateElement("Connection");
                    XmlElement DeviceTypeElement	= doc.CreateElement("DeviceType");

                    // write child elements information
                    //
                    IDElement.InnerText			= this.listViewSerialDevs.Items[iCount].SubItems[ALIAS_NAME_INDEX].Text;
                    ConnectionElement.InnerText	= this.listViewSerialDevs.Items[iCount].SubItems[CONN_NAME_INDEX].Text;
                    DeviceTypeElement.InnerText	= "NONE";

                    // append the child elements to the parent element
                    deviceElement.AppendChild(IDElement);
                    deviceElement.AppendChild(ConnectionElement);
                    deviceElement.AppendChild(DeviceTypeElement);

                    // append deviceElement to the deviceListElement
                    deviceListElement.AppendChild(deviceElement);
                }
            }

			//
			// give global config the autoscan socket if it should
			//
            if (this.checkBoxSocketAutoScan.Checked)
            {
                // Every socket row is written when socket auto-scan is on.
                for (int iCount = 0; iCount < this.listViewSocketDevs.Items.Count; iCount++)
                {
                    // add device under global device list
                    //
                    XmlElement deviceElement = doc.CreateElement("Device");

                    // create child elements
                    XmlElement IDElement			= doc.CreateElement("ID");
                    XmlElement ConnectionElement	= doc.CreateElement("Connection");
                    XmlElement DeviceTypeElement	= doc.CreateElement("DeviceType");

                    // write child elements information
                    //
                    IDElement.InnerText			= this.listViewSocketDevs.Items[iCount].SubItems[ALIAS_NAME_INDEX].Text;
                    // The socket name becomes Connection, matching the layout of the serial
                    // entries.
                    ConnectionElement.InnerText	= this.listViewSocketDevs.Items[iCount].SubItems[CONN_NAME_INDEX].Text;
                    DeviceTypeElement.InnerText	= "NONE";

                    // append the child elements to the parent element
                    deviceElement.AppendChild(IDElement);
                    deviceElement.AppendChild(ConnectionElement);
                    deviceElement.AppendChild(DeviceTypeElement);

                    // append deviceElement to the deviceListElement
                    deviceListElement.AppendChild(deviceElement);
                }
            }

			// append the newly created device list to Global Config ilst
            root.AppendChild(deviceListElement);

			// save the new nodes to the file
			doc.Save(FormSettings.GLOBAL_XML_NAME);
		}


        /// <summary>
        /// A double-click on a row acts as the Edit button, including its no-selection check.
        /// </summary>
        private void listViewSerialDevs_DoubleClick(object sender, System.EventArgs e)
        {
            this.btnSerialEdit_Click(sender, e);
        }

        /// <summary>
        /// Same delegation for socket rows.
        /// </summary>
        private void listViewSocketDevs_DoubleClick(object sender, System.EventArgs e)
        {
            this.btnSocketEdit_Click(sender, e);
        }
	}
}
