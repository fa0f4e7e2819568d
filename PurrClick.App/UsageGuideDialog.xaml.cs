using System.Linq;
using System.Windows;

namespace PurrClick.App;

public partial class UsageGuideDialog : Window
{
    public UsageGuideDialog(string languageCode)
    {
        InitializeComponent();
        ApplyLanguage(languageCode);
    }

    /// <summary>
    /// Reapplies every string, so the dialog can switch language while open without being rebuilt.
    /// </summary>
    public void ApplyLanguage(string languageCode)
    {
        languageCode = UiLocalizer.NormalizeLanguageCode(languageCode);

        Title = Text(languageCode, "dlg.guide.title");
        QuickStartTitleTextBlock.Text = Text(languageCode, "guide.quick.title");
        // The quick-start list always has exactly nine steps, keys guide.quick.1 to guide.quick.9;
        // adding a step means changing this count as well as the catalogue.
        QuickStartItemsControl.ItemsSource = Enumerable.Range(1, 9)
            .Select(index => Text(languageCode, $"guide.quick.{index}"))
            .ToArray();
        PreviewTitleTextBlock.Text = Text(languageCode, "guide.preview.title");
        PreviewTextBlock.Text = Text(languageCode, "guide.preview.text");
        RunTitleTextBlock.Text = Text(languageCode, "guide.run.title");
        RunTextBlock.Text = Text(languageCode, "guide.run.text");
        NotesTitleTextBlock.Text = Text(languageCode, "guide.notes.title");
        NotesTextBlock.Text = Text(languageCode, "guide.notes.text");
        CloseButton.Content = Text(languageCode, "button.close");
    }

    private static string Text(
        string languageCode,
        string key,
        params object[] arguments)
    {
        return UiLocalizer.TextForLanguage(languageCode, key, arguments);
    }
}
