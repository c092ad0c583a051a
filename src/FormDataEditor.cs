/*
 * Shows a byte array as editable hex text and turns the edited text back into bytes. A caller must
 * call LoadData before showing the dialog, because LoadData fills dataBackup and the Accept
 * handler copies it. LoadData keeps a copy of the input in dataBackup and writes it to the textbox
 * as space-separated hex. On Accept the textbox is split into tokens, and each token is parsed in
 * base 16 into a fresh copy of dataBackup; the dialog closes only if every token parses. The
 * caller then reads the result from dataNew.
 */
using System;
using System.Windows.Forms;
using EVTARIX.Toolbox;

namespace EVTARIX.ZTool
{
    /// <summary>
    /// Summary for FormDataEditor.
    /// </summary>
    public class FormDataEditor : Form
    {
        #region VARIABLES

        /// <summary>
        /// Passed with every error message box so the message shows where it came from.
        /// </summary>
        private const string moduleName = "FormDataEditor";

        // Class Scope Objects
        private MsgBox msgBox = new MsgBox();

        /// <summary>
        /// Holds the result the caller reads. After a good Accept it is a separate array, but after
        /// Cancel or a failed Accept it is the same array object as dataBackup.
        /// </summary>
        public byte[] dataNew;
        public byte[] dataBackup;
        /// <summary>
        /// Text is appended here and never cleared, so each LoadData call adds to whatever earlier
        /// calls left.
        /// </summary>
        public string dataStr = string.Empty;

        #endregion

        #region DESIGNER CONTROLS

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox tbUserDataBytes;
        private Button btnAccept;
        private Button btnCancel;
        private Label lblEnterValue;
        private Label lblFormat1;
        private Label lblFormat2;

        #endregion

        #region CONSTRUCTOR

        public FormDataEditor()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        #endregion

        #region EVENTS
        /*----------------------------------------------------------------------------*/
        public bool LoadData(byte[] data)
        {
            // Every failure shows a message and returns false.
            bool loaded = true;

            // Null and empty input are rejected up front, so the arrays below always have at least
            // one element.
            try
            {
                // Validate The Data
                if (data == null)
                {
                    string msg = "No Data Was Passed To The Form Data Editor" + Environment.NewLine +
                                 "Check If The Data Length Is Set To Zero" + Environment.NewLine;
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                    loaded = false;
                    return loaded;
                }
                else if (data.Length == 0)
                {
                    string msg = "Cannot Edit Data" + Environment.NewLine +
                                 "The Data Length Is Set To Zero" + Environment.NewLine;
                    msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                    loaded = false;
                    return loaded;
                }

                // Allocate The Array
                this.dataNew = new byte[data.Length];
                this.dataBackup = new byte[data.Length];

                // Format The Data String & Write To Textbox
                for (int i = 0; i < data.Length; i++)
                {
                    // No space follows the last byte. The {0:X} format drops leading zeros, so {
                    // 0x0A, 0xFF } is shown as "A FF".
                    if (i == data.Length - 1)
                    {
                        this.dataStr += string.Format("{0:X}", data[i]);
                    }
                    else
                    {
                        this.dataStr += string.Format("{0:X} ", data[i]);
                    }

                    // Save The Original Data As We Don't Want To Do Anything With It
                    this.dataBackup[i] = data[i];
                }

                // Set The Data To The Textbox
                this.tbUserDataBytes.Text = this.dataStr;
            }
            catch (Exception ex)
            {
                string msg = "Error In Form Data Editor - Load Data" + Environment.NewLine +
                             ex.Message + Environment.NewLine;
                msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                loaded = false;
            }

            return loaded;
        }

        /*----------------------------------------------------------------------------*/
        private void btnAccept_Click(object sender, EventArgs e)
        {
            bool error = false;
            // Runs of mixed delimiters count as a single split, since empty entries are dropped,
            // so both label formats and "0A, 1B" are accepted.
            char[] splitChars = { ' ', ',', '.', ':', '\t', '\f', '\0' };   // List Of Valid Delimeters
            string tmp = this.tbUserDataBytes.Text.Trim();      // Remove Beginning & Trailing Spaces
            string[] inputStrArray = tmp.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);     // Split The Input Value
            int i = 0;

            // Perform An Initial Copy Of The Original Data & Modify The
            // Address As The User Specifies
            this.dataNew = (byte[])this.dataBackup.Clone();

            // Each Data Element Should Be Delimited By Single Or Multiple Delimiters,
            // So Split Using All The Delimiters And We Will See How Many Data
            // Arguments Are Specfied In The Following Foreach Loop
            foreach (string byteStrArg in inputStrArray)
            {
                try
                {
                    // The count is checked before any byte is written, so with 3 tokens and a
                    // 2-byte array the first pass throws and nothing is changed. Fewer tokens than
                    // bytes is allowed, and the trailing bytes keep their original values.
                    if (inputStrArray.Length <= this.dataNew.Length)
                    {
                            // The index i++ is evaluated before Convert.ToByte runs. So with input
                            // "A ZZ", i is already 2 when "ZZ" fails, and the message reports item
                            // #2 (1-based). A value above FF also throws and is reported as not
                            // valid.
                            this.dataNew[i++] = Convert.ToByte(byteStrArg, 16);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    // The count is checked again here because both the forced throw and a parse
                    // failure land in this one catch.
                    if (inputStrArray.Length > this.dataNew.Length)
                    {
                        string msg = "Error In Data Entry"     + Environment.NewLine +
                                     "There Are More Data Items Than The Defined Length" + Environment.NewLine +
                                     "Data Items = " + inputStrArray.Length.ToString() + Environment.NewLine +
                                     "Length = " + this.dataNew.Length.ToString() + Environment.NewLine;
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                    }
                    else
                    {
                        string msg = "Error In Data Entry"     + Environment.NewLine +
                                     byteStrArg + " Is Not A Valid Value (Data Item #" + i.ToString() + ")" + Environment.NewLine;
                        msgBox.UserMsgBox(SharedObjects.mainWin, MsgBox.MsgTypes.Error, msg, moduleName);
                    }

                    // Restore The Backup Data In Case The User Messed
                    // Up Something Along The Line And Copied Some Data
                    this.dataNew = this.dataBackup;
                    // Breaking out after the first bad token means the user sees only one message
                    // for each Accept.
                    error = true;
                    break;
                }
                
            } // foreach (string byteStrArg in inputStrArray)

            // Empty input gives no tokens, so the loop is skipped and the dialog closes with
            // dataNew equal to an unchanged copy of the data.
            if (error == false)
            {
                Close();
            }
        }

        /*----------------------------------------------------------------------------*/
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The Cancel button's DialogResult closes the modal dialog, so this handler only
            // points the result back at the original bytes.
            this.dataNew = this.dataBackup;
        }
        #endregion

        #region DESIGNER METHODS
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only when disposing is true does it release the designer container and the
            // components it holds.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer Generated Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbUserDataBytes = new System.Windows.Forms.TextBox();
            this.btnAccept = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblEnterValue = new System.Windows.Forms.Label();
            this.lblFormat1 = new System.Windows.Forms.Label();
            this.lblFormat2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // tbUserDataBytes
            // 
            this.tbUserDataBytes.Location = new System.Drawing.Point(12, 77);
            this.tbUserDataBytes.Name = "tbUserDataBytes";
            this.tbUserDataBytes.Size = new System.Drawing.Size(390, 20);
            this.tbUserDataBytes.TabIndex = 2;
            // 
            // btnAccept
            // 
            this.btnAccept.Location = new System.Drawing.Point(246, 112);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(75, 23);
            this.btnAccept.TabIndex = 0;
            this.btnAccept.Text = "Accept";
            this.btnAccept.UseVisualStyleBackColor = true;
            this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(327, 112);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblEnterValue
            // 
            this.lblEnterValue.AutoSize = true;
            this.lblEnterValue.Location = new System.Drawing.Point(12, 9);
            this.lblEnterValue.Name = "lblEnterValue";
            this.lblEnterValue.Size = new System.Drawing.Size(242, 13);
            this.lblEnterValue.TabIndex = 3;
            this.lblEnterValue.Text = "Enter the value in Hex using the following formats:";
            // 
            // lblFormat1
            // 
            this.lblFormat1.AutoSize = true;
            this.lblFormat1.Location = new System.Drawing.Point(12, 34);
            this.lblFormat1.Name = "lblFormat1";
            this.lblFormat1.Size = new System.Drawing.Size(256, 13);
            this.lblFormat1.TabIndex = 4;
            this.lblFormat1.Text = "00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF";
            // 
            // lblFormat2
            // 
            this.lblFormat2.AutoSize = true;
            this.lblFormat2.Location = new System.Drawing.Point(12, 49);
            this.lblFormat2.Name = "lblFormat2";
            this.lblFormat2.Size = new System.Drawing.Size(256, 13);
            this.lblFormat2.TabIndex = 5;
            this.lblFormat2.Text = "00:11:22:33:44:55:66:77:88:99:AA:BB:CC:DD:EE:FF";
            // 
            // FormDataEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(414, 147);
            this.ControlBox = false;
            this.Controls.Add(this.lblFormat2);
            this.Controls.Add(this.lblFormat1);
            this.Controls.Add(this.lblEnterValue);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.tbUserDataBytes);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDataEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Byte Array Editor";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion
    }
}
