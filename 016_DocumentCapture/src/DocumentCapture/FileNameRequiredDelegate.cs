/*
 * Parameterless delegate returning a FileNameCreationMode, so the mode can be asked for at the
 * moment a file is named.
 */
namespace DocumentCapture
{
    public delegate DocumentCaptureCore.FileNameCreationMode FileNameRequiredDelegate();
}
