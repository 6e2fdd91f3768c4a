using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.Bookings;

/// <summary>
/// Requests the latest stored system bookings from the lock.
/// </summary>
[CommandName("GRGetBatSysBookings")]
public class SystemBookingsRequest : IRequest
{
}

/// <summary>
/// Requests the latest stored system bookings from the lock.
/// </summary>
[CommandName("GRGetBatSysBookingsResult")]
public class SystemBookingsResponse : IResponse
{
    private List<SystemBookingEntryResponse> _bookings;

    /// <summary>
    /// Gets or sets the latest system bookings on the lock, as returned by the lock.
    /// In order to keep backward compatibility all entries are ordered.
    /// </summary>
    [JsonProperty("values")]
    public List<SystemBookingEntryResponse> Bookings { get => _bookings; set => _bookings = value.OrderBy((entry) => { return entry.Number; }).ToList(); }

    public class SystemBookingEntryResponse
    {
        [JsonProperty("LN", NullValueHandling = NullValueHandling.Ignore)]
        public int LockerNumber { get; set; }
        [JsonProperty("SLN", NullValueHandling = NullValueHandling.Ignore)]
        public int Number { get; set; }
        [JsonProperty("DT", NullValueHandling = NullValueHandling.Ignore)]
        public string DateTime { get; set; }
        [JsonProperty("SLC", NullValueHandling = NullValueHandling.Ignore)]
        public int Type { get; set; }
        /// <summary>
        /// The JSON key here is "Reps", while the error log entry reads "REPS". Each key must match
        /// what its own command returns.
        /// </summary>
        [JsonProperty("Reps", NullValueHandling = NullValueHandling.Ignore)]
        public int SysLogCodesRepetitions { get; set; }
    }
}
