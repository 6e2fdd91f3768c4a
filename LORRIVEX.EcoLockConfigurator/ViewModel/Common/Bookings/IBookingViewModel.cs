namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.Bookings
{
    /// <summary>
    /// One booking log read from a lock, as shown and exported by the bookings tab.
    /// </summary>
    public interface IBookingViewModel
    {
        int LockerNumber { get; }

        string Name { get; }

        Task ExportToCSV(string file);
    }
}
