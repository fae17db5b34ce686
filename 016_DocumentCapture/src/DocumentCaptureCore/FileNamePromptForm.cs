/*
 * Modal dialog showing a question icon and three radio choices for handling an existing file name.
 * After the dialog closes, the caller reads Mode to learn the choice.
 */
using System;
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
        /// <summary>
        /// ctor
        /// </summary>
        public FileNamePromptForm()
        {
            InitializeComponent();
            // If the system icon cannot be converted, the picture box is simply left empty.
            try {
                Bitmap bmp = SystemIcons.Question.ToBitmap();
                // Zoom is set only when the icon is wider than the box, so a large icon is scaled
                // down to fit.
                if (bmp.Width > iconPicture.Width) {
                    iconPicture.SizeMode = PictureBoxSizeMode.Zoom;
                }
                iconPicture.Image = bmp;
            } catch (Exception) {
                // Ignore it.
            }

        }
        /// <summary>
        /// Get the current file name creation mode
        /// </summary>
        public FileNameCreationMode Mode
        {
            get
            {
                // Falls back to Counter when no option is checked, which matches the designer's
                // default of addCounterRadio being checked.
                if (overwriteRadio.Checked)
                    return FileNameCreationMode.Overwrite;
                else if (this.addCounterRadio.Checked)
                    return FileNameCreationMode.Counter;
                else if (this.dontSaveRadio.Checked)
                    return FileNameCreationMode.DontSave;
                else
                    return FileNameCreationMode.Counter;
            }
        }
    }
}
