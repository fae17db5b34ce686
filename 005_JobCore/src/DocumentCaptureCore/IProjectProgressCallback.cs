/*
 * Supplies the handlers for prefilter, save and action progress, and the confirmation window; a
 * null callback turns all of them off in the job runner.
 */
using System.ComponentModel;
using JobCore;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// プロジェクト進行ハンドラの定義
    /// </summary>
    public interface IProjectProgressCallback
    {
        ProgressChangedEventHandler SaveProgressChangedEvent { get; }
        ProgressChangedEventHandler ActionProgressChangedEvent { get; }
        ProgressChangedEventHandler PrefilterProgressChangedEvent { get; }
        IRecognitionResultWindow ConfirmationUI { get; }
    }

    }
