/*
 * Turns the launcher path and the process ID to wait for into command-line switch and value pairs,
 * and reads them back from an argument list. The path is sent as UTF-8 bytes encoded in Base64, so
 * spaces and non-ASCII characters stay inside one token. Both readers look for the exact switch
 * and take the token after it. They return null instead of throwing when the value is missing or
 * malformed.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PurrClick.Core;

/// <summary>
/// 编码更新 Launcher 的运行上下文参数。Launcher 路径可包含空格和非 ASCII
/// 字符，因此使用单个 Base64 参数传递，避免 Windows 命令行引号和编码不一致。
/// </summary>
public static class ApplicationUpdateLaunchArguments
{
    private const string LauncherPathSwitch = "--launcher-path-base64";
    private const string WaitForProcessSwitch = "--wait-for-process";

    /// <summary>
    /// 构建主程序传给 Launcher 的路径参数。
    /// </summary>
    public static string BuildLauncherPathArgument(string launcherPath)
    {
        if (string.IsNullOrWhiteSpace(launcherPath))
            throw new ArgumentException("Launcher path is required.", nameof(launcherPath));

        // Base64 output has no spaces, so this string always splits into exactly two tokens: the
        // switch and the encoded path.
        return $"{LauncherPathSwitch} {Convert.ToBase64String(Encoding.UTF8.GetBytes(launcherPath))}";
    }

    /// <summary>
    /// 从命令行参数中读取 Launcher 路径；参数不存在或非法时返回 null。
    /// </summary>
    public static string? ReadLauncherPath(IList<string> arguments)
    {
        var encoded = ReadValue(arguments, LauncherPathSwitch);
        if (string.IsNullOrWhiteSpace(encoded))
            return null;

        try
        {
            var path = Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
            // A payload that decodes to only whitespace is treated the same as a missing switch.
            return string.IsNullOrWhiteSpace(path) ? null : path;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// 构建 Launcher 传给新主程序的父进程 ID 参数，用于单实例协议和本地互斥锁等待切换。
    /// </summary>
    public static string BuildWaitForProcessArgument(int processId)
    {
        if (processId <= 0)
            throw new ArgumentOutOfRangeException(nameof(processId));

        return $"{WaitForProcessSwitch} {processId}";
    }

    /// <summary>
    /// 从命令行参数中读取 Launcher 等待退出的主程序 PID；缺失或非法时返回 null。
    /// </summary>
    public static int? ReadWaitForProcessId(IList<string> arguments)
    {
        // TryParse fails on null, so a missing switch gives null. Values such as "0" or "-5" also
        // give null, which matches the positive-ID rule in BuildWaitForProcessArgument.
        return int.TryParse(ReadValue(arguments, WaitForProcessSwitch), out var processId) && processId > 0
            ? processId
            : null;
    }

    private static string? ReadValue(IList<string> arguments, string name)
    {
        // The loop stops one short of the end so that index + 1 is always in range, which means a
        // switch given as the last token counts as absent. The first case-sensitive match wins.
        for (var index = 0; index < arguments.Count - 1; index++)
        {
            if (string.Equals(arguments[index], name, StringComparison.Ordinal))
                return arguments[index + 1];
        }

        return null;
    }
}
