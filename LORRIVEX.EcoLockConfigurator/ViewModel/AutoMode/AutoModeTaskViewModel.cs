/*
 * Wraps one auto mode task for display and reads every value straight from the task. Whenever the
 * task raises OnPropertyChanged, all six properties are announced as changed at once, so bindings
 * refresh without knowing which value changed.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using System;


namespace LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode
{
	public class AutoModeTaskViewModel : ViewModelBase
	{
		private readonly AutoModeTask _task;


		public AutoModeTaskViewModel(AutoModeTask task)
		{
			_task = task;
			// The task's event holds a reference to this view model, so the view model stays
			// reachable as long as the task is.
			_task.OnPropertyChanged += TaskOnPropertyChanged;
		}

		#region Properties

		public bool DoTask => _task.DoTask;

		public dynamic Value => _task.Value;

        public Status TaskStatus => _task.TaskStatus;

        public string Name => _task.Name;

		public string TaskMessage => _task.TaskMessage;

        public int PercentageDone => _task.PercentageDone;

        #endregion Properties

        #region Actions

        private void TaskOnPropertyChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("Value");
			OnPropertyChanged("Name");
			OnPropertyChanged("DoTask");
			OnPropertyChanged("TaskStatus");
			OnPropertyChanged("PercentageDone");
			OnPropertyChanged("TaskMessage");
		}

		#endregion Actions
	}
}
