/*
 * Base for bindable models that raises PropertyChanged when a property's value changes.
 */
using System.ComponentModel; using System.Runtime.CompilerServices;
namespace music.Infrastructure;
/// <summary>
/// Set compares values with the type's default equality, and only on a change does it write the
/// field and raise. It returns whether it did, and the caller's member name fills name.
/// </summary>
public abstract class ObservableObject:INotifyPropertyChanged{public event PropertyChangedEventHandler? PropertyChanged;protected bool Set<T>(ref T field,T value,[CallerMemberName]string?name=null){if(System.Collections.Generic.EqualityComparer<T>.Default.Equals(field,value))return false;field=value;Raise(name);return true;}protected void Raise([CallerMemberName]string?name=null)=>PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(name));}
