/*
 * Shows a small, centered, topmost tool window with a marquee progress bar and a wait cursor. It
 * has no control box, so it offers no close button and closing it is left to the code that shows
 * it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EVTARIX.ZTool {
    public class FormWait : Form {
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Creates a new FormWait.
        /// </summary>
        public FormWait() {
            InitializeComponent();

            // Runs after InitializeComponent, so this speed of 100 replaces the 60 set there.
            this.progressBar1.MarqueeAnimationSpeed = 100;
            this.progressBar1.Value = 1;
        }

        /// <summary>
        /// Disposes the resources the window is using.
        /// </summary>
        /// <param name="disposing">True if unmanaged resources should be released.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes all the visual controls on the form.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormWait));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            //
            // progressBar1
            //
            this.progressBar1.Location = new System.Drawing.Point(12, 23);
            this.progressBar1.MarqueeAnimationSpeed = 60;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(200, 18);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;
            //
            // FormWait
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(224, 70);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar1);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormWait";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please Wait...";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
