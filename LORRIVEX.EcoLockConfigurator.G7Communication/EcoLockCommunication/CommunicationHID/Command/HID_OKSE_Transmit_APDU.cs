using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Enums;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Command
{
    /// <summary>
    /// Represents the transmit apdu command.
    /// </summary>
    public class HID_OKSE_TRANSMIT_APDU : IHidRequest, IHidResponse
    {
        /// <summary>
        /// Creates a new HID_OKSE_TRANSMIT_APDU instance.
        /// </summary>
        /// <param name="data">Contains the data to send to the device.</param>
        /// <param name="keepBuffer">Indicates if the buffer of the HID device should be keeped.</param>
        /// <param name="chaining">Indicates the chaining mode.</param>
        public HID_OKSE_TRANSMIT_APDU(string data,bool keepBuffer,bool chaining)
        {
            // The command code is always HID_OKSE_TRANSMIT_APDU; data, buffer and chaining come
            // from the caller and are always set, never null.
            HID_OKSE_Control = new HID_OKSE_Control
            {
                Command = SamCommand.HID_OKSE_TRANSMIT_APDU,
                Data = data,
                KeepBuffer = keepBuffer,
                Chaining = chaining
            };
        }

        /// <summary>
        /// Gets or sets the current transaction number.
        /// </summary>
        public int TID { get; set; }

        /// <summary>
        /// Built by the constructor; replacing it can change the command code sent.
        /// </summary>
        public HID_OKSE_Control HID_OKSE_Control { get; set; }


    }
}
