/*
 * Holds the system bookings of one locker as row view models for display and CSV export. The
 * constructor wraps each model once, and ExportToCSV writes the wrapped list using the column
 * attributes of SystemBookingViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Bookings;
using LORRIVEX.EcoLockConfigurator.Persistence;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.Bookings
{
    public class SystemBookingsViewModel : ViewModelBase, IBookingViewModel
    {
        private List<SystemBookingViewModel> _bookings;
        public string Name { get; } = "SystemBookings";

        /// <summary>
        /// Settable after construction, unlike the hidden bookings counterpart, and raises no
        /// change notification when changed.
        /// </summary>
        public int LockerNumber { get; set; }

        public List<SystemBookingViewModel> Bookings
        {
            get { return _bookings; }
            set
            {
                // Reference comparison only: reassigning the same list or editing it in place
                // raises no notification.
                if (_bookings != value)
                {
                    _bookings = value;
                    this.OnPropertyChanged("Bookings");
                }
            }
        }

        public SystemBookingsViewModel(List<SystemBooking> bookings, int lockerNumber)
        {
            // Wraps every SystemBooking once, so the list is a snapshot. A null list throws
            // ArgumentNullException from Select.
            this.Bookings = bookings.Select((b) => new SystemBookingViewModel(b)).ToList();
            LockerNumber = lockerNumber;
        }

        public async Task ExportToCSV(string file)
        {
            // ConfigureAwait(false) lets the rest of the method resume off the calling context, so
            // callers must not touch UI state from inside it.
            await CSVFileWriter.WriteCSV<SystemBookingViewModel>(file, this.Bookings).ConfigureAwait(false);
        }
    }
}
