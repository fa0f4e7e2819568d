using System;
using System.Collections.Generic;
using System.Linq;

namespace PurrClick.Core;

/// <summary>
/// A recently opened configuration file and the process of the window it was used with.
/// </summary>
public sealed record RecentConfigurationEntry(string Path, string TargetProcessName);

public static class RecentConfigurationPathPolicy
{
    private const int MaximumEntries = 8;

    /// <summary>
    /// Puts the path first, so the list reads newest first, and drops its older entry; paths
    /// differ only in case on Windows when they are the same file.
    /// </summary>
    public static IReadOnlyList<RecentConfigurationEntry> AddOrPromote(
        IEnumerable<RecentConfigurationEntry> entries,
        string path,
        string targetProcessName)
    {
        return entries
            .Where(entry => !string.Equals(entry.Path, path, StringComparison.OrdinalIgnoreCase))
            .Prepend(new RecentConfigurationEntry(path, targetProcessName))
            .Take(MaximumEntries)
            .ToArray();
    }
}
