/*
 * Tests the library services on real files in temporary folders. FolderCheckpointService finds
 * changed music files from stored checkpoints, and MediaLibraryService reads tags and lyrics,
 * groups albums and merges or applies changes into a track list. LibraryMonitorService batches
 * watcher events, and CoverEditorService rewrites embedded covers. Warnings are gathered through a
 * callback, and TaggedWav builds the tagged sample file that several tests share.
 */
using music.Models;
using music.Services;
using Xunit;

namespace MusicPlayer.Tests;

public class LibraryTests
{
    // Tags the WAV with a title, an artist, an album, a year and a front cover.
    private static string TaggedWav(TempFolder folder)
    {
        var path = Fixtures.Wav(folder.File("song.wav"), 0.5);
        using var file = TagLib.File.Create(path);
        file.Tag.Title = "Song";
        file.Tag.Performers = ["Singer"];
        file.Tag.Album = "Album";
        file.Tag.Year = 2024;
        file.Tag.Pictures = [new TagLib.Picture(new TagLib.ByteVector(Fixtures.Png)) { Type = TagLib.PictureType.FrontCover }];
        file.Save();
        return path;
    }

    [Fact]
    public void FindsNewMusicFilesAndSkipsAnUnchangedFolder()
    {
        using var folder = new TempFolder();
        Directory.CreateDirectory(folder.File("album"));
        File.WriteAllText(folder.File("album/a.mp3"), "");
        File.WriteAllText(folder.File("notes.txt"), "");
        var warnings = new List<string>();

        // The first scan starts from an empty map, so the .mp3 counts as new; its checkpoints, two
        // entries for the two folders, feed the second scan, which with nothing changed reports no
        // files.
        var first = FolderCheckpointService.ReadChanges([folder.Path], new Dictionary<string, long>(), CancellationToken.None, warnings.Add);
        var second = FolderCheckpointService.ReadChanges([folder.Path], first.Checkpoints, CancellationToken.None, warnings.Add);

        // notes.txt is not reported, while the empty .mp3 is, with no warning.
        Assert.Equal([folder.File("album/a.mp3")], first.ChangedFiles);
        Assert.Equal(2, first.Checkpoints.Count);
        Assert.Empty(second.ChangedFiles);
        Assert.Empty(warnings);
    }

    [Fact]
    public void ReadsANewFolderOnTheScanAfterItsListingFailed()
    {
        using var folder = new TempFolder();
        Directory.CreateDirectory(folder.File("album"));
        File.WriteAllText(folder.File("album/a.mp3"), "");
        // A user's scan can't list the locked folder; root's lists it at once.
        File.SetUnixFileMode(folder.File("album"), UnixFileMode.None);
        // Whether the locked folder is listed depends on the user running the scan; the assertion
        // only needs a.mp3 to appear exactly once across both scans, so a failed listing must not
        // be checkpointed as already seen.
        var first = FolderCheckpointService.ReadChanges([folder.Path], new Dictionary<string, long>(), CancellationToken.None, _ => { });
        File.SetUnixFileMode(folder.File("album"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var second = FolderCheckpointService.ReadChanges([folder.Path], first.Checkpoints, CancellationToken.None, _ => { });

        Assert.Equal([folder.File("album/a.mp3")], first.ChangedFiles.Concat(second.ChangedFiles));
    }

    [Fact]
    public void SyncReadsTheDeltaIntoTheKnownTrackAndWarnsOfAnUnreadableFile()
    {
        using var folder = new TempFolder();
        var path = TaggedWav(folder);
        File.WriteAllText(folder.File("broken.mp3"), "not music");
        var known = new Track { FilePath = path, Title = "Old", PlayCount = 5, IsFavorite = true, IsMissing = true };
        var library = new List<Track> { known };
        var warnings = new List<string>();

        // Both files are new to the empty map; ReadTracks reads the tagged WAV and reports
        // broken.mp3 as a single warning, and Merge updates the known Track with the same path in
        // place.
        var delta = FolderCheckpointService.ReadChanges([folder.Path], new Dictionary<string, long>(), CancellationToken.None, warnings.Add);
        MediaLibraryService.Merge(library, MediaLibraryService.ReadTracks(delta.ChangedFiles, warnings.Add));

        var track = Assert.Single(library);
        Assert.Same(known, track);
        // Tag values replace the old title and fill the artist, while play count and favourite are
        // kept and the missing flag is cleared.
        Assert.Equal(("Song", "Singer", 5, true, false), (track.Title, track.Artist, track.PlayCount, track.IsFavorite, track.IsMissing));
        Assert.Contains(folder.File("broken.mp3"), Assert.Single(warnings));
    }

    [Fact]
    public void MonitorBatchMovesRenamedFoldersMarksDeletedFilesAndAddsCreatedOnes()
    {
        var root = Path.Combine(Path.GetTempPath(), "library");
        var moved = new Track { FilePath = Path.Combine(root, "old", "a.mp3") };
        var deleted = new Track { FilePath = Path.Combine(root, "c.mp3") };
        var kept = new Track { FilePath = Path.Combine(root, "older", "d.mp3") };
        var library = new List<Track> { moved, deleted, kept };
        var created = new Track { FilePath = Path.Combine(root, "e.mp3") };

        // The last argument holds the tracks already read for Created paths; the created track is
        // appended after the existing ones, and the Deleted path only marks its track missing.
        MediaLibraryService.ApplyChanges(library,
            [
                new LibraryChange(WatcherChangeTypes.Renamed, Path.Combine(root, "new"), Path.Combine(root, "old")),
                new LibraryChange(WatcherChangeTypes.Deleted, deleted.FilePath),
                new LibraryChange(WatcherChangeTypes.Created, created.FilePath),
            ],
            [created]);

        // The Renamed change gives the new folder before the old one; a.mp3 moves under new, while
        // d.mp3 under "older", which merely starts with "old", stays put.
        Assert.Equal(Path.Combine(root, "new", "a.mp3"), moved.FilePath);
        Assert.Equal(Path.Combine(root, "older", "d.mp3"), kept.FilePath);
        Assert.Equal((false, true, false), (moved.IsMissing, deleted.IsMissing, kept.IsMissing));
        Assert.Equal([moved, deleted, kept, created], library);
    }

    [Fact]
    public void AlbumsGroupByNameWithTheAlbumArtistFirst()
    {
        var first = new Track { FilePath = "2.mp3", Album = "Blue", Artist = "Guest" };
        var second = new Track { FilePath = "1.mp3", Album = "blue", Artist = "Guest", Audio = new() { AlbumArtist = "Band" } };
        var other = new Track { FilePath = "3.mp3", Album = "Alpha", Artist = "Solo" };

        // "Blue" and "blue" form one album, and albums come ordered by name; the subtitle is the
        // album artist where a track has one, otherwise the artist.
        var albums = MediaLibraryService.GroupAlbums([first, second, other]);

        Assert.Equal([("Alpha", "Solo", 1), ("Blue", "Band", 2)], albums.Select(album => (album.Name, album.Subtitle, album.Tracks.Count)));
        Assert.Equal([second, first], albums[1].Tracks);
    }

    [Fact]
    public async Task MonitorHandsOverACreatedFileAndMergesRepeatedChanges()
    {
        using var folder = new TempFolder();
        var changed = folder.File("b.mp3");
        File.WriteAllText(changed, "");
        var batch = new TaskCompletionSource<IReadOnlyList<LibraryChange>>();
        // Only the first delivered batch completes the task; TrySetResult ignores any later ones.
        await using var monitor = new LibraryMonitorService(changes => { batch.TrySetResult(changes); return Task.CompletedTask; }, _ => { });
        monitor.Configure([folder.Path]);

        File.WriteAllText(folder.File("a.mp3"), "");
        // Three appends 20 ms apart are expected to reach the batch as a single Changed entry for
        // b.mp3, next to the Created entry for a.mp3.
        for (var i = 0; i < 3; i++)
        {
            File.AppendAllText(changed, "x");
            await Task.Delay(20);
        }
        var changes = await batch.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Contains(new LibraryChange(WatcherChangeTypes.Created, folder.File("a.mp3")), changes);
        Assert.Single(changes, c => c.Kind == WatcherChangeTypes.Changed && c.Path == changed);
    }

    [Fact]
    public void ReadsTagsAndAudioPropertiesIntoATrack()
    {
        using var folder = new TempFolder();
        var path = TaggedWav(folder);

        var track = MediaLibraryService.ReadTrack(path);

        Assert.Equal(("Song", "Singer", "Album", path), (track.Title, track.Artist, track.Album, track.CoverPath));
        Assert.Equal(0.5, track.Duration, 2);
        Assert.Equal(2024, track.Audio.Year);
        Assert.Equal(new FileInfo(path).Length, track.Audio.Size);
        // 8000 samples per second × 16 bits × 1 channel gives the expected 128 kbps.
        Assert.Equal("WAV · 8 kHz · 16 bit · 单声道 · 128 kbps · 无损", track.QualityText);
    }

    [Fact]
    public void ReadsTimedLyricLinesAndPassesOverLinesWithoutATime()
    {
        using var folder = new TempFolder();
        // The .lrc with the audio file's base name is read; a line with two time tags yields two
        // entries, the tag line and untimed text are dropped, and text is trimmed.
        File.WriteAllLines(folder.File("song.lrc"), ["[ar:Singer]", "[00:03.00][01:05.25]Twice", "no time here", "[00:01.50] First "]);

        var lines = MediaLibraryService.ReadLyrics(folder.File("song.flac"));

        // 01:05.25 is 60 + 5.25 = 65.25 seconds, and entries come sorted by time rather than in
        // file order.
        Assert.Equal([(1.5, "First"), (3, "Twice"), (65.25, "Twice")], lines.Select(line => (line.Seconds, line.Text)));
        Assert.Empty(MediaLibraryService.ReadLyrics(folder.File("other.flac")));
    }

    [Fact]
    public async Task CoverEditorRemovesTheEmbeddedPicture()
    {
        using var folder = new TempFolder();
        var path = TaggedWav(folder);

        // A null cover removes the embedded picture, keeps the other tags and leaves one backup
        // beside the file.
        await new CoverEditorService().WriteEmbeddedAsync(path, null);

        using var file = TagLib.File.Create(path);
        Assert.Empty(file.Tag.Pictures);
        Assert.Equal("Song", file.Tag.Title);
        Assert.Single(Directory.GetFiles(folder.Path, "song.wav.cover-backup-*"));
    }

    [Fact]
    public async Task CoverEditorRefusesAMissingFile()
    {
        using var folder = new TempFolder();

        var refused = await Assert.ThrowsAsync<FileNotFoundException>(() => new CoverEditorService().WriteEmbeddedAsync(folder.File("gone.wav"), null));

        Assert.Equal(folder.File("gone.wav"), refused.FileName);
    }
}
