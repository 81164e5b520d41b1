using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using music.Services;

namespace MusicPlayer.Tests;

internal static class Fixtures
{
    // HistoryStore imports Windows' own SQLite; here Debian's libsqlite3 stands in for it. WPF
    // doesn't run here: the stand-in from stubs/PresentationCore lets a service that names ImageSource
    // be compiled.
    [ModuleInitializer]
    internal static void RunHere()
    {
        NativeLibrary.SetDllImportResolver(typeof(HistoryStore).Assembly, (name, _, _) =>
            name == "winsqlite3.dll" && OperatingSystem.IsLinux() ? NativeLibrary.Load("libsqlite3.so.0") : 0);
        AssemblyLoadContext.Default.Resolving += (context, name) => name.Name == "PresentationCore"
            ? context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "PresentationCore.dll"))
            : null;
    }

    // A 1×1 PNG.
    internal static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>Writes a 16-bit mono PCM WAV of a 440 Hz tone.</summary>
    internal static string Wav(string path, double seconds)
    {
        const int rate = 8000;
        var samples = (int)(rate * seconds);
        using var writer = new BinaryWriter(File.Create(path));
        writer.Write("RIFF"u8);
        writer.Write(36 + samples * 2);
        writer.Write("WAVEfmt "u8);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        writer.Write(rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(samples * 2);
        for (var i = 0; i < samples; i++) writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
        return path;
    }
}

internal sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("player-tests-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
