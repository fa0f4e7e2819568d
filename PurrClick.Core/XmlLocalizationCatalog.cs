using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PurrClick.Core;

/// <summary>
/// A language the catalogue offers. DisplayName is written in that language, so a user can find
/// their own language whatever the current one is.
/// </summary>
public sealed record LocalizationLanguage(string Code, string DisplayName);

/// <summary>
/// One entry of the version log, written in one language.
/// </summary>
public sealed record LocalizedRelease(
    string Version,
    DateOnly ReleaseDate,
    string Label,
    string Summary,
    IReadOnlyList<string> Highlights);

/// <summary>
/// The UI texts and release notes of every language, read from one XML file. A text missing from
/// a language falls back to the default language and then to its key, so a gap in a translation
/// shows as text rather than failing.
/// </summary>
public sealed class XmlLocalizationCatalog
{
    private readonly Dictionary<string, Dictionary<string, string>> texts;
    private readonly Dictionary<string, ReadOnlyCollection<LocalizedRelease>> releases;

    private XmlLocalizationCatalog(
        ReadOnlyCollection<LocalizationLanguage> languages,
        string defaultLanguageCode,
        Dictionary<string, Dictionary<string, string>> texts,
        Dictionary<string, ReadOnlyCollection<LocalizedRelease>> releases)
    {
        Languages = languages;
        DefaultLanguageCode = defaultLanguageCode;
        this.texts = texts;
        this.releases = releases;
    }

    /// <summary>
    /// In file order, which is the order the settings dialog lists them in.
    /// </summary>
    public ReadOnlyCollection<LocalizationLanguage> Languages { get; }

    public string DefaultLanguageCode { get; }

    /// <summary>
    /// The file is shipped inside the program, so a malformed one is a build fault and throws
    /// instead of giving an empty catalogue.
    /// </summary>
    public static XmlLocalizationCatalog Load(Stream stream)
    {
        var root = XDocument.Load(stream).Root ?? throw new InvalidDataException("Localization catalogue is empty.");
        var languageElements = root.Elements("language").ToArray();
        var languages = languageElements
            .Select(element => new LocalizationLanguage(Required(element, "code"), Required(element, "name")))
            .ToList()
            .AsReadOnly();
        var defaultAttribute = Required(root, "default");
        var defaultLanguageCode = languages
            .FirstOrDefault(language => string.Equals(language.Code, defaultAttribute, StringComparison.OrdinalIgnoreCase))
            ?.Code ?? throw new InvalidDataException("Localization default language is missing.");
        var texts = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        var releases = new Dictionary<string, ReadOnlyCollection<LocalizedRelease>>(StringComparer.OrdinalIgnoreCase);
        foreach (var element in languageElements)
        {
            var code = Required(element, "code");
            texts[code] = element.Elements("text").ToDictionary(text => Required(text, "key"), text => text.Value);
            releases[code] = element.Elements("release")
                .Select(release => new LocalizedRelease(
                    Required(release, "version"),
                    DateOnly.ParseExact(Required(release, "date"), "yyyy-MM-dd", CultureInfo.InvariantCulture),
                    (string?)release.Element("label") ?? string.Empty,
                    (string?)release.Element("summary") ?? string.Empty,
                    release.Elements("highlight").Select(highlight => highlight.Value).ToList().AsReadOnly()))
                .OrderByDescending(release => release.ReleaseDate)
                .ToList()
                .AsReadOnly();
        }

        return new XmlLocalizationCatalog(languages, defaultLanguageCode, texts, releases);
    }

    /// <summary>
    /// Settings files and callers may carry any casing or an unknown code; both end on a code the
    /// catalogue holds.
    /// </summary>
    public string NormalizeLanguageCode(string? languageCode)
    {
        return Languages
            .FirstOrDefault(language => string.Equals(language.Code, languageCode, StringComparison.OrdinalIgnoreCase))
            ?.Code ?? DefaultLanguageCode;
    }

    /// <summary>
    /// Formats only when arguments are given, so a text holding braces is shown as written.
    /// </summary>
    public string GetText(string? languageCode, string key, params object[] arguments)
    {
        var text = texts[NormalizeLanguageCode(languageCode)].TryGetValue(key, out var value) ||
                   texts[DefaultLanguageCode].TryGetValue(key, out value)
            ? value
            : key;
        return arguments.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, arguments);
    }

    /// <summary>
    /// Newest first, so the version log can show the latest release by taking the first.
    /// </summary>
    public ReadOnlyCollection<LocalizedRelease> GetReleaseHistory(string? languageCode)
    {
        return releases[NormalizeLanguageCode(languageCode)];
    }

    /// <summary>
    /// Every key lives in the default language, so that is the one asked.
    /// </summary>
    public bool ContainsKey(string key)
    {
        return texts[DefaultLanguageCode].ContainsKey(key);
    }

    private static string Required(XElement element, string attributeName)
    {
        return (string?)element.Attribute(attributeName)
               ?? throw new InvalidDataException($"Localization attribute '{attributeName}' is missing on <{element.Name}>.");
    }
}
