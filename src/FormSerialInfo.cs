/*
 * Lets the user view and edit one serial port's alias and line settings, all held as plain
 * strings. The constructor lays out the controls as labelled rows and then shows the default
 * settings; SetDefaultValues can then load a port, and GetAliasName and GetSettings read back what
 * is shown. A setting passes between ComPortSettings and the dialog only as combo box text, so its
 * values must match the items listed in InitializeComponent.
 */
using System;
using System.Windows.Forms;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Edits one serial port: its alias and line settings. The combo box texts are the ones that
	/// FormSettings turns into port settings.
	/// </summary>
	public class FormSerialInfo : System.Windows.Forms.Form
	{
		/// <summary>
		/// A serial port's settings as the texts shown in the dialog and saved in the registry.
		/// </summary>
		public class ComPortSettings
		{
			public string dataBits;
			public string rate;
			public string parity;
			public string handshake;
			public string stopBits;

			/// <summary>
			/// Each default text is one of the items its combo box lists.
			/// </summary>
			public ComPortSettings() : this("8", "115200", "None", "None", "1")
			{
			}

			public ComPortSettings(string dataBits, string rate, string parity, string handshake, string stopBits)
			{
				this.dataBits = dataBits;
				this.rate = rate;
				this.parity = parity;
				this.handshake = handshake;
				this.stopBits = stopBits;
			}
		}

		private System.Windows.Forms.TextBox textBoxPort;
		private System.Windows.Forms.TextBox textBoxAlias;
		private System.Windows.Forms.ComboBox comboBoxDataBits;
		private System.Windows.Forms.ComboBox comboBoxRate;
		private System.Windows.Forms.ComboBox comboBoxParity;
		private System.Windows.Forms.ComboBox comboBoxHandshake;
		private System.Windows.Forms.ComboBox comboBoxStopBits;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button CancelBtn;

		public FormSerialInfo()
		{
			InitializeComponent();
			// Must come after InitializeComponent, which creates the boxes this fills; the null
			// cps selects the defaults.
			SetDefaultValues("", "", null);
		}

		/// <summary>
		/// Shows portName, alias and cps; a null cps shows the default settings.
		/// </summary>
		public void SetDefaultValues(string portName, string alias, ComPortSettings cps)
		{
			if (cps == null)
			{
				cps = new ComPortSettings();
			}
			textBoxPort.Text = portName;
			textBoxAlias.Text = alias;
			// The item is found by string equality, so a stored text must be spelled exactly as
			// listed.
			comboBoxDataBits.SelectedItem = cps.dataBits;
			comboBoxRate.SelectedItem = cps.rate;
			comboBoxParity.SelectedItem = cps.parity;
			comboBoxHandshake.SelectedItem = cps.handshake;
			comboBoxStopBits.SelectedItem = cps.stopBits;
		}

		public string GetAliasName()
		{
			return textBoxAlias.Text;
		}

		public ComPortSettings GetSettings()
		{
			return new ComPortSettings(comboBoxDataBits.Text, comboBoxRate.Text, comboBoxParity.Text,
			                           comboBoxHandshake.Text, comboBoxStopBits.Text);
		}

		/// <summary>
		/// Adds a label and a drop-down list of items in the next row of the dialog.
		/// </summary>
		private ComboBox AddComboRow(int row, string label, string[] items)
		{
			ComboBox comboBox = new ComboBox();
			// A drop-down list accepts only listed items, so GetSettings reads back one of them.
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.Items.AddRange(items);
			AddRow(row, label, comboBox);
			return comboBox;
		}

		private void AddRow(int row, string label, Control control)
		{
			Label rowLabel = new Label();
			rowLabel.Text = label;
			// Row 2 puts the label at y 15+56=71 and its control at 12+56=68; rows are 28 pixels
			// apart.
			rowLabel.SetBounds(12, 15 + row * 28, 90, 20);
			control.SetBounds(110, 12 + row * 28, 150, 21);
			this.Controls.Add(rowLabel);
			this.Controls.Add(control);
		}

		/// <summary>
		/// Row 6, the last, ends at y 12+168+21=201, just above the buttons at y 210; another row
		/// would need the buttons and the client height moved down.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxPort = new System.Windows.Forms.TextBox();
			this.textBoxAlias = new System.Windows.Forms.TextBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// textBoxPort
			//
			this.textBoxPort.ReadOnly = true;
			AddRow(0, "Port Name", this.textBoxPort);
			AddRow(1, "Device Alias", this.textBoxAlias);
			this.comboBoxDataBits = AddComboRow(2, "Data Bits", new string[] { "5", "6", "7", "8" });
			this.comboBoxRate = AddComboRow(3, "Baud Rate", new string[] { "1200", "2400", "4800", "9600", "14400", "19200", "38400", "57600", "115200" });
			this.comboBoxParity = AddComboRow(4, "Parity", new string[] { "None", "Odd", "Even", "Mark", "Space" });
			this.comboBoxHandshake = AddComboRow(5, "Handshake", new string[] { "None", "RTS/CTS", "DSR/DTR" });
			this.comboBoxStopBits = AddComboRow(6, "Stop Bits", new string[] { "1", "1.5", "2" });
			//
			// OKBtn
			//
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.SetBounds(104, 210, 75, 23);
			this.OKBtn.Text = "OK";
			//
			// CancelBtn
			//
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.SetBounds(185, 210, 75, 23);
			this.CancelBtn.Text = "Cancel";
			//
			// FormSerialInfo
			//
			this.AcceptButton = this.OKBtn;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(274, 245);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSerialInfo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "   Serial Port";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
