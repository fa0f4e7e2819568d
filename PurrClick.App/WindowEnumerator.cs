using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PurrClick.Core;

namespace PurrClick.App;

internal static class WindowEnumerator
{
    /// <summary>
    /// Lists visible, titled top-level windows except ownHandle, sorted by display text in the
    /// current culture ignoring case.
    /// </summary>
    public static IReadOnlyList<TargetWindow> GetVisibleTopLevelWindows(
        nint ownHandle)
    {
        var windows = new List<TargetWindow>();
        // Caches process names by id, since many windows share a process and each lookup opens a
        // Process object.
        var processNames = new Dictionary<int, string>();

        EnumWindows((handle, _) =>
        {
            if (handle == ownHandle || !IsWindowVisible(handle))
            {
                return true;
            }

            var length = GetWindowTextLength(handle);
            // Untitled windows are skipped, so every returned entry has a non-empty title to match
            // against later.
            if (length == 0)
            {
                return true;
            }

            // One extra slot for the terminating null; GetWindowText counts it in maxCount.
            var text = new StringBuilder(length + 1);
            GetWindowText(handle, text, text.Capacity);

            GetWindowThreadProcessId(handle, out var processIdValue);
            // Reinterprets the unsigned id bits as int to match Process.Id without an overflow
            // check.
            var processId = unchecked((int)processIdValue);
            if (!processNames.TryGetValue(processId, out var processName))
            {
                processName = TryGetProcessName(processId);
                processNames[processId] = processName;
            }

            windows.Add(new TargetWindow(
                handle,
                text.ToString(),
                processId,
                processName));
            // Returning true keeps EnumWindows going; false would stop at this window.
            return true;
        }, IntPtr.Zero);

        windows.Sort(static (left, right) =>
            string.Compare(
                left.DisplayText,
                right.DisplayText,
                StringComparison.CurrentCultureIgnoreCase));
        return windows;
    }

    /// <summary>
    /// Keeps one window per process, the first in display-text order, then reorders the result by
    /// title.
    /// </summary>
    public static IReadOnlyList<TargetWindow> GetApplicationWindows(
        nint ownHandle)
    {
        return GetVisibleTopLevelWindows(ownHandle)
            .GroupBy(static window => window.ProcessId)
            .Select(static group => group.First())
            .OrderBy(
                static window => window.Title,
                StringComparer.CurrentCultureIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Re-finds a saved target: the saved handle if still alive in the same process, then a handle
    /// or title match within that process, then a title match in any process; returns null if none.
    /// </summary>
    public static TargetWindow? TryRestoreWindow(
        TargetWindow savedTarget,
        nint ownHandle)
    {
        if (IsWindow(savedTarget.Handle))
        {
            // Check if it's the same process (since HWND could be reused)
            _ = GetWindowThreadProcessId(
                savedTarget.Handle,
                out var handleProcessIdValue);
            // Handles can be reused by another process after the original window closes, so the
            // handle counts only if its process id still matches.
            if (unchecked((int)handleProcessIdValue) == savedTarget.ProcessId)
            {
                var handleLength = GetWindowTextLength(savedTarget.Handle);
                var handleTitle = savedTarget.Title;
                // If the live title cannot be read the saved title is kept, so a temporary empty
                // title does not erase it.
                if (handleLength > 0)
                {
                    var text = new StringBuilder(handleLength + 1);
                    GetWindowText(savedTarget.Handle, text, text.Capacity);
                    if (text.Length > 0)
                    {
                        handleTitle = text.ToString();
                    }
                }

                return savedTarget with
                {
                    Title = handleTitle,
                    ProcessName = TryGetProcessName(savedTarget.ProcessId)
                };
            }
        }

        var windows = GetVisibleTopLevelWindows(ownHandle);
        var currentWindowsFromProcess = windows
            .Where(window => window.ProcessId == savedTarget.ProcessId)
            .ToArray();

        // Prefer exact match on Handle + ProcessId
        var exactMatch = currentWindowsFromProcess.FirstOrDefault(
            window => window.Handle == savedTarget.Handle);
        if (exactMatch is not null)
        {
            return exactMatch;
        }

        // Then exact match on Title + ProcessId
        var titleMatch = currentWindowsFromProcess.FirstOrDefault(
            window => string.Equals(
                window.Title,
                savedTarget.Title,
                StringComparison.CurrentCulture));
        if (titleMatch is not null)
        {
            return titleMatch;
        }

        // As a fallback, find any window that matches the same title across all processes
        return windows.FirstOrDefault(
            window => string.Equals(
                window.Title,
                savedTarget.Title,
                StringComparison.CurrentCulture));
    }

    /// <summary>
    /// Returns an empty string when the process has exited or cannot be read, instead of throwing
    /// from inside the enumeration callback.
    /// </summary>
    private static string TryGetProcessName(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            return process.ProcessName;
        }
        catch (ArgumentException)
        {
            return string.Empty;
        }
        catch (InvalidOperationException)
        {
            return string.Empty;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return string.Empty;
        }
    }

    public static IReadOnlyList<ProcessTarget> GetRunningProcesses()
    {
        var result = new List<ProcessTarget>();
        // Every Process is disposed in finally, including ones skipped because they exited between
        // listing and reading their properties.
        foreach (var process in Process.GetProcesses())
        {
            try
            {
                result.Add(new ProcessTarget(
                    process.Id,
                    process.ProcessName,
                    process.MainWindowHandle,
                    process.MainWindowTitle));
            }
            catch (InvalidOperationException)
            {
                continue;
            }
            finally
            {
                process.Dispose();
            }
        }

        return result
            .OrderBy(static process => process.ProcessName, StringComparer.CurrentCultureIgnoreCase)
            .ToArray();
    }

    private delegate bool EnumWindowsProc(nint handle, nint parameter);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc callback, nint parameter);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(nint handle);

    [DllImport("user32.dll")]
    private static extern bool IsWindow(nint handle);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(nint handle, StringBuilder text, int maxCount);

    [DllImport("user32.dll")]
    private static extern int GetWindowTextLength(nint handle);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint handle, out uint processId);
}
