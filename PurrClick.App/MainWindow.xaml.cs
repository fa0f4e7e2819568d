using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using PurrClick.Core;

namespace PurrClick.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Indented, so that a configuration written back stays readable and editable by hand.
    /// </summary>
    private static readonly JsonSerializerOptions ConfigurationWriteOptions = new()
    {
        WriteIndented = true
    };
    /// <summary>
    /// The compatibility test's input when no configuration is open: a left click at the centre.
    /// </summary>
    private static readonly SavedAutomationStep CompatibilityTestClick = new(0, 0, 0, string.Empty, 0.5, 0.5, 1, 0, 0);
    private static readonly HttpClient UpdateClient = new();
    private readonly PurrClickSettingsStore settingsStore = new();
    private readonly RecentConfigurationStore recentConfigurationStore = new();
    /// <summary>
    /// Candidates confirmed in the settings dialog, kept for this run only: the settings file has
    /// no field for them.
    /// </summary>
    private readonly Dictionary<InputDeliveryMode, string> confirmedCompatibility = new();
    private PurrClickSettings settings;
    private string? configurationPath;
    private AutomationConfiguration? configuration;

    public MainWindow()
    {
        InitializeComponent();
        settings = settingsStore.Load();
        UiLocalizer.SetLanguage(settings.LanguageCode);
        UiLocalizer.Apply(this);
        RefreshRecentConfigurations();
        // The own handle exists only once the window has a source, and it is left out of the list.
        SourceInitialized += (_, _) => RefreshTargetWindows();
    }

    private nint OwnHandle => new WindowInteropHelper(this).Handle;

    private TargetWindow? SelectedTarget => TargetWindowComboBox.SelectedItem as TargetWindow;

    private void RefreshTargetWindows()
    {
        TargetWindowComboBox.ItemsSource = WindowEnumerator.GetApplicationWindows(OwnHandle);
    }

    private void RefreshRecentConfigurations()
    {
        RecentConfigurationsListBox.ItemsSource = recentConfigurationStore.Load();
    }

    private void RefreshButton_Click(object sender, RoutedEventArgs e) => RefreshTargetWindows();

    private async void OpenConfigurationButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Filter = UiLocalizer.Text("main.open.filter")
        };
        if (dialog.ShowDialog(this) == true)
        {
            await OpenConfigurationAsync(dialog.FileName);
        }
    }

    private async void RecentConfigurationsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (RecentConfigurationsListBox.SelectedItem is not RecentConfigurationEntry entry)
        {
            return;
        }

        // The target is selected first, so that opening records the same process name again.
        var target = TargetWindowComboBox.Items.OfType<TargetWindow>().FirstOrDefault(window =>
            !string.IsNullOrEmpty(entry.TargetProcessName) &&
            string.Equals(window.ProcessName, entry.TargetProcessName, StringComparison.OrdinalIgnoreCase));
        if (target is not null)
        {
            TargetWindowComboBox.SelectedItem = target;
        }

        await OpenConfigurationAsync(entry.Path);
    }

    /// <summary>
    /// The reader falls back on bad values, so only a file that cannot be read or parsed at all
    /// ends here as an error; a file that is gone also leaves the recent list.
    /// </summary>
    private async Task OpenConfigurationAsync(string path)
    {
        try
        {
            AutomationConfigurationLoadResult result;
            await using (var stream = File.OpenRead(path))
            {
                result = await AutomationConfigurationJsonReader.ReadAsync(stream, CancellationToken.None);
            }

            configurationPath = path;
            configuration = result.Configuration;
            ScriptDescriptionButton.IsEnabled = true;
            StatusTextBlock.Text = string.Join(
                Environment.NewLine,
                result.Issues
                    .Select(issue => UiLocalizer.Text(
                        "main.status.issue",
                        issue.Path,
                        UiLocalizer.Text($"ConfigurationLoadIssue{issue.Kind}")))
                    .Prepend(UiLocalizer.Text("main.status.opened", Path.GetFileName(path), configuration.Steps.Count)));
            recentConfigurationStore.Add(path, SelectedTarget?.ProcessName ?? string.Empty);
        }
        catch (Exception exception)
        {
            StatusTextBlock.Text = UiLocalizer.ErrorText(exception);
            if (exception is FileNotFoundException or DirectoryNotFoundException)
            {
                recentConfigurationStore.Remove(path);
            }
        }

        RefreshRecentConfigurations();
    }

    private async void ScriptDescriptionButton_Click(object sender, RoutedEventArgs e)
    {
        if (configuration is null || configurationPath is null)
        {
            return;
        }

        var dialog = new ScriptDescriptionDialog(configuration.ScriptDescription)
        {
            Owner = this
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        // The record's property names are the names the reader reads, so the file reads back as
        // written.
        var updated = configuration with { ScriptDescription = dialog.Description };
        try
        {
            await File.WriteAllTextAsync(configurationPath, JsonSerializer.Serialize(updated, ConfigurationWriteOptions));
            configuration = updated;
            StatusTextBlock.Text = UiLocalizer.Text("main.status.saved", Path.GetFileName(configurationPath));
        }
        catch (Exception exception)
        {
            StatusTextBlock.Text = UiLocalizer.ErrorText(exception);
        }
    }

    private async void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SettingsDialog(
            settings.InputMode,
            settings.PreviewCaptureMode,
            settings.LoopMinimumCycleMs,
            settings.LanguageCode)
        {
            Owner = this
        };
        // Without a target there is nothing to test, and the dialog shows testing as unavailable.
        if (SelectedTarget is { } target)
        {
            var step = configuration?.Steps.FirstOrDefault() ?? CompatibilityTestClick;
            dialog.ConfigureCompatibility(
                step.InputTypeIndex,
                step.InputTypeIndex == 1
                    ? UiLocalizer.Text("main.compatibility.key", step.KeyboardKey, target.DisplayText)
                    : UiLocalizer.Text($"main.compatibility.mouse.{step.MouseButtonIndex}", target.DisplayText),
                (_, candidate) => TestCompatibilityAsync(target, candidate, step),
                mode => confirmedCompatibility.GetValueOrDefault(mode));
        }

        var confirmed = dialog.ShowDialog() == true;
        foreach (var (mode, candidate) in dialog.ConfirmedCompatibility)
        {
            confirmedCompatibility[mode] = candidate;
        }

        if (!confirmed)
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
        if (dialog.UpdateRequested)
        {
            await CheckForUpdatesAsync();
        }
    }

    /// <summary>
    /// Every failure, from the network to a manifest that Parse rejects, ends in one message;
    /// ErrorText translates the policy's message key.
    /// </summary>
    private async Task CheckForUpdatesAsync()
    {
        var title = UiLocalizer.Text("main.update.title");
        try
        {
            var manifest = ApplicationUpdateManifestPolicy.Parse(await UpdateClient.GetStringAsync(AppInfo.UpdateManifestUrl));
            var decision = ApplicationUpdateManifestPolicy.Decide(manifest, AppInfo.Version);
            if (decision is null)
            {
                MessageBox.Show(this, UiLocalizer.Text("main.update.none", AppInfo.Version), title,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var message = UiLocalizer.Text(
                decision.IsRequired ? "main.update.required" : "main.update.available",
                decision.LatestVersion,
                ApplicationUpdateManifestPolicy.SelectNotes(manifest, UiLocalizer.CurrentLanguageCode));
            if (MessageBox.Show(this, message, title, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                Process.Start(new ProcessStartInfo(manifest.DownloadUrl) { UseShellExecute = true });
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(this, UiLocalizer.ErrorText(exception), title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// The target is found again first, since the window may have closed or changed its handle
    /// since it was picked.
    /// </summary>
    private async Task TestCompatibilityAsync(TargetWindow target, string candidate, SavedAutomationStep step)
    {
        var restored = WindowEnumerator.TryRestoreWindow(target, OwnHandle)
                       ?? throw new InvalidOperationException("main.compatibility.target-gone");
        await Task.Run(() => InputCompatibilityTester.Deliver(restored.Handle, candidate, step));
    }

    private void UsageGuideButton_Click(object sender, RoutedEventArgs e)
    {
        new UsageGuideDialog(UiLocalizer.CurrentLanguageCode)
        {
            Owner = this
        }.ShowDialog();
    }
}
