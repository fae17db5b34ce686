/*
 * Edits the list of upload destinations, each an FtpActionImpl shown in a list box by its name and
 * address. SetActions fills the list and GetActions returns the current items as an array. Add and
 * Edit both go through EditAction. EditAction opens FtpDetailSettingForm prefilled from one item,
 * copies the accepted values back into that same object, and reopens the dialog while the name
 * clashes with another item or the site address is not an absolute URI. The Add button stays
 * disabled whenever the list holds 30 or more items.
 */
using Mivolix.Action.Ftp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mivolix.Action
{
    public class FtpActionSettingForm : Form, IActionSettingUI, IDisposable
    {
        private IContainer components;
        private ListBox actionsListBox;
        private Button addButton;
        private Button editButton;
        private Button deleteButton;
        private Button cancelButton;
        private Button okButton;
        private Label warningLabel;

        public FtpActionSettingForm()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FtpActionSettingForm));
            this.actionsListBox = new ListBox();
            this.addButton = new Button();
            this.editButton = new Button();
            this.deleteButton = new Button();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.warningLabel = new Label();
            base.SuspendLayout();
            resources.ApplyResources(this.actionsListBox, "listBox_actions");
            this.actionsListBox.FormattingEnabled = true;
            this.actionsListBox.Name = "listBox_actions";
            this.actionsListBox.SelectedIndexChanged += new EventHandler(this.ActionsListBox_SelectedIndexChanged);
            this.actionsListBox.Format += new ListControlConvertEventHandler(this.ActionsListBox_Format);
            resources.ApplyResources(this.addButton, "button_add");
            this.addButton.Name = "button_add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new EventHandler(this.AddButton_Click);
            resources.ApplyResources(this.editButton, "button_edit");
            this.editButton.Name = "button_edit";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new EventHandler(this.EditButton_Click);
            resources.ApplyResources(this.deleteButton, "button_delete");
            this.deleteButton.Name = "button_delete";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new EventHandler(this.DeleteButton_Click);
            resources.ApplyResources(this.cancelButton, "button_cancel");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "button_cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.okButton, "button_ok");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "button_ok";
            this.okButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.warningLabel, "label_warning");
            this.warningLabel.Name = "label_warning";
            base.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.cancelButton;
            base.Controls.Add(this.warningLabel);
            base.Controls.Add(this.okButton);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.deleteButton);
            base.Controls.Add(this.editButton);
            base.Controls.Add(this.addButton);
            base.Controls.Add(this.actionsListBox);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "FtpActionSettingForm";
            base.ShowInTaskbar = false;
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Compares the name against every listed item except the same object. An item being
        /// edited therefore never clashes with itself, while a new item not yet in the list clashes
        /// with any item of equal name.
        /// </summary>
        private bool HasDuplicateName(IAction adapter, string name)
        {
            foreach (IAction action in this.actionsListBox.Items)
            {
                if ((action.Name == name) && !ReferenceEquals(action, adapter))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Values are copied into the adapter only once the name is unique and the site address is
        /// an absolute URI; otherwise a message is shown and the dialog opens again with the
        /// rejected values. The result is that of the last dialog shown, and it is OK only once the
        /// values were accepted.
        /// </summary>
        private DialogResult EditAction(FtpActionImpl ftpAdapter)
        {
            using (FtpDetailSettingForm form = new FtpDetailSettingForm
            {
                HostName = ftpAdapter.Name,
                SiteAddress = ftpAdapter.DestinationUri.ToString(),
                UserName = ftpAdapter.UserName,
                Password = ftpAdapter.Password,
                UseSsl = ftpAdapter.UseSsl,
                UsePassive = ftpAdapter.UsePassive,
                OverwriteFile = ftpAdapter.OverwriteFie
            })
            {
                while (form.ShowDialog() == DialogResult.OK)
                {
                    if (this.HasDuplicateName(ftpAdapter, form.HostName))
                    {
                        MessageBox.Show(LocalizedStrings.t());
                        continue;
                    }
                    // new Uri throws UriFormatException when the site address isn't an absolute
                    // URI; the check's failure message is shown then.
                    try
                    {
                        ApplySettings(ftpAdapter, form);
                        break;
                    }
                    catch (UriFormatException)
                    {
                        MessageBox.Show(LocalizedStrings.q(), LocalizedStrings.s(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                return form.DialogResult;
            }
        }

        public IAction[] GetActions()
        {
            List<IAction> src = new List<IAction>();
            foreach (IAction action in this.actionsListBox.Items)
            {
                FtpActionImpl impl = (FtpActionImpl) action;
                src.Add(action);
            }
            return src.ToArray();
        }

        private static void ApplySettings(FtpActionImpl adapter, FtpDetailSettingForm detailForm)
        {
            // The address goes first, so an address that is refused leaves the name as it was.
            adapter.DestinationUri = new Uri(detailForm.SiteAddress);
            adapter.Name = detailForm.HostName;
            adapter.Password = detailForm.Password;
            adapter.UserName = detailForm.UserName;
            adapter.UsePassive = detailForm.UsePassive;
            adapter.UseSsl = detailForm.UseSsl;
            adapter.OverwriteFie = detailForm.OverwriteFile;
        }

        private void ActionsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Edit and Delete act on the selection, so they are enabled only while a row is
            // selected.
            this.deleteButton.Enabled = this.actionsListBox.SelectedIndex >= 0;
            this.editButton.Enabled = this.actionsListBox.SelectedIndex >= 0;
        }

        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (this.actionsListBox.SelectedIndex >= 0)
            {
                int index = this.actionsListBox.SelectedIndex;
                this.actionsListBox.Items.RemoveAt(index);
                // Removing an item can bring the count back under 30 and re-enable Add.
                this.addButton.Enabled = this.actionsListBox.Items.Count < 30;
            }
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            using (new FtpDetailSettingForm())
            {
                // A new destination starts with a preset URI so the detail dialog has an address
                // to show. It is added to the list only if the dialog ends with OK.
                FtpActionImpl impl = new FtpActionImpl {
                    DestinationUri = new Uri("http://www.mivolix.net/api/api.epsonx")
                };
                if (this.EditAction(impl) == DialogResult.OK)
                {
                    this.actionsListBox.Items.Add(impl);
                }
                this.addButton.Enabled = this.actionsListBox.Items.Count < 30;
            }
        }

        private void ActionsListBox_Format(object sender, ListControlConvertEventArgs e)
        {
            if (ReferenceEquals(e.DesiredType, typeof(string)))
            {
                FtpActionImpl listItem = (FtpActionImpl) e.ListItem;
                // Items read as their name followed by the destination URI in parentheses.
                e.Value = listItem.Name + " (" + listItem.DestinationUri + ")";
            }
        }

        private void EditButton_Click(object sender, EventArgs e)
        {
            if (this.actionsListBox.SelectedIndex >= 0)
            {
                int index = this.actionsListBox.SelectedIndex;
                FtpActionImpl ftpActionImpl = (FtpActionImpl) this.actionsListBox.Items[this.actionsListBox.SelectedIndex];
                if (this.EditAction(ftpActionImpl) == DialogResult.OK)
                {
                    // The object was already changed in place; removing and reinserting it at the
                    // same index makes the list box format and redraw its text.
                    this.actionsListBox.Items.RemoveAt(index);
                    this.actionsListBox.Items.Insert(index, ftpActionImpl);
                }
            }
        }

        public DialogResult ShowSetting(IWin32Window parent)
        {
            return base.ShowDialog(parent);
        }

        public void SetActions(IAction[] actions)
        {
            // actions must not be null. All given items are added even beyond 30, and in that case
            // Add just starts disabled.
            this.actionsListBox.Items.Clear();
            if (actions.Length > 0)
            {
                FtpActionImpl first = (FtpActionImpl) actions[0];
            }
            this.actionsListBox.Items.AddRange(actions);
            this.addButton.Enabled = this.actionsListBox.Items.Count < 30;
        }
    }
}
