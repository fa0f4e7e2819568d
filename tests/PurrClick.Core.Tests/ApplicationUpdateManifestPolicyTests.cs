using System;
using System.IO;
using System.Text;
using Xunit;

namespace PurrClick.Core.Tests;

public class ApplicationUpdateManifestPolicyTests
{
    private const string Hash = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

    private static string Manifest(string minSupportedVersion = "1.4.0", bool mandatory = false)
    {
        return $$"""
            {"channel":"stable","version":"1.5.0","minSupportedVersion":"{{minSupportedVersion}}","mandatory":{{(mandatory ? "true" : "false")}},
             "downloadUrl":"https://project-site.example/PurrClick-1.5.0.zip","sha256":"{{Hash}}","size":1024,
             "publishedAt":"2026-12-01","notesZh":"修正","notesEn":"Fixes"}
            """;
    }

    [Theory]
    [InlineData("1.4.0", "1.4.0", false, false)]
    [InlineData("1.4.0", "1.4.1", false, true)]
    [InlineData("1.4.0", "1.4.0", true, true)]
    public void DecidesAnUpdateForAnOlderVersion(string current, string minimum, bool mandatory, bool required)
    {
        var manifest = ApplicationUpdateManifestPolicy.Parse(Manifest(minimum, mandatory));

        var decision = ApplicationUpdateManifestPolicy.Decide(manifest, Version.Parse(current));

        Assert.NotNull(decision);
        Assert.Equal(new Version(1, 5, 0), decision.LatestVersion);
        Assert.Equal(required, decision.IsRequired);
    }

    [Theory]
    [InlineData("1.5.0")]
    [InlineData("2.0.0")]
    public void DecidesNoUpdateForTheSameOrANewerVersion(string current)
    {
        Assert.Null(ApplicationUpdateManifestPolicy.Decide(ApplicationUpdateManifestPolicy.Parse(Manifest()), Version.Parse(current)));
    }

    [Theory]
    [InlineData("\"stable\"", "\"beta\"")]
    [InlineData("https://", "http://")]
    [InlineData(Hash, "abc")]
    [InlineData("\"size\":1024", "\"size\":0")]
    [InlineData("\"2026-12-01\"", "\" \"")]
    [InlineData("\"Fixes\"", "\"\"")]
    [InlineData("\"1.5.0\",", "\"latest\",")]
    [InlineData("\"channel\"", "\"Channel\"")]
    [InlineData("\"size\":1024,", "\"size\":1024,\"extra\":1,")]
    [InlineData("\"size\":1024,", "")]
    [InlineData("\"size\":1024,", "\"size\":\"1024\",")]
    [InlineData("}", "")]
    public void RejectsAnInvalidManifest(string from, string to)
    {
        var exception = Assert.Throws<InvalidDataException>(() => ApplicationUpdateManifestPolicy.Parse(Manifest().Replace(from, to)));

        Assert.Equal("Update.Error.ManifestInvalid", exception.Message);
    }

    [Fact]
    public void DecideValidatesAManifestBuiltWithoutParse()
    {
        var manifest = ApplicationUpdateManifestPolicy.Parse(Manifest()) with { DownloadUrl = "ftp://project-site.example/a.zip" };

        Assert.Throws<InvalidDataException>(() => ApplicationUpdateManifestPolicy.Decide(manifest, new Version(1, 0, 0)));
    }

    [Theory]
    [InlineData("en-US", "Fixes")]
    [InlineData("EN-us", "Fixes")]
    [InlineData("en", "修正")]
    [InlineData("zh-TW", "修正")]
    public void SelectsNotesByLanguage(string languageCode, string notes)
    {
        Assert.Equal(notes, ApplicationUpdateManifestPolicy.SelectNotes(ApplicationUpdateManifestPolicy.Parse(Manifest()), languageCode));
    }

    [Fact]
    public void ComputesAnUppercaseSha256ThatValidationAccepts()
    {
        var hash = ApplicationUpdateManifestPolicy.ComputeSha256(new MemoryStream(Encoding.ASCII.GetBytes("abc")));

        Assert.Equal(Hash.ToUpperInvariant(), hash);
        ApplicationUpdateManifestPolicy.Parse(Manifest().Replace(Hash, hash));
    }
}
