namespace PurrClick.Core;

/// <summary>
/// The preview capture method. The settings dialog casts its item index to this enum and back,
/// so the order must match the dialog's items.
/// </summary>
public enum PreviewCaptureMode
{
    AutoCompatible,
    WindowsGraphicsCapture,
    Gdi
}
