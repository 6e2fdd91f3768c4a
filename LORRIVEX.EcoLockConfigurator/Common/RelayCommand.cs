using System.Windows.Input;

namespace LORRIVEX.EcoLockConfigurator.Common;

/// <summary>
/// Command that runs a delegate; without a predicate it can always execute. WPF asks CanExecute
/// again whenever the CommandManager suggests it.
/// </summary>
public class RelayCommand : ICommand
{
    private readonly Action<object> _execute;
    private readonly Predicate<object> _canExecute;

    /// <summary>
    /// Text shown for the command, e.g. as a context menu entry.
    /// </summary>
    public string Name { get; }

    public RelayCommand(Action<object> execute) : this(execute, null)
    {
    }

    public RelayCommand(Action<object> execute, Predicate<object> canExecute)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public RelayCommand(string name, Action<object> execute) : this(execute, null)
    {
        Name = name;
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

    public void Execute(object parameter) => _execute(parameter);
}
