/*
 * Rebuilds an automation configuration from a JSON stream, reading each property on its own so
 * that one bad value falls back to a default instead of failing the whole load. Only a root that
 * is not an object throws here; malformed JSON or cancellation surfaces from ParseAsync. Each Read
 * helper follows one pattern: a missing, wrong-type or rejected value records an issue under a
 * path such as "Steps[2].ClickCount" and returns the fallback. The hotkeys are resolved first
 * because step keyboard keys are validated against them. The result pairs the configuration with
 * the read-only issue list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace PurrClick.Core;

/// <summary>
/// 带位置信息地恢复配置。非法单项回退默认值并记录问题，避免导入中间状态。
/// </summary>
internal static class AutomationConfigurationJsonReader
{
    /// <summary>
    /// Only F1 through F12 are accepted as global hotkeys. Matching ignores case, but the stored
    /// form always comes from this array.
    /// </summary>
    private static readonly string[] SupportedGlobalHotkeys =
    [
        "F1", "F2", "F3", "F4", "F5", "F6",
        "F7", "F8", "F9", "F10", "F11", "F12"
    ];

    public static async Task<AutomationConfigurationLoadResult> ReadAsync(Stream stream, CancellationToken cancellationToken)
    {
        using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        var root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object)
            throw new InvalidDataException("Error.ConfigurationRootInvalid");

        var issues = new List<ConfigurationLoadIssue>();

        // A missing or non-numeric SchemaVersion records its own issue and returns the fallback 1,
        // so it is not also flagged as unsupported. A value such as 2 passes the always-true
        // validator and is flagged UnsupportedSchema. Either way, the configuration is still built
        // as version 1.
        if (ReadInt(root, "SchemaVersion", "SchemaVersion", 1, static _ => true, issues) != 1)
            AddIssueOnce(issues, "SchemaVersion", ConfigurationLoadIssueKind.UnsupportedSchema);

        var startPauseHotkey = ReadGlobalHotkey(root, "StartPauseHotkey", "F9", issues);
        var stopHotkey = ReadGlobalHotkey(root, "StopHotkey", "F10", issues);
        // Example: StartPauseHotkey "f10" with StopHotkey missing resolves both to "F10", so both
        // are reset to F9 and F10 and marked invalid. AddIssueOnce skips an InvalidValue entry
        // that a reader has already recorded for the same path.
        if (string.Equals(startPauseHotkey, stopHotkey, StringComparison.OrdinalIgnoreCase))
        {
            startPauseHotkey = "F9";
            stopHotkey = "F10";
            AddIssueOnce(issues, "StartPauseHotkey", ConfigurationLoadIssueKind.InvalidValue);
            AddIssueOnce(issues, "StopHotkey", ConfigurationLoadIssueKind.InvalidValue);
        }

        // The validator keeps the value within 0 to 2 before the cast, and any other number
        // becomes 0.
        var loopMode = (LoopExecutionMode)ReadInt(root, "LoopMode", "LoopMode", 0,
            value => value is >= 0 and <= 2, issues);
        // LoopMode must be read before LoopValue, because both the fallback (60 for Duration, 1
        // for every other mode) and the validation of LoopValue depend on the resolved mode.
        var fallbackLoopValue = loopMode == LoopExecutionMode.Duration ? 60 : 1;
        var loopValue = ReadInt(root, "LoopValue", "LoopValue", fallbackLoopValue,
            value => LoopExecutionPolicy.IsValidValue(loopMode, value), issues);
        var previewAspectMode = (PreviewAspectRatioMode)ReadInt(root, "PreviewAspectRatioMode", "PreviewAspectRatioMode",
            0,
            value => value is >= 0 and <= 2,
            issues);
        // ScriptDescription is optional, so its absence adds no issue. A non-string value or text
        // longer than 4000 characters does add an issue and falls back to empty.
        var scriptDescription = ReadOptionalString(root, "ScriptDescription", string.Empty,
            value => value.Length <= 4000, issues);
        var steps = ReadSteps(root, startPauseHotkey, stopHotkey, issues);

        return new AutomationConfigurationLoadResult(
            new AutomationConfiguration(1, startPauseHotkey, stopHotkey, steps, loopMode, loopValue,
                previewAspectMode, scriptDescription),
            issues.AsReadOnly());
    }

    private static IReadOnlyList<SavedAutomationStep> ReadSteps(JsonElement root, string startPauseHotkey,
        string stopHotkey, List<ConfigurationLoadIssue> issues)
    {
        // If Steps is missing or is not an array, the result is an empty step list with one issue,
        // instead of a failed load.
        if (!root.TryGetProperty("Steps", out var stepsElement))
        {
            issues.Add(new ConfigurationLoadIssue("Steps", ConfigurationLoadIssueKind.Missing));
            return Array.Empty<SavedAutomationStep>();
        }

        if (stepsElement.ValueKind != JsonValueKind.Array)
        {
            issues.Add(new ConfigurationLoadIssue("Steps", ConfigurationLoadIssueKind.InvalidType));
            return Array.Empty<SavedAutomationStep>();
        }

        var steps = new List<SavedAutomationStep>();
        var index = 0;
        foreach (var element in stepsElement.EnumerateArray())
        {
            // The index counts every array element, including skipped ones, so paths point at
            // positions in the source. Example: [object, 5, object] gives issues at Steps[1] and
            // keeps steps whose paths are Steps[0] and Steps[2].
            var path = $"Steps[{index}]";
            index++;
            if (element.ValueKind != JsonValueKind.Object)
            {
                issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.IgnoredStep));
                continue;
            }

            // A missing Order falls back to the step's position among the kept steps, and a
            // negative Order is reported as invalid.
            ReadInt(element, "Order", $"{path}.Order", steps.Count,
                value => value >= 0, issues);
            var inputTypeIndex = ReadInt(element, "InputTypeIndex", $"{path}.InputTypeIndex",
                0,
                value => value is >= 0 and <= 1,
                issues);
            var mouseButtonIndex = ReadInt(element, "MouseButtonIndex", $"{path}.MouseButtonIndex",
                0,
                value => value is >= 0 and <= 2,
                issues);
            var mouseActionIndex = ReadInt(element, "MouseActionIndex", $"{path}.MouseActionIndex",
                0,
                value => value is >= 0 and <= 2,
                issues);
            // For keyboard steps, meaning input type 1, the fallback key is the first entry that
            // GetSafeStepKeys returns for the resolved hotkeys. Mouse steps fall back to an empty
            // key.
            var defaultKey = inputTypeIndex == 1
                ? InputKeyPolicy.GetSafeStepKeys(startPauseHotkey, stopHotkey).First()
                : string.Empty;
            // IsSafeStepKey is enforced only for keyboard steps, so a mouse step accepts any
            // string value here.
            var keyboardKey = ReadString(element, "KeyboardKey", $"{path}.KeyboardKey", defaultKey,
                value => inputTypeIndex != 1
                         || InputKeyPolicy.IsSafeStepKey(value, startPauseHotkey, stopHotkey),
                issues);
            // Both ratios are bounded to 0 through 1 inclusive and default to 0.5.
            var xRatio = ReadDouble(element, "XRatio", $"{path}.XRatio", 0.5, value => value is >= 0 and <= 1, issues);
            var yRatio = ReadDouble(element, "YRatio", $"{path}.YRatio", 0.5, value => value is >= 0 and <= 1, issues);
            var clickCount = ReadInt(element, "ClickCount", $"{path}.ClickCount",
                1,
                value => value is >= 1 and <= 20,
                issues);
            // The delay accepts any non-negative int and defaults to 200.
            var delay = ReadInt(element, "DelayAfterMs", $"{path}.DelayAfterMs",
                200,
                value => value >= 0, issues);
            // Kept steps are numbered contiguously from zero by their position in the result. In
            // the earlier example, the two kept steps get orders 0 and 1.
            steps.Add(new SavedAutomationStep(steps.Count, inputTypeIndex, mouseButtonIndex, keyboardKey,
                xRatio, yRatio, clickCount, delay, mouseActionIndex));
        }

        return steps;
    }

    private static string ReadGlobalHotkey(JsonElement owner, string propertyName, string fallback,
        List<ConfigurationLoadIssue> issues)
    {
        var value = ReadString(owner, propertyName, propertyName, fallback,
            candidate => SupportedGlobalHotkeys.Contains(candidate, StringComparer.OrdinalIgnoreCase), issues);
        // The accepted value is mapped to the list's own casing, so "f9" is stored as "F9".
        return SupportedGlobalHotkeys.FirstOrDefault(hotkey => string.Equals(hotkey, value, StringComparison.OrdinalIgnoreCase))
               ?? fallback;
    }

    private static int ReadInt(JsonElement owner, string propertyName, string path, int fallback,
        Func<int, bool> validator, List<ConfigurationLoadIssue> issues)
    {
        if (!owner.TryGetProperty(propertyName, out var element))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.Missing));
            return fallback;
        }

        // TryGetInt32 fails for fractional or out-of-range numbers such as 1.5 or 3000000000.
        // These are recorded as InvalidType, not InvalidValue.
        if (element.ValueKind != JsonValueKind.Number || !element.TryGetInt32(out var value))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.InvalidType));
            return fallback;
        }

        if (!validator(value))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.InvalidValue));
            return fallback;
        }

        return value;
    }

    private static double ReadDouble(JsonElement owner, string propertyName, string path, double fallback,
        Func<double, bool> validator, List<ConfigurationLoadIssue> issues)
    {
        if (!owner.TryGetProperty(propertyName, out var element))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.Missing));
            return fallback;
        }

        // Only JSON numbers qualify, so a quoted "0.5" is recorded as InvalidType and falls back.
        if (element.ValueKind != JsonValueKind.Number || !element.TryGetDouble(out var value))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.InvalidType));
            return fallback;
        }

        if (!validator(value))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.InvalidValue));
            return fallback;
        }

        return value;
    }

    private static string ReadString(JsonElement owner, string propertyName, string path, string fallback,
        Func<string, bool> validator, List<ConfigurationLoadIssue> issues)
    {
        if (!owner.TryGetProperty(propertyName, out var element))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.Missing));
            return fallback;
        }

        if (element.ValueKind != JsonValueKind.String)
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.InvalidType));
            return fallback;
        }

        var value = element.GetString() ?? string.Empty;
        if (!validator(value))
        {
            issues.Add(new ConfigurationLoadIssue(path, ConfigurationLoadIssueKind.InvalidValue));
            return fallback;
        }

        return value;
    }

    private static string ReadOptionalString(JsonElement owner, string propertyName, string fallback,
        Func<string, bool> validator, List<ConfigurationLoadIssue> issues)
    {
        // Unlike ReadString, a missing property adds no issue. The issue path is the bare property
        // name, so this method suits only root-level properties.
        if (!owner.TryGetProperty(propertyName, out var element))
            return fallback;

        if (element.ValueKind != JsonValueKind.String)
        {
            issues.Add(new ConfigurationLoadIssue(propertyName, ConfigurationLoadIssueKind.InvalidType));
            return fallback;
        }

        var value = element.GetString() ?? string.Empty;
        if (!validator(value))
        {
            issues.Add(new ConfigurationLoadIssue(propertyName, ConfigurationLoadIssueKind.InvalidValue));
            return fallback;
        }

        return value;
    }

    private static void AddIssueOnce(List<ConfigurationLoadIssue> issues, string path, ConfigurationLoadIssueKind kind)
    {
        // Issues are deduplicated by path and kind, so a field that its reader has already flagged
        // is not reported twice.
        if (issues.Any(issue => issue.Path == path && issue.Kind == kind))
            return;

        issues.Add(new ConfigurationLoadIssue(path, kind));
    }
}
