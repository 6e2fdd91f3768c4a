/*
 * Builds GRReaderUpdate requests for a reader firmware update. SetAsStartCommand fills
 * StartDownloadMode with the image size and a set bootloader flag, and SetFwData fills FWUpdate
 * with an image data string. Both objects stay null until their method runs, and a null
 * StartDownloadMode is omitted from the JSON.
 */
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral
{
    [CommandName("GRReaderUpdate")]
    public class ReaderFirmwareUpdateRequest : IRequest
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public FirmwareUpdateStart StartDownloadMode { get; private set; }

        /// <summary>
        /// FWUpdate has no null-ignore attribute, so under Newtonsoft defaults it is written as
        /// null until SetFwData runs; each call to either method replaces the earlier object.
        /// </summary>
        public FirmwareData FWUpdate { get; private set; }

        public ReaderType Readertype { get; set; } = ReaderType.Mifare;

        public void SetAsStartCommand(int fwDataSize)
        {
            StartDownloadMode = new FirmwareUpdateStart
            {
                SizeFWImage = fwDataSize,
                StartBootloader = true
            };
        }
        
        public void SetFwData(string firmwareData)
        {
            FWUpdate = new FirmwareData
            {
                FWImageData = firmwareData
            };
        }
        
        public class FirmwareUpdateStart
        {
            [JsonProperty("startBootloader")]
            public bool StartBootloader { get; set; }
            
            [JsonProperty("sizeFWImage")]
            public int SizeFWImage { get; set; }
        }

        public class FirmwareData
        {
            public string FWImageData { get; set; }
        }
    }

    [CommandName("GRReaderUpdateResult")]
    public class ReaderFirmwareUpdateResponse : IResponse
    {
        public int State { get; set; }
    }
}
