using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PurrClick.Core;

namespace PurrClick.App;

internal sealed class RecentConfigurationStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true
    };
    private static readonly string StorePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "PurrClick",
        "recent-configurations.json"
    );

    public IReadOnlyList<RecentConfigurationEntry> Load()
    {
        try
        {
            if (!File.Exists(StorePath))
            {
                return Array.Empty<RecentConfigurationEntry>();
            }

            var entries = JsonSerializer.Deserialize<RecentConfigurationEntry[]>(
                              File.ReadAllText(StorePath),
                              Options) ?? Array.Empty<RecentConfigurationEntry>();
            // Drops blank paths and files no longer on disk, keeps the first entry for each path
            // ignoring case, and caps the list at 8. For example, 10 distinct existing entries
            // leave 8.
            var normalized = entries
                .Where(entry => !string.IsNullOrWhiteSpace(entry.Path) && File.Exists(entry.Path))
                .GroupBy(entry => entry.Path, StringComparer.OrdinalIgnoreCase)
                .Select(group => group.First())
                .Take(8)
                .ToArray();
            // The filters only remove entries, so an unchanged length means nothing was pruned and
            // no rewrite is needed. If this rewrite throws, the catch below returns an empty list.
            if (normalized.Length != entries.Length)
            {
                Save(normalized);
            }

            return normalized;
        }
        catch (Exception)
        {
            return Array.Empty<RecentConfigurationEntry>();
        }
    }

    public void Add(string path, string targetProcessName)
    {
        try
        {
            // Load prunes the list before AddOrPromote sees it, so stale entries are never carried
            // forward.
            Save(RecentConfigurationPathPolicy.AddOrPromote(Load(), path, targetProcessName));
        }
        catch (Exception)
        {
            // Recent files are a non-critical convenience.
        }
    }

    public void Remove(string path)
    {
        try
        {
            // The match ignores case, the same way Load groups paths.
            Save(Load().Where(entry =>
                !string.Equals(entry.Path, path, StringComparison.OrdinalIgnoreCase)));
        }
        catch (Exception)
        {
            // Stale entries are pruned when the list is loaded.
        }
    }

    /// <summary>
    /// Save does not catch exceptions. Every caller wraps it in its own try.
    /// </summary>
    private static void Save(IEnumerable<RecentConfigurationEntry> entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
        File.WriteAllText(StorePath, JsonSerializer.Serialize(entries.ToArray(), Options));
    }
}
