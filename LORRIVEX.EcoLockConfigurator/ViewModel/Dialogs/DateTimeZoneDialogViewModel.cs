/*
 * Backs a dialog that shows the current time in a chosen time zone and keeps it live. A one-second
 * dispatcher timer rewrites the displayed time from the clock on each tick, and picking a zone
 * recomputes it at once. Both paths go through DateTimeString, which also refreshes the
 * IDataErrorInfo error. Accepting runs an optional command, records OkPressed, stops the timer and
 * closes the dialog, and acceptance is disabled while the text does not parse as a date and time.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Threading;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.Utils;
using Console = System.Console;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

/// <summary>
/// Maintains a "LockTimeTimeZone" dialog
/// </summary>
public class DateTimeZoneDialogViewModel : BaseDialogViewModel, IDataErrorInfo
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
		get => DateTime.Parse(_dateTimeString);
		set
		{
			// Going through DateTimeString also raises the Error notification, so validation
			// follows each timer update.
			DateTimeString = value.ToString();
			OnPropertyChanged();
		}
	}

	public ObservableCollection<TimeZoneInfo> TimeZones { get; } = new(TimeZoneInfo.GetSystemTimeZones());

	private TimeZoneInfo _selectedTimeZone = TimeZoneInfo.Local;

	public TimeZoneInfo SelectedTimeZone
	{
		get => _selectedTimeZone;
		
		set
		{
			if (_selectedTimeZone != value)
			{
				_selectedTimeZone = value;
				OnPropertyChanged();
				
				ConvertTime();
			}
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
	private Regex TimeRegex = new( "^([0-1][0-9]|2[0-3]):([0-5][0-9])$");

	/// <summary>
	/// Initializes a new <see cref="DateTimeZoneDialogViewModel"/>
	/// </summary>
	public DateTimeZoneDialogViewModel()
	{
		AcceptCommand = new RelayCommand(_ => ExecuteAccept(), _ => CanExecuteAccept());
		
		// The method contains no await, so it runs to completion here and _timer is assigned
		// before Start is called below.
		StartTimerForDateTimePickUpSync();
		
		_timer.Start();
	}
	
	private void ExecuteAccept()
	{
		_commandToExecute?.Execute(null);
		OkPressed = true;
		
		_timer.Stop();
		_timer = null;

		CloseDialog();
	}

	private bool CanExecuteAccept()
	{
		if (Error != null)
		{
			return false;
		}

		return _commandToExecute == null || _commandToExecute.CanExecute(null);
	}

	public string Error => Validate();
	public string this[string columnName] => Validate();

	private DispatcherTimer _timer;
	
	private void ConvertTime()
	{
		//ConvertTime
		if (SelectedTimeZone == null)
		{
			// Setting the zone to Local calls this method again from the setter, which now finds a
			// zone and converts; the outer call then converts once more.
			SelectedTimeZone = TimeZoneInfo.Local;
		}

		SelectedDateTime = TimeZoneDateHelper.GetCorrectLocalTime(DateTime.Now, SelectedTimeZone);
	}
	
	
	/// <summary>
	/// Starts timer for display sync
	/// </summary>
	private async void StartTimerForDateTimePickUpSync()
	{
		_timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
		
		_timer.Tick += (_, __) =>
		{
			// ConvertTime immediately overwrites this value, setting the time for the selected
			// zone from the current clock.
			SelectedDateTime = DateTime.Now;
			
			ConvertTime();
		};
		
		ConvertTime();
	}
	
	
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
