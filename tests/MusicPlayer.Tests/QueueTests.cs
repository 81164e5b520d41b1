/*
 * Checks how PlayQueue steps through the three-track queue a, b, c under each repeat mode, and how
 * Start builds a queue with and without shuffle. Each case builds a fresh PlayerState through the
 * Queue helper, so no assertion depends on an earlier one.
 */
using music.Models;
using music.Services;
using Xunit;

namespace MusicPlayer.Tests;

public class QueueTests
{
    private static PlayerState Queue(RepeatMode repeat, string current) =>
        new() { QueueIds = ["a", "b", "c"], CurrentTrackId = current, Repeat = repeat };

    [Fact]
    public void NextFollowsTheChosenTrackThenRepeatAndTheQueueEnd()
    {
        var chosen = Queue(RepeatMode.One, "a");
        chosen.NextTrackId = "c";
        // A chosen next track wins even under RepeatMode.One. Next moves it to just after the
        // current track (a, c, b) and clears NextTrackId.
        Assert.Equal("c", PlayQueue.Next(chosen, ended: true));
        Assert.Equal(["a", "c", "b"], chosen.QueueIds);
        Assert.Null(chosen.NextTrackId);

        // RepeatMode.One replays b only when the track ended. A manual skip (ended false) moves on
        // to c.
        Assert.Equal("b", PlayQueue.Next(Queue(RepeatMode.One, "b"), ended: true));
        Assert.Equal("c", PlayQueue.Next(Queue(RepeatMode.One, "b"), ended: false));
        // At the last track, Off ends playback with null, while All wraps to the first.
        Assert.Null(PlayQueue.Next(Queue(RepeatMode.Off, "c"), ended: true));
        Assert.Equal("a", PlayQueue.Next(Queue(RepeatMode.All, "c"), ended: true));
    }

    [Fact]
    public void PreviousGoesRoundOnlyWithRepeatAll()
    {
        Assert.Equal("a", PlayQueue.Previous(Queue(RepeatMode.Off, "b")));
        Assert.Equal("c", PlayQueue.Previous(Queue(RepeatMode.All, "a")));
        Assert.Equal("a", PlayQueue.Previous(Queue(RepeatMode.Off, "a")));
    }

    [Fact]
    public void AShuffledQueueLeadsWithTheChosenTrack()
    {
        var state = new PlayerState { Shuffle = true };
        PlayQueue.Start(state, ["a", "b", "c", "d"], "c");

        Assert.Equal("c", state.QueueIds[0]);
        // Order() sorts the shuffled result, which shows that shuffling keeps every track exactly
        // once.
        Assert.Equal(["a", "b", "c", "d"], state.QueueIds.Order());

        state.Shuffle = false;
        PlayQueue.Start(state, ["a", "b", "c", "d"], "c");
        Assert.Equal(["a", "b", "c", "d"], state.QueueIds);
    }
}
