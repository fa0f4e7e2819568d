using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using PurrClick.Core;

namespace PurrClick.App;

/// <summary>
/// Every property is JsonRequired, so a file missing any field fails to deserialize and Load
/// returns Default as a whole rather than a partly filled record.
/// </summary>
internal sealed record PurrClickSettings(
    [property: JsonRequired] InputDeliveryMode InputMode,
    [property: JsonRequired] PreviewCaptureMode PreviewCaptureMode,
    [property: JsonRequired] int LoopMinimumCycleMs,
    [property: JsonRequired] string LanguageCode)
{
    public static PurrClickSettings Default { get; } = new(
        InputMode: InputDeliveryMode.BackgroundWindowMessage,
        PreviewCaptureMode: PreviewCaptureMode.AutoCompatible,
        LoopMinimumCycleMs: 200,
        LanguageCode: "zh-TW");
}

internal sealed class PurrClickSettingsStore
{
    /// <summary>
    /// An unknown property in the file also throws, which sends Load to Default as well.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow
    };
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PurrClick",
        "settings.json"
    );

    public PurrClickSettings Load()
    {
        try
        {
            // A missing file gives null, which Normalize turns into Default.
            return Normalize(
                !File.Exists(SettingsPath)
                    ? null
                    : JsonSerializer.Deserialize<PurrClickSettings>(File.ReadAllText(SettingsPath), Options)
            );
        }
        catch (Exception)
        {
            return PurrClickSettings.Default;
        }
    }

    public void Save(PurrClickSettings settings)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(Normalize(settings), Options));
        }
        catch (Exception)
        {
            // Settings persistence must not delay automation or window close.
        }
    }

    /// <summary>
    /// Runs on both load and save, so what Save writes is always normalized. Any input mode other
    /// than ForegroundSendInput becomes BackgroundWindowMessage, an undefined preview mode becomes
    /// AutoCompatible, and a cycle the throttle rejects becomes Default's.
    /// </summary>
    private static PurrClickSettings Normalize(PurrClickSettings? settings)
    {
        return settings == null
            ? PurrClickSettings.Default
            : new PurrClickSettings(
                InputMode: settings.InputMode == InputDeliveryMode.ForegroundSendInput
                    ? InputDeliveryMode.ForegroundSendInput
                    : InputDeliveryMode.BackgroundWindowMessage,
                PreviewCaptureMode: Enum.IsDefined(typeof(PreviewCaptureMode), settings.PreviewCaptureMode)
                    ? settings.PreviewCaptureMode
                    : PreviewCaptureMode.AutoCompatible,
                LoopMinimumCycleMs: LoopCycleThrottle.IsValidMinimumCycleMs(settings.LoopMinimumCycleMs)
                    ? settings.LoopMinimumCycleMs
                    : PurrClickSettings.Default.LoopMinimumCycleMs,
                LanguageCode: UiLocalizer.NormalizeLanguageCode(settings.LanguageCode));
    }
}
