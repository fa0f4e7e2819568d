using System;

namespace PurrClick.App;

/// <summary>
/// Facts about the program itself that are shown in more than one place.
/// </summary>
internal static class AppInfo
{
    public const string DisplayName = "PurrClick";

    /// <summary>
    /// On the same site as the version log's full history.
    /// </summary>
    public const string UpdateManifestUrl = "https://project-site.example/update/stable.json";

    /// <summary>
    /// Cut to major.minor.build, the form the update manifest uses, so that 1.0.0.0 and a
    /// manifest's 1.0.0 compare as the same version.
    /// </summary>
    public static Version Version { get; } = ThreePartVersion(typeof(AppInfo).Assembly.GetName().Version!);

    private static Version ThreePartVersion(Version version) => new(version.Major, version.Minor, version.Build);
}
