/*
 * The parent login. The admin password logs the parent in through ProfileManager.parentLogin; a
 * wrong one is refused with a message. "Passwort vergessen?" opens the recovery part: the stored
 * security question is answered, or the support code (the securityToken) is read to the support,
 * which gives back a code that verifyTotp accepts. Either way the parent may then set a new admin
 * password, which is saved at once and used to log in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using teldavik.dns.Profile;
using Resources = teldavik.dns.Properties.Resources;

namespace teldavik.dns.UI
{
    /// <summary>
    /// DialogResult OK is set only by btnOk_Click after parentLogin succeeds and by
    /// btnSetPassword_Click after the new password is saved; btnCancel and the close box give
    /// Cancel.
    /// </summary>
    public class frmAdminLogin : Form
    {
        private Label lblPassword;
        private TextBox txtPassword;
        private LinkLabel lnkForgot;
        private Button btnOk;
        private Button btnCancel;
        private GroupBox grpRecovery;
        private Label lblQuestionTitle;
        private Label lblQuestion;
        private TextBox txtAnswer;
        private Button btnCheckAnswer;
        private Label lblSupportCode;
        private Label lblUnlockCode;
        private TextBox txtCode;
        private Button btnCheckCode;
        private Label lblNewPassword;
        private TextBox txtNewPassword;
        private Button btnSetPassword;

        public frmAdminLogin()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // btnOk has no DialogResult of its own, so a refused password leaves the modal dialog
            // open for another try.
            if (ProfileManager.getInstance().parentLogin(txtPassword.Text))
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(Resources.login_wrong_password, Resources.admin_login_title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Selecting the whole text lets the next typing replace the refused password
                // instead of appending to it.
                txtPassword.SelectAll();
                txtPassword.Focus();
            }
        }

        /// <summary>
        /// Index 0 stands for the parent's own question; for a config without a stored question
        /// the index reads -1 and the own question is empty.
        /// </summary>
        private void lnkForgot_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ProfileManager pm = ProfileManager.getInstance();
            // Example: questionIndex 3 shows SecurityQuestions[3], while 0 and -1 both take the
            // ownQuestion branch.
            lblQuestion.Text = pm.questionIndex > 0 ? pm.SecurityQuestions[pm.questionIndex] : pm.ownQuestion;
            // The support code is inserted into the admin_support_code resource text as its format
            // argument.
            lblSupportCode.Text = String.Format(Resources.admin_support_code, pm.securityToken);
            grpRecovery.Visible = true;
            // The height 346 is the recovery group's top 86 plus its height 248 plus a 12 pixel
            // margin, growing the dialog from its first height of 86.
            this.ClientSize = new Size(412, 346);
        }

        /// <summary>
        /// An empty answer never matches, so a config without a stored answer can't be unlocked
        /// this way.
        /// </summary>
        private void btnCheckAnswer_Click(object sender, EventArgs e)
        {
            // The comparison with == is exact and case-sensitive, so "Berlin" does not match a
            // stored "berlin" and no spaces are trimmed.
            if (txtAnswer.Text.Length > 0 && txtAnswer.Text == ProfileManager.getInstance().answer)
            {
                allowNewPassword();
            }
            else
            {
                MessageBox.Show(Resources.admin_wrong_answer, Resources.admin_login_title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnCheckCode_Click(object sender, EventArgs e)
        {
            // This path opens the same allowNewPassword step as a right answer.
            if (ProfileManager.getInstance().verifyTotp(txtCode.Text))
            {
                allowNewPassword();
            }
            else
            {
                MessageBox.Show(Resources.admin_wrong_code, Resources.admin_login_title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// txtNewPassword and btnSetPassword start disabled and are switched on only here, after a
        /// passed answer or code check; AcceptButton moves so Enter sets the new password instead
        /// of running btnOk_Click with the old field.
        /// </summary>
        private void allowNewPassword()
        {
            txtNewPassword.Enabled = true;
            btnSetPassword.Enabled = true;
            this.AcceptButton = btnSetPassword;
            txtNewPassword.Focus();
        }

        private void btnSetPassword_Click(object sender, EventArgs e)
        {
            ProfileManager pm = ProfileManager.getInstance();
            // The new password is set in memory, written by save_serialized, then used for
            // parentLogin, and the dialog closes with OK after these three steps.
            pm.adminPassword = txtNewPassword.Text;
            pm.save_serialized();
            pm.parentLogin(txtNewPassword.Text);
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Tab indexes inside grpRecovery count again from 0 because they order controls within the
        /// group only.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.lnkForgot = new LinkLabel();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.grpRecovery = new GroupBox();
            this.lblQuestionTitle = new Label();
            this.lblQuestion = new Label();
            this.txtAnswer = new TextBox();
            this.btnCheckAnswer = new Button();
            this.lblSupportCode = new Label();
            this.lblUnlockCode = new Label();
            this.txtCode = new TextBox();
            this.btnCheckCode = new Button();
            this.lblNewPassword = new Label();
            this.txtNewPassword = new TextBox();
            this.btnSetPassword = new Button();
            this.grpRecovery.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new Point(12, 18);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(130, 20);
            this.lblPassword.Text = Resources.admin_login_password;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(148, 15);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(252, 20);
            this.txtPassword.TabIndex = 0;
            // 
            // lnkForgot
            // 
            this.lnkForgot.Location = new Point(12, 54);
            this.lnkForgot.Name = "lnkForgot";
            this.lnkForgot.Size = new Size(180, 20);
            this.lnkForgot.TabIndex = 3;
            this.lnkForgot.TabStop = true;
            this.lnkForgot.Text = Resources.admin_forgot_password;
            this.lnkForgot.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkForgot_LinkClicked);
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(234, 49);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(80, 26);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = Resources.btn_ok;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(320, 49);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 26);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = Resources.btn_cancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // grpRecovery
            // 
            this.grpRecovery.Controls.Add(this.lblQuestionTitle);
            this.grpRecovery.Controls.Add(this.lblQuestion);
            this.grpRecovery.Controls.Add(this.txtAnswer);
            this.grpRecovery.Controls.Add(this.btnCheckAnswer);
            this.grpRecovery.Controls.Add(this.lblSupportCode);
            this.grpRecovery.Controls.Add(this.lblUnlockCode);
            this.grpRecovery.Controls.Add(this.txtCode);
            this.grpRecovery.Controls.Add(this.btnCheckCode);
            this.grpRecovery.Controls.Add(this.lblNewPassword);
            this.grpRecovery.Controls.Add(this.txtNewPassword);
            this.grpRecovery.Controls.Add(this.btnSetPassword);
            this.grpRecovery.Location = new Point(12, 86);
            this.grpRecovery.Name = "grpRecovery";
            this.grpRecovery.Size = new Size(388, 248);
            this.grpRecovery.TabIndex = 4;
            this.grpRecovery.TabStop = false;
            this.grpRecovery.Text = Resources.admin_forgot_password;
            this.grpRecovery.Visible = false;
            // 
            // lblQuestionTitle
            // 
            this.lblQuestionTitle.Location = new Point(10, 22);
            this.lblQuestionTitle.Name = "lblQuestionTitle";
            this.lblQuestionTitle.Size = new Size(368, 18);
            this.lblQuestionTitle.Text = Resources.admin_recovery_question;
            // 
            // lblQuestion
            // 
            this.lblQuestion.Font = new Font(this.Font, FontStyle.Bold);
            this.lblQuestion.Location = new Point(10, 42);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new Size(368, 18);
            // 
            // txtAnswer
            // 
            this.txtAnswer.Location = new Point(10, 66);
            this.txtAnswer.Name = "txtAnswer";
            this.txtAnswer.Size = new Size(248, 20);
            this.txtAnswer.TabIndex = 0;
            // 
            // btnCheckAnswer
            // 
            this.btnCheckAnswer.Location = new Point(264, 63);
            this.btnCheckAnswer.Name = "btnCheckAnswer";
            this.btnCheckAnswer.Size = new Size(114, 26);
            this.btnCheckAnswer.TabIndex = 1;
            this.btnCheckAnswer.Text = Resources.admin_check_answer;
            this.btnCheckAnswer.UseVisualStyleBackColor = true;
            this.btnCheckAnswer.Click += new EventHandler(this.btnCheckAnswer_Click);
            // 
            // lblSupportCode
            // 
            this.lblSupportCode.Location = new Point(10, 106);
            this.lblSupportCode.Name = "lblSupportCode";
            this.lblSupportCode.Size = new Size(368, 18);
            // 
            // lblUnlockCode
            // 
            this.lblUnlockCode.Location = new Point(10, 133);
            this.lblUnlockCode.Name = "lblUnlockCode";
            this.lblUnlockCode.Size = new Size(120, 20);
            this.lblUnlockCode.Text = Resources.admin_unlock_code;
            // 
            // txtCode
            // 
            this.txtCode.Location = new Point(136, 130);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new Size(122, 20);
            this.txtCode.TabIndex = 2;
            // 
            // btnCheckCode
            // 
            this.btnCheckCode.Location = new Point(264, 127);
            this.btnCheckCode.Name = "btnCheckCode";
            this.btnCheckCode.Size = new Size(114, 26);
            this.btnCheckCode.TabIndex = 3;
            this.btnCheckCode.Text = Resources.admin_check_code;
            this.btnCheckCode.UseVisualStyleBackColor = true;
            this.btnCheckCode.Click += new EventHandler(this.btnCheckCode_Click);
            // 
            // lblNewPassword
            // 
            this.lblNewPassword.Location = new Point(10, 180);
            this.lblNewPassword.Name = "lblNewPassword";
            this.lblNewPassword.Size = new Size(150, 20);
            this.lblNewPassword.Text = Resources.admin_new_password;
            // 
            // txtNewPassword
            // 
            this.txtNewPassword.Enabled = false;
            this.txtNewPassword.Location = new Point(166, 177);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.PasswordChar = '*';
            this.txtNewPassword.Size = new Size(212, 20);
            this.txtNewPassword.TabIndex = 4;
            // 
            // btnSetPassword
            // 
            this.btnSetPassword.Enabled = false;
            this.btnSetPassword.Location = new Point(208, 210);
            this.btnSetPassword.Name = "btnSetPassword";
            this.btnSetPassword.Size = new Size(170, 26);
            this.btnSetPassword.TabIndex = 5;
            this.btnSetPassword.Text = Resources.admin_set_password;
            this.btnSetPassword.UseVisualStyleBackColor = true;
            this.btnSetPassword.Click += new EventHandler(this.btnSetPassword_Click);
            // 
            // frmAdminLogin
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(412, 86);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lnkForgot);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.grpRecovery);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAdminLogin";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Resources.admin_login_title;
            this.TopMost = true;
            this.grpRecovery.ResumeLayout(false);
            this.grpRecovery.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
