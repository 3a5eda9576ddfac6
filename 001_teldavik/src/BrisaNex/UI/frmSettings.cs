/*
 * Settings dialog that edits the child profiles held by ProfileManager and the global options
 * wrapped in a ConfigurationModel. getInstance hands out one shared form, which is forgotten again
 * when it closes. On Load the form fills the combo box sources and wraps each profile in a
 * ProfileModel. Most text boxes and check boxes are bound to those models, so edits reach them
 * through data binding. The start mode, autostart flag and security question index are copied back
 * by hand in doneBtn_Click. Adding or deleting a profile goes through ProfileManager first and is
 * then mirrored in profileModelBindingSource, so both lists keep the same order.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


using SydaDor.DataModel;
using BrisaNex.DataModel;
using teldavik.dns.Utils;
using teldavik.dns.Profile;
using BrisaNex.Support;
using BrisaNex.UI;
using Microsoft.Win32;
using Resources = teldavik.dns.Properties.Resources;

namespace BrisaNex.UI
{
    public class frmSettings : Form
    {
        /// <summary>
        /// Created in frmSettings_Load from the ProfileManager and null before that, so
        /// doneBtn_Click depends on Load having run.
        /// </summary>
        protected ConfigurationModel _configurationModel;
        /// <summary>
        /// True from construction until the end of frmSettings_Load; while it is set,
        /// checkBoxDynDns_Click shows no warning.
        /// </summary>
        private bool loadMode;

        /// <summary>
        /// Shared instance returned by getInstance; frmSettings_FormClosed clears it so that the
        /// next call builds a new form.
        /// </summary>
        protected static frmSettings _frmSettings;

        /// <summary>
        /// Owns the binding sources created in InitializeComponent and is disposed together with
        /// the form.
        /// </summary>
        private IContainer components;
        private TabControl tabControl;
        private TabPage accounts;
        private TabPage settings;
        private Button doneBtn;
        private Label label1;
        private ListBox listBoxProfiles;
        private TabPage dyndns;
        private TextBox textBoxDynDnsDomain;
        private Label label5;
        private Label label4;
        private TextBox textBoxPassword;
        private Label label3;
        private TextBox textBoxLoginname;
        private Label label2;
        private Button delBtn;
        private Button addBtn;
        private ComboBox comboBoxAge;
        private CheckBox checkBoxIPv6;
        private TextBox textBoxAdminPassword;
        private Label label6;
        private GroupBox groupBoxDynDNS;
        private ComboBox comboBoxDynDnsInterval;
        private Label label10;
        private TextBox textBox1;
        private Label label7;
        private TextBox textBox2;
        private Label label8;
        private CheckBox checkBoxDynDns;
        private BindingSource profileModelBindingSource;
        private BindingSource configurationModelBindingSource;
        private BindingSource bindingSourceAge;
        private BindingSource bindingSourceIntervals;
        private TabPage start;
        private CheckBox checkBoxAutostart;
        private TabPage helpinfo;
        private LinkLabel dataPolicyLink;
        private Label label14;
        private LinkLabel usageLink;
        private Label label13;
        private LinkLabel faqLink;
        private Label label12;
        private Label label11;
        private RadioButton radLoginChild;
        private RadioButton radLoginParent;
        private ComboBox comboBoxProfiles;
        private BindingSource profilesBindingSource;
        private PictureBox pictureBox1;
        private Label label15;
        private TextBox txtAnswer;
        private TextBox txtOwnQuestion;
        private ComboBox cmbSecurityQuestion;
        private Label label9;
        private BindingSource bindingSourceQuestions;
        private LinkLabel imprintLink;
        private Label label16;
        private TabPage tabPageAdminInstall;
        private GroupBox groupBox1;
        private TextBox txtDeactIPNet;
        private Label label18;
        private TextBox txtDeactDomain;
        private Label label19;
        private CheckBox chkDeactivation;
        private ucEasyLanguage ucEasyLanguage1;


        public frmSettings()
        {
            // Set before InitializeComponent so that any events raised while the controls are
            // built already see load mode.
            loadMode = true;

            InitializeComponent();
            // Tab index 0 plus one, the same mapping that tabControl_SelectedIndexChanged applies
            // later.
            this.ucEasyLanguage1.easyLanguageIndex = 1;
            if (AccessibilityHelper.IsCleanContent)
            {
                this.pictureBox1.Visible = false;
            }
        }

        /// <summary>
        /// Rebuilds the start-profile combo box from a new array snapshot of ProfilesList and
        /// restores the old selection, clamped to the new item count. With index 3 and two items
        /// left it selects 1; with no items it selects -1. It then refreshes the current profile
        /// bindings and repaints the list box so that changed logins show.
        /// </summary>
        public void reloadData()
        {
            int index = comboBoxProfiles.SelectedIndex;
            profilesBindingSource.DataSource = ProfileManager.getInstance().ProfilesList.ToArray();
            comboBoxProfiles.DataSource = profilesBindingSource.DataSource;
            comboBoxProfiles.SelectedIndex = Math.Min(index, comboBoxProfiles.Items.Count - 1);
            profileModelBindingSource.ResetCurrentItem();
            listBoxProfiles.Invalidate();
        }

        /// <summary>
        /// Creates the form on the first call and again after each close; between those, every
        /// caller gets the same instance.
        /// </summary>
        public static frmSettings getInstance()
        {
            if (_frmSettings == null)
            {
                _frmSettings = new frmSettings();
            }
            return _frmSettings;
        }

        /// <summary>
        /// Order matters: data sources and models are attached before the radio buttons, combo
        /// indexes and tab removal are set, and loadMode is cleared only at the end.
        /// </summary>
        private void frmSettings_Load(object sender, EventArgs e)
        {
            ProfileManager pm = ProfileManager.getInstance();

            List<TAge> ages = new List<TAge>
            {
                new TAge(Profile.AgeDefinition.FromYear0),
                new TAge(Profile.AgeDefinition.FromYear6),
                new TAge(Profile.AgeDefinition.FromYear12),
                new TAge(Profile.AgeDefinition.FromYear16)
            };
            // Age choices come from Profile.AgeDefinition; the box shows Name and writes Age to
            // the current profile through its SelectedValue binding.
            bindingSourceAge.DataSource = ages;
            comboBoxAge.DataSource = bindingSourceAge.DataSource;
            comboBoxAge.DisplayMember = "Name";
            comboBoxAge.ValueMember = "Age";

            // Each entry pairs a display name with a minute count, for example 60 for one hour and
            // 5 for five minutes; Value is what the SelectedValue binding stores in
            // DynDnsInterval.
            List<TInterval> dynDnsIntervals = new List<TInterval>
            {
                new TInterval("1 Stunde", 60),
                new TInterval("2 Stunde", 120),
                new TInterval("5 Stunde", 300),
                new TInterval("12 Stunde", 720),
                new TInterval("24 Stunde", 1440),
                new TInterval("5 Minuten", 5),
                new TInterval("15 Minuten", 15)
            };
            bindingSourceIntervals.DataSource = dynDnsIntervals;
            comboBoxDynDnsInterval.DataSource = bindingSourceIntervals.DataSource;
            comboBoxDynDnsInterval.DisplayMember = "Name";
            comboBoxDynDnsInterval.ValueMember = "Value";

            // This is an array snapshot, so later profile changes reach this combo box only
            // through reloadData.
            profilesBindingSource.DataSource = pm.ProfilesList.ToArray();
            comboBoxProfiles.DataSource = profilesBindingSource.DataSource;
            comboBoxProfiles.DisplayMember = "login";

            // Profiles are added in ProfilesList order, so a list box index is also an index into
            // the ProfileManager list; delBtn_Click relies on this.
            foreach (Profile row in pm.ProfilesList)
            {
                profileModelBindingSource.Add(new ProfileModel(row));
            }
            _configurationModel = new ConfigurationModel(pm);
            configurationModelBindingSource.Add(_configurationModel);

            // Setting Checked here raises checkBoxAutostart_CheckedChanged when the stored value
            // is true, so the startup registration also runs during load.
            checkBoxAutostart.Checked = _configurationModel.Autostart;

            // In child mode StartAsChildIndex picks the start profile; in parent mode the
            // selection is cleared to -1.
            if (_configurationModel.StartAsChild)
            {
                radLoginChild.Checked = true;
                radLoginParent.Checked = false;

                comboBoxProfiles.SelectedIndex = _configurationModel.StartAsChildIndex;
                
            } else
            {
                radLoginChild.Checked = false;
                radLoginParent.Checked = true;
                comboBoxProfiles.SelectedIndex = -1;
            }
            comboBoxProfiles.Enabled = radLoginChild.Checked;

            foreach (String stext in pm.SecurityQuestions)
            {
                this.cmbSecurityQuestion.Items.Add(stext);
            }
            // Index 0 means a question the user writes, so only then is the free-text box enabled;
            // otherwise any stored own question is blanked in both the model and the box.
            cmbSecurityQuestion.SelectedIndex = _configurationModel.questionIndex;
            txtOwnQuestion.Enabled = _configurationModel.questionIndex == 0;
            if (!txtOwnQuestion.Enabled)
            {
                _configurationModel.ownQuestion = "";
                txtOwnQuestion.Text = "";
            }

            // The deactivation tab is kept only for admin installs; otherwise it is removed from
            // the tab collection.
            if (pm.isAdminInstall)
            {
                tabPageAdminInstall.Show();
            } else
            {
                tabControl.TabPages.Remove(tabPageAdminInstall);
            }
            // Cleared last, so the DynDNS warning appears only for clicks the user makes.
            loadMode = false;
        }



        /// <summary>
        /// Registers a placeholder profile with ProfileManager, adds a matching ProfileModel and
        /// makes it current. It then rebuilds the combo box and selects the login text so the user
        /// can type a name over it.
        /// </summary>
        private void addBtn_Click(object sender, EventArgs e)
        {
            Profile exampleProfile = ProfileManager.getInstance().addProfile("Kinder Profil", "", Profile.AgeDefinition.FromYear6, "");
            profileModelBindingSource.Add(new ProfileModel(exampleProfile));
            profileModelBindingSource.CurrencyManager.Position = profileModelBindingSource.Count - 1;
            reloadData();

            textBoxLoginname.SelectAll();
            textBoxLoginname.Focus();
        }


        /// <summary>
        /// Nothing happens without a selection (index -1) or if the user declines the confirmation.
        /// </summary>
        private void delBtn_Click(object sender, EventArgs e)
        {
            int index = listBoxProfiles.SelectedIndex;
            if (index >= 0)
            {
                if (MessageBox.Show("Soll das markierte Profil wirklich gelöscht werden ?", "Kinder Profil löschen", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes) { 
                    // The binding list is changed only when the manager reports success, which
                    // keeps both lists aligned.
                    if (ProfileManager.getInstance().removeProfile(index))
                    {
                        profileModelBindingSource.RemoveAt(index);
                        reloadData();
                    }
                }
            }
        }

        private void profileModelBindingSource_CurrentChanged(object sender, EventArgs e)
        {
            this.textBoxDynDnsDomain.Enabled = true;
        }


        private void checkBoxDynDns_CheckedChanged(object sender, EventArgs e)
        {
            // The DynDNS fields follow the check box, which is bound to UseDynDns.
            this.groupBoxDynDNS.Enabled = this.checkBoxDynDns.Checked;
            this.textBoxDynDnsDomain.Enabled = true;
        }


        private void checkBoxAutostart_CheckedChanged(object sender, EventArgs e)
        {
            // The registration is updated right away on every change, not when Done is pressed.
            StartOptions.RegisterAsStartup(checkBoxAutostart.Checked, Application.ExecutablePath);
            if (!checkBoxAutostart.Checked)
            {
                AppController.getInstance().ShowNoAutostartWarning();
            }
        }


        /// <summary>
        /// The link handlers open a fixed page through Process.Start; any exception is caught and
        /// ignored, so a failed launch leaves the dialog as it was.
        /// </summary>
        private void faqLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("https://www.familyfilter.example/faq/");
            }
            catch (Exception)
            {
            }
        }

        private void usageLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("https://www.familyfilter.example/nutzungsbedingungen/");
            }
            catch (Exception)
            {
            }
        }

        private void dataPolicyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("https://www.familyfilter.example/datenschutz/");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both radio handlers set the same state, so whichever one fires, the profile combo box is
        /// enabled only in child mode.
        /// </summary>
        private void radLoginParent_CheckedChanged(object sender, EventArgs e)
        {
            this.comboBoxProfiles.Enabled = this.radLoginChild.Checked;
        }

        private void radLoginChild_CheckedChanged(object sender, EventArgs e)
        {
            this.comboBoxProfiles.Enabled = this.radLoginChild.Checked;
        }

        private void comboBoxProfiles_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies the controls that have no data binding into the model; bound fields were already
        /// written by their bindings. The button's DialogResult.OK closes a modal dialog after this
        /// runs.
        /// </summary>
        private void doneBtn_Click(object sender, EventArgs e)
        {
            _configurationModel.Autostart = checkBoxAutostart.Checked;
            if (radLoginChild.Checked)
            {
                _configurationModel.StartAsChild = true;
                _configurationModel.StartAsChildIndex = comboBoxProfiles.SelectedIndex;
            }
            else
            {
                _configurationModel.StartAsChild = false;
                _configurationModel.StartAsChildIndex = -1;
            }
            // The value is stored as a short; with no question selected, SelectedIndex is -1 and
            // -1 is stored.
            _configurationModel.questionIndex = (short)cmbSecurityQuestion.SelectedIndex;
        }

        private void txtAnswer_TextChanged(object sender, EventArgs e)
        {

        }

        private void imprintLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("https://www.familyfilter.example/impressum/");
            }
            catch (Exception)
            {
            }
        }

        private void cmbSecurityQuestion_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Re-applies the Load rule that only index 0 allows a free-text question.
            txtOwnQuestion.Enabled = cmbSecurityQuestion.SelectedIndex == 0;
        }


        private void checkBoxDynDns_Click(object sender, EventArgs e)
        {
            if (!loadMode)
            {
                MessageBox.Show(Resources.mb_dyndns_warning,
                    Resources.mb_dyndns_warning_title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// The help text index is the tab index plus one, pairing tabs 0 to 5 with descriptions 1
        /// to 6 set in InitializeComponent.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ucEasyLanguage1.easyLanguageIndex = this.tabControl.SelectedIndex + 1;
        }

        private void frmSettings_FormClosed(object sender, FormClosedEventArgs e)
        {
            _frmSettings = null;
        }

        /// <summary>
        /// Disposes the container that holds the binding sources, then lets Form dispose the
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, loads their layout and text from the form's resources, and wires
        /// the event handlers. The binding property names given as strings must match the members
        /// of ProfileModel and ConfigurationModel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmSettings));
            this.tabControl = new TabControl();
            this.accounts = new TabPage();
            this.comboBoxAge = new ComboBox();
            this.profileModelBindingSource = new BindingSource(this.components);
            this.textBoxDynDnsDomain = new TextBox();
            this.label5 = new Label();
            this.label4 = new Label();
            this.textBoxPassword = new TextBox();
            this.label3 = new Label();
            this.textBoxLoginname = new TextBox();
            this.label2 = new Label();
            this.delBtn = new Button();
            this.addBtn = new Button();
            this.label1 = new Label();
            this.listBoxProfiles = new ListBox();
            this.settings = new TabPage();
            this.label15 = new Label();
            this.txtAnswer = new TextBox();
            this.configurationModelBindingSource = new BindingSource(this.components);
            this.txtOwnQuestion = new TextBox();
            this.cmbSecurityQuestion = new ComboBox();
            this.label9 = new Label();
            this.checkBoxIPv6 = new CheckBox();
            this.textBoxAdminPassword = new TextBox();
            this.label6 = new Label();
            this.start = new TabPage();
            this.comboBoxProfiles = new ComboBox();
            this.radLoginChild = new RadioButton();
            this.radLoginParent = new RadioButton();
            this.checkBoxAutostart = new CheckBox();
            this.dyndns = new TabPage();
            this.groupBoxDynDNS = new GroupBox();
            this.comboBoxDynDnsInterval = new ComboBox();
            this.label10 = new Label();
            this.textBox1 = new TextBox();
            this.label7 = new Label();
            this.textBox2 = new TextBox();
            this.label8 = new Label();
            this.checkBoxDynDns = new CheckBox();
            this.helpinfo = new TabPage();
            this.imprintLink = new LinkLabel();
            this.label16 = new Label();
            this.dataPolicyLink = new LinkLabel();
            this.label14 = new Label();
            this.usageLink = new LinkLabel();
            this.label13 = new Label();
            this.faqLink = new LinkLabel();
            this.label12 = new Label();
            this.label11 = new Label();
            this.tabPageAdminInstall = new TabPage();
            this.groupBox1 = new GroupBox();
            this.chkDeactivation = new CheckBox();
            this.txtDeactIPNet = new TextBox();
            this.label18 = new Label();
            this.txtDeactDomain = new TextBox();
            this.label19 = new Label();
            this.doneBtn = new Button();
            this.bindingSourceAge = new BindingSource(this.components);
            this.bindingSourceIntervals = new BindingSource(this.components);
            this.profilesBindingSource = new BindingSource(this.components);
            this.pictureBox1 = new PictureBox();
            this.bindingSourceQuestions = new BindingSource(this.components);
            this.ucEasyLanguage1 = new ucEasyLanguage();
            this.tabControl.SuspendLayout();
            this.accounts.SuspendLayout();
            ((ISupportInitialize)(this.profileModelBindingSource)).BeginInit();
            this.settings.SuspendLayout();
            ((ISupportInitialize)(this.configurationModelBindingSource)).BeginInit();
            this.start.SuspendLayout();
            this.dyndns.SuspendLayout();
            this.groupBoxDynDNS.SuspendLayout();
            this.helpinfo.SuspendLayout();
            this.tabPageAdminInstall.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.bindingSourceAge)).BeginInit();
            ((ISupportInitialize)(this.bindingSourceIntervals)).BeginInit();
            ((ISupportInitialize)(this.profilesBindingSource)).BeginInit();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((ISupportInitialize)(this.bindingSourceQuestions)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Controls.Add(this.accounts);
            this.tabControl.Controls.Add(this.settings);
            this.tabControl.Controls.Add(this.start);
            this.tabControl.Controls.Add(this.dyndns);
            this.tabControl.Controls.Add(this.helpinfo);
            this.tabControl.Controls.Add(this.tabPageAdminInstall);
            this.tabControl.Multiline = true;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // accounts
            // 
            resources.ApplyResources(this.accounts, "accounts");
            this.accounts.Controls.Add(this.comboBoxAge);
            this.accounts.Controls.Add(this.textBoxDynDnsDomain);
            this.accounts.Controls.Add(this.label5);
            this.accounts.Controls.Add(this.label4);
            this.accounts.Controls.Add(this.textBoxPassword);
            this.accounts.Controls.Add(this.label3);
            this.accounts.Controls.Add(this.textBoxLoginname);
            this.accounts.Controls.Add(this.label2);
            this.accounts.Controls.Add(this.delBtn);
            this.accounts.Controls.Add(this.addBtn);
            this.accounts.Controls.Add(this.label1);
            this.accounts.Controls.Add(this.listBoxProfiles);
            this.accounts.Name = "accounts";
            this.accounts.UseVisualStyleBackColor = true;
            // 
            // comboBoxAge
            // 
            resources.ApplyResources(this.comboBoxAge, "comboBoxAge");
            this.comboBoxAge.DataBindings.Add(new Binding("SelectedValue", this.profileModelBindingSource, "age", true));
            this.comboBoxAge.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxAge.FormattingEnabled = true;
            this.comboBoxAge.Name = "comboBoxAge";
            // 
            // profileModelBindingSource
            // 
            this.profileModelBindingSource.AllowNew = true;
            this.profileModelBindingSource.DataSource = typeof(ProfileModel);
            this.profileModelBindingSource.CurrentChanged += new EventHandler(this.profileModelBindingSource_CurrentChanged);
            // 
            // textBoxDynDnsDomain
            // 
            resources.ApplyResources(this.textBoxDynDnsDomain, "textBoxDynDnsDomain");
            this.textBoxDynDnsDomain.DataBindings.Add(new Binding("Text", this.profileModelBindingSource, "DomainAccount", true));
            this.textBoxDynDnsDomain.Name = "textBoxDynDnsDomain";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.DataBindings.Add(new Binding("Text", this.profileModelBindingSource, "password", true));
            this.textBoxPassword.Name = "textBoxPassword";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textBoxLoginname
            // 
            resources.ApplyResources(this.textBoxLoginname, "textBoxLoginname");
            this.textBoxLoginname.DataBindings.Add(new Binding("Text", this.profileModelBindingSource, "login", true));
            this.textBoxLoginname.Name = "textBoxLoginname";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // delBtn
            // 
            resources.ApplyResources(this.delBtn, "delBtn");
            this.delBtn.Name = "delBtn";
            this.delBtn.UseVisualStyleBackColor = true;
            this.delBtn.Click += new EventHandler(this.delBtn_Click);
            // 
            // addBtn
            // 
            resources.ApplyResources(this.addBtn, "addBtn");
            this.addBtn.Name = "addBtn";
            this.addBtn.UseVisualStyleBackColor = true;
            this.addBtn.Click += new EventHandler(this.addBtn_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.AccessibleRole = AccessibleRole.None;
            this.label1.Name = "label1";
            // 
            // listBoxProfiles
            // 
            resources.ApplyResources(this.listBoxProfiles, "listBoxProfiles");
            this.listBoxProfiles.DataSource = this.profileModelBindingSource;
            this.listBoxProfiles.DisplayMember = "login";
            this.listBoxProfiles.FormattingEnabled = true;
            this.listBoxProfiles.Name = "listBoxProfiles";
            // 
            // settings
            // 
            this.settings.Controls.Add(this.label15);
            this.settings.Controls.Add(this.txtAnswer);
            this.settings.Controls.Add(this.txtOwnQuestion);
            this.settings.Controls.Add(this.cmbSecurityQuestion);
            this.settings.Controls.Add(this.label9);
            this.settings.Controls.Add(this.checkBoxIPv6);
            this.settings.Controls.Add(this.textBoxAdminPassword);
            this.settings.Controls.Add(this.label6);
            resources.ApplyResources(this.settings, "settings");
            this.settings.Name = "settings";
            this.settings.UseVisualStyleBackColor = true;
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // txtAnswer
            // 
            resources.ApplyResources(this.txtAnswer, "txtAnswer");
            this.txtAnswer.DataBindings.Add(new Binding("Text", this.configurationModelBindingSource, "answer", true));
            this.txtAnswer.Name = "txtAnswer";
            this.txtAnswer.TextChanged += new EventHandler(this.txtAnswer_TextChanged);
            // 
            // configurationModelBindingSource
            // 
            this.configurationModelBindingSource.DataSource = typeof(ConfigurationModel);
            // 
            // txtOwnQuestion
            // 
            resources.ApplyResources(this.txtOwnQuestion, "txtOwnQuestion");
            this.txtOwnQuestion.DataBindings.Add(new Binding("Text", this.configurationModelBindingSource, "ownQuestion", true));
            this.txtOwnQuestion.Name = "txtOwnQuestion";
            // 
            // cmbSecurityQuestion
            // 
            resources.ApplyResources(this.cmbSecurityQuestion, "cmbSecurityQuestion");
            this.cmbSecurityQuestion.FormattingEnabled = true;
            this.cmbSecurityQuestion.Name = "cmbSecurityQuestion";
            this.cmbSecurityQuestion.SelectedIndexChanged += new EventHandler(this.cmbSecurityQuestion_SelectedIndexChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // checkBoxIPv6
            // 
            resources.ApplyResources(this.checkBoxIPv6, "checkBoxIPv6");
            this.checkBoxIPv6.Checked = true;
            this.checkBoxIPv6.CheckState = CheckState.Checked;
            this.checkBoxIPv6.DataBindings.Add(new Binding("Checked", this.configurationModelBindingSource, "useIPV6", true));
            this.checkBoxIPv6.Name = "checkBoxIPv6";
            this.checkBoxIPv6.UseVisualStyleBackColor = true;
            // 
            // textBoxAdminPassword
            // 
            resources.ApplyResources(this.textBoxAdminPassword, "textBoxAdminPassword");
            this.textBoxAdminPassword.DataBindings.Add(new Binding("Text", this.configurationModelBindingSource, "AdminPassword", true));
            this.textBoxAdminPassword.Name = "textBoxAdminPassword";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // start
            // 
            this.start.Controls.Add(this.comboBoxProfiles);
            this.start.Controls.Add(this.radLoginChild);
            this.start.Controls.Add(this.radLoginParent);
            this.start.Controls.Add(this.checkBoxAutostart);
            resources.ApplyResources(this.start, "start");
            this.start.Name = "start";
            this.start.UseVisualStyleBackColor = true;
            // 
            // comboBoxProfiles
            // 
            resources.ApplyResources(this.comboBoxProfiles, "comboBoxProfiles");
            this.comboBoxProfiles.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxProfiles.FormattingEnabled = true;
            this.comboBoxProfiles.Name = "comboBoxProfiles";
            this.comboBoxProfiles.SelectedIndexChanged += new EventHandler(this.comboBoxProfiles_SelectedIndexChanged);
            // 
            // radLoginChild
            // 
            resources.ApplyResources(this.radLoginChild, "radLoginChild");
            this.radLoginChild.Name = "radLoginChild";
            this.radLoginChild.TabStop = true;
            this.radLoginChild.UseVisualStyleBackColor = true;
            this.radLoginChild.CheckedChanged += new EventHandler(this.radLoginChild_CheckedChanged);
            // 
            // radLoginParent
            // 
            resources.ApplyResources(this.radLoginParent, "radLoginParent");
            this.radLoginParent.Name = "radLoginParent";
            this.radLoginParent.TabStop = true;
            this.radLoginParent.UseVisualStyleBackColor = true;
            this.radLoginParent.CheckedChanged += new EventHandler(this.radLoginParent_CheckedChanged);
            // 
            // checkBoxAutostart
            // 
            resources.ApplyResources(this.checkBoxAutostart, "checkBoxAutostart");
            this.checkBoxAutostart.Name = "checkBoxAutostart";
            this.checkBoxAutostart.UseVisualStyleBackColor = true;
            this.checkBoxAutostart.CheckedChanged += new EventHandler(this.checkBoxAutostart_CheckedChanged);
            // 
            // dyndns
            // 
            this.dyndns.CausesValidation = false;
            this.dyndns.Controls.Add(this.groupBoxDynDNS);
            this.dyndns.Controls.Add(this.checkBoxDynDns);
            resources.ApplyResources(this.dyndns, "dyndns");
            this.dyndns.Name = "dyndns";
            this.dyndns.UseVisualStyleBackColor = true;
            // 
            // groupBoxDynDNS
            // 
            resources.ApplyResources(this.groupBoxDynDNS, "groupBoxDynDNS");
            this.groupBoxDynDNS.BackColor = Color.Transparent;
            this.groupBoxDynDNS.Controls.Add(this.comboBoxDynDnsInterval);
            this.groupBoxDynDNS.Controls.Add(this.label10);
            this.groupBoxDynDNS.Controls.Add(this.textBox1);
            this.groupBoxDynDNS.Controls.Add(this.label7);
            this.groupBoxDynDNS.Controls.Add(this.textBox2);
            this.groupBoxDynDNS.Controls.Add(this.label8);
            this.groupBoxDynDNS.Name = "groupBoxDynDNS";
            this.groupBoxDynDNS.TabStop = false;
            // 
            // comboBoxDynDnsInterval
            // 
            resources.ApplyResources(this.comboBoxDynDnsInterval, "comboBoxDynDnsInterval");
            this.comboBoxDynDnsInterval.DataBindings.Add(new Binding("SelectedValue", this.configurationModelBindingSource, "DynDnsInterval", true));
            this.comboBoxDynDnsInterval.FormattingEnabled = true;
            this.comboBoxDynDnsInterval.Name = "comboBoxDynDnsInterval";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.DataBindings.Add(new Binding("Text", this.configurationModelBindingSource, "DynDnsPassword", true));
            this.textBox1.Name = "textBox1";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // textBox2
            // 
            resources.ApplyResources(this.textBox2, "textBox2");
            this.textBox2.DataBindings.Add(new Binding("Text", this.configurationModelBindingSource, "DynDnsLogin", true));
            this.textBox2.Name = "textBox2";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // checkBoxDynDns
            // 
            resources.ApplyResources(this.checkBoxDynDns, "checkBoxDynDns");
            this.checkBoxDynDns.DataBindings.Add(new Binding("Checked", this.configurationModelBindingSource, "UseDynDns", true));
            this.checkBoxDynDns.Name = "checkBoxDynDns";
            this.checkBoxDynDns.UseVisualStyleBackColor = true;
            this.checkBoxDynDns.CheckedChanged += new EventHandler(this.checkBoxDynDns_CheckedChanged);
            this.checkBoxDynDns.Click += new EventHandler(this.checkBoxDynDns_Click);
            // 
            // helpinfo
            // 
            this.helpinfo.Controls.Add(this.imprintLink);
            this.helpinfo.Controls.Add(this.label16);
            this.helpinfo.Controls.Add(this.dataPolicyLink);
            this.helpinfo.Controls.Add(this.label14);
            this.helpinfo.Controls.Add(this.usageLink);
            this.helpinfo.Controls.Add(this.label13);
            this.helpinfo.Controls.Add(this.faqLink);
            this.helpinfo.Controls.Add(this.label12);
            this.helpinfo.Controls.Add(this.label11);
            resources.ApplyResources(this.helpinfo, "helpinfo");
            this.helpinfo.Name = "helpinfo";
            this.helpinfo.UseVisualStyleBackColor = true;
            // 
            // imprintLink
            // 
            resources.ApplyResources(this.imprintLink, "imprintLink");
            this.imprintLink.Name = "imprintLink";
            this.imprintLink.TabStop = true;
            this.imprintLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.imprintLink_LinkClicked);
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // dataPolicyLink
            // 
            resources.ApplyResources(this.dataPolicyLink, "dataPolicyLink");
            this.dataPolicyLink.Name = "dataPolicyLink";
            this.dataPolicyLink.TabStop = true;
            this.dataPolicyLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.dataPolicyLink_LinkClicked);
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // usageLink
            // 
            resources.ApplyResources(this.usageLink, "usageLink");
            this.usageLink.Name = "usageLink";
            this.usageLink.TabStop = true;
            this.usageLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.usageLink_LinkClicked);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // faqLink
            // 
            resources.ApplyResources(this.faqLink, "faqLink");
            this.faqLink.Name = "faqLink";
            this.faqLink.TabStop = true;
            this.faqLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.faqLink_LinkClicked);
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // tabPageAdminInstall
            // 
            this.tabPageAdminInstall.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.tabPageAdminInstall, "tabPageAdminInstall");
            this.tabPageAdminInstall.Name = "tabPageAdminInstall";
            this.tabPageAdminInstall.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackColor = Color.Transparent;
            this.groupBox1.Controls.Add(this.chkDeactivation);
            this.groupBox1.Controls.Add(this.txtDeactIPNet);
            this.groupBox1.Controls.Add(this.label18);
            this.groupBox1.Controls.Add(this.txtDeactDomain);
            this.groupBox1.Controls.Add(this.label19);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // chkDeactivation
            // 
            resources.ApplyResources(this.chkDeactivation, "chkDeactivation");
            this.chkDeactivation.DataBindings.Add(new Binding("Checked", this.configurationModelBindingSource, "Deactivation_Feature", true));
            this.chkDeactivation.Name = "chkDeactivation";
            this.chkDeactivation.UseVisualStyleBackColor = true;
            // 
            // txtDeactIPNet
            // 
            resources.ApplyResources(this.txtDeactIPNet, "txtDeactIPNet");
            this.txtDeactIPNet.DataBindings.Add(new Binding("Text", this.configurationModelBindingSource, "Deactivation_IpNetwork", true));
            this.txtDeactIPNet.Name = "txtDeactIPNet";
            // 
            // label18
            // 
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            // 
            // txtDeactDomain
            // 
            resources.ApplyResources(this.txtDeactDomain, "txtDeactDomain");
            this.txtDeactDomain.DataBindings.Add(new Binding("Text", this.configurationModelBindingSource, "Deactivation_Domain", true));
            this.txtDeactDomain.Name = "txtDeactDomain";
            // 
            // label19
            // 
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            // 
            // doneBtn
            // 
            resources.ApplyResources(this.doneBtn, "doneBtn");
            this.doneBtn.DialogResult = DialogResult.OK;
            this.doneBtn.FlatAppearance.BorderColor = Color.FromArgb(224, 224, 224);
            this.doneBtn.Name = "doneBtn";
            this.doneBtn.UseVisualStyleBackColor = true;
            this.doneBtn.Click += new EventHandler(this.doneBtn_Click);
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // ucEasyLanguage1
            // 
            resources.ApplyResources(this.ucEasyLanguage1, "ucEasyLanguage1");
            this.ucEasyLanguage1.AccessibleRole = AccessibleRole.PushButton;
            this.ucEasyLanguage1.easyLanguageDescription = "";
            this.ucEasyLanguage1.easyLanguageDescription_1 = "el-settings-1";
            this.ucEasyLanguage1.easyLanguageDescription_2 = "el-settings-2";
            this.ucEasyLanguage1.easyLanguageDescription_3 = "el-settings-3";
            this.ucEasyLanguage1.easyLanguageDescription_4 = "el-settings-4";
            this.ucEasyLanguage1.easyLanguageDescription_5 = "el-settings-5";
            this.ucEasyLanguage1.easyLanguageDescription_6 = "el-settings-6";
            this.ucEasyLanguage1.easyLanguageDescription_7 = "";
            this.ucEasyLanguage1.easyLanguageDescription_8 = "";
            this.ucEasyLanguage1.easyLanguageIndex = 0;
            this.ucEasyLanguage1.Name = "ucEasyLanguage1";
            // 
            // frmSettings
            // 
            this.AcceptButton = this.doneBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ControlBox = false;
            this.Controls.Add(this.ucEasyLanguage1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.doneBtn);
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "frmSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new EventHandler(this.frmSettings_Load);
            this.FormClosed += new FormClosedEventHandler(this.frmSettings_FormClosed);
            this.tabControl.ResumeLayout(false);
            this.accounts.ResumeLayout(false);
            this.accounts.PerformLayout();
            ((ISupportInitialize)(this.profileModelBindingSource)).EndInit();
            this.settings.ResumeLayout(false);
            this.settings.PerformLayout();
            ((ISupportInitialize)(this.configurationModelBindingSource)).EndInit();
            this.start.ResumeLayout(false);
            this.start.PerformLayout();
            this.dyndns.ResumeLayout(false);
            this.groupBoxDynDNS.ResumeLayout(false);
            this.groupBoxDynDNS.PerformLayout();
            this.helpinfo.ResumeLayout(false);
            this.helpinfo.PerformLayout();
            this.tabPageAdminInstall.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)(this.bindingSourceAge)).EndInit();
            ((ISupportInitialize)(this.bindingSourceIntervals)).EndInit();
            ((ISupportInitialize)(this.profilesBindingSource)).EndInit();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            ((ISupportInitialize)(this.bindingSourceQuestions)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
