namespace PurrClick.App;

/// <summary>
/// Facts about the program itself that are shown in more than one place.
/// </summary>
internal static class AppInfo
{
    public const string DisplayName = "PurrClick";
}
