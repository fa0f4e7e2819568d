using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PurrClick.Core;

namespace PurrClick.App;

public partial class SettingsDialog : Window
{
    /// <summary>
    /// Both delegates are set only by ConfigureCompatibility. While testCompatibility is null,
    /// testing is shown as unavailable.
    /// </summary>
    private Func<InputDeliveryMode, string, Task>? testCompatibility;
    private Func<InputDeliveryMode, string?>? currentCompatibility;
    private string[] candidates = Array.Empty<string>();
    /// <summary>
    /// Index of the next candidate to test. It is advanced before each test, so a failed candidate
    /// is not offered again until a reset.
    /// </summary>
    private int nextCandidate;
    private string? testedCandidate;
    private bool testing;
    private int compatibilityInputType;
    /// <summary>
    /// Holds the candidates confirmed in this dialog for each input mode. They take precedence over
    /// currentCompatibility when the status is shown.
    /// </summary>
    internal Dictionary<InputDeliveryMode, string> ConfirmedCompatibility { get; } = new();

    public SettingsDialog(
        InputDeliveryMode inputMode,
        PreviewCaptureMode previewCaptureMode,
        int loopMinimumCycleMs,
        string languageCode)
    {
        InitializeComponent();
        // Index 0 and 1 follow the ComboBox item order. Any mode other than ForegroundSendInput
        // shows as background.
        InputModeComboBox.SelectedIndex = inputMode == InputDeliveryMode.ForegroundSendInput ? 1 : 0;
        // The preview items must stay in the same order as the PreviewCaptureMode numeric values,
        // because the index and the enum are cast to each other.
        PreviewCaptureModeComboBox.SelectedIndex = Enum.IsDefined(typeof(PreviewCaptureMode), previewCaptureMode)
            ? (int)previewCaptureMode
            : 0;
        LoopMinimumCycleTextBox.Text = loopMinimumCycleMs.ToString(CultureInfo.InvariantCulture);
        UiLanguageComboBox.ItemsSource = UiLocalizer.Languages;
        UiLanguageComboBox.SelectedValue = UiLocalizer.NormalizeLanguageCode(languageCode);
        // The properties are preset so a caller reading them after a cancelled dialog gets the
        // incoming values.
        InputMode = inputMode == InputDeliveryMode.ForegroundSendInput
            ? InputDeliveryMode.ForegroundSendInput
            : InputDeliveryMode.BackgroundWindowMessage;
        PreviewCaptureMode = previewCaptureMode;
        LoopMinimumCycleMs = loopMinimumCycleMs;
        SelectedLanguageCode = UiLocalizer.NormalizeLanguageCode(languageCode);
        UiLocalizer.Apply(this);
    }

    public InputDeliveryMode InputMode { get; private set; }
    public PreviewCaptureMode PreviewCaptureMode { get; private set; }
    public int LoopMinimumCycleMs { get; private set; }
    public string SelectedLanguageCode { get; private set; }
    public bool UpdateRequested { get; private set; }

    internal void ConfigureCompatibility(
        int inputType,
        string description,
        Func<InputDeliveryMode, string, Task> test,
        Func<InputDeliveryMode, string?> current)
    {
        testCompatibility = test;
        currentCompatibility = current;
        CompatibilityStatusText.ToolTip = description;
        compatibilityInputType = inputType;
        // Closing is refused while a test is awaited, so the window cannot close mid-test.
        Closing += (_, e) =>
        {
            if (testing)
            {
                e.Cancel = true;
            }
        };
        // The status text depends on the delegates, so it is refreshed only after they are
        // assigned.
        ResetCompatibility();
    }

    private InputDeliveryMode CompatibilityMode => InputModeComboBox.SelectedIndex == 1
        ? InputDeliveryMode.ForegroundSendInput
        : InputDeliveryMode.BackgroundWindowMessage;

    private void CompatibilityModeChanged(object sender, SelectionChangedEventArgs e)
    {
        // ComboBox can raise this event before InitializeComponent assigns
        // the test controls it needs to enable and disable below.
        if (CompatibilityStatusText != null)
        {
            ResetCompatibility();
        }
    }

    private void ResetCompatibility()
    {
        // Candidates depend on the selected mode and input type. A mode change or Restart starts
        // the sequence over.
        candidates = InputCompatibilityModes.Candidates(CompatibilityMode, compatibilityInputType);
        nextCandidate = 0;
        testedCandidate = null;
        CompatibilityConfirmButton.IsEnabled = false;
        CompatibilityTestButton.IsEnabled = testCompatibility != null;
        CompatibilityRestartButton.IsEnabled = testCompatibility != null;
        CompatibilityTestButton.Content = UiLocalizer.Text("CompatibilityTest");
        var confirmed = ConfirmedCompatibility.TryGetValue(CompatibilityMode, out var mode)
            ? mode
            : currentCompatibility?.Invoke(CompatibilityMode);
        CompatibilityStatusText.Text = testCompatibility == null
            ? UiLocalizer.Text("CompatibilityUnavailable")
            : confirmed == null
                ? UiLocalizer.Text("CompatibilityUntested")
                : UiLocalizer.Text("CompatibilityConfirmed", UiLocalizer.Text(InputCompatibilityModes.NameKey(confirmed)));
    }

    private void CompatibilityRestart_Click(object sender, RoutedEventArgs e) => ResetCompatibility();

    private async void CompatibilityTest_Click(object sender, RoutedEventArgs e)
    {
        // Ignores a click while a test is running, with no tester, or once every candidate has
        // been tried.
        if (testing || testCompatibility == null || nextCandidate >= candidates.Length)
        {
            return;
        }
        var candidate = candidates[nextCandidate];
        if (MessageBox.Show(this, UiLocalizer.Text(
                "TestConfirmation",
                CompatibilityStatusText.ToolTip,
                UiLocalizer.Text(InputCompatibilityModes.NameKey(candidate))),
                UiLocalizer.Text("CompatibilityTest"), MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
        {
            return;
        }
        // The index advances before the await, so a candidate that throws is still skipped next
        // time.
        nextCandidate++;
        testedCandidate = null;
        CompatibilityConfirmButton.IsEnabled = false;
        // The testing flag blocks Close and Confirm. The window is disabled and minimized until
        // finally restores it, whether the test succeeds or throws.
        testing = true;
        IsEnabled = false;
        var previousState = WindowState;
        WindowState = WindowState.Minimized;
        try
        {
            await testCompatibility(CompatibilityMode, candidate);
            // Set only after the test completes without throwing, so Confirm is enabled only for a
            // candidate that succeeded.
            testedCandidate = candidate;
            CompatibilityStatusText.Text = UiLocalizer.Text(
                "CompatibilityTestResult",
                UiLocalizer.Text(InputCompatibilityModes.NameKey(candidate)));
        }
        catch (Exception exception)
        {
            CompatibilityStatusText.Text = UiLocalizer.Text(
                "CompatibilityFailed",
                UiLocalizer.Text(InputCompatibilityModes.NameKey(candidate)),
                UiLocalizer.ErrorText(exception));
        }
        finally
        {
            testing = false;
            IsEnabled = true;
            WindowState = previousState;
            Activate();
            CompatibilityConfirmButton.IsEnabled = testedCandidate != null;
            CompatibilityTestButton.Content = UiLocalizer.Text(nextCandidate < candidates.Length ? "CompatibilityTestNext" : "CompatibilityTestDone");
            CompatibilityTestButton.IsEnabled = nextCandidate < candidates.Length;
        }
    }

    private void CompatibilityConfirm_Click(object sender, RoutedEventArgs e)
    {
        if (testedCandidate == null || testing)
        {
            return;
        }
        // Records the candidate for this mode. Test stays disabled until Restart or a mode change.
        ConfirmedCompatibility[CompatibilityMode] = testedCandidate;
        CompatibilityStatusText.Text = UiLocalizer.Text(
            "CompatibilityConfirmed",
            UiLocalizer.Text(InputCompatibilityModes.NameKey(testedCandidate)));
        CompatibilityTestButton.IsEnabled = false;
        CompatibilityConfirmButton.IsEnabled = false;
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        // Parses with the invariant culture, the same culture the constructor used to format the
        // value. Invalid input keeps the dialog open with nothing changed.
        if (!int.TryParse(LoopMinimumCycleTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var cycle) ||
            !LoopCycleThrottle.IsValidMinimumCycleMs(cycle))
        {
            MessageBox.Show(
                this,
                UiLocalizer.Text("LoopIntervalInvalid"),
                UiLocalizer.Text("LoopIntervalTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        InputMode = InputModeComboBox.SelectedIndex == 1
            ? InputDeliveryMode.ForegroundSendInput
            : InputDeliveryMode.BackgroundWindowMessage;
        PreviewCaptureMode = Enum.IsDefined(typeof(PreviewCaptureMode), PreviewCaptureModeComboBox.SelectedIndex)
            ? (PreviewCaptureMode)PreviewCaptureModeComboBox.SelectedIndex
            : PreviewCaptureMode.AutoCompatible;
        LoopMinimumCycleMs = cycle;
        SelectedLanguageCode = UiLocalizer.NormalizeLanguageCode(UiLanguageComboBox.SelectedValue as string);
        DialogResult = true;
    }

    private void SupportEmail_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    private void VersionLogButton_Click(object sender, RoutedEventArgs e)
    {
        // Uses the language currently selected in the combo, even if it has not been confirmed.
        new VersionLogDialog(UiLocalizer.NormalizeLanguageCode(UiLanguageComboBox.SelectedValue as string))
        {
            Owner = this
        }.ShowDialog();
    }

    private void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
    {
        UpdateRequested = true;
        // The update request goes through the same validation, so it closes the dialog only when
        // the cycle value is valid.
        ConfirmButton_Click(sender, e);
    }
}
