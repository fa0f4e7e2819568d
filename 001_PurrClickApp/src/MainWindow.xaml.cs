using System.Windows;

namespace PurrClick.App;

public partial class MainWindow : Window
{
    private readonly PurrClickSettingsStore settingsStore = new();
    private PurrClickSettings settings;

    public MainWindow()
    {
        InitializeComponent();
        settings = settingsStore.Load();
        UiLocalizer.SetLanguage(settings.LanguageCode);
        UiLocalizer.Apply(this);
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SettingsDialog(
            settings.InputMode,
            settings.PreviewCaptureMode,
            settings.LoopMinimumCycleMs,
            settings.LanguageCode)
        {
            Owner = this
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        settings = new PurrClickSettings(
            dialog.InputMode,
            dialog.PreviewCaptureMode,
            dialog.LoopMinimumCycleMs,
            dialog.SelectedLanguageCode);
        settingsStore.Save(settings);
        // Apply re-reads every keyed text, so the window switches language without being rebuilt.
        UiLocalizer.SetLanguage(settings.LanguageCode);
        UiLocalizer.Apply(this);
    }

    private void UsageGuideButton_Click(object sender, RoutedEventArgs e)
    {
        new UsageGuideDialog(UiLocalizer.CurrentLanguageCode)
        {
            Owner = this
        }.ShowDialog();
    }
}
