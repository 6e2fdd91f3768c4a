/*
 * Holds a status text and an active flag for binding, raising a change notification only when a
 * set value differs from the stored one.
 */
using LORRIVEX.EcoLockConfigurator.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

public class ApplicationStatusViewModel : ViewModelBase
{
	private string _info;

	public string Info
	{
		get => _info;
		set
		{
			if (value != _info)
			{
				_info = value;
				OnPropertyChanged();
			}
		}
	}

	private bool _showActive;

	public bool ShowActive
	{
		get => _showActive;
		set
		{
			if (value != _showActive)
			{
				_showActive = value;
				OnPropertyChanged();
			}
		}
	}
}
