using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions;

namespace LORRIVEX.DeviceUpdater.Devices.G7.BLEModule
{
    /// <summary>
    /// Downloads an application image into the BLE module, whose bootloader the caller has already
    /// started, through the lock. The image goes in blocks of 256 bytes as hex text, and an empty
    /// block ends the download. Locks that take the BLEModule commands get BLEModuleUpdate, older
    /// ones SendQN90XX, the same choice as for the bootloader start.
    /// </summary>
    public class QN_ISP
    {
        private const int BlockSize = 256;

        private readonly EcoLockCommunicator _communicator;
        private readonly Action<FirmwareUpdateProgress> _progressCallback;

        public QN_ISP(EcoLockCommunicator communicator, Action<FirmwareUpdateProgress> progressCallback)
        {
            _communicator = communicator;
            _progressCallback = progressCallback;
        }

        /// <summary>
        /// Every block, the closing empty one included, has to be answered with state 0.
        /// </summary>
        public async Task Download_app_with_ota_user(byte[] image, EcoLock ecoLock)
        {
            bool newCommands = EcoLockTypeConverter.BLEUpdateUseNewCommandDecider(ecoLock.LockType, ecoLock.FirmwareVersion);
            int pos = 0;
            string data;
            do
            {
                int count = Math.Min(BlockSize, image.Length - pos);
                data = Convert.ToHexString(image, pos, count);
                int state = newCommands
                    ? (await _communicator.SendRequestAsync<BLEFirmwareUpdateResponseNEW, BLEFirmwareUpdateRequestNEW>(new BLEFirmwareUpdateRequestNEW { Data = data }).ConfigureAwait(false)).State
                    : (await _communicator.SendRequestAsync<BLEFirmwareUpdateResponse, BLEFirmwareUpdateRequest>(new BLEFirmwareUpdateRequest { Data = data }).ConfigureAwait(false)).State;

                if (state != 0)
                    throw new BleFirmwareTransmissionException($"BLE module did not accept the block at {pos}");

                pos += count;
                _progressCallback?.Invoke(new FirmwareUpdateProgress($" BLE Firmware Update  Bytes copied: {pos}/{image.Length}", pos * 100 / Math.Max(image.Length, 1)));
            } while (data.Length > 0);
        }
    }
}
