using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PurrClick.Core.Tests;

public class AutomationConfigurationJsonReaderTests
{
    private static Task<AutomationConfigurationLoadResult> Read(string json)
    {
        return AutomationConfigurationJsonReader.ReadAsync(new MemoryStream(Encoding.UTF8.GetBytes(json)), CancellationToken.None);
    }

    [Fact]
    public async Task ReadsTheReadmeExampleWithoutIssues()
    {
        var readme = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "README.md"));
        var start = readme.IndexOf("```json", StringComparison.Ordinal) + "```json".Length;
        var example = readme[start..readme.IndexOf("```", start, StringComparison.Ordinal)];

        var result = await Read(example);

        Assert.Empty(result.Issues);
        var configuration = result.Configuration;
        Assert.Equal(("F9", "F10", LoopExecutionMode.Count, 10), (configuration.StartPauseHotkey, configuration.StopHotkey, configuration.LoopMode, configuration.LoopValue));
        Assert.Equal(new SavedAutomationStep(0, 0, 0, "", 0.5, 0.25, 1, 200, 0), configuration.Steps[0]);
        Assert.Equal(new SavedAutomationStep(1, 1, 0, "Enter", 0.5, 0.5, 1, 500, 0), configuration.Steps[1]);
        Assert.Equal("Click the button, then press Enter.", configuration.ScriptDescription);
    }

    [Fact]
    public async Task BadValuesFallBackAndAreReportedByPath()
    {
        var result = await Read("""
            {
              "SchemaVersion": 2,
              "StartPauseHotkey": "f10",
              "LoopMode": 1,
              "PreviewAspectRatioMode": 7,
              "ScriptDescription": 5,
              "Steps": [
                { "InputTypeIndex": 1, "KeyboardKey": "F9", "XRatio": "0.5", "YRatio": 1.5, "ClickCount": 1.5, "DelayAfterMs": -1 },
                5,
                { "Order": -1, "InputTypeIndex": 0, "KeyboardKey": "anything" }
              ]
            }
            """);

        var configuration = result.Configuration;
        // "f10" and the missing StopHotkey's fallback clash, so both are reset.
        Assert.Equal(("F9", "F10"), (configuration.StartPauseHotkey, configuration.StopHotkey));
        Assert.Equal((LoopExecutionMode.Duration, 60), (configuration.LoopMode, configuration.LoopValue));
        Assert.Equal(PreviewAspectRatioMode.Window, configuration.PreviewAspectRatioMode);
        Assert.Equal(string.Empty, configuration.ScriptDescription);
        Assert.Equal(new SavedAutomationStep(0, 1, 0, "A", 0.5, 0.5, 1, 200, 0), configuration.Steps[0]);
        Assert.Equal(new SavedAutomationStep(1, 0, 0, "anything", 0.5, 0.5, 1, 200, 0), configuration.Steps[1]);
        Assert.Equal(2, configuration.Steps.Count);
        ConfigurationLoadIssue[] expected =
        [
            new("SchemaVersion", ConfigurationLoadIssueKind.UnsupportedSchema),
            new("StopHotkey", ConfigurationLoadIssueKind.Missing),
            new("StartPauseHotkey", ConfigurationLoadIssueKind.InvalidValue),
            new("StopHotkey", ConfigurationLoadIssueKind.InvalidValue),
            new("LoopValue", ConfigurationLoadIssueKind.Missing),
            new("PreviewAspectRatioMode", ConfigurationLoadIssueKind.InvalidValue),
            new("ScriptDescription", ConfigurationLoadIssueKind.InvalidType),
            new("Steps[0].Order", ConfigurationLoadIssueKind.Missing),
            new("Steps[0].KeyboardKey", ConfigurationLoadIssueKind.InvalidValue),
            new("Steps[0].XRatio", ConfigurationLoadIssueKind.InvalidType),
            new("Steps[0].YRatio", ConfigurationLoadIssueKind.InvalidValue),
            new("Steps[0].ClickCount", ConfigurationLoadIssueKind.InvalidType),
            new("Steps[0].DelayAfterMs", ConfigurationLoadIssueKind.InvalidValue),
            new("Steps[1]", ConfigurationLoadIssueKind.IgnoredStep),
            new("Steps[2].Order", ConfigurationLoadIssueKind.InvalidValue)
        ];
        Assert.All(expected, issue => Assert.Contains(issue, result.Issues));
        Assert.DoesNotContain(result.Issues, issue => issue.Path == "Steps[2].KeyboardKey");
    }

    [Theory]
    [InlineData("[]")]
    [InlineData("\"text\"")]
    public async Task RootThatIsNotAnObjectThrows(string json)
    {
        var exception = await Assert.ThrowsAsync<InvalidDataException>(() => Read(json));

        Assert.Equal("Error.ConfigurationRootInvalid", exception.Message);
    }

    [Fact]
    public async Task MissingOrWrongTypeStepsGiveNoSteps()
    {
        var missing = await Read("{}");
        var wrongType = await Read("""{ "Steps": {} }""");

        Assert.Contains(new ConfigurationLoadIssue("Steps", ConfigurationLoadIssueKind.Missing), missing.Issues);
        Assert.Contains(new ConfigurationLoadIssue("Steps", ConfigurationLoadIssueKind.InvalidType), wrongType.Issues);
        Assert.Empty(wrongType.Configuration.Steps);
    }

    [Fact]
    public async Task SerializedConfigurationReadsBackUnchanged()
    {
        var original = new AutomationConfiguration(1, "F2", "F12",
            [
                new SavedAutomationStep(0, 0, 2, "", 0.125, 1, 3, 0, 1),
                new SavedAutomationStep(1, 1, 0, "D7", 0, 0.75, 20, 1500, 2)
            ],
            LoopExecutionMode.Infinite, 0, PreviewAspectRatioMode.Ratio4By3, "描述 with \"quotes\"");

        var result = await Read(JsonSerializer.Serialize(original));

        Assert.Empty(result.Issues);
        Assert.Equal(original.Steps, result.Configuration.Steps);
        Assert.Equal(original with { Steps = result.Configuration.Steps }, result.Configuration);
    }
}
