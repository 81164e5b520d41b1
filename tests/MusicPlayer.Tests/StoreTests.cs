/*
 * Round-trips data through HistoryStore and StateStore, each given a temporary folder that is
 * disposed when its test ends. The history test saves twice and checks how the second save merges
 * with the first. The state test saves a PlayerState holding a track, a playlist and settings,
 * then checks that Load returns each value.
 */
using music.Models;
using music.Services;
using Xunit;

namespace MusicPlayer.Tests;

public class StoreTests
{
    [Fact]
    public async Task HistoryKeepsTheHigherCountAndTheLaterTime()
    {
        using var folder = new TempFolder();
        var store = new HistoryStore(folder.Path);
        var later = new DateTimeOffset(2026, 5, 1, 12, 0, 0, TimeSpan.Zero);
        var track = new Track { FilePath = folder.File("a.mp3"), PlayCount = 3, LastPlayed = later };
        // The unplayed track has no count or time. Assert.Single below shows that it gets no
        // history entry.
        await store.SaveAsync([track, new Track { FilePath = folder.File("unplayed.mp3") }]);

        // The second save carries a lower count and an earlier time, and neither may overwrite the
        // stored 3 and the later time.
        track.PlayCount = 2;
        track.LastPlayed = later.AddDays(-1);
        await store.SaveAsync([track]);
        var history = await store.LoadAsync();

        var entry = Assert.Single(history);
        // The key is compared without case, so the stored key may differ in case from the saved
        // path.
        Assert.Equal(folder.File("A.MP3"), entry.Key, ignoreCase: true);
        Assert.Equal(3, entry.Value.PlayCount);
        Assert.Equal(later, entry.Value.LastPlayed);
    }

    [Fact]
    public void StateIsSavedAndLoaded()
    {
        using var folder = new TempFolder();
        var store = new StateStore(folder.Path);
        // A store with nothing saved yet loads a default volume of 65.
        Assert.Equal(65, store.Load().Volume);

        var track = new Track { FilePath = "/music/a.flac", Title = "A", Audio = new AudioInfo { SampleRate = 44100, BitDepth = 16, Channels = 2, IsLossless = true } };
        var state = new PlayerState { Tracks = [track], CurrentTrackId = track.Id, Position = 12.5, Volume = 40, Repeat = RepeatMode.One, Shuffle = true };
        state.Playlists.Add(new Playlist { Name = "P", TrackIds = [track.Id] });
        state.Settings.Theme = ThemeMode.Light;
        state.Settings.EqualizerBands[3] = 4.5f;
        state.Settings.FolderCheckpoints["/music"] = 42;
        store.Save(state);
        var loaded = store.Load();

        var saved = Assert.Single(loaded.Tracks);
        Assert.Equal((track.Id, "A", "/music/a.flac"), (saved.Id, saved.Title, saved.FilePath));
        Assert.Equal(track.QualityText, saved.QualityText);
        Assert.Equal((track.Id, 12.5, 40d, RepeatMode.One, true), (loaded.CurrentTrackId, loaded.Position, loaded.Volume, loaded.Repeat, loaded.Shuffle));
        Assert.Equal([track.Id], Assert.Single(loaded.Playlists).TrackIds);
        Assert.Equal(ThemeMode.Light, loaded.Settings.Theme);
        Assert.Equal(4.5f, loaded.Settings.EqualizerBands[3]);
        Assert.Equal(42, loaded.Settings.FolderCheckpoints["/music"]);
    }
}
