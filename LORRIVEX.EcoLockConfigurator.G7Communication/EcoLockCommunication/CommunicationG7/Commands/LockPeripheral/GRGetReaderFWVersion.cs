/*
 * Request and response pair for GRGetReaderFWVersion. The request names a reader type, Mifare by
 * default, and the result returns an integer State and a version string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Text.Json.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    [CommandName("GRGetReaderFWVersion")]
    public class ReaderFirmwareVersionRequest : IRequest
    {
        public ReaderType Readertype { get; set; } = ReaderType.Mifare;
    }

    [CommandName("GRGetReaderFWVersionResult")]
    public class ReaderFirmwareVersionResponse : IResponse
    {
        public int State { get; set; }
        public string ReaderFWVersion { get; set; }
    }
}
