/*
 * Edits one upload destination, and each public property reads or writes a control directly, so
 * the values live only in the controls. The settings list dialog uses it as an editor through
 * those properties. In runner mode, set through ShowAsRunner, the name panel is hidden, OK stays
 * enabled, and SelectedAction loads and returns whole FtpActionImpl objects. Check builds a
 * temporary action from the current fields and tests its connection. The host name is cut to 30
 * bytes in the system default encoding when its box is validated.
 */
using Mivolix.Action.Ftp;
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace Mivolix.Action
{
    public class FtpDetailSettingForm : Form, IActionRunnerUI, IDisposable
    {
        private bool showAsRunner;
        private IContainer components;
        private Label hostNameLabel;
        private TextBox hostNameTextBox;
        private TextBox siteAddressTextBox;
        private Label siteAddressLabel;
        private TextBox userNameTextBox;
        private Label userNameLabel;
        private TextBox passwordTextBox;
        private Label passwordLabel;
        private CheckBox useSslCheckBox;
        private CheckBox usePassiveCheckBox;
        private CheckBox overwriteCheckBox;
        private Panel hostNamePanel;
        private Panel topPanel;
        private Panel ftpSettingPanel;
        private Button checkButton;
        private Button cancelButton;
        private Button okButton;

        public FtpDetailSettingForm()
        {
            this.InitializeComponent();
        }

        public bool OverwriteFile
        {
            get
            {
                return this.overwriteCheckBox.Checked;
            }
            set
            {
                this.overwriteCheckBox.Checked = value;
            }
        }

        public string HostName
        {
            get
            {
                return this.hostNameTextBox.Text;
            }
            set
            {
                this.hostNameTextBox.Text = value;
                // Setting Text to the value it already holds raises no TextChanged, so the OK
                // state is refreshed here too. This keeps OK disabled for a new destination with
                // no name.
                this.UpdateOkButton();
            }
        }

        public string SiteAddress
        {
            get
            {
                return this.siteAddressTextBox.Text;
            }
            set
            {
                this.siteAddressTextBox.Text = value;
            }
        }

        public string UserName
        {
            get
            {
                return this.userNameTextBox.Text;
            }
            set
            {
                this.userNameTextBox.Text = value;
            }
        }

        public string Password
        {
            get
            {
                return this.passwordTextBox.Text;
            }
            set
            {
                this.passwordTextBox.Text = value;
            }
        }

        public bool UseSsl
        {
            get
            {
                return this.useSslCheckBox.Checked;
            }
            set
            {
                this.useSslCheckBox.Checked = value;
            }
        }

        public bool UsePassive
        {
            get
            {
                return this.usePassiveCheckBox.Checked;
            }
            set
            {
                this.usePassiveCheckBox.Checked = value;
            }
        }

        /// <summary>
        /// Counts bytes in Encoding.Default, the system ANSI code page. On a double-byte code page,
        /// 15 such characters make 30 bytes and pass, while 16 make 32 and exceed.
        /// </summary>
        private static bool ExceedsByteLength(string text, int bytes)
        {
            return Encoding.Default.GetByteCount(text) > bytes;
        }

        /// <summary>
        /// Encodes one character at a time and stops at the first one that would push the total
        /// past the limit. With a limit of 30, one single-byte character plus 14 double-byte ones
        /// use 29 bytes, so the next double-byte character (31) and everything after it are
        /// dropped.
        /// </summary>
        private static string TruncateToByteLength(string text, int bytes)
        {
            int num = 0;
            StringBuilder builder = new StringBuilder();
            foreach (char ch in text)
            {
                byte[] bytes2 = Encoding.Default.GetBytes(new char[] { ch });
                if ((bytes2.Length + num) > bytes)
                {
                    break;
                }
                builder.Append(ch);
                num += bytes2.Length;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Works on the current field values without touching any stored destination. Success is
        /// reported with an information box and failure with a warning box.
        /// </summary>
        private void CheckButton_Click(object sender, EventArgs e)
        {
            FtpActionImpl impl = null;
            try
            {
                impl = this.CreateAction();
            }
            catch (UriFormatException)
            {
            }
            if ((impl != null) && impl.TestConnection())
            {
                MessageBox.Show(this, LocalizedStrings.r(), LocalizedStrings.s(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show(this, LocalizedStrings.q(), LocalizedStrings.s(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Each call makes a new object. new Uri throws UriFormatException when the site address is
        /// empty or not an absolute URI.
        /// </summary>
        private FtpActionImpl CreateAction()
        {
            return new FtpActionImpl { Name = this.HostName, UserName = this.UserName, Password = this.Password, DestinationUri = new Uri(this.SiteAddress), UseSsl = this.UseSsl, UsePassive = this.UsePassive, OverwriteFie = this.OverwriteFile };
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
        }

        private void HostNameTextBox_TextChanged(object sender, EventArgs e)
        {
            this.UpdateOkButton();
        }

        private void UpdateOkButton()
        {
            // In runner mode OK is always enabled; otherwise it needs a non-empty name.
            this.okButton.Enabled = this.showAsRunner || (this.hostNameTextBox.Text.Length > 0);
        }

        private void HostNameTextBox_Validating(object sender, CancelEventArgs e)
        {
            // Cancelling keeps focus in the box and replaces its text with the longest prefix that
            // fits in 30 bytes, so the next attempt to leave the box succeeds.
            e.Cancel = ExceedsByteLength(this.hostNameTextBox.Text, 30);
            if (e.Cancel)
            {
                this.hostNameTextBox.Text = TruncateToByteLength(this.hostNameTextBox.Text, 30);
            }
        }

        private void SiteAddressTextBox_Validating(object sender, CancelEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Passive mode starts checked and the password box masks its text. Host name edits drive
        /// the OK state and the byte-length check, and the check button runs the connection test.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FtpDetailSettingForm));
            this.hostNameLabel = new Label();
            this.hostNameTextBox = new TextBox();
            this.siteAddressTextBox = new TextBox();
            this.siteAddressLabel = new Label();
            this.userNameTextBox = new TextBox();
            this.userNameLabel = new Label();
            this.passwordTextBox = new TextBox();
            this.passwordLabel = new Label();
            this.useSslCheckBox = new CheckBox();
            this.usePassiveCheckBox = new CheckBox();
            this.overwriteCheckBox = new CheckBox();
            this.hostNamePanel = new Panel();
            this.topPanel = new Panel();
            this.ftpSettingPanel = new Panel();
            this.checkButton = new Button();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.hostNamePanel.SuspendLayout();
            this.topPanel.SuspendLayout();
            this.ftpSettingPanel.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(this.hostNameLabel, "label_hostNameLabel");
            this.hostNameLabel.Name = "label_hostNameLabel";
            resources.ApplyResources(this.hostNameTextBox, "textBox_hostName");
            this.hostNameTextBox.Name = "textBox_hostName";
            this.hostNameTextBox.TextChanged += new EventHandler(this.HostNameTextBox_TextChanged);
            this.hostNameTextBox.Validating += new CancelEventHandler(this.HostNameTextBox_Validating);
            resources.ApplyResources(this.siteAddressTextBox, "textBox_siteAddress");
            this.siteAddressTextBox.Name = "textBox_siteAddress";
            this.siteAddressTextBox.Validating += new CancelEventHandler(this.SiteAddressTextBox_Validating);
            resources.ApplyResources(this.siteAddressLabel, "label_siteAddressLabel");
            this.siteAddressLabel.Name = "label_siteAddressLabel";
            resources.ApplyResources(this.userNameTextBox, "textBox_userName");
            this.userNameTextBox.Name = "textBox_userName";
            resources.ApplyResources(this.userNameLabel, "label_userNameLabel");
            this.userNameLabel.Name = "label_userNameLabel";
            resources.ApplyResources(this.passwordTextBox, "textBox_passwordBox");
            this.passwordTextBox.Name = "textBox_passwordBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            resources.ApplyResources(this.passwordLabel, "label_passwordLabel");
            this.passwordLabel.Name = "label_passwordLabel";
            resources.ApplyResources(this.useSslCheckBox, "checkBox_useSSL");
            this.useSslCheckBox.Name = "checkBox_useSSL";
            this.useSslCheckBox.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.usePassiveCheckBox, "checkBox_autoDetect");
            this.usePassiveCheckBox.Checked = true;
            this.usePassiveCheckBox.CheckState = CheckState.Checked;
            this.usePassiveCheckBox.Name = "checkBox_autoDetect";
            this.usePassiveCheckBox.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.overwriteCheckBox, "checkBox_overwrite");
            this.overwriteCheckBox.Name = "checkBox_overwrite";
            this.overwriteCheckBox.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.hostNamePanel, "panel_hostName");
            this.hostNamePanel.Controls.Add(this.hostNameLabel);
            this.hostNamePanel.Controls.Add(this.hostNameTextBox);
            this.hostNamePanel.Name = "panel_hostName";
            resources.ApplyResources(this.topPanel, "panel_top");
            this.topPanel.Controls.Add(this.ftpSettingPanel);
            this.topPanel.Controls.Add(this.hostNamePanel);
            this.topPanel.Name = "panel_top";
            resources.ApplyResources(this.ftpSettingPanel, "panel_ftpSetting");
            this.ftpSettingPanel.Controls.Add(this.siteAddressLabel);
            this.ftpSettingPanel.Controls.Add(this.siteAddressTextBox);
            this.ftpSettingPanel.Controls.Add(this.overwriteCheckBox);
            this.ftpSettingPanel.Controls.Add(this.userNameLabel);
            this.ftpSettingPanel.Controls.Add(this.userNameTextBox);
            this.ftpSettingPanel.Controls.Add(this.usePassiveCheckBox);
            this.ftpSettingPanel.Controls.Add(this.passwordLabel);
            this.ftpSettingPanel.Controls.Add(this.useSslCheckBox);
            this.ftpSettingPanel.Controls.Add(this.passwordTextBox);
            this.ftpSettingPanel.Name = "panel_ftpSetting";
            resources.ApplyResources(this.checkButton, "button_check");
            this.checkButton.Name = "button_check";
            this.checkButton.UseVisualStyleBackColor = true;
            this.checkButton.Click += new EventHandler(this.CheckButton_Click);
            resources.ApplyResources(this.cancelButton, "button_cancel");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "button_cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.okButton, "button_ok");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "button_ok";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.OkButton_Click);
            base.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.cancelButton;
            base.Controls.Add(this.checkButton);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.okButton);
            base.Controls.Add(this.topPanel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FtpDetailSettingForm";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            this.hostNamePanel.ResumeLayout(false);
            this.hostNamePanel.PerformLayout();
            this.topPanel.ResumeLayout(false);
            this.ftpSettingPanel.ResumeLayout(false);
            this.ftpSettingPanel.PerformLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Each read builds a new FtpActionImpl from the fields; writes of any other IAction type
        /// are ignored.
        /// </summary>
        public IAction SelectedAction
        {
            get
            {
                return this.CreateAction();
            }
            set
            {
                if (value is FtpActionImpl)
                {
                    this.LoadAction((FtpActionImpl) value);
                }
            }
        }

        /// <summary>
        /// DestinationUri must be set, since its text fills the site address box.
        /// </summary>
        private void LoadAction(FtpActionImpl adapter)
        {
            this.HostName = adapter.Name;
            this.UserName = adapter.UserName;
            this.Password = adapter.Password;
            this.SiteAddress = adapter.DestinationUri.ToString();
            this.UseSsl = adapter.UseSsl;
            this.UsePassive = adapter.UsePassive;
            this.OverwriteFile = adapter.OverwriteFie;
        }

        public DialogResult ShowSetting(IWin32Window parent)
        {
            return base.ShowDialog(parent);
        }

        public bool ShowAsRunner
        {
            get
            {
                return this.showAsRunner;
            }
            set
            {
                // Sets OK to the mode's value, so turning runner mode off leaves OK disabled until
                // the name text changes.
                this.hostNamePanel.Visible = !value;
                this.okButton.Enabled = value;
                this.showAsRunner = value;
            }
        }
    }
}
