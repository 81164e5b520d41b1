/*
 * Synchronous ICommand that forwards to delegates; with no predicate it can always execute.
 */
using System; using System.Windows.Input;
namespace music.Infrastructure;
/// <summary>
/// CanExecuteChanged fires only when Refresh is called, so owners call it after the state the
/// predicate reads changes.
/// </summary>
public sealed class RelayCommand:ICommand{private readonly Action<object?> _execute;private readonly Predicate<object?>? _canExecute;public event EventHandler? CanExecuteChanged;public RelayCommand(Action<object?> execute,Predicate<object?>? canExecute=null){_execute=execute;_canExecute=canExecute;}public bool CanExecute(object? parameter)=>_canExecute?.Invoke(parameter)??true;public void Execute(object? parameter)=>_execute(parameter);public void Refresh()=>CanExecuteChanged?.Invoke(this,EventArgs.Empty);}
