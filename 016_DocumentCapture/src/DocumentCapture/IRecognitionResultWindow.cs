/*
 * Shows recognition results for an image set and filter setting and returns the user's dialog
 * choice.
 */
namespace DocumentCapture
{
    using System.Windows.Forms;
    using DocumentCapture.Core;

    public interface IRecognitionResultWindow
    {
        JobCore.CustomDialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator);
    }
}
