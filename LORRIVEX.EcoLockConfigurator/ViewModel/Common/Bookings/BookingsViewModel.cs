/*
 * Wraps one locker's booking records for display and CSV export. The constructor converts each
 * LockBooking into a BookingViewModel once, and ExportToCSV passes that converted list to the CSV
 * writer.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.Bookings
{
    public class BookingsViewModel : ViewModelBase, IBookingViewModel
    {
        public int LockerNumber { get; }

        private List<BookingViewModel> _bookings;
        public List<BookingViewModel> Bookings
        {
            get => _bookings;
            set
            {
                // The check compares references, so assigning the same list instance again raises
                // no change notification.
                if (_bookings != value)
                {
                    _bookings = value;
                    OnPropertyChanged(nameof(Bookings));
                }
            }
        }

        public string Name { get; } = "LockBookings";

        public BookingsViewModel(List<LockBooking> bookings, int lockerNumber)
        {
            // Select throws if bookings is null, so callers must pass a list, even an empty one.
            Bookings = bookings.Select(x => new BookingViewModel(x)).ToList();
            LockerNumber = lockerNumber;
        }

        public async Task ExportToCSV(string file)
        {
            await CSVFileWriter.WriteCSV(file, Bookings).ConfigureAwait(false);
        }
    }
}
