/*
 * Empty request message under the command name GRGetBatErrorBookings; it carries no fields.
 */
using System.Text.Json.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.Bookings
{
    [CommandName("GRGetBatErrorBookings")]
    public class ErrorBookingsRequest : IRequest { }
}
