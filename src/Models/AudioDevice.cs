namespace music.Models;
/// <summary>
/// An audio output; the empty Id stands for the system default.
/// </summary>
public sealed record AudioDevice(string Id,string Name);
