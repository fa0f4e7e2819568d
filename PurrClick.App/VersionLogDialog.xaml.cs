using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace PurrClick.App;

public partial class VersionLogDialog : Window
{
    private const string FullVersionHistoryUrl =
        "https://project-site.example/#changelog";

    public VersionLogDialog(string languageCode)
    {
        InitializeComponent();
        ApplyContent(UiLocalizer.NormalizeLanguageCode(languageCode));
    }

    /// <summary>
    /// languageCode is already normalized by the constructor, so lookups here use a code the
    /// catalogue knows.
    /// </summary>
    private void ApplyContent(string languageCode)
    {
        Title = Text(languageCode, "dlg.version.title");
        ReleaseHistoryItemsControl.ItemsSource = UiLocalizer
            .ReleaseHistoryForLanguage(languageCode)
            .Take(1)
            .Select(release => new VersionLogEntryViewModel(
                $"{AppInfo.DisplayName} v{release.Version}",
                Text(
                    languageCode,
                    "dlg.version.release-date",
                    release.ReleaseDate.ToString(
                        "yyyy-MM-dd",
                        CultureInfo.InvariantCulture)),
                release.Label,
                release.Summary,
                release.Highlights))
            .ToArray();
        FullHistoryButton.Content = Text(languageCode, "dlg.version.full-history");
        CloseButton.Content = Text(languageCode, "button.close");
    }

    private void FullHistoryButton_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute lets the default browser open the URL; without it Process.Start would
        // try to run the URL as an executable and fail.
        Process.Start(new ProcessStartInfo(FullVersionHistoryUrl) { UseShellExecute = true });
    }

    private static string Text(
        string languageCode,
        string key,
        params object[] arguments)
    {
        return UiLocalizer.TextForLanguage(languageCode, key, arguments);
    }
}

public sealed class VersionLogEntryViewModel
{
    public VersionLogEntryViewModel(
        string versionTitle,
        string releaseDateText,
        string label,
        string summary,
        IReadOnlyList<string> highlights)
    {
        VersionTitle = versionTitle;
        ReleaseDateText = releaseDateText;
        Label = label;
        Summary = summary;
        Highlights = highlights;
    }

    public string VersionTitle { get; }
    public string ReleaseDateText { get; }
    public string Label { get; }
    public string Summary { get; }
    public IReadOnlyList<string> Highlights { get; }
}
