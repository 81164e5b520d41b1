/*
 * Shows a track's cover image, loaded off the UI thread from FilePath and shared through a static
 * cache of up to 64 images. A generation counter drops any result that arrives after the path
 * changed or the control was unloaded.
 */
using System; using System.Collections.Generic; using System.Threading.Tasks; using System.Windows; using System.Windows.Controls; using System.Windows.Media; using System.Windows.Media.Imaging; using music.Services;
namespace music.Controls;
/// <summary>
/// Cache and CacheOrder are static, so every instance shares them, and cache keys ignore case. Both
/// Loaded and a FilePath change start a load. Unloaded bumps _generation so that loads still
/// running are discarded.
/// </summary>
public sealed class Artwork:Image{private static readonly Dictionary<string,ImageSource> Cache=new(StringComparer.OrdinalIgnoreCase);private static readonly Queue<string>CacheOrder=new();public static readonly DependencyProperty FilePathProperty=DependencyProperty.Register(nameof(FilePath),typeof(string),typeof(Artwork),new PropertyMetadata(null,Changed));private int _generation;public string? FilePath{get=>(string?)GetValue(FilePathProperty);set=>SetValue(FilePathProperty,value);}public Artwork(){Stretch=Stretch.UniformToFill;Loaded+=(_,_)=>_=LoadAsync();Unloaded+=(_,_)=>_generation++;}private static void Changed(DependencyObject target,DependencyPropertyChangedEventArgs args)=>_=((Artwork)target).LoadAsync();
/// <summary>
/// DefaultCover is shown at once, then replaced by a cached image or by the background result.
/// Eviction is first-in first-out and hits don't reorder entries, so adding a 65th path removes the
/// earliest inserted one.
/// </summary>
private async Task LoadAsync(){var generation=++_generation;var path=FilePath;Source=TryFindResource("DefaultCover")as ImageSource;if(string.IsNullOrWhiteSpace(path))return;if(Cache.TryGetValue(path,out var cached)){Source=cached;return;}var cover=await Task.Run(()=>MediaLibraryService.LoadCover(path));if(cover==null||generation!=_generation||path!=FilePath)return;if(!Cache.ContainsKey(path)){Cache[path]=cover;CacheOrder.Enqueue(path);while(CacheOrder.Count>64)Cache.Remove(CacheOrder.Dequeue());}Source=cover;}}
