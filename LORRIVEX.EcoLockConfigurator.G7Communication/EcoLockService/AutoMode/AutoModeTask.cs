/*
 * Wraps one step of an automatic run around an async function and tracks its status, message and
 * progress for observers. Execute sets the status to Active, runs the function only when DoTask is
 * set, and records Successful, Error or NotSupported. SetExecution sets DoTask and Value before a
 * run, DoProgressUpdate forwards firmware update progress, and ResetTask returns the task to
 * Inactive. Every observable change raises OnPropertyChanged with the task as sender.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using System;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode
{
    public class AutoModeTask
    {
        private Status _taskStatus;
        /// <summary>
        /// Raised with null event args and no property name, so listeners must reread all members.
        /// </summary>
        public event EventHandler? OnPropertyChanged;

        public bool DoTask
        {
            get => _doTask;
            set
            {
                _doTask = value;
                PropertyChanged(); 
            }
        }
        /// <summary>
        /// Raises the event only on a real change; DoTask, Value and Name raise it on every set,
        /// even with the same value.
        /// </summary>
        public Status TaskStatus
        {
            get => _taskStatus;
            set
            {
                if(value != _taskStatus)
                {
                    _taskStatus = value;
                    PropertyChanged();
                }
                
            }
        }
        /// <summary>
        /// Changed only by ResetTask and DoProgressUpdate, which raise the event themselves.
        /// </summary>
        public string TaskMessage { get; private set; }
        public int PercentageDone { get; private set; }

        private object _value;
        public dynamic Value
        {
            get => _value;
            set
            {
                _value = value;
                PropertyChanged(); }
        }
        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                PropertyChanged();
            }
        }
        /// <summary>
        /// Defaults to true, so a new task runs unless SetExecution turns it off.
        /// </summary>
        private bool _doTask = true;
        

        public AutoModeTask(string name)
        {
            Name = name;            
        }

        /// <summary>
        /// Active is set and reported even when the task is skipped. On failure the status becomes
        /// Error and the exception is rethrown with its original stack trace, so callers still see
        /// it.
        /// </summary>
        public async Task Execute(Func<Task> function)
        {
            TaskStatus = Status.Active;
            if (DoTask)
            {
                try
                {
                    await function();
                    TaskStatus = Status.Successful;
                    
                }
                catch
                {
                    TaskStatus = Status.Error;                   
                    throw;
                }                                                          
            }
            else
            {
                TaskStatus = Status.NotSupported;
            }
        }
        /// <summary>
        /// Can raise the event twice: once through TaskStatus if it changed, then once more here.
        /// DoTask and Value are kept.
        /// </summary>
        public void ResetTask()
        {
            
            TaskStatus = Status.Inactive;
            TaskMessage = "";
            PercentageDone = 0;
            PropertyChanged();
        }

        /// <summary>
        /// Copies the progress text and percentage and raises the event once.
        /// </summary>
        public void DoProgressUpdate(FirmwareUpdateProgress progress)
        {
            TaskMessage = progress.StatusText;
            PercentageDone = progress.ProgressPercentage;
            PropertyChanged();
        }

        private void PropertyChanged()
        {
            OnPropertyChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Value defaults to null when not given, clearing any earlier value.
        /// </summary>
        public void SetExecution(bool doTask, object value = null )
        {
            DoTask = doTask;
            Value = value;
        }
    }
}
