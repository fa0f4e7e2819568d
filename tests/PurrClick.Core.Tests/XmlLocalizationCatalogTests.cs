using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace PurrClick.Core.Tests;

public class XmlLocalizationCatalogTests
{
    private static readonly string ShippedPath = Path.Combine(AppContext.BaseDirectory, "Localization.xml");

    private static XmlLocalizationCatalog LoadShipped()
    {
        using var stream = File.OpenRead(ShippedPath);
        return XmlLocalizationCatalog.Load(stream);
    }

    [Fact]
    public void ShippedCatalogueOffersBothLanguagesWithZhTwAsDefault()
    {
        var catalog = LoadShipped();

        Assert.Equal(["zh-TW", "en-US"], catalog.Languages.Select(language => language.Code));
        Assert.Equal("zh-TW", catalog.DefaultLanguageCode);
        Assert.Equal("en-US", catalog.NormalizeLanguageCode("EN-us"));
        Assert.Equal("zh-TW", catalog.NormalizeLanguageCode("fr-FR"));
        Assert.Equal("zh-TW", catalog.NormalizeLanguageCode(null));
    }

    [Fact]
    public void TextsAreFormattedOnlyWithArgumentsAndUnknownKeysShowAsKeys()
    {
        var catalog = LoadShipped();

        Assert.Equal("12 / 4000 characters", catalog.GetText("en-US", "ScriptDescriptionCharacterCount", 12, 4000));
        Assert.Equal("{0} / {1} characters", catalog.GetText("en-US", "ScriptDescriptionCharacterCount"));
        Assert.Equal("Close", catalog.GetText("EN-US", "button.close"));
        Assert.Equal("no.such.key", catalog.GetText("en-US", "no.such.key"));
        Assert.True(catalog.ContainsKey("Update.Error.ManifestInvalid"));
        Assert.False(catalog.ContainsKey("no.such.key"));
    }

    [Fact]
    public void MissingTextFallsBackToTheDefaultLanguage()
    {
        const string xml = """
            <localization default="zh-TW">
              <language code="zh-TW" name="中文"><text key="only.default">預設</text></language>
              <language code="en-US" name="English" />
            </localization>
            """;

        var catalog = XmlLocalizationCatalog.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

        Assert.Equal("預設", catalog.GetText("en-US", "only.default"));
    }

    [Fact]
    public void ReleaseHistoryIsNewestFirstInEachLanguage()
    {
        var catalog = LoadShipped();

        foreach (var language in catalog.Languages)
        {
            var releases = catalog.GetReleaseHistory(language.Code);
            Assert.NotEmpty(releases);
            Assert.Equal(releases.OrderByDescending(release => release.ReleaseDate), releases);
            Assert.All(releases, release => Assert.NotEmpty(release.Highlights));
        }

        Assert.Equal("First release", catalog.GetReleaseHistory("en-US")[0].Label);
    }

    [Theory]
    [InlineData(InputDeliveryMode.BackgroundWindowMessage, 0, "PostMessage SendMessage")]
    [InlineData(InputDeliveryMode.BackgroundWindowMessage, 1, "PostMessage SendMessage")]
    [InlineData(InputDeliveryMode.ForegroundSendInput, 0, "SendInput")]
    [InlineData(InputDeliveryMode.ForegroundSendInput, 1, "SendInputVirtualKey SendInputScanCode")]
    public void EveryCompatibilityCandidateIsNamedInTheCatalogue(InputDeliveryMode mode, int inputType, string expected)
    {
        var catalog = LoadShipped();
        var candidates = InputCompatibilityModes.Candidates(mode, inputType);

        Assert.Equal(expected.Split(' '), candidates);
        Assert.All(candidates, candidate => Assert.True(catalog.ContainsKey(InputCompatibilityModes.NameKey(candidate))));
    }

    [Fact]
    public void BothLanguagesHoldTheSameKeys()
    {
        var keys = XDocument.Load(ShippedPath).Root!.Elements("language")
            .Select(language => language.Elements("text").Select(text => (string)text.Attribute("key")!).Order().ToArray())
            .ToArray();

        Assert.Equal(2, keys.Length);
        Assert.Equal(keys[0], keys[1]);
    }
}
