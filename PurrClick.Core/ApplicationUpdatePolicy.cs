/*
 * Deserializes an update manifest strictly, validates every field, and turns it into an update
 * decision measured against the running version. Parse and Decide both run the same Validate
 * check, so a manifest that was built without Parse is still checked before a decision is made.
 * Every rejection surfaces as InvalidDataException with the same message key. ComputeSha256
 * produces a 64-character uppercase hex digest, the same length that Validate requires of the
 * manifest's Sha256.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PurrClick.Core;

/// <summary>
/// 完整校验后的自动更新 manifest。Channel 固定为 stable；Version 不带 v 前缀。
/// </summary>
public sealed record ApplicationUpdateManifest(
    [property: JsonRequired] string Channel,
    [property: JsonRequired] string Version,
    [property: JsonRequired] string MinSupportedVersion,
    [property: JsonRequired] bool Mandatory,
    [property: JsonRequired] string DownloadUrl,
    [property: JsonRequired] string Sha256,
    [property: JsonRequired] long Size,
    [property: JsonRequired] string PublishedAt,
    [property: JsonRequired] string NotesZh,
    [property: JsonRequired] string NotesEn);

/// <summary>
/// 可执行的自动更新决策。最低支持版本高于当前版本时升级为强制更新。
/// </summary>
public sealed record ApplicationUpdateDecision(
    ApplicationUpdateManifest Manifest,
    Version CurrentVersion,
    Version LatestVersion,
    bool IsRequired);

/// <summary>
/// 自动更新 manifest 与 SHA256 的纯领域策略，不执行 I/O。
/// </summary>
public static class ApplicationUpdateManifestPolicy
{
    /// <summary>
    /// Property names must match the camelCase form exactly and unknown properties fail
    /// deserialization. Together with JsonRequired, this rejects any manifest with extra, missing
    /// or differently cased fields.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow
    };

    public static ApplicationUpdateManifest Parse(string json)
    {
        try
        {
            var manifest = JsonSerializer.Deserialize<ApplicationUpdateManifest>(json, Options)
                           ?? throw new InvalidDataException("Update.Error.ManifestInvalid");
            Validate(manifest);
            return manifest;
        }
        catch (JsonException exception)
        {
            // Syntax errors, type mismatches and missing required members are all rewrapped, so
            // callers only need to handle InvalidDataException.
            throw new InvalidDataException("Update.Error.ManifestInvalid", exception);
        }
    }

    public static ApplicationUpdateDecision? Decide(ApplicationUpdateManifest manifest, Version currentVersion)
    {
        Validate(manifest);
        if (!Version.TryParse(manifest.Version, out var latest) ||
            !Version.TryParse(manifest.MinSupportedVersion, out var minimum))
        {
            throw new InvalidDataException("Update.Error.ManifestInvalid");
        }

        // If the manifest version is equal to or older than the current version, the result is
        // null, meaning there is no update to offer.
        if (latest <= currentVersion)
            return null;

        // Example: current 1.4.0, latest 1.5.0 and minimum 1.4.1 give a required update even when
        // Mandatory is false. With a minimum of 1.4.0 and Mandatory false, the update is optional.
        return new ApplicationUpdateDecision(manifest, currentVersion, latest, manifest.Mandatory || currentVersion < minimum);
    }

    public static string SelectNotes(ApplicationUpdateManifest manifest, string languageCode)
    {
        // Only "en-US", compared case-insensitively, selects the English notes. Any other code,
        // including "en" or null, gets NotesZh.
        return string.Equals(languageCode, "en-US", StringComparison.OrdinalIgnoreCase)
            ? manifest.NotesEn
            : manifest.NotesZh;
    }

    public static string ComputeSha256(Stream stream)
    {
        using var sha256 = SHA256.Create();
        // BitConverter produces uppercase byte pairs separated by dashes, and removing the dashes
        // leaves 64 hex characters. Validate accepts either letter case in the manifest, so a
        // case-sensitive comparison against a lowercase manifest hash would not match.
        return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
    }

    private static void Validate(ApplicationUpdateManifest manifest)
    {
        // The channel check ignores case. The download URL must be absolute and use HTTPS, and the
        // hash must be exactly 64 hex digits. PublishedAt is only checked for being non-blank and
        // is not parsed.
        if (!string.Equals(manifest.Channel, "stable", StringComparison.OrdinalIgnoreCase) ||
            !Version.TryParse(manifest.Version, out _) ||
            !Version.TryParse(manifest.MinSupportedVersion, out _) ||
            !Uri.TryCreate(manifest.DownloadUrl, UriKind.Absolute, out var downloadUri) ||
            !string.Equals(downloadUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
            manifest.Size <= 0 ||
            manifest.Sha256.Length != 64 ||
            manifest.Sha256.Any(character => !Uri.IsHexDigit(character)) ||
            string.IsNullOrWhiteSpace(manifest.PublishedAt) ||
            string.IsNullOrWhiteSpace(manifest.NotesZh) ||
            string.IsNullOrWhiteSpace(manifest.NotesEn))
        {
            throw new InvalidDataException("Update.Error.ManifestInvalid");
        }
    }
}
