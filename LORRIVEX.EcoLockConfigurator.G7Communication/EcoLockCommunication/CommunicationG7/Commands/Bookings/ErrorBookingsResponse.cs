using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.Bookings
{
    /// <summary>
    /// Requests the latest stored bookings from the lock.
    /// </summary>
    [CommandName("GRGetBatErrorBookingsResult")]
    public class ErrorBookingsResponse : IResponse
    {
        private List<ErrorBookingEntryResponse> _bookings;

        /// <summary>
        /// Gets or sets the latest bookings on the lock, as returned by the lock.
        /// In order to keep backward compatibility all entries are ordered.
        /// </summary>
        [JsonProperty("values")]
        public List<ErrorBookingEntryResponse> Bookings
        {
            get => _bookings;
            // The setter sorts a copy by Number, so the stored list is not the instance that was
            // passed in. A null list throws here, and equal numbers keep the order in which the
            // lock sent them.
            set => _bookings = value.OrderBy((entry) => { return entry.Number; }).ToList();
        }
        public class ErrorBookingEntryResponse
        {
            /// <summary>
            /// NullValueHandling.Ignore on an int only skips a JSON null, so LockerNumber stays 0
            /// when the lock sends none.
            /// </summary>
            [JsonProperty("LN", NullValueHandling = NullValueHandling.Ignore)]
            public int LockerNumber { get; set; }
            [JsonProperty("ELN")]
            public int Number { get; set; }
            [JsonProperty("DT")]
            public string DateTime { get; set; }
            [JsonProperty("ELC")]
            public int Type { get; set; }
            [JsonProperty("REPS")]
            public int SysLogCodeRepetitions { get; set; }
        }
    }
}
