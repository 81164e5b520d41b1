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

        var first = FolderCheckpointService.ReadChanges([folder.Path], new Dictionary<string, long>(), CancellationToken.None, warnings.Add);
        var second = FolderCheckpointService.ReadChanges([folder.Path], first.Checkpoints, CancellationToken.None, warnings.Add);

        Assert.Equal([folder.File("album/a.mp3")], first.ChangedFiles);
        Assert.Equal(2, first.Checkpoints.Count);
        Assert.Empty(second.ChangedFiles);
        Assert.Empty(warnings);
    }

    [Fact]
    public async Task MonitorHandsOverACreatedFileAndMergesRepeatedChanges()
    {
        using var folder = new TempFolder();
        var changed = folder.File("b.mp3");
        File.WriteAllText(changed, "");
        var batch = new TaskCompletionSource<IReadOnlyList<LibraryChange>>();
        await using var monitor = new LibraryMonitorService(changes => { batch.TrySetResult(changes); return Task.CompletedTask; }, _ => { });
        monitor.Configure([folder.Path]);

        File.WriteAllText(folder.File("a.mp3"), "");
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
        Assert.Equal("WAV · 8 kHz · 16 bit · 单声道 · 128 kbps · 无损", track.QualityText);
    }

    [Fact]
    public async Task CoverEditorRemovesTheEmbeddedPicture()
    {
        using var folder = new TempFolder();
        var path = TaggedWav(folder);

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
