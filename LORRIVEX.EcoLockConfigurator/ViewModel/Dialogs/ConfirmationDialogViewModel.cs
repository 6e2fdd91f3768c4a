/*
 * Backs a dialog with accept and decline buttons. Each button runs an optional caller-supplied
 * command with a null parameter and then closes the dialog. A button is enabled when no command is
 * set or when that command can execute.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using System.Windows.Input;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

/// <summary>
/// Maintains a "confirmation" dialog (a text layer, an aswer button and
/// a close button).
/// </summary>
public class ConfirmationDialogViewModel : BaseDialogViewModel
{
	private ICommand _commandToExecute;

	public string Message { get; set; }

	public string AcceptText { get; set; }
	public string CancelText { get; set; }

	public ICommand DeclineCommand { get; }

	public ICommand AcceptCommand { get; }

	public ICommand CommandToExecute
	{
		get => _commandToExecute;
		set
		{
			if (_commandToExecute != value)
			{
				_commandToExecute = value;
				// Raises a change for AcceptCommand rather than for this property, so the bound
				// button re-queries its enabled state after the wrapped command is swapped.
				OnPropertyChanged(nameof(AcceptCommand));
			}
		}
	}

	private ICommand _commandToExecuteByDecline;

	public ICommand CommandToExecuteByDecline
	{
		get => _commandToExecuteByDecline;
		set
		{
			if (_commandToExecuteByDecline != value)
			{
				_commandToExecuteByDecline = value;
				OnPropertyChanged(nameof(DeclineCommand));
			}
		}
	}

	/// <summary>
	/// Initializes a new <see cref="ConfirmationDialogViewModel"/>
	/// </summary>
	public ConfirmationDialogViewModel()
    {
	    AcceptCommand = new RelayCommand(_ => ExecuteAccept(), _ => CanExecuteAccept());
	    DeclineCommand = new RelayCommand(_ => ExecuteDecline(), _ => CanExecuteDecline());
    }

	private void ExecuteAccept()
	{
		_commandToExecute?.Execute(null);

		CloseDialog();
	}

	private bool CanExecuteAccept()
	{
		// With no command set, accepting is always allowed and only closes the dialog.
		return _commandToExecute == null || _commandToExecute.CanExecute(null);
	}

	private void ExecuteDecline()
	{
		_commandToExecuteByDecline?.Execute(null);

		CloseDialog();
	}

	private bool CanExecuteDecline()
	{
		return _commandToExecuteByDecline == null || _commandToExecuteByDecline.CanExecute(null);
	}
}
