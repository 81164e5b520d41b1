using System.IO;
using System.Text.Json;
using music.Models;

namespace music.Services;

/// <summary>
/// Keeps the player's state as state.json in the given directory. DataDirectory is the player's own
/// folder under the user's local application data; the history and the error log live there too.
/// </summary>
public sealed class StateStore
{
    public static string DataDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QingYin");

    private readonly string _file;

    public StateStore(string directory)
    {
        _file = Path.Combine(directory, "state.json");
    }

    /// <summary>
    /// A first start, with no file yet, begins from the defaults.
    /// </summary>
    public PlayerState Load() =>
        File.Exists(_file) ? JsonSerializer.Deserialize<PlayerState>(File.ReadAllText(_file)) ?? new() : new();

    public void Save(PlayerState state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
        File.WriteAllText(_file, JsonSerializer.Serialize(state));
    }
}
