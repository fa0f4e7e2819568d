using System;
using Xunit;

namespace PurrClick.Core.Tests;

public class ApplicationUpdateLaunchArgumentsTests
{
    [Fact]
    public void LauncherPathAndProcessIdReadBack()
    {
        const string path = @"C:\Program Files\貓咪 PurrClick\Launcher.exe";
        var arguments = $"{ApplicationUpdateLaunchArguments.BuildLauncherPathArgument(path)} {ApplicationUpdateLaunchArguments.BuildWaitForProcessArgument(4242)}"
            .Split(' ');

        Assert.Equal(4, arguments.Length);
        Assert.Equal(path, ApplicationUpdateLaunchArguments.ReadLauncherPath(arguments));
        Assert.Equal(4242, ApplicationUpdateLaunchArguments.ReadWaitForProcessId(arguments));
    }

    [Theory]
    [InlineData("--launcher-path-base64 !!!not-base64 --wait-for-process 0")]
    [InlineData("--launcher-path-base64 ICA= --wait-for-process abc")]
    [InlineData("--LAUNCHER-PATH-BASE64 QQ== --WAIT-FOR-PROCESS 5")]
    [InlineData("QQ== 5 --launcher-path-base64")]
    public void MalformedOrMissingValuesReadAsNull(string commandLine)
    {
        var arguments = commandLine.Split(' ');

        Assert.Null(ApplicationUpdateLaunchArguments.ReadLauncherPath(arguments));
        Assert.Null(ApplicationUpdateLaunchArguments.ReadWaitForProcessId(arguments));
    }

    [Fact]
    public void BuildingRejectsABlankPathOrANonPositiveProcessId()
    {
        Assert.Throws<ArgumentException>(() => ApplicationUpdateLaunchArguments.BuildLauncherPathArgument(" "));
        Assert.Throws<ArgumentOutOfRangeException>(() => ApplicationUpdateLaunchArguments.BuildWaitForProcessArgument(0));
    }
}
