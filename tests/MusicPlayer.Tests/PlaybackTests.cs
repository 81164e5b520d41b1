/*
 * Checks PlaybackService and SleepTimerService directly: a generated WAV playing to its Ended
 * event, failure reporting for a missing file, and Dispose finishing on a blocked window thread.
 * It also covers rejection of an unsupported speed and the sleep timer's single expiry and
 * after-track mode.
 */
using music.Services;
using Xunit;

namespace MusicPlayer.Tests;

public class PlaybackTests
{
    [Fact]
    public async Task PlaysAWavToTheEnd()
    {
        using var folder = new TempFolder();
        var path = Fixtures.Wav(folder.File("tone.wav"), 0.5);
        using var playback = new PlaybackService();
        // Ended comes on LibVLC's event thread, where the player must not be disposed.
        var ended = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        playback.Ended += (session, endedPath) => ended.TrySetResult(endedPath);

        // The 0.5 second tone is expected to end well within the 15 second limit, and Ended
        // carries the played file's path.
        await playback.OpenAsync(path, 0, autoPlay: true);

        Assert.Equal(path, await ended.Task.WaitAsync(TimeSpan.FromSeconds(15)));
    }

    [Fact]
    public async Task ReportsAMissingFileThroughFailed()
    {
        using var folder = new TempFolder();
        using var playback = new PlaybackService();
        var failed = new List<(string Path, string Message)>();
        playback.Failed += (session, path, message) => failed.Add((path, message));

        // A missing path both throws and raises Failed once with the path and a message, and
        // leaves no media loaded.
        await Assert.ThrowsAsync<FileNotFoundException>(() => playback.OpenAsync(folder.File("gone.wav"), 0, autoPlay: true));

        Assert.Equal([(folder.File("gone.wav"), "音乐文件不存在，请检查文件是否已被移动或删除。")], failed);
        Assert.False(playback.HasMedia);
    }

    [Fact]
    public void DisposeOnTheWindowsThreadEndsWhileAnOperationIsInFlight()
    {
        var playback = new PlaybackService();
        // The window's thread is blocked in Dispose, so what is posted to it never runs.
        var window = new Thread(() =>
        {
            // BlockedContext drops every Post, so nothing that StopAsync schedules back onto this
            // thread ever runs; Dispose must still return, which Join checks within 10 seconds.
            SynchronizationContext.SetSynchronizationContext(new BlockedContext());
            _ = playback.StopAsync();
            playback.Dispose();
        }) { IsBackground = true };
        window.Start();

        Assert.True(window.Join(TimeSpan.FromSeconds(10)));
    }

    private sealed class BlockedContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback callback, object? state) { }
    }

    [Fact]
    public void RefusesASpeedOutsideItsSix()
    {
        using var playback = new PlaybackService();

        // 1.1 is not an accepted speed, and the exception comes before any task is returned.
        Assert.Throws<ArgumentOutOfRangeException>(() => { _ = playback.SetRateAsync(1.1); });
    }

    [Fact]
    public void SleepTimerExpiresOnce()
    {
        var timer = new SleepTimerService();
        timer.Start(TimeSpan.FromMilliseconds(30));
        Thread.Sleep(100);

        // Once the 30 ms deadline has passed, TakeExpiry reports it a single time and switches the
        // timer off.
        Assert.True(timer.TakeExpiry());
        Assert.False(timer.TakeExpiry());
        Assert.False(timer.IsEnabled);
    }

    [Fact]
    public void SleepTimerAfterTheTrackClearsTheDeadline()
    {
        var timer = new SleepTimerService();
        timer.Start(TimeSpan.FromMilliseconds(30));
        // Switching to after-track mode drops the running deadline, so nothing expires and
        // Remaining reads zero.
        timer.AfterCurrentTrack();
        Thread.Sleep(100);

        Assert.False(timer.TakeExpiry());
        Assert.True(timer.StopAfterTrack);
        Assert.Equal(TimeSpan.Zero, timer.Remaining);
    }
}
