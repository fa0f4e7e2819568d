namespace PurrClick.Core;

/// <summary>
/// The preview's aspect ratio as stored in a configuration file, where it is read as the numbers
/// 0 to 2.
/// </summary>
public enum PreviewAspectRatioMode
{
    Window,
    Ratio16By9,
    Ratio4By3
}
