// Stand-in for the maker's EVTARIX.CommonLib library, which is not available: the start-up splash.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVTARIX.CommonLib
{
    /// <summary>
    /// A borderless window in the middle of the screen showing the product, its version and the
    /// stack version; it closes itself after the given time.
    /// </summary>
    public class FormSplash : Form
    {
        private Timer closeTimer = new Timer();

        public FormSplash(string product, string version, string stackVersion, int ms)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 120);
            BackColor = Color.White;

            Label info = new Label();
            info.Name = "info";
            info.Text = product + "\n" + version + "\n" + stackVersion;
            info.TextAlign = ContentAlignment.MiddleCenter;
            info.Dock = DockStyle.Fill;
            Controls.Add(info);

            closeTimer.Interval = ms;
            closeTimer.Tick += new EventHandler(closeTimer_Tick);
            Load += new EventHandler(FormSplash_Load);
        }

        private void FormSplash_Load(object sender, EventArgs e)
        {
            closeTimer.Start();
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            closeTimer.Stop();
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                closeTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
