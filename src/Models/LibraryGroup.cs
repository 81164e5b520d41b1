/*
 * A named group of tracks for the library view.
 */
using System.Linq;
namespace music.Models;
/// <summary>
/// CoverPath is taken from the first track that has one, and is null if none does.
/// </summary>
public sealed record LibraryGroup(string Name,string Subtitle,System.Collections.Generic.IReadOnlyList<Track> Tracks){public string CountText=>$"{Tracks.Count} 首";public string? CoverPath=>Tracks.FirstOrDefault(t=>t.CoverPath!=null)?.CoverPath;}
