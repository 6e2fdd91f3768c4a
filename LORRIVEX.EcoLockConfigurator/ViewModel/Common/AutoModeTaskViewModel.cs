using System.Runtime.CompilerServices;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common;

public class AutoModeTaskViewModel : ViewModelBase
{
	
	private readonly AutoModeTask _autoModeTask;
	

	public AutoModeTaskViewModel(AutoModeTask task)
	{
		_autoModeTask = task;
		_autoModeTask.OnPropertyChanged += AutoModeTaskOnPropertyChanged;
	}

	public bool DoTask => _autoModeTask.DoTask;

	public Status TaskStatus => _autoModeTask.TaskStatus;

	public object Value => _autoModeTask.Value;


	/// <summary>
	/// Event, that proxifies the events from the local variable in order to provide the
	/// bindings in the UI layer.
	/// </summary>
	/// <param name="sender">The object that is triggering the UI event.</param>
	/// <param name="e">Additional arguments related to the transmitted event.</param>
	private void AutoModeTaskOnPropertyChanged(object sender, System.EventArgs e)
	{
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
		// The task event does not say which value changed, so each one is raised.
		OnPropertyChanged(nameof(DoTask));
		OnPropertyChanged(nameof(TaskStatus));
		OnPropertyChanged(nameof(Value));
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
	}
}
