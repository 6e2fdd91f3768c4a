/*
 * Carries an update's progress percentage and status text for binding; each setter raises a change
 * notification only when the new value differs.
 */
using LORRIVEX.EcoLockConfigurator.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

/// <summary>
/// Implements view model for the display of the update process.
/// </summary>
public class FirmwareUpdateViewModel : ViewModelBase
{
	private int _currentPercentage;

	public int CurrentPercentage
	{
		get => _currentPercentage;
		set
		{
			if (_currentPercentage != value)
			{
				_currentPercentage = value;
				OnPropertyChanged();
			}
		}
	}

	private string _currentStatus;

	public string CurrentStatus
	{
		get => _currentStatus;
		set
		{
			if (_currentStatus != value)
			{
				_currentStatus = value;
				OnPropertyChanged();
			}
		}
	}
}
