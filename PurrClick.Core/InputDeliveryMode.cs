namespace PurrClick.Core;

/// <summary>
/// How test and step input reaches the target window. The values follow the settings dialog's
/// item order, so the index and the enum stay interchangeable.
/// </summary>
public enum InputDeliveryMode
{
    BackgroundWindowMessage,
    ForegroundSendInput
}
