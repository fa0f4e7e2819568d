using System;
using System.Linq;
using Xunit;

namespace PurrClick.Core.Tests;

public class PolicyTests
{
    [Theory]
    [InlineData(49, false)]
    [InlineData(50, true)]
    [InlineData(60000, true)]
    [InlineData(60001, false)]
    public void MinimumLoopCycleIsBounded(int cycleMs, bool valid)
    {
        Assert.Equal(valid, LoopCycleThrottle.IsValidMinimumCycleMs(cycleMs));
    }

    [Theory]
    [InlineData(LoopExecutionMode.Count, 0, false)]
    [InlineData(LoopExecutionMode.Count, 100000, true)]
    [InlineData(LoopExecutionMode.Count, 100001, false)]
    [InlineData(LoopExecutionMode.Duration, 86400, true)]
    [InlineData(LoopExecutionMode.Duration, 86401, false)]
    [InlineData(LoopExecutionMode.Infinite, -5, true)]
    public void LoopValueIsBoundedByMode(LoopExecutionMode mode, int value, bool valid)
    {
        Assert.Equal(valid, LoopExecutionPolicy.IsValidValue(mode, value));
    }

    [Fact]
    public void SafeStepKeysLeaveOutTheHotkeysIgnoringCase()
    {
        var keys = InputKeyPolicy.GetSafeStepKeys("f1", "F12");

        Assert.Equal(["A", "B"], keys.Take(2));
        Assert.Equal(["F11", "Space"], keys.SkipWhile(key => key != "F11").Take(2));
        Assert.Equal(26 + 10 + 10 + 9, keys.Count);
        Assert.True(InputKeyPolicy.IsSafeStepKey("enter", "F9", "F10"));
        Assert.False(InputKeyPolicy.IsSafeStepKey("f9", "F9", "F10"));
        Assert.False(InputKeyPolicy.IsSafeStepKey("LeftCtrl", "F9", "F10"));
    }

    [Fact]
    public void RecentPathIsPromotedOnceAndTheListCapped()
    {
        var entries = Enumerable.Range(1, 8).Select(index => new RecentConfigurationEntry($@"C:\{index}.json", "app")).ToArray();

        var result = RecentConfigurationPathPolicy.AddOrPromote(entries, @"c:\5.JSON", "other");

        Assert.Equal(8, result.Count);
        Assert.Equal(new RecentConfigurationEntry(@"c:\5.JSON", "other"), result[0]);
        Assert.Single(result, entry => entry.Path.EndsWith("5.json", StringComparison.OrdinalIgnoreCase));
        Assert.Equal(@"C:\8.json", result[^1].Path);
        Assert.Equal(@"C:\7.json", RecentConfigurationPathPolicy.AddOrPromote(entries, @"C:\new.json", "")[^1].Path);
    }
}
