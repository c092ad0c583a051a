// Stand-in for the maker's EVTARIX.CommonLib library, which is not available: the About dialog.
using System.Drawing;
using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
    /// <summary>
    /// A small modal dialog showing the product, its version and the stack version.
    /// </summary>
    public class FormAbout : Form
    {
        public FormAbout(string product, string version, string stackVersion)
        {
            Text = "About " + product;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(280, 130);

            Label info = new Label();
            info.Name = "info";
            info.Text = product + "\n" + version + "\n" + stackVersion;
            info.TextAlign = ContentAlignment.MiddleCenter;
            info.SetBounds(10, 10, 260, 70);

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(102, 90, 75, 25);

            Controls.Add(info);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
