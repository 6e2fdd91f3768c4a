using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.Bookings;

/// <summary>
/// Requests the latest stored hidden bookings from the lock.
/// </summary>
[CommandName("GRTimeMachine")]
public class HiddenBookingsRequest : IRequest
{
}

/// <summary>
/// Requests the latest stored hidden bookings from the lock.
/// </summary>
[CommandName("GRTimeMachineResult")]
public class HiddenBookingsResponse : IResponse
{
    private List<HiddenBookingEntryResponse> _bookings;

    /// <summary>
    /// Gets or sets the latest hidden bookings on the lock, as returned by the lock.
    /// </summary>
    [JsonProperty("values")]
    public List<HiddenBookingEntryResponse> Bookings { get => _bookings; set => _bookings = value.OrderBy((entry) => { return entry.Number; }).ToList(); }

    public class HiddenBookingEntryResponse
    {
        [JsonProperty("LN", NullValueHandling = NullValueHandling.Ignore)]
        public int LockerNumber { get; set; }
        [JsonProperty("CON_NMB")]
        public int Number { get; set; }
        /// <summary>
        /// Type is a string here, while the other booking logs carry an int code under a different
        /// key.
        /// </summary>
        [JsonProperty("TYP", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
        [JsonProperty("DT", NullValueHandling = NullValueHandling.Ignore)]
        public string DateTime { get; set; }
        /// <summary>
        /// SLC, HLC, ELC and the RFU fields have no explicit JSON names, so the wire keys must
        /// match these property names. Renaming a property changes the key that is read.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int SLC { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int HLC { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ELC { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int RFU { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int RFU2 { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int RFU3 { get; set; }
    }
}
