/*
 * The accessibility dialog from the tray menu: it tells how TeldaVik is used with the keyboard, a
 * screen reader, high contrast and easy language, and closes with its button.
 */
using System.Drawing;
using System.Windows.Forms;
using Resources = teldavik.dns.Properties.Resources;

namespace teldavik.dns.UI
{
    /// <summary>
    /// btnClose is both AcceptButton and CancelButton and carries DialogResult.OK, so Enter, Escape
    /// and the button all close the modal dialog with OK.
    /// </summary>
    public class frmAccess : Form
    {
        private Label lblInfo;
        private Button btnClose;

        public frmAccess()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblInfo = new Label();
            this.btnClose = new Button();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(436, 200);
            this.lblInfo.Text = Resources.access_info;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = DialogResult.OK;
            this.btnClose.Location = new Point(358, 222);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(90, 26);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = Resources.btn_close;
            this.btnClose.UseVisualStyleBackColor = true;
            // 
            // frmAccess
            // 
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(460, 260);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAccess";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Resources.access_title;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
