using System;
using System.Collections.Generic;
using System.Linq;

namespace PurrClick.Core;

/// <summary>
/// The keys a keyboard step may press, named as WPF Key values. The two global hotkeys are left
/// out, so that a step can never pause or stop its own run.
/// </summary>
public static class InputKeyPolicy
{
    private static readonly string[] StepKeys = Enumerable.Range('A', 26).Select(letter => ((char)letter).ToString())
        .Concat(Enumerable.Range(0, 10).Select(digit => $"D{digit}"))
        .Concat(Enumerable.Range(1, 12).Select(number => $"F{number}"))
        .Concat(["Space", "Enter", "Tab", "Escape", "Back", "Up", "Down", "Left", "Right"])
        .ToArray();

    public static IReadOnlyList<string> GetSafeStepKeys(string startPauseHotkey, string stopHotkey)
    {
        return StepKeys
            .Where(key => !string.Equals(key, startPauseHotkey, StringComparison.OrdinalIgnoreCase) &&
                          !string.Equals(key, stopHotkey, StringComparison.OrdinalIgnoreCase))
            .ToArray();
    }

    public static bool IsSafeStepKey(string value, string startPauseHotkey, string stopHotkey)
    {
        return GetSafeStepKeys(startPauseHotkey, stopHotkey).Contains(value, StringComparer.OrdinalIgnoreCase);
    }
}
