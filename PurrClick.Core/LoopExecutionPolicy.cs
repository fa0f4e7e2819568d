namespace PurrClick.Core;

/// <summary>
/// How long a configuration's steps repeat. The values are stored in configuration files as the
/// numbers 0 to 2, so their order must not change.
/// </summary>
public enum LoopExecutionMode
{
    Count,
    Duration,
    Infinite
}

/// <summary>
/// The loop value means runs for Count and seconds for Duration; Infinite ignores it, so any
/// value is accepted there.
/// </summary>
public static class LoopExecutionPolicy
{
    public static bool IsValidValue(LoopExecutionMode mode, int value)
    {
        return mode switch
        {
            LoopExecutionMode.Count => value is >= 1 and <= 100000,
            LoopExecutionMode.Duration => value is >= 1 and <= 86400,
            _ => true
        };
    }
}
