namespace PurrClick.Core;

/// <summary>
/// A top-level window that steps are sent to. The process id and name let a saved target be
/// found again after its handle is gone.
/// </summary>
public sealed record TargetWindow(nint Handle, string Title, int ProcessId, string ProcessName)
{
    public string DisplayText => $"{Title} ({ProcessName})";
}

/// <summary>
/// A running process with its main window, which may be zero for a process without one.
/// </summary>
public sealed record ProcessTarget(int ProcessId, string ProcessName, nint MainWindowHandle, string MainWindowTitle);
