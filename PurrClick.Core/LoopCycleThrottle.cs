namespace PurrClick.Core;

/// <summary>
/// Bounds the minimum time one loop cycle may take, so that a configuration with short delays
/// cannot flood the target window.
/// </summary>
public static class LoopCycleThrottle
{
    private const int MinimumCycleMs = 50;
    private const int MaximumCycleMs = 60000;

    public static bool IsValidMinimumCycleMs(int cycleMs)
    {
        return cycleMs is >= MinimumCycleMs and <= MaximumCycleMs;
    }
}
