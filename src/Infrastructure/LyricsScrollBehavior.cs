/*
 * Attached property that scrolls a ListBox so the item at ActiveIndex comes into view whenever the
 * index changes.
 */
using System.Windows; using System.Windows.Controls;
namespace music.Infrastructure;
/// <summary>
/// The default of -1 means no active line, so nothing scrolls.
/// </summary>
public static class LyricsScrollBehavior{public static readonly DependencyProperty ActiveIndexProperty=DependencyProperty.RegisterAttached("ActiveIndex",typeof(int),typeof(LyricsScrollBehavior),new PropertyMetadata(-1,Changed));public static int GetActiveIndex(DependencyObject target)=>(int)target.GetValue(ActiveIndexProperty);public static void SetActiveIndex(DependencyObject target,int value)=>target.SetValue(ActiveIndexProperty,value);
/// <summary>
/// Targets that aren't a ListBox, and indexes outside 0 to Items.Count-1, are ignored. The scroll
/// is deferred through the dispatcher, and the count is rechecked because items may change in the
/// meantime.
/// </summary>
private static void Changed(DependencyObject target,DependencyPropertyChangedEventArgs args){if(target is not ListBox list||args.NewValue is not int index||index<0||index>=list.Items.Count)return;list.Dispatcher.BeginInvoke(()=>{if(index<list.Items.Count)list.ScrollIntoView(list.Items[index]!);});}}
