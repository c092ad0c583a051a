/*
 * Windows Forms dialog that shows a ZigBee device's device-specific and network-specific
 * parameters, reads them from and writes them to the device chosen in the combo box, and loads or
 * saves them as XML. Each XML KeyInfo entry becomes a KeyInfo object that is held in a
 * ListDictionary keyed by ID and also set as the Tag of its list-view row. Because of this,
 * editing, validation and writes all act on the same objects. Reads and writes go through the
 * OnSendMessageHandler event, and the message family (ZPI1 or ZPI2) is chosen from the selected
 * device's SPI format version. SetDevList has to run before any load, read or write, because those
 * steps look up the selected device in the version list it stores.
 */
using System;
using System.Drawing;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Xml;
using EVTARIX.ZPortLib;
using System.Resources;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Summary description for FormDeviceConfig.
	/// </summary>
	public class FormDeviceConfig : System.Windows.Forms.Form
	{
		#region KEY STRUCTURE
		/// <summary>
		/// Master key lists loaded by "Load Parameters". These are relative names, so File.Exists
		/// and XmlDocument.Load resolve them against the process's current directory.
		/// </summary>
		const string KEY_LIST_DEV_FILE_NAME = "EVTARIX.MasterKeyListDev.xml";
		const string KEY_LIST_NWK_FILE_NAME = "EVTARIX.MasterKeyListNwk.xml";
		/// <summary>
		/// Element name for one parameter entry, used both when reading a key list and when writing
		/// one out.
		/// </summary>
		const string KEY_LIST_ENTRY_NAME	= "KeyInfo";
		/// <summary>
		/// Root element name that sends a loaded file to the device tab. Any other root goes to the
		/// network tab.
		/// </summary>
		const string DEV_SPECIFIC			= "DeviceSpecific";
		/// <summary>
		/// Shown in place of a value when a parameter could not be read or converted. Such a row is
		/// also marked inactive.
		/// </summary>
		const string DEFAULT_NA_STRING = "N/A";

		private System.Windows.Forms.ComboBox comboBoxDevices;
		private System.Windows.Forms.Button btnOpenCfgFile;
		private System.Windows.Forms.TabControl tabCtlConfig;
		private System.Windows.Forms.TabPage tabPageDeviceCfg;
		private System.Windows.Forms.TabPage tabPageNetworkCfg;
		private EVTARIX.ZTool.ListViewEx listViewDevCfg;
		private EVTARIX.ZTool.ListViewEx listViewNwkCfg;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnDone;
		private System.Windows.Forms.Button btnSaveCfgFile;
		/// <summary>
		/// KeyInfo sets from the last load, replaced as a whole by UpdateCfgList and null until
		/// then. WriteToDevice only reads them after ValidateInput has rejected an empty list view.
		/// </summary>
		ListDictionary keyInfoListDev = null;
		ListDictionary keyInfoListNwk = null;
		private System.Windows.Forms.ColumnHeader chCfgDevFieldInfo;
		private System.Windows.Forms.ColumnHeader chCfgDevValue;
		private System.Windows.Forms.ColumnHeader chCfgNwkFieldInfo;
		private System.Windows.Forms.Button btnWriteDevCfg;
		private System.Windows.Forms.Button btnWriteNwkCfg;
		private System.Windows.Forms.Button btnReload;
		private System.Windows.Forms.ColumnHeader chCfgNwkValue;
		private System.Windows.Forms.Label labelDevice;
		private System.Windows.Forms.GroupBox groupBoxDevice;
		private System.Windows.Forms.GroupBox groupBoxParameters;
		private System.Windows.Forms.Label labelParameter;
		private System.Windows.Forms.ContextMenu contextMenuDev;
	
		/// <summary>
		/// One parameter: its ID, display name, element count (Length), data-type name and a byte
		/// buffer sized from the type and count.
		/// </summary>
		class KeyInfo
		{
			byte bId;
			byte bLength;					// from the xml file
			byte bNumOfBytes;
			string sName;
			string sDataType;
			byte[] baVal;
			/// <summary>
			/// Inactive rows are skipped by ValidateInput and WriteToDevice.
			/// </summary>
			bool isActive;				// if false, don't bother writing to device.  If true, will write to device
			
			public KeyInfo(byte id, string name, byte len, string dataType)
			{
				bId = id;
				bLength = len;				
				sName = name;
				sDataType = dataType;
				bNumOfBytes = GetNumOfBytes();
				// The buffer's length is the byte count sent by writes and written to saved files.
				baVal = new byte[bNumOfBytes];
				isActive = true;
			}
			/// <summary>
			/// Multiplies Length by the element size of the type name, compared case-insensitively.
			/// For example, UINT32 with Length 2 gives 8 bytes and BYTE[] with Length 16 gives 16.
			/// Unknown type names give 0 and an empty buffer.
			/// </summary>
			private byte GetNumOfBytes()
			{
				byte bytes = 0;

				switch (sDataType.ToUpper())
				{
					case "BYTE":
					case "BYTE[]":
						bytes = bLength;
						break;

					case "INT16":
					case "UINT16":
						bytes = (byte)(bLength * 2);
						break;

					case "UINT32":
						bytes = (byte)(bLength * 4);
						break;

					case "UINT64":
						bytes = (byte)(bLength * 8);
						break;
					default:
						break;
				}
				return bytes;
			}
			public byte ID
			{
				get { return bId; }
			}
			public byte NumOfBytes
			{
				get { return bNumOfBytes; }
			}
			public byte Length
			{
				get { return bLength; }
			}
			public byte[] ValueInBytes
			{
				get { return baVal; }
				set { baVal = value; }
			}
			public string Name
			{
				get { return sName; }
			}
			public string DataType
			{
				get { return sDataType; }
			}
			public bool IsActive
			{
				get { return isActive; }
				set { isActive = value; }
			}
		}
		#endregion

		/// <summary>
		/// Name and SPI format of each known device, stored by SetDevList and searched by
		/// GetSPIVer.
		/// </summary>
		private FormMain.DeviceVersionInfo[] devVerInfo;
		
		public event SendMessageEventHandler OnSendMessageHandler;
		/// <summary>
		/// Receives the target device name and a request object, and returns the reply object. A
		/// null reply is treated as "no response".
		/// </summary>
		public delegate object SendMessageEventHandler(string devName, object msg);

		#region CONSTRUCTOR AND METHODS
		public FormDeviceConfig()
		{
            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();

			// Each list view gets its own Read/Write menu, which replaces the designer-assigned
			// contextMenuDev.
			listViewDevCfg.ContextMenu = MakeMenu();
			listViewNwkCfg.ContextMenu = MakeMenu();
		}

		/// <summary>
		/// Refills the combo box from devList and selects the entry whose name equals activeConn.
		/// If no name matches, nothing is selected; if several match, the last one stays selected.
		/// </summary>
		public void SetDevList(FormMain.DeviceVersionInfo[] devList, string activeConn)
		{
			devVerInfo = devList;

			comboBoxDevices.Items.Clear();
			foreach (FormMain.DeviceVersionInfo devVer in devList)
			{
				comboBoxDevices.Items.Add(devVer.DeviceName);
				if (devVer.DeviceName == activeConn)
				{
					comboBoxDevices.SelectedItem = devVer.DeviceName;
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormDeviceConfig));
			this.comboBoxDevices = new System.Windows.Forms.ComboBox();
			this.listViewDevCfg = new ListViewEx();
			this.chCfgDevFieldInfo = new System.Windows.Forms.ColumnHeader();
			this.chCfgDevValue = new System.Windows.Forms.ColumnHeader();
			this.contextMenuDev = new System.Windows.Forms.ContextMenu();
			this.btnOpenCfgFile = new System.Windows.Forms.Button();
			this.btnDone = new System.Windows.Forms.Button();
			this.btnSaveCfgFile = new System.Windows.Forms.Button();
			this.tabCtlConfig = new System.Windows.Forms.TabControl();
			this.tabPageDeviceCfg = new System.Windows.Forms.TabPage();
			this.btnWriteDevCfg = new System.Windows.Forms.Button();
			this.tabPageNetworkCfg = new System.Windows.Forms.TabPage();
			this.listViewNwkCfg = new ListViewEx();
			this.chCfgNwkFieldInfo = new System.Windows.Forms.ColumnHeader();
			this.chCfgNwkValue = new System.Windows.Forms.ColumnHeader();
			this.btnWriteNwkCfg = new System.Windows.Forms.Button();
			this.btnReload = new System.Windows.Forms.Button();
			this.labelDevice = new System.Windows.Forms.Label();
			this.groupBoxDevice = new System.Windows.Forms.GroupBox();
			this.groupBoxParameters = new System.Windows.Forms.GroupBox();
			this.labelParameter = new System.Windows.Forms.Label();
			this.tabCtlConfig.SuspendLayout();
			this.tabPageDeviceCfg.SuspendLayout();
			this.tabPageNetworkCfg.SuspendLayout();
			this.groupBoxDevice.SuspendLayout();
			this.groupBoxParameters.SuspendLayout();
			this.SuspendLayout();
			// 
			// comboBoxDevices
			// 
			this.comboBoxDevices.Location = new System.Drawing.Point(96, 56);
			this.comboBoxDevices.Name = "comboBoxDevices";
			this.comboBoxDevices.Size = new System.Drawing.Size(121, 21);
			this.comboBoxDevices.TabIndex = 0;
			// 
			// listViewDevCfg
			// 
			this.listViewDevCfg.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.chCfgDevFieldInfo,
																							 this.chCfgDevValue});
			this.listViewDevCfg.ContextMenu = this.contextMenuDev;
			this.listViewDevCfg.FullRowSelect = true;
			this.listViewDevCfg.HideSelection = false;
			this.listViewDevCfg.Location = new System.Drawing.Point(0, 0);
			this.listViewDevCfg.MultiSelect = false;
			this.listViewDevCfg.Name = "listViewDevCfg";
			this.listViewDevCfg.Size = new System.Drawing.Size(456, 296);
			this.listViewDevCfg.TabIndex = 2;
			this.listViewDevCfg.View = System.Windows.Forms.View.Details;
			// 
			// chCfgDevFieldInfo
			// 
			this.chCfgDevFieldInfo.Text = "Field Info";
			this.chCfgDevFieldInfo.Width = 326;
			// 
			// chCfgDevValue
			// 
			this.chCfgDevValue.Text = "Value";
			this.chCfgDevValue.Width = 126;
			// 
			// btnOpenCfgFile
			// 
			this.btnOpenCfgFile.Location = new System.Drawing.Point(80, 528);
			this.btnOpenCfgFile.Name = "btnOpenCfgFile";
			this.btnOpenCfgFile.TabIndex = 3;
			this.btnOpenCfgFile.Text = "Open File";
			this.btnOpenCfgFile.Click += new System.EventHandler(this.btnOpenCfgFile_Click);
			// 
			// btnDone
			// 
			this.btnDone.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnDone.Location = new System.Drawing.Point(344, 528);
			this.btnDone.Name = "btnDone";
			this.btnDone.TabIndex = 5;
			this.btnDone.Text = "Done";
			// 
			// btnSaveCfgFile
			// 
			this.btnSaveCfgFile.Location = new System.Drawing.Point(200, 528);
			this.btnSaveCfgFile.Name = "btnSaveCfgFile";
			this.btnSaveCfgFile.Size = new System.Drawing.Size(96, 23);
			this.btnSaveCfgFile.TabIndex = 4;
			this.btnSaveCfgFile.Text = "Save To File";
			this.btnSaveCfgFile.Click += new System.EventHandler(this.btnSaveCfgFile_Click);
			// 
			// tabCtlConfig
			// 
			this.tabCtlConfig.Controls.Add(this.tabPageDeviceCfg);
			this.tabCtlConfig.Controls.Add(this.tabPageNetworkCfg);
			this.tabCtlConfig.Location = new System.Drawing.Point(8, 48);
			this.tabCtlConfig.Name = "tabCtlConfig";
			this.tabCtlConfig.SelectedIndex = 0;
			this.tabCtlConfig.Size = new System.Drawing.Size(472, 360);
			this.tabCtlConfig.TabIndex = 6;
			// 
			// tabPageDeviceCfg
			// 
			this.tabPageDeviceCfg.Controls.AddRange(new System.Windows.Forms.Control[] {
																						   this.listViewDevCfg,
																						   this.btnWriteDevCfg});
			this.tabPageDeviceCfg.Location = new System.Drawing.Point(4, 22);
			this.tabPageDeviceCfg.Name = "tabPageDeviceCfg";
			this.tabPageDeviceCfg.Size = new System.Drawing.Size(464, 334);
			this.tabPageDeviceCfg.TabIndex = 0;
			this.tabPageDeviceCfg.Text = "Device Specific";
			this.tabPageDeviceCfg.ToolTipText = "Device specific parameters";
			// 
			// btnWriteDevCfg
			// 
			this.btnWriteDevCfg.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnWriteDevCfg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnWriteDevCfg.Location = new System.Drawing.Point(72, 304);
			this.btnWriteDevCfg.Name = "btnWriteDevCfg";
			this.btnWriteDevCfg.Size = new System.Drawing.Size(320, 24);
			this.btnWriteDevCfg.TabIndex = 3;
			this.btnWriteDevCfg.Text = "Write all device specific parameters to selected device";
			this.btnWriteDevCfg.Click += new System.EventHandler(this.btnWriteDevCfg_Click);
			// 
			// tabPageNetworkCfg
			// 
			this.tabPageNetworkCfg.Controls.AddRange(new System.Windows.Forms.Control[] {
																							this.listViewNwkCfg,
																							this.btnWriteNwkCfg});
			this.tabPageNetworkCfg.Location = new System.Drawing.Point(4, 22);
			this.tabPageNetworkCfg.Name = "tabPageNetworkCfg";
			this.tabPageNetworkCfg.Size = new System.Drawing.Size(464, 334);
			this.tabPageNetworkCfg.TabIndex = 1;
			this.tabPageNetworkCfg.Text = "Network Specific";
			this.tabPageNetworkCfg.ToolTipText = "Network specific parameters";
			// 
			// listViewNwkCfg
			// 
			this.listViewNwkCfg.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.chCfgNwkFieldInfo,
																							 this.chCfgNwkValue});
			this.listViewNwkCfg.ContextMenu = this.contextMenuDev;
			this.listViewNwkCfg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.listViewNwkCfg.FullRowSelect = true;
			this.listViewNwkCfg.HideSelection = false;
			this.listViewNwkCfg.Location = new System.Drawing.Point(0, 0);
			this.listViewNwkCfg.MultiSelect = false;
			this.listViewNwkCfg.Name = "listViewNwkCfg";
			this.listViewNwkCfg.Size = new System.Drawing.Size(456, 296);
			this.listViewNwkCfg.TabIndex = 3;
			this.listViewNwkCfg.View = System.Windows.Forms.View.Details;
			// 
			// chCfgNwkFieldInfo
			// 
			this.chCfgNwkFieldInfo.Text = "Field Info";
			this.chCfgNwkFieldInfo.Width = 326;
			// 
			// chCfgNwkValue
			// 
			this.chCfgNwkValue.Text = "Value";
			this.chCfgNwkValue.Width = 126;
			// 
			// btnWriteNwkCfg
			// 
			this.btnWriteNwkCfg.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnWriteNwkCfg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnWriteNwkCfg.Location = new System.Drawing.Point(72, 304);
			this.btnWriteNwkCfg.Name = "btnWriteNwkCfg";
			this.btnWriteNwkCfg.Size = new System.Drawing.Size(320, 24);
			this.btnWriteNwkCfg.TabIndex = 4;
			this.btnWriteNwkCfg.Text = "Write all network specific parameters to selected device";
			this.btnWriteNwkCfg.Click += new System.EventHandler(this.btnWriteNwkCfg_Click);
			// 
			// btnReload
			// 
			this.btnReload.Location = new System.Drawing.Point(240, 56);
			this.btnReload.Name = "btnReload";
			this.btnReload.Size = new System.Drawing.Size(152, 23);
			this.btnReload.TabIndex = 7;
			this.btnReload.Text = "Load Parameters";
			this.btnReload.Click += new System.EventHandler(this.btnReload_Click);
			// 
			// labelDevice
			// 
			this.labelDevice.Location = new System.Drawing.Point(16, 16);
			this.labelDevice.Name = "labelDevice";
			this.labelDevice.Size = new System.Drawing.Size(464, 32);
			this.labelDevice.TabIndex = 8;
			this.labelDevice.Text = "Choose the ZigBee device in the list below.  Click \"Load Parameters\" if you want" +
				" to read the parameters from the selected device.";
			// 
			// groupBoxDevice
			// 
			this.groupBoxDevice.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.labelDevice,
																						 this.comboBoxDevices,
																						 this.btnReload});
			this.groupBoxDevice.Location = new System.Drawing.Point(8, 8);
			this.groupBoxDevice.Name = "groupBoxDevice";
			this.groupBoxDevice.Size = new System.Drawing.Size(488, 88);
			this.groupBoxDevice.TabIndex = 9;
			this.groupBoxDevice.TabStop = false;
			this.groupBoxDevice.Text = "Select the device";
			// 
			// groupBoxParameters
			// 
			this.groupBoxParameters.Controls.AddRange(new System.Windows.Forms.Control[] {
																							 this.labelParameter,
																							 this.tabCtlConfig});
			this.groupBoxParameters.Location = new System.Drawing.Point(8, 104);
			this.groupBoxParameters.Name = "groupBoxParameters";
			this.groupBoxParameters.Size = new System.Drawing.Size(488, 416);
			this.groupBoxParameters.TabIndex = 10;
			this.groupBoxParameters.TabStop = false;
			this.groupBoxParameters.Text = "Parameters";
			// 
			// labelParameter
			// 
			this.labelParameter.Location = new System.Drawing.Point(16, 16);
			this.labelParameter.Name = "labelParameter";
			this.labelParameter.Size = new System.Drawing.Size(464, 32);
			this.labelParameter.TabIndex = 7;
			this.labelParameter.Text = "The following Device and Network parameters are available for the selected device" +
				".  Click on the Value field of a parameter to change it.  Right click on a param" +
				"eter for more options.";
			// 
			// FormDeviceConfig
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(506, 560);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBoxParameters,
																		  this.groupBoxDevice,
																		  this.btnOpenCfgFile,
																		  this.btnDone,
																		  this.btnSaveCfgFile});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormDeviceConfig";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "   Configuration";
			this.TopMost = true;
			this.tabCtlConfig.ResumeLayout(false);
			this.tabPageDeviceCfg.ResumeLayout(false);
			this.tabPageNetworkCfg.ResumeLayout(false);
			this.groupBoxDevice.ResumeLayout(false);
			this.groupBoxParameters.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void buttonDone_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// Returns the SPI format of the device named in the combo box. It falls back to SPIFormat1
		/// when no stored entry has that name.
		/// </summary>
		private EVTARIX.ZPortLib.ZPort.SpiFormatVersion GetSPIVer()
		{
			string devName = comboBoxDevices.SelectedItem.ToString();

			foreach (FormMain.DeviceVersionInfo devVer in devVerInfo)
			{
				if (devVer.DeviceName == devName)
				{
					return devVer.SPIFormatVersion;
				}
			}

			return EVTARIX.ZPortLib.ZPort.SpiFormatVersion.SPIFormat1;
		}
		/// <summary>
		/// ZPI1 read: sends SYS_GET_NV for ki's ID, copies the returned bytes into ki and redraws
		/// its row. It returns true only if the reply is SUCCESS and the row update succeeds, so a
		/// null reply or a failed status leaves ki and the list unchanged.
		/// </summary>
		private bool ReadSingleParam1(KeyInfo ki, ListViewEx lvRead)
		{
			string devName = comboBoxDevices.SelectedItem.ToString();

			EVTARIX.ZPI1.SYS_GET_NV param = new EVTARIX.ZPI1.SYS_GET_NV(ki.ID);

			EVTARIX.ZPI1.SYS_GET_NV_RESPONSE resp;
			resp = (EVTARIX.ZPI1.SYS_GET_NV_RESPONSE)OnSendMessageHandler(devName, param);

			if (resp != null)
			{
				if (resp.Status == EVTARIX.ZPI1.SYS_GET_NV_RESPONSE.CMD_STATUS.SUCCESS)
				{
					ki.ValueInBytes = resp.Value;
					
					if (UpdateKeyList(lvRead, ki, true))	// put it in the list
					{
						return true;
					}
				} 
			}
			return false;
		}
		/// <summary>
		/// ZPI2 counterpart of ReadSingleParam1: reads the item from offset 0 with SYS_OSAL_NV_READ
		/// and follows the same success rules.
		/// </summary>
		private bool ReadSingleParam2(KeyInfo ki, ListViewEx lvRead)
		{
			string devName = comboBoxDevices.SelectedItem.ToString();

			EVTARIX.ZPI2.SYS_OSAL_NV_READ param = new EVTARIX.ZPI2.SYS_OSAL_NV_READ((ushort) ki.ID, 0);

			EVTARIX.ZPI2.SYS_OSAL_NV_READ_SRSP resp;
			resp = (EVTARIX.ZPI2.SYS_OSAL_NV_READ_SRSP)OnSendMessageHandler(devName, param);

			if (resp != null)
			{
                if (resp.Status == EVTARIX.ZPI2.SYS_OSAL_NV_READ_SRSP.CMD_STATUS.SUCCESS)
				{
					ki.ValueInBytes = resp.Value;
					
					if (UpdateKeyList(lvRead, ki, true))	// put it in the list
					{
						return true;
					}
				} 
			}
			return false;
		}
		/// <summary>
		/// ZPI1 write: sends ki's whole buffer, with NumOfBytes as its length, under ki's ID.
		/// Failures are only reported in a message box; nothing is returned to the caller.
		/// </summary>
		private void WriteSingleParam1(KeyInfo ki)
		{
			string devName = comboBoxDevices.SelectedItem.ToString();

			EVTARIX.ZPI1.SYS_SET_NV writeParam = new EVTARIX.ZPI1.SYS_SET_NV();				
			writeParam.Attribute = ki.ID;
			writeParam.Length = ki.NumOfBytes;
			writeParam.Value = ki.ValueInBytes;

			EVTARIX.ZPI1.SYS_SET_NV_RESPONSE resp;
			resp = (EVTARIX.ZPI1.SYS_SET_NV_RESPONSE)OnSendMessageHandler(devName, writeParam);

			if (resp != null)
			{
				if (resp.Status != EVTARIX.ZPI1.SYS_SET_NV_RESPONSE.CMD_STATUS.SUCCESS)
				{
					MessageBox.Show("Error writing parameter: " + ki.Name + ". Status is nonzero, " + resp.Status + ".");
				}
			}
			else
			{
				MessageBox.Show("Error writing parameter: " + ki.Name + ". No response.");
			}
		}
		private void WriteSingleParam2(KeyInfo ki)
		{
			string devName = comboBoxDevices.SelectedItem.ToString();

			// ZPI2 write of the whole item from offset 0. Status and null handling match
			// WriteSingleParam1.
			EVTARIX.ZPI2.SYS_OSAL_NV_WRITE writeParam = new EVTARIX.ZPI2.SYS_OSAL_NV_WRITE();
            writeParam.Id = ki.ID;
            writeParam.Len = ki.NumOfBytes;
			writeParam.Offset = 0;				
			writeParam.Value = ki.ValueInBytes;

			EVTARIX.ZPI2.SYS_OSAL_NV_WRITE_SRSP resp;
            resp = (EVTARIX.ZPI2.SYS_OSAL_NV_WRITE_SRSP)OnSendMessageHandler(devName, writeParam);

			if (resp != null)
			{
                if (resp.Status != EVTARIX.ZPI2.SYS_OSAL_NV_WRITE_SRSP.CMD_STATUS.SUCCESS)
				{
					MessageBox.Show("Error writing parameter: " + ki.Name + ". Status is nonzero, " + resp.Status + ".");
				}
			}
			else
			{
				MessageBox.Show("Error writing parameter: " + ki.Name + ". No response.");
			}
		}

		/// <summary>
		/// Rebuilds the cells of one list. With getValFromDev true, each key is read from the
		/// device. Otherwise the bytes already in each KeyInfo (from a file) are shown. Rows that
		/// succeed get an editor in column 1: a combo cell for BYTE[], an editable cell otherwise.
		/// Rows that fail show N/A and become inactive. iLvKeyNo counts rows in dictionary order,
		/// which matches row order because UpdateCfgList clears the list before calling here, so
		/// every row is appended.
		/// </summary>
		private void UpdateDisplay(ListDictionary ldKeys, ListViewEx lvConfig, bool getValFromDev)
		{
			try
			{
				// Removes editor cells left over from a previous load before new ones are attached
				// by row index.
				lvConfig.ClearCells();
				if (OnSendMessageHandler != null)
				{
					int iLvKeyNo = 0;

					EVTARIX.ZPortLib.ZPort.SpiFormatVersion spiVer = GetSPIVer();

					bool rc;
					foreach (KeyInfo ki in ldKeys.Values)
					{
						rc = false;
						if (getValFromDev)			// initially want to get value from the device
						{
							if (spiVer == ZPort.SpiFormatVersion.SPIFormat1)
							{
								rc = ReadSingleParam1(ki, lvConfig);
							}
							else
							{
								rc = ReadSingleParam2(ki, lvConfig);
							}
						}
						else
						{
							if (UpdateKeyList(lvConfig, ki, true))	
							{
								rc = true;
							}
						}
						if (rc)
						{
							if (ki.DataType.ToUpper() == "BYTE[]")
							{
								lvConfig.AddComboBoxCell(iLvKeyNo, 1, ki.ValueInBytes);
							}
							else
							{
								lvConfig.AddEditableCell(iLvKeyNo, 1);
							}
						}
						else
						{
							UpdateKeyList(lvConfig, ki, false);	// put it in the list
						}
						iLvKeyNo++;
					}
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Error loading parameters.  " + exc.Message);
			}
		}
		/// <summary>
		/// Parses every active row's text back into its KeyInfo first. Only if every row is valid
		/// does it send each active key, one message per key, in dictionary order.
		/// </summary>
		private void WriteToDevice(ListDictionary ldKeys, ListView lvConfig)
		{
			if (ValidateInput(lvConfig))
			{
				EVTARIX.ZPortLib.ZPort.SpiFormatVersion spiVer = GetSPIVer();

				if (OnSendMessageHandler != null)
				{
					foreach (KeyInfo ki in ldKeys.Values)
					{
						if (ki.IsActive)
						{
							if (spiVer == ZPort.SpiFormatVersion.SPIFormat1)
							{
								WriteSingleParam1(ki);
							}
							else
							{
								WriteSingleParam2(ki);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Make sure all inputs are valid by doing data type conversions on the inputs.
		/// </summary>
		/// <param name="lvConfig"></param>
		/// <returns></returns>
		private bool ValidateInput(ListView lvConfig)
		{
			// Error messages from all failing rows are gathered so the user sees every bad value
			// at once.
			string errMsg = "";

			if (lvConfig.Items.Count == 0)
			{
				MessageBox.Show("Parameter list is empty.  Try loading the parameters first.");
				return false;
			}

			foreach (ListViewItem lvi in lvConfig.Items)
			{
				try
				{
					// Tag is the KeyInfo shared with the key dictionary, so a successful parse
					// directly changes the bytes that WriteToDevice will send.
					if (((KeyInfo)lvi.Tag).IsActive)		// don't validate if the parameter isn't active
					{
						StringToData(lvi);
					}
				}
				catch (Exception exc)
				{
					errMsg = errMsg + exc.Message;
				}
			}
			if (errMsg.Length > 0)
			{
				MessageBox.Show(errMsg, "Error validating inputs");
				return false;
			}
			return true;
		}
		/// <summary>
		/// Once the value has been read from the device, update it in the key list.
		/// </summary>
		/// <param name="lv">the list view that will be updated</param>
		/// <param name="ki">the key info structure that will be inserted into the list</param>
		/// <param name="isValid">a boolean that is true when the ki has a valid value</param>
		private bool UpdateKeyList(ListViewEx lv, KeyInfo ki, bool isValid)
		{
			string cfgFieldInfo;
			ListViewItem lvItem;
			bool updated;

			try
			{
				cfgFieldInfo = ki.Name + " (0x" + ki.ID.ToString("X2") + ", " + ki.DataType;
				// Length 1 is left out of the label.
				if (ki.Length > 1)
				{
					cfgFieldInfo += ", Length " + ki.Length;
				}
				cfgFieldInfo += ")";
				lvItem = new ListViewItem(cfgFieldInfo);

				if (isValid)						// if the item was received from the device
				{
					lvItem.SubItems.Add(DataToString(ki));
				}
				else
				{
					// Marks the key so that validation and bulk writes skip it.
					ki.IsActive = false;
					lvItem.SubItems.Add(DEFAULT_NA_STRING);
				}

				lvItem.Tag = ki;
	
				updated = false;
				foreach (ListViewItem item in lv.Items)
				{
					if (item.SubItems[0].Text.Equals(lvItem.Text))
					{
						updated = true;
						lv.Items[item.Index] = lvItem;
						break;
					}
				}
				if (!updated)
				{
					lv.Items.Add(lvItem);
				}
			}
			catch (Exception exc)
			{
				MessageBox.Show("Data type for " + ki.Name + " does not match.  " + exc.Message);
				return (false);
			}
			return (true);
		}
		/// <summary>
		/// Given the key data, how do we display the data onscreen?
		/// </summary>
		/// <param name="ki"></param>
		/// <returns></returns>
		private string DataToString(KeyInfo ki)
		{
			switch (ki.DataType.ToUpper())	// see which datatype to convert to:
			{
				case "BYTE":
					return "0x" + ki.ValueInBytes[0].ToString("X2");
				case "INT16":
					return "0x" + BitConverter.ToInt16(ki.ValueInBytes, 0).ToString("X4");				
				case "UINT16":
					return "0x" + BitConverter.ToUInt16(ki.ValueInBytes, 0).ToString("X4");
				case "UINT32":
					return "0x" + BitConverter.ToUInt32(ki.ValueInBytes, 0).ToString("X8");
				case "UINT64":
					return "0x" + BitConverter.ToUInt64(ki.ValueInBytes, 0).ToString("X16");
				case "BYTE[]":
					return ZPort.GetDisplayText(ki.ValueInBytes); 				
				default:
					break;
			}
			return null;
		}
		/// <summary>
		/// the inverse of DataToString()
		/// </summary>
		/// <param name="lviKey"></param>
		public static void StringToData(ListViewItem lviKey)
		{
			KeyInfo ki = (KeyInfo)lviKey.Tag;
			try
			{
				string valStr;

				if (ki.DataType.ToUpper() != "BYTE[]")
				{
					// Every "0x" is removed, and the rest is read as hex: "0x1A" becomes "1A",
					// which is 26.
					valStr = lviKey.SubItems[1].Text.Replace("0x", "");
				}
				else
				{
					valStr = lviKey.SubItems[1].Text;	// ASCII is different
				}
				switch (ki.DataType.ToUpper())			// setup the conversion
				{
					case "BYTE":
						// Only the first byte of the buffer is set, even when Length is greater
						// than 1.
						ki.ValueInBytes[0] = Convert.ToByte(valStr, 16);	// string is in hex
						break;
					case "INT16":
						// Base-16 parsing reads two's-complement text, so "FFFF" becomes -1. As for
						// BYTE, only the first element's bytes change and the array keeps its length.
						BitConverter.GetBytes(Convert.ToInt16(valStr, 16)).CopyTo(ki.ValueInBytes, 0);
						break;
					case "UINT16":
						BitConverter.GetBytes(Convert.ToUInt16(valStr, 16)).CopyTo(ki.ValueInBytes, 0);
						break;		
					case "UINT32":
						BitConverter.GetBytes(Convert.ToUInt32(valStr, 16)).CopyTo(ki.ValueInBytes, 0);
						break;
					case "UINT64":
						// GetBytes writes in host byte order, which is the inverse of
						// DataToString's formatting.
						BitConverter.GetBytes(Convert.ToUInt64(valStr, 16)).CopyTo(ki.ValueInBytes, 0);
						break;
					case "BYTE[]":
						// The text is cut or zero-padded to NumOfBytes, the length the write sends.
						byte[] text = System.Text.Encoding.ASCII.GetBytes(valStr);
						Array.Resize(ref text, ki.NumOfBytes);
						ki.ValueInBytes = text;
						break;
					default:
						break;
				}
			}
			catch (Exception exc)
			{
				throw new Exception("Parmeter name: " + ki.Name + ". " + exc.Message);
			}
		}
		/// <summary>
		/// Based on the user selected file, read the info from it and put it in the display.
		/// </summary>
		/// <param name="cfgFile"></param>
		private void UpdateCfgList(string cfgFile)
		{
			bool hasNoVal = true;

			ListDictionary lDict = new ListDictionary();
			if (!File.Exists(cfgFile))
			{
				return;
			}
			XmlDocument xmlCfgDoc = new XmlDocument();
			// With no resolver, the document cannot load external DTDs or entities.
			xmlCfgDoc.XmlResolver = null;
			xmlCfgDoc.Load(cfgFile);		// the cfgFile needs to be properly formatted

			XmlNodeList keyInfoNodesList = xmlCfgDoc.DocumentElement.GetElementsByTagName(KEY_LIST_ENTRY_NAME);

			foreach (XmlNode keyInfoNode in keyInfoNodesList)
			{
				// ID may be decimal or 0x-hex. Length must be decimal.
				KeyInfo key = new KeyInfo(ConvertToByte(keyInfoNode.SelectSingleNode("ID").InnerText), 
										keyInfoNode.SelectSingleNode("Name").InnerText.Trim(),
										Convert.ToByte(keyInfoNode.SelectSingleNode("Length").InnerText),
										keyInfoNode.SelectSingleNode("DataType").InnerText);
				if (keyInfoNode.SelectSingleNode("Value") != null)
				{
					hasNoVal = false;
					
					XmlNodeList xnlVal = keyInfoNode.SelectNodes("Value");

					// Value elements are decimal bytes, one per buffer position, in order.
					for (int i = 0; i < xnlVal.Count; i++)
					{
						key.ValueInBytes[i] = Convert.ToByte(xnlVal[i].InnerText);
					}
				}

				// Keyed by ID, so a repeated ID in one file makes the whole load throw before
				// either list is touched.
				lDict.Add(key.ID, key);	// the add function will throw an error if there are duplicates
			}

			if (xmlCfgDoc.DocumentElement.Name.Equals(DEV_SPECIFIC))	// extra insurance that this is the correct file
			{
				keyInfoListDev = lDict;

				listViewDevCfg.Items.Clear();
				UpdateDisplay(keyInfoListDev, listViewDevCfg, hasNoVal);
			}
			else
			{
				keyInfoListNwk = lDict;

				listViewNwkCfg.Items.Clear();
				UpdateDisplay(keyInfoListNwk, listViewNwkCfg, hasNoVal);
			}
		}
		/// <summary>
		/// Accepts "0x"-prefixed hex in either letter case, or plain decimal. For example, "0x1F"
		/// and "31" both give 31.
		/// </summary>
		private byte ConvertToByte(string valStr)
		{
			if (valStr.ToLower().StartsWith("0x"))
			{
				return Convert.ToByte(valStr, 16);
			}
			return Convert.ToByte(valStr);
		}
		private void btnOpenCfgFile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Title = "Open Config File";
			openFileDialog.Filter = "Config files (*.xml)|*.xml|All files (*.*)|*.*";
			openFileDialog.FilterIndex = 1;
			openFileDialog.RestoreDirectory = true;
		   
			if(openFileDialog.ShowDialog() == DialogResult.OK)
			{
				UpdateCfgList(openFileDialog.FileName);
			}
		}
		/// <summary>
		/// Save the user's preferred parameter settings and file name.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnSaveCfgFile_Click(object sender, System.EventArgs e)
		{
			SaveCfgFile("Save Device Specific Config File", "Device Config - " + comboBoxDevices.SelectedItem + ".xml", listViewDevCfg, DEV_SPECIFIC);
			SaveCfgFile("Save Network Specific Config File", "Network Config - " + comboBoxDevices.SelectedItem + ".xml", listViewNwkCfg, "NetworkSpecific");
		}

		private void SaveCfgFile(string title, string defaultName, ListView lv, string rootName)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Title = title;
			saveFileDialog.Filter = "Config files (*.xml)|*.xml|All files (*.*)|*.*";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.FileName = defaultName;
			saveFileDialog.RestoreDirectory = true;
		   
			if(saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				ExportCfgToFile(saveFileDialog.FileName, lv, rootName);
			}
		}
		/// <summary>
		/// Write the contents of the list view to the user selected xml file.  Creates a cfg
		/// file at a time...
		/// </summary>
		/// <param name="cfgName"></param>
		private void ExportCfgToFile(string cfgName, ListView lv, string rootName)
		{
			XmlTextWriter xmlCfgDoc = new XmlTextWriter(cfgName, System.Text.Encoding.UTF8);
			xmlCfgDoc.Formatting = Formatting.Indented;
			xmlCfgDoc.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			xmlCfgDoc.WriteStartElement(rootName);

			xmlCfgDoc.Close();

			XmlDocument doc = new XmlDocument();
		    doc.Load(cfgName);
			XmlNode rootNode = doc.DocumentElement;

			foreach (ListViewItem lvItem in lv.Items)
			{
                KeyInfo ki = (KeyInfo)lvItem.Tag;

                AddKeyInfoNode(doc, rootNode, ki);
			}
            
            doc.Save(cfgName);
		}

        private static void AddKeyInfoNode(XmlDocument doc, XmlNode rootNode, KeyInfo ki)
        {
            System.Xml.XmlElement pKeyInfoNode = doc.CreateElement(KEY_LIST_ENTRY_NAME);
            System.Xml.XmlElement pID = doc.CreateElement("ID");
            // ID and Length are written in decimal, which ConvertToByte and Convert.ToByte both
            // accept on load.
            pID.InnerText = ki.ID.ToString();
            pKeyInfoNode.AppendChild(pID);

            System.Xml.XmlElement pName = doc.CreateElement("Name");
            pName.InnerText = ki.Name;
            pKeyInfoNode.AppendChild(pName);

            System.Xml.XmlElement pLength = doc.CreateElement("Length");
            pLength.InnerText = ki.Length.ToString();
            pKeyInfoNode.AppendChild(pLength);

            System.Xml.XmlElement pDataType = doc.CreateElement("DataType");
            pDataType.InnerText = ki.DataType;
            pKeyInfoNode.AppendChild(pDataType);

            // One Value per buffer byte, in decimal. Inactive rows are saved too, with whatever
            // bytes their KeyInfo holds.
            for (int i = 0; i < ki.NumOfBytes; i++)
            {
                System.Xml.XmlElement pValue = doc.CreateElement("Value");
                pValue.InnerText = ki.ValueInBytes[i].ToString();

                pKeyInfoNode.AppendChild(pValue);
            }

            rootNode.AppendChild(pKeyInfoNode);
        }

        /// <summary>
        /// Disables the reload and write buttons and flags the main form busy for the length of a
        /// synchronous operation. Passing true undoes both.
        /// </summary>
        private void SetButtonState(bool enabled)
		{
			FormMain.SetBusy(!enabled);

			btnReload.Enabled = enabled;
			btnWriteDevCfg.Enabled = enabled;
			btnWriteNwkCfg.Enabled = enabled;
		}
		private void btnWriteNwkCfg_Click(object sender, System.EventArgs e)
		{
			SetButtonState(false);
			// puts the parameters from the application to the device
			WriteToDevice(keyInfoListNwk, listViewNwkCfg);		// update the device with configuration info
			SetButtonState(true);
		}

		private void btnWriteDevCfg_Click(object sender, System.EventArgs e)
		{
			SetButtonState(false);
			// puts the parameters from the application to the device
			WriteToDevice(keyInfoListDev, listViewDevCfg);		// update the device with configuration info
			SetButtonState(true);
		}

		/// <summary>
		/// Reloads both master key lists. Each list is read from the device unless its file carries
		/// Value elements.
		/// </summary>
		private void btnReload_Click(object sender, System.EventArgs e)
		{
			SetButtonState(false);
			// gets the parameters from the device
			UpdateCfgList(KEY_LIST_DEV_FILE_NAME);		// update the display
			UpdateCfgList(KEY_LIST_NWK_FILE_NAME);		// update the display
			SetButtonState(true);
			
		}
		/// <summary>
		/// Make the popup menu when the user right-clicks on a cell.
		/// </summary>
		/// <returns></returns>
		private ContextMenu MakeMenu()
		{
			ContextMenu contextMenu = new ContextMenu();

			contextMenu.MenuItems.Add("Read", new System.EventHandler(this.ContextMenuRead_OnClick));
			contextMenu.MenuItems.Add("Read All", new System.EventHandler(this.ContextMenuReadAll_OnClick));				
			contextMenu.MenuItems.Add("Write", new System.EventHandler(this.ContextMenuWrite_OnClick));
			contextMenu.MenuItems.Add("Write All", new System.EventHandler(this.ContextMenuWriteAll_OnClick));

			return contextMenu;
		}

		/// <summary>
		/// Reads only the selected parameter of the visible tab's list and redraws its row. The
		/// list's other rows keep their current values.
		/// </summary>
		public void ContextMenuRead_OnClick(Object sender, EventArgs e)
		{
			string devName = Convert.ToString(comboBoxDevices.SelectedItem);
			ListViewEx listView = null;
			if (tabPageDeviceCfg.Visible)
			{
				listView = listViewDevCfg;
			}
			else
			{
				listView = listViewNwkCfg;
			}

			if (listView.SelectedItems.Count == 0)
			{
				MessageBox.Show("No parameter selected.  Select a parameter and try reading again.");
				return;
			}
			if (GetSPIVer() == ZPort.SpiFormatVersion.SPIFormat1)
			{
				ReadSingleParam1((KeyInfo)listView.SelectedItems[0].Tag, listView);
				
			}
			else
			{
				ReadSingleParam2((KeyInfo)listView.SelectedItems[0].Tag, listView);
			}
		}
		/// <summary>
		/// Does the same as the Load Parameters button.
		/// </summary>
		public void ContextMenuReadAll_OnClick(Object sender, EventArgs e)
		{
			// causes the application to ask for all the parameters
			btnReload_Click(sender, e);
		}
		/// <summary>
		/// Writes the selected row's KeyInfo bytes, as last set by a read, a file load or a
		/// validation. The row's current text is not parsed here.
		/// </summary>
		public void ContextMenuWrite_OnClick(Object sender, EventArgs e)
		{
			string devName = Convert.ToString(comboBoxDevices.SelectedItem);
			ListViewEx listView = null;
			if (tabPageDeviceCfg.Visible)
			{
				listView = listViewDevCfg;
			}
			else
			{
				listView = listViewNwkCfg;
			}

			if (listView.SelectedItems.Count == 0)
			{
				MessageBox.Show("No parameter selected.  Select a parameter and try writing again.");
				return;
			}
			// puts the parameters from the application to the device
			if (GetSPIVer() == ZPort.SpiFormatVersion.SPIFormat1)
			{
				WriteSingleParam1((KeyInfo)listView.SelectedItems[0].Tag);				
			}
			else
			{
				WriteSingleParam2((KeyInfo)listView.SelectedItems[0].Tag);
			}
		}
		/// <summary>
		/// Writes the device list and then the network list. Each list is validated separately, so
		/// an invalid device list does not stop the network write.
		/// </summary>
		public void ContextMenuWriteAll_OnClick(Object sender, EventArgs e)
		{
			// causes the application to write all parameters to the device
			btnWriteDevCfg_Click(sender, e);
			btnWriteNwkCfg_Click(sender, e);
		}
		#endregion
	}
}
