/*
 * Wraps an async delegate as a WPF command that cannot overlap itself. While the task runs,
 * IsRunning is true, CanExecute returns false, and both change events fire so bound buttons
 * disable and then re-enable. The optional predicate is consulted only when no run is active, and
 * callers must call RaiseCanExecuteChanged when that predicate's inputs change.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Pn2MbConfigurator.Commands;

public sealed class AsyncRelayCommand : ICommand, INotifyPropertyChanged
{
    private readonly Func<Task> _execute;
    private readonly Func<bool>? _canExecute;
    private bool _isRunning;

    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsRunning
    {
        get => _isRunning;
        private set
        {
            if (_isRunning == value)
                return;

            _isRunning = value;
            OnPropertyChanged(nameof(IsRunning));
            // Re-queried here because CanExecute depends on IsRunning, so a bound control updates
            // the moment a run starts or ends.
            RaiseCanExecuteChanged();
        }
    }

    public bool CanExecute(object? parameter)
    {
        return !IsRunning && (_canExecute?.Invoke() ?? true);
    }

    /// <summary>
    /// This method is async void because ICommand.Execute returns void. The finally block resets
    /// IsRunning even when the delegate throws, so the command never stays disabled.
    /// </summary>
    public async void Execute(object? parameter)
    {
        // The check is repeated because Execute can be invoked directly without first asking
        // CanExecute, and a second call during a run must be ignored.
        if (!CanExecute(parameter))
            return;

        try
        {
            IsRunning = true;
            await _execute();
        }
        finally
        {
            IsRunning = false;
        }
    }

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
