/*
 * A fixed dialog with two text boxes, a socket name and an alias, each read and set through a
 * property; OK and Cancel close it with the matching DialogResult.
 */
using System;
using System.Windows.Forms;

namespace EVTARIX.ZTool
{
	/// <summary>
	/// Edits one socket connection: its name ("host:port") and its alias.
	/// </summary>
	public class FormSocketInfo : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Label labelAlias;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.TextBox textBoxAlias;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button CancelBtn;

		public FormSocketInfo()
		{
			InitializeComponent();
		}

		public string SocketName
		{
			get { return textBoxName.Text; }
			set { textBoxName.Text = value; }
		}

		public string Alias
		{
			get { return textBoxAlias.Text; }
			set { textBoxAlias.Text = value; }
		}

		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.labelAlias = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.textBoxAlias = new System.Windows.Forms.TextBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.CancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// labelName
			//
			this.labelName.SetBounds(12, 15, 120, 20);
			this.labelName.Text = "Socket (host:port)";
			//
			// textBoxName
			//
			this.textBoxName.SetBounds(140, 12, 150, 21);
			//
			// labelAlias
			//
			this.labelAlias.SetBounds(12, 43, 120, 20);
			this.labelAlias.Text = "Device Alias";
			//
			// textBoxAlias
			//
			this.textBoxAlias.SetBounds(140, 40, 150, 21);
			//
			// OKBtn
			//
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.SetBounds(134, 75, 75, 23);
			this.OKBtn.Text = "OK";
			//
			// CancelBtn
			//
			this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelBtn.SetBounds(215, 75, 75, 23);
			this.CancelBtn.Text = "Cancel";
			//
			// FormSocketInfo
			//
			this.AcceptButton = this.OKBtn;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new System.Drawing.Size(304, 110);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelAlias);
			this.Controls.Add(this.textBoxAlias);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.CancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSocketInfo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "   Socket";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
