/*
 * One timed lyric line with a bindable active flag.
 */
namespace music.Models;
using music.Infrastructure;
/// <summary>
/// IsActive notifies bindings on change, while Seconds and Text are fixed at construction.
/// </summary>
public sealed class LyricLine:ObservableObject{private bool _active;public LyricLine(double seconds,string text){Seconds=seconds;Text=text;}public double Seconds{get;}public string Text{get;}public bool IsActive{get=>_active;set=>Set(ref _active,value);}}
