/*
 * A form that is never seen. AppController shows it once at start so that the program owns a
 * window, and with it a message loop, before the tray icon exists.
 */
using System.Drawing;
using System.Windows.Forms;

namespace teldavik.dns.UI
{
    public class frmMessagePump : Form
    {
        public frmMessagePump()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Show() asks for the window to become visible; the handle is created but the window stays
        /// hidden.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!this.IsHandleCreated)
            {
                this.CreateHandle();
            }
            base.SetVisibleCore(false);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmMessagePump
            // 
            this.ClientSize = new Size(1, 1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "frmMessagePump";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "TeldaVik";
            this.ResumeLayout(false);
        }
    }
}
