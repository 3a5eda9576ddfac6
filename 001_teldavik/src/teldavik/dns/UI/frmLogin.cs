/*
 * The child login: pick one of the profiles and give its password. A right password logs the
 * child in through ProfileManager.login and closes the dialog; a wrong one is refused with a
 * message and the dialog stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using teldavik.dns.Profile;
using Resources = teldavik.dns.Properties.Resources;

namespace teldavik.dns.UI
{
    public class frmLogin : Form
    {
        private Label lblProfile;
        private ComboBox cmbProfile;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnOk;
        private Button btnCancel;

        public frmLogin()
        {
            InitializeComponent();
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            // The combo box is refilled from ProfilesSelectList at each Load, in the order that
            // list gives.
            foreach (String login in ProfileManager.getInstance().ProfilesSelectList)
            {
                cmbProfile.Items.Add(login);
            }
            // The first profile is preselected so SelectedItem is not null whenever at least one
            // profile exists.
            if (cmbProfile.Items.Count > 0)
            {
                cmbProfile.SelectedIndex = 0;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // With an empty profile list SelectedItem is null, and the cast hands null to login as
            // the profile name.
            if (ProfileManager.getInstance().login((string)cmbProfile.SelectedItem, txtPassword.Text))
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(Resources.login_wrong_password, Resources.login_title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPassword.SelectAll();
                txtPassword.Focus();
            }
        }

        /// <summary>
        /// cmbProfile uses DropDownList, so only names from the list can be picked and none can be
        /// typed.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblProfile = new Label();
            this.cmbProfile = new ComboBox();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblProfile
            // 
            this.lblProfile.Location = new Point(12, 18);
            this.lblProfile.Name = "lblProfile";
            this.lblProfile.Size = new Size(100, 20);
            this.lblProfile.Text = Resources.login_profile;
            // 
            // cmbProfile
            // 
            this.cmbProfile.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbProfile.Location = new Point(118, 15);
            this.cmbProfile.Name = "cmbProfile";
            this.cmbProfile.Size = new Size(220, 21);
            this.cmbProfile.TabIndex = 0;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new Point(12, 51);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(100, 20);
            this.lblPassword.Text = Resources.login_password;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(118, 48);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(220, 20);
            this.txtPassword.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(172, 88);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(80, 26);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = Resources.btn_ok;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(258, 88);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 26);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = Resources.btn_cancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmLogin
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(350, 126);
            this.Controls.Add(this.lblProfile);
            this.Controls.Add(this.cmbProfile);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLogin";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Resources.login_title;
            this.TopMost = true;
            this.Load += new EventHandler(this.frmLogin_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
