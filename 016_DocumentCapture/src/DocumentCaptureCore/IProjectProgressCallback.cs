/*
 * Supplies a running job with progress handlers for saving, actions and prefiltering, plus the
 * window that confirms recognition results; every member is get-only, so the caller fetches each
 * handler and invokes it itself.
 */
namespace DocumentCaptureCore
{
    using System.ComponentModel;

    public interface IProjectProgressCallback
    {
        ProgressChangedEventHandler SaveProgressChangedEvent
        {
            get;
        }

        ProgressChangedEventHandler ActionProgressChangedEvent
        {
            get;
        }

        ProgressChangedEventHandler PrefilterProgressChangedEvent
        {
            get;
        }

        DocumentCapture.IRecognitionResultWindow ConfirmationUI
        {
            get;
        }
    }
}
