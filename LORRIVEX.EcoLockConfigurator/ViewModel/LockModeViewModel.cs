/*
 * Backs the single-lock page. It holds the page's tabs and the view model for whatever is
 * connected, either a normal lock or one in bootloader mode. That view model is chosen from the
 * lock service at construction and then replaced on each EcoLockChanged event. A 100 ms timer
 * advances the connected lock's displayed clock by the real time that passes between ticks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using LORRIVEX.EcoLockConfigurator.ViewModel.LockMode;
using Microsoft.Extensions.Logging;

namespace LORRIVEX.EcoLockConfigurator.ViewModel
{
    public class LockModeViewModel : ViewModelBase, INavigationEntry
    {
        #region private fields
        private ILockViewModel _connectedEcoLock;

        private readonly EcoLockService _lockService;

        public readonly IUIManager _uiManager;

        private readonly ILogger _logger;

        /// <summary>
        /// Stopwatch timestamp of the previous clock tick; default (0) means there is no baseline
        /// yet, so the next tick only records one.
        /// </summary>
        private long _lastClockTick;
        #endregion

        #region interface implementations for INavigationEntry
        public string NavigationName => "Single Lock";

        public string FaIconName => "Solid_Unlock";

        public ObservableCollection<ILockModeTabEntry> TabEntries { get; }

        public ILockModeTabEntry CurrentSelectedTab { get; set; }

        public ILockViewModel ConnectedEcoLock
        {
            get => _connectedEcoLock;
            set
            {
                if(_connectedEcoLock != value)
                {
                    _connectedEcoLock = value;
                    OnPropertyChanged(nameof(ConnectedEcoLock));
                }
            }
        }
        #endregion

        public LockModeViewModel(EcoLockService lockService, IList<ILockModeTabEntry> tabEntries, IUIManager uiManager, ILogger<LockModeViewModel> logger)
        {
            _logger = logger;
            _lockService = lockService;
            _uiManager = uiManager;
            TabEntries = new ObservableCollection<ILockModeTabEntry>(tabEntries);

            // Null when no tab entries were supplied.
            CurrentSelectedTab = TabEntries.FirstOrDefault();

            if (_lockService.CurrentSelectedCommunicator is null)
            {
                ConnectedEcoLock = null;
            }
            else
            {
                // DDECO gives a normal lock view only if the service already knows a lock; BTLDR
                // gives a bootloader view without device info. Any other protocol leaves
                // ConnectedEcoLock null.
                switch (_lockService.CurrentSelectedCommunicator.Protocol)
                {
                    case CommunicationProtocol.DDECO:
                        if (_lockService.CurrentEcoLock is not null)
                            ConnectedEcoLock = new LockViewModel(_lockService.CurrentEcoLock); 
                        break;
                    case CommunicationProtocol.BTLDR:
                        ConnectedEcoLock = new BootloaderLockViewModel(null);
                        break;
                }
            }

            _lockService.EcoLockChanged += EcoLockChangedEventHandler;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so ClockUpdate runs off
            // the UI thread.
            System.Timers.Timer clockTimer = new System.Timers.Timer
            {
                Interval = 100
            };
            clockTimer.Elapsed += ClockUpdate;
            clockTimer.Start();
        }

        /// <summary>
        /// A reported exception shows an error dialog, marshalled to the UI thread through the
        /// dispatcher. Processing then continues: the lock view is still rebuilt from e.EcoLock by
        /// its status, and any status other than Normal or Bootloader clears it.
        /// </summary>
        public void EcoLockChangedEventHandler(object sender, EcoLockChangedEvent e)
        {
            if(e.Exception != null)
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>

                             _uiManager.ShowMessage(new InformationDialogViewModel
                             {
                                 Title = "Lock Communication Error",
                                 Message = "Was not able to communicate with lock :( \n Please reconnect lock",
                                 OkText = "OK"
                             })));
            }

            if(e.EcoLock == null)
            {
                ConnectedEcoLock = null;
            }
            else
            {

                switch (e.EcoLock.LockStatus)
                {
                    case EcoLockStatus.Normal:
                        ConnectedEcoLock = new LockViewModel(e.EcoLock);
                        break;
                    case EcoLockStatus.Bootloader:
                        ConnectedEcoLock = new BootloaderLockViewModel(e.DeviceInfo);
                        break;
                    default:
                        ConnectedEcoLock = null;
                        break;
                }
            }
        }

        private void ClockUpdate(object sender, EventArgs e)
        {
            if (ConnectedEcoLock != null && ConnectedEcoLock is LockViewModel connectedLock)
            {
                // Example: with ticks 100 ms apart, each tick adds about 100 ms of measured
                // elapsed time to DateTime.
                if (_lastClockTick != default)
                {
                    TimeSpan timeDiff = System.Diagnostics.Stopwatch.GetElapsedTime(_lastClockTick);
                    connectedLock.DateTime += timeDiff;
                }
                _lastClockTick = System.Diagnostics.Stopwatch.GetTimestamp();
            }
            else
            {
                // Resetting while no normal lock is connected keeps the unconnected time from
                // being added once one appears.
                _lastClockTick = default;
            }
        }
    }
}
