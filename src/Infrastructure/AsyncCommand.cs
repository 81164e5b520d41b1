/*
 * Wraps an async delegate as a WPF command that blocks re-entry while it runs and passes any
 * exception to the supplied handler instead of throwing.
 */
using System; using System.Threading.Tasks; using System.Windows.Input;
namespace music.Infrastructure;
/// <summary>
/// _running makes CanExecute false during a run, and Refresh before and after lets bound controls
/// disable and re-enable. Execute is async void, so callers can't await it.
/// </summary>
public sealed class AsyncCommand:ICommand{private readonly Func<object?,Task> _execute;private readonly Action<Exception> _onError;private readonly Predicate<object?>? _canExecute;private bool _running;public event EventHandler? CanExecuteChanged;public AsyncCommand(Func<object?,Task> execute,Action<Exception> onError,Predicate<object?>? canExecute=null){_execute=execute;_onError=onError;_canExecute=canExecute;}public bool CanExecute(object? parameter)=>!_running&&(_canExecute?.Invoke(parameter)??true);public async void Execute(object? parameter){if(!CanExecute(parameter))return;_running=true;Refresh();try{await _execute(parameter);}catch(Exception x){_onError(x);}finally{_running=false;Refresh();}}public void Refresh()=>CanExecuteChanged?.Invoke(this,EventArgs.Empty);}
