using System.Collections.Generic;

namespace PurrClick.Core;

/// <summary>
/// The property names are the JSON names AutomationConfigurationJsonReader reads, so a
/// configuration serialized with System.Text.Json reads back unchanged.
/// </summary>
public sealed record AutomationConfiguration(
    int SchemaVersion,
    string StartPauseHotkey,
    string StopHotkey,
    IReadOnlyList<SavedAutomationStep> Steps,
    LoopExecutionMode LoopMode,
    int LoopValue,
    PreviewAspectRatioMode PreviewAspectRatioMode,
    string ScriptDescription);

/// <summary>
/// One step as stored in a file. InputTypeIndex 0 is a mouse step and 1 a keyboard step; the
/// ratios place the point within the target's client area.
/// </summary>
public sealed record SavedAutomationStep(
    int Order,
    int InputTypeIndex,
    int MouseButtonIndex,
    string KeyboardKey,
    double XRatio,
    double YRatio,
    int ClickCount,
    int DelayAfterMs,
    int MouseActionIndex);

/// <summary>
/// A configuration is always returned in full; what could not be read is listed in Issues.
/// </summary>
public sealed record AutomationConfigurationLoadResult(
    AutomationConfiguration Configuration,
    IReadOnlyList<ConfigurationLoadIssue> Issues);

/// <summary>
/// Path names the value in the source, such as "Steps[2].ClickCount".
/// </summary>
public sealed record ConfigurationLoadIssue(string Path, ConfigurationLoadIssueKind Kind);

public enum ConfigurationLoadIssueKind
{
    Missing,
    InvalidType,
    InvalidValue,
    UnsupportedSchema,
    IgnoredStep
}
