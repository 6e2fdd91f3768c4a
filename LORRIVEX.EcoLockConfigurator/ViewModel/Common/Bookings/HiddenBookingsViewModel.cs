/*
 * Holds the hidden bookings of one locker as row view models for display and CSV export. The
 * constructor wraps each model once, and ExportToCSV writes the wrapped list with columns taken
 * from the HiddenBookingViewModel attributes.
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
    public class HiddenBookingsViewModel : ViewModelBase, IBookingViewModel
    {
        private List<HiddenBookingViewModel> _bookings;
        public string Name { get; } = "HiddenBookings";

        /// <summary>
        /// Get-only, so the locker number is fixed at construction. The error and system
        /// counterparts expose a setter.
        /// </summary>
        public int LockerNumber { get; }

        public List<HiddenBookingViewModel> Bookings
        {
            get { return _bookings; }
            set
            {
                // Reference comparison only; changing the list's contents in place does not raise
                // a notification.
                if (_bookings != value)
                {
                    _bookings = value;
                    this.OnPropertyChanged("Bookings");
                }
            }
        }

        public HiddenBookingsViewModel(List<HiddenBooking> bookings, int lockerNumber)
        {
            // A snapshot: each HiddenBooking is wrapped once, and later changes to the source list
            // are not seen. A null list throws ArgumentNullException.
            this.Bookings = bookings.Select((b) => new HiddenBookingViewModel(b)).ToList();
            LockerNumber = lockerNumber;
        }

        public async Task ExportToCSV(string file)
        {
            // The type argument picks which attributes define the columns. ConfigureAwait(false)
            // lets the rest of the method continue off the caller's context.
            await CSVFileWriter.WriteCSV<HiddenBookingViewModel>(file, this.Bookings).ConfigureAwait(false);
        }
    }
}
