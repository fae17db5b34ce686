using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace DocumentCaptureCore
{
    /// <summary>
    /// File name prompt dialog.
    /// </summary>
    public partial class FileNamePromptForm : Form
    {
        private System.Windows.Forms.RadioButton addCounterRadio;

        private System.Windows.Forms.Label label1;

        private System.Windows.Forms.RadioButton overwriteRadio;

        private System.Windows.Forms.RadioButton dontSaveRadio;

        private System.Windows.Forms.Button okButton;

        private System.Windows.Forms.PictureBox iconPicture;

    
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code


        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentCaptureCore.FileNamePromptForm));
            this.addCounterRadio = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.overwriteRadio = new System.Windows.Forms.RadioButton();
            this.dontSaveRadio = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.iconPicture = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.iconPicture)).BeginInit();
            this.SuspendLayout();
            // 
            // addCounterRadio
            // 
            resources.ApplyResources(this.addCounterRadio, "addCounterRadio");
            this.addCounterRadio.Checked = true;
            this.addCounterRadio.Name = "addCounterRadio";
            this.addCounterRadio.TabStop = true;
            this.addCounterRadio.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // overwriteRadio
            // 
            resources.ApplyResources(this.overwriteRadio, "overwriteRadio");
            this.overwriteRadio.Name = "overwriteRadio";
            this.overwriteRadio.UseVisualStyleBackColor = true;
            // 
            // dontSaveRadio
            // 
            resources.ApplyResources(this.dontSaveRadio, "dontSaveRadio");
            this.dontSaveRadio.Name = "dontSaveRadio";
            this.dontSaveRadio.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // iconPicture
            // 
            resources.ApplyResources(this.iconPicture, "iconPicture");
            this.iconPicture.Name = "iconPicture";
            this.iconPicture.TabStop = false;
            // 
            // FileNamePromptForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.iconPicture);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.dontSaveRadio);
            this.Controls.Add(this.overwriteRadio);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.addCounterRadio);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileNamePromptForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.iconPicture)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
