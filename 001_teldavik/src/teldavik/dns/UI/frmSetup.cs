/*
 * The first-run dialog. It collects the admin password (twice), the age of the first child
 * profile, autostart, whether to start as the child, and the security question with its answer in
 * a SetupModel. OK refuses differing passwords with a message and otherwise creates the initial
 * profile and closes with OK; Cancel closes with Abort, which ends the program.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrisaNex.DataModel;
using SydaDor.DataModel;
using teldavik.dns.Config;
using teldavik.dns.Profile;
using Resources = teldavik.dns.Properties.Resources;

namespace teldavik.dns.UI
{
    public class frmSetup : Form
    {
        private DnsConfigManager _dnsConfigManager;
        private SetupModel _setupModel;

        private Label lblIntro;
        private Label lblPassword;
        private TextBox txtPassword;
        private Label lblPasswordConfirm;
        private TextBox txtPasswordConfirm;
        private Label lblAge;
        private ComboBox cmbAge;
        private CheckBox chkAutostart;
        private CheckBox chkStartAsChild;
        private Label lblSecurityQuestion;
        private ComboBox cmbSecurityQuestion;
        private Label lblOwnQuestion;
        private TextBox txtOwnQuestion;
        private Label lblAnswer;
        private TextBox txtAnswer;
        private Button btnOk;
        private Button btnCancel;

        public frmSetup(DnsConfigManager dnsConfigManager)
        {
            _dnsConfigManager = dnsConfigManager;
            // The model takes its starting values from the ProfileManager singleton, and
            // frmSetup_Load copies them into the controls.
            _setupModel = new SetupModel(ProfileManager.getInstance());
            InitializeComponent();
        }

        private void frmSetup_Load(object sender, EventArgs e)
        {
            // The four ages are listed in a fixed order, each wrapped in a TAge that cmbAge shows
            // through DisplayMember "Name"; only the entry equal to the model's age is selected,
            // and if none matches, no item is selected.
            foreach (Profile.Profile.AgeDefinition age in new[] { Profile.Profile.AgeDefinition.FromYear0, Profile.Profile.AgeDefinition.FromYear6, Profile.Profile.AgeDefinition.FromYear12, Profile.Profile.AgeDefinition.FromYear16 })
            {
                TAge item = new TAge(age);
                cmbAge.Items.Add(item);
                if (age == _setupModel.age)
                {
                    cmbAge.SelectedItem = item;
                }
            }
            chkAutostart.Checked = _setupModel.Autostart;
            chkStartAsChild.Checked = _setupModel.StartAsChild;

            foreach (String stext in ProfileManager.getInstance().SecurityQuestions)
            {
                cmbSecurityQuestion.Items.Add(stext);
            }
            // Setting SelectedIndex raises SelectedIndexChanged, so txtOwnQuestion is enabled or
            // disabled right away; -1 clears the selection, and an index past the list end throws
            // ArgumentOutOfRangeException.
            cmbSecurityQuestion.SelectedIndex = _setupModel.questionIndex;
        }

        private void cmbSecurityQuestion_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the own question, the only choice that lets the parent type a question.
            txtOwnQuestion.Enabled = cmbSecurityQuestion.SelectedIndex == 0;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            _setupModel.AdminPassword = txtPassword.Text;
            _setupModel.AdminPasswordConfirm = txtPasswordConfirm.Text;
            // Only equality is checked, so two empty fields pass this check.
            if (_setupModel.AdminPassword != _setupModel.AdminPasswordConfirm)
            {
                MessageBox.Show(Resources.setup_password_mismatch, Resources.setup_title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning leaves the dialog open with the passwords entered; no other model
                // field has been changed yet.
                return;
            }
            _setupModel.age = ((TAge)cmbAge.SelectedItem).Age;
            _setupModel.Autostart = chkAutostart.Checked;
            _setupModel.StartAsChild = chkStartAsChild.Checked;
            _setupModel.questionIndex = cmbSecurityQuestion.SelectedIndex;
            // The own question is kept only while index 0 enables its box; any list question
            // stores an empty string.
            _setupModel.ownQuestion = txtOwnQuestion.Enabled ? txtOwnQuestion.Text : "";
            _setupModel.answer = txtAnswer.Text;
            // The profile is created before DialogResult is set, so the dialog closes with OK only
            // after this call returns.
            _setupModel.createInitialProfilFromSetup(_dnsConfigManager);
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// ControlBox is off, so the title bar has no close box; Escape and btnCancel both close
        /// with Abort, which differs from the Cancel used by the login dialogs.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblIntro = new Label();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.lblPasswordConfirm = new Label();
            this.txtPasswordConfirm = new TextBox();
            this.lblAge = new Label();
            this.cmbAge = new ComboBox();
            this.chkAutostart = new CheckBox();
            this.chkStartAsChild = new CheckBox();
            this.lblSecurityQuestion = new Label();
            this.cmbSecurityQuestion = new ComboBox();
            this.lblOwnQuestion = new Label();
            this.txtOwnQuestion = new TextBox();
            this.lblAnswer = new Label();
            this.txtAnswer = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // lblIntro
            // 
            this.lblIntro.Location = new Point(12, 12);
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.Size = new Size(416, 40);
            this.lblIntro.Text = Resources.setup_intro;
            // 
            // lblPassword
            // 
            this.lblPassword.Location = new Point(12, 63);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new Size(160, 20);
            this.lblPassword.Text = Resources.setup_password;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new Point(178, 60);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(250, 20);
            this.txtPassword.TabIndex = 0;
            // 
            // lblPasswordConfirm
            // 
            this.lblPasswordConfirm.Location = new Point(12, 93);
            this.lblPasswordConfirm.Name = "lblPasswordConfirm";
            this.lblPasswordConfirm.Size = new Size(160, 20);
            this.lblPasswordConfirm.Text = Resources.setup_password_confirm;
            // 
            // txtPasswordConfirm
            // 
            this.txtPasswordConfirm.Location = new Point(178, 90);
            this.txtPasswordConfirm.Name = "txtPasswordConfirm";
            this.txtPasswordConfirm.PasswordChar = '*';
            this.txtPasswordConfirm.Size = new Size(250, 20);
            this.txtPasswordConfirm.TabIndex = 1;
            // 
            // lblAge
            // 
            this.lblAge.Location = new Point(12, 123);
            this.lblAge.Name = "lblAge";
            this.lblAge.Size = new Size(160, 20);
            this.lblAge.Text = Resources.setup_age;
            // 
            // cmbAge
            // 
            this.cmbAge.DisplayMember = "Name";
            this.cmbAge.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAge.Location = new Point(178, 120);
            this.cmbAge.Name = "cmbAge";
            this.cmbAge.Size = new Size(250, 21);
            this.cmbAge.TabIndex = 2;
            // 
            // chkAutostart
            // 
            this.chkAutostart.Location = new Point(12, 152);
            this.chkAutostart.Name = "chkAutostart";
            this.chkAutostart.Size = new Size(416, 22);
            this.chkAutostart.TabIndex = 3;
            this.chkAutostart.Text = Resources.setup_autostart;
            this.chkAutostart.UseVisualStyleBackColor = true;
            // 
            // chkStartAsChild
            // 
            this.chkStartAsChild.Location = new Point(12, 178);
            this.chkStartAsChild.Name = "chkStartAsChild";
            this.chkStartAsChild.Size = new Size(416, 22);
            this.chkStartAsChild.TabIndex = 4;
            this.chkStartAsChild.Text = Resources.setup_start_as_child;
            this.chkStartAsChild.UseVisualStyleBackColor = true;
            // 
            // lblSecurityQuestion
            // 
            this.lblSecurityQuestion.Location = new Point(12, 215);
            this.lblSecurityQuestion.Name = "lblSecurityQuestion";
            this.lblSecurityQuestion.Size = new Size(160, 20);
            this.lblSecurityQuestion.Text = Resources.setup_security_question;
            // 
            // cmbSecurityQuestion
            // 
            this.cmbSecurityQuestion.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSecurityQuestion.Location = new Point(178, 212);
            this.cmbSecurityQuestion.Name = "cmbSecurityQuestion";
            this.cmbSecurityQuestion.Size = new Size(250, 21);
            this.cmbSecurityQuestion.TabIndex = 5;
            this.cmbSecurityQuestion.SelectedIndexChanged += new EventHandler(this.cmbSecurityQuestion_SelectedIndexChanged);
            // 
            // lblOwnQuestion
            // 
            this.lblOwnQuestion.Location = new Point(12, 245);
            this.lblOwnQuestion.Name = "lblOwnQuestion";
            this.lblOwnQuestion.Size = new Size(160, 20);
            this.lblOwnQuestion.Text = Resources.setup_own_question;
            // 
            // txtOwnQuestion
            // 
            this.txtOwnQuestion.Location = new Point(178, 242);
            this.txtOwnQuestion.Name = "txtOwnQuestion";
            this.txtOwnQuestion.Size = new Size(250, 20);
            this.txtOwnQuestion.TabIndex = 6;
            // 
            // lblAnswer
            // 
            this.lblAnswer.Location = new Point(12, 275);
            this.lblAnswer.Name = "lblAnswer";
            this.lblAnswer.Size = new Size(160, 20);
            this.lblAnswer.Text = Resources.setup_answer;
            // 
            // txtAnswer
            // 
            this.txtAnswer.Location = new Point(178, 272);
            this.txtAnswer.Name = "txtAnswer";
            this.txtAnswer.Size = new Size(250, 20);
            this.txtAnswer.TabIndex = 7;
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(262, 312);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(80, 26);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = Resources.btn_ok;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Abort;
            this.btnCancel.Location = new Point(348, 312);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(80, 26);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = Resources.btn_cancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmSetup
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(440, 374);
            this.ControlBox = false;
            this.Controls.Add(this.lblIntro);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblPasswordConfirm);
            this.Controls.Add(this.txtPasswordConfirm);
            this.Controls.Add(this.lblAge);
            this.Controls.Add(this.cmbAge);
            this.Controls.Add(this.chkAutostart);
            this.Controls.Add(this.chkStartAsChild);
            this.Controls.Add(this.lblSecurityQuestion);
            this.Controls.Add(this.cmbSecurityQuestion);
            this.Controls.Add(this.lblOwnQuestion);
            this.Controls.Add(this.txtOwnQuestion);
            this.Controls.Add(this.lblAnswer);
            this.Controls.Add(this.txtAnswer);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "frmSetup";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Resources.setup_title;
            this.TopMost = true;
            this.Load += new EventHandler(this.frmSetup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
