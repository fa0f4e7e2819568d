namespace PurrClick.Core;

/// <summary>
/// The ways of delivering input that the compatibility test tries in turn, most common first.
/// Background window messages reach a window without focus; SendInput needs the target in front.
/// </summary>
public static class InputCompatibilityModes
{
    public const string PostMessage = "PostMessage";
    public const string SendMessage = "SendMessage";
    public const string SendInput = "SendInput";
    public const string SendInputVirtualKey = "SendInputVirtualKey";
    public const string SendInputScanCode = "SendInputScanCode";

    /// <summary>
    /// inputType 0 is the mouse and 1 the keyboard. Some programs read keys only by scan code, so
    /// the keyboard has two SendInput candidates.
    /// </summary>
    public static string[] Candidates(InputDeliveryMode mode, int inputType)
    {
        if (mode == InputDeliveryMode.BackgroundWindowMessage)
            return [PostMessage, SendMessage];

        return inputType == 1 ? [SendInputVirtualKey, SendInputScanCode] : [SendInput];
    }

    public static string NameKey(string candidate) => "CompatibilityMode" + candidate;
}
