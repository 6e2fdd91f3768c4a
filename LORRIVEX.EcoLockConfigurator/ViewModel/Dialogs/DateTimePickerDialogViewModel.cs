using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;
using Console = System.Console;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

/// <summary>
/// Maintains a "LockTime" dialog
/// </summary>
public class DateTimePickerDialogViewModel : BaseDialogViewModel, IDataErrorInfo
{
	public string Message { get; set; }

	public string Info { get; set; }
	public string OkText { get; set; }
	
	public bool OkPressed { get; private set; }

	public ICommand AcceptCommand { get; }
	
	private ICommand _commandToExecute;
	public ICommand CommandToExecute
	{
		get => _commandToExecute;
		set
		{
			if (_commandToExecute != value)
			{
				_commandToExecute = value;
				OnPropertyChanged(nameof(AcceptCommand));
			}
		}
	}

	private string _dateTimeString;

	public DateTime SelectedDateTime
	{
		// Throws if the current text does not parse; read it only once Error is null.
		get => DateTime.Parse(_dateTimeString);
		set
		{
			// Writes the backing field directly, so no change is raised for DateTimeString or
			// Error.
			_dateTimeString = value.ToString();
			OnPropertyChanged();
		}
	}

	public string DateTimeString
	{
		get => _dateTimeString;
		set 
		{
			_dateTimeString = value;
			OnPropertyChanged();
			OnPropertyChanged(nameof(Error));
		}
	}
	
	// Helper Regex for time input of the type hh:mm
	private Regex TimeRegex = new Regex( "^([0-1][0-9]|2[0-3]):([0-5][0-9])$");

	/// <summary>
	/// Initializes a new <see cref="DateTimePickerDialogViewModel"/>
	/// </summary>
	public DateTimePickerDialogViewModel()
	{
		AcceptCommand = new RelayCommand(_ => ExecuteAccept(), _ => CanExecuteAccept());
	  
	}
	
	private void ExecuteAccept()
	{
		_commandToExecute?.Execute(null);
		OkPressed = true;
		
		CloseDialog();
	}

	private bool CanExecuteAccept()
	{
		// Accept stays disabled while the text does not parse as a date.
		if (Error != null)
		{
			return false;
		}

		return _commandToExecute == null || _commandToExecute.CanExecute(null);
	}

	public string Error => Validate();
	public string this[string columnName] => Validate();

	
	/// <summary>
	/// Any text that DateTime.TryParse accepts under the current culture passes; the error text
	/// shows that culture's short date and time patterns.
	/// </summary>
	private string Validate()
	{
		//Try to parse the input, which must be a valid datetime in format dd/mm/yyyy hh:mm:ss
		//OR Only Date dd/mm/yyyy
		//OR Only Time HH:mm:ss
		
		if (!DateTime.TryParse(_dateTimeString, out _))
		{
			return "Please provide correct date and time string!\n" + "(" + CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern + ")";
		}
		
		return null;
	}
}
