using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.Bookings;

/// <summary>
/// Requests the latest stored bookings from the lock.
/// </summary>
[CommandName("GRGetBatBookings")]
public class LatestBookingsRequest : IRequest
{
}

/// <summary>
/// Requests the latest stored bookings from the lock.
/// </summary>
[CommandName("GRGetBatBookingsResult")]
public class LatestBookingsResponse : IResponse
{
    private List<BookingEntryResponse> _bookings;

    /// <summary>
    /// Gets or sets the latest bookings on the lock, as returned by the lock.
    /// In order to keep backward compatibility all entries are ordered.
    /// </summary>
    [JsonProperty("values")]
    public List<BookingEntryResponse> Bookings { get => _bookings; set => _bookings = value.OrderBy((entry) => { return entry.BookingNumber; }).ToList(); }
}

/// <summary>
/// This entry type is declared at namespace level, unlike the other booking entries, which are
/// nested in their response class.
/// </summary>
public class BookingEntryResponse
{
    [JsonProperty("BN", NullValueHandling = NullValueHandling.Ignore)]
    public int BookingNumber { get; set; }
    [JsonProperty("Code", NullValueHandling = NullValueHandling.Ignore)]
    public int Type { get; set; }
    [JsonProperty("DT", NullValueHandling = NullValueHandling.Ignore)]
    public string DateTime { get; set; }
    [JsonProperty("LN", NullValueHandling = NullValueHandling.Ignore)]
    public int LockerNumber { get; set; }
    [JsonProperty("CID", NullValueHandling = NullValueHandling.Ignore)]
    public string CardId { get; set; }
    [JsonProperty("Std", NullValueHandling = NullValueHandling.Ignore)]
    public int RfidStandard { get; set; }
    [JsonProperty("Add_Data", NullValueHandling = NullValueHandling.Ignore)]
    public string AdditionalData { get; set; }
    [JsonProperty("CardType", NullValueHandling = NullValueHandling.Ignore)]
    public int CardType { get; set; }
}
