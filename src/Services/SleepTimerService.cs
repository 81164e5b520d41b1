/*
 * Keeps either a sleep deadline, as a Stopwatch timestamp, or a stop-after-track flag, in memory
 * only. Start and AfterCurrentTrack each clear the other mode, and Cancel clears both. Polling
 * TakeExpiry returns true once for an elapsed deadline and cancels it; the track flag is left for
 * the caller.
 */
using System.Diagnostics;

namespace music.Services;

/// <summary>Process-local stop countdown that survives playback/library changes but fails safe on restart.</summary>
public sealed class SleepTimerService
{
    private long? _deadline;
    public bool StopAfterTrack { get; private set; }
    public TimeSpan Remaining => _deadline is { } deadline
        ? TimeSpan.FromSeconds(Math.Max(0, (deadline - Stopwatch.GetTimestamp()) / (double)Stopwatch.Frequency))
        : TimeSpan.Zero;
    public bool IsEnabled => _deadline is not null || StopAfterTrack;
    public void Start(TimeSpan duration)
    {
        // Accepts durations above zero up to 24 hours; 30 minutes adds 1800 × Frequency ticks.
        if (duration <= TimeSpan.Zero || duration > TimeSpan.FromHours(24)) throw new ArgumentOutOfRangeException(nameof(duration));
        StopAfterTrack = false;
        _deadline = Stopwatch.GetTimestamp() + (long)(duration.TotalSeconds * Stopwatch.Frequency);
    }
    public void AfterCurrentTrack() { _deadline = null; StopAfterTrack = true; }
    public void Cancel() { _deadline = null; StopAfterTrack = false; }
    public bool TakeExpiry() { if (_deadline is not { } deadline || Remaining > TimeSpan.Zero) return false; Cancel(); return true; }
}
