/*
 * Sends firmware images to lock peripherals over an EcoLockCommunicator. Reader firmware goes out
 * as 64-byte hex chunks, with the first chunk marked as the start. Silabs BLE firmware goes out as
 * framed 257-byte blocks: the bootloader image first when one is given, then the application
 * through a recursive call. Other BLE modules get their image through QN_ISP after a start command
 * picked by lock type and firmware version. The Silabs path keeps progress state in instance
 * fields shared by the recursive passes and AddProgress. Two Silabs updates running at once on one
 * instance would therefore mix their progress.
 */
using LORRIVEX.DeviceUpdater.Devices.G7.BLEModule;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationG7.Commands.LockPeripheral;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions;
using LORRIVEX.Core.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate
{
    public class PeripheralFirmwareUpdateHelper
    {
        /// <summary>
        /// Total byte count behind the percentage. With a bootloader it covers both images, and the
        /// firmware pass keeps it because that pass only sets it while it is still zero.
        /// </summary>
        int progressLength = 0;
        /// <summary>
        /// Bytes already sent by the bootloader pass. AddProgress adds this as an offset so the
        /// firmware pass continues the percentage.
        /// </summary>
        private int firstProgressLength = 0;
        /// <summary>
        /// Image being sent by the current Silabs pass. It is replaced by the firmware image in the
        /// recursive pass.
        /// </summary>
        public byte[] updateFileBuf;
        private int progress = 0;

        /// <summary>
        /// Resets the per-run fields after each run, also when the update throws.
        /// </summary>
        public async Task DoBLESilabsFirmwareUpdateAsync(EcoLockCommunicator communicator, string fwFile, Action<FirmwareUpdateProgress> progressCallback, string bootloaderFile)
        {
            try
            {
                await DoBLESilabsFirmwareUpdateAsyncInternal(communicator, fwFile, progressCallback, bootloaderFile);
            }
            finally
            {
                // Zeroing progressLength lets the next run's firmware-only pass take its total
                // from the new file's size.
                progressLength = 0;
                firstProgressLength = 0;
                updateFileBuf = null;
                progress = 0;
            }
        }
        /// <summary>
        /// Reads the whole file and sends it in 64-byte chunks, each as hex. After every reply it
        /// reports progress, and it stops with ReaderFirmwareTransmissionException at the first
        /// reply whose state is non-zero.
        /// </summary>
        public async Task DoReaderFirmwareUpdateAsync(EcoLockCommunicator communicator, string fwFile, Action<FirmwareUpdateProgress> progressCallback)
        {
            // do actual update
            var fwImage = File.ReadAllBytes(fwFile);
            // The lock is told the total from the size headers inside the image; the percentage
            // is the share of the file's bytes sent.
            var length = CountChunkSize(fwImage);
            var pos = 0;
            // An empty file gives an empty first chunk, so the loop never runs and nothing is
            // sent.
            var updateChunk = fwImage.Skip(pos).Take(64).ToArray();
            pos += updateChunk.Length;
            var firstBlock = true;

            while (updateChunk.Length != 0)
            {
                var reqPacket = new ReaderFirmwareUpdateRequest();
                reqPacket.SetFwData(FastHexConverter.ByteArrayToHex(updateChunk));

                if (firstBlock)
                {
                    reqPacket.SetAsStartCommand(length);
                    firstBlock = false;
                }

                var resp = await communicator.SendRequestAsync<ReaderFirmwareUpdateResponse, ReaderFirmwareUpdateRequest>(reqPacket).ConfigureAwait(false);
                // For example, with a file of 1000 bytes and 640 bytes sent this reports 64.
                progressCallback?.Invoke(new FirmwareUpdateProgress("Reader Update", (int)((100d / fwImage.Length) * pos)));

                // Progress is already reported for a block before its rejection is detected, so
                // the callback can see a percentage for a failed block.
                if(resp.State != 0)
                {
                    throw new ReaderFirmwareTransmissionException();
                }

                // The last chunk can be short. For example, 130 bytes go as 64, 64 and 2, and the
                // next Take is empty, which ends the loop.
                updateChunk = fwImage.Skip(pos).Take(64).ToArray();
                pos += updateChunk.Length;
            }
        }

        /// <summary>
        /// Starts the BLE bootloader and, on state 0, sends the image block by block, throwing at
        /// the first block the module refuses. When bootloaderFile is given it sends that file, a
        /// close frame, then calls itself with null to send fwFile. Otherwise it reports 100
        /// percent and sends a final frame.
        /// </summary>
        async Task DoBLESilabsFirmwareUpdateAsyncInternal(EcoLockCommunicator communicator, string fwFile, Action<FirmwareUpdateProgress> progressCallback, string bootloaderFile)
        {
            bool bootloaderFirst = false;

            // A non-zero state here skips the whole transfer and ends in the exception at the
            // bottom. The recursive firmware pass sends this start request again.
            var resp = await communicator.SendRequestAsync<BLEStartBootloaderResponseNEW, BLEStartBootloaderRequestNEW>(new BLEStartBootloaderRequestNEW()).ConfigureAwait(false);

            // Waits 100 ms on the current thread before reading the reply's state.
            Thread.Sleep(100);
            if (resp.State == 0)
            {
                int buffOffset = 0;

                // Each block is a 5-byte header followed by 252 payload bytes.
                byte[] updateFileChunk = new byte[257];
                updateFileChunk[0] = 0x20; // BLE_CMD_FLASH_SET_ADDRESS
                // This sets byte 1 to 253 and byte 4 to 252. These values stay the same for a
                // shorter last block.
                updateFileChunk[1] = (byte)(updateFileChunk.Length - 4);
                updateFileChunk[2] = 0;
                updateFileChunk[3] = 2;
                updateFileChunk[4] = (byte)(updateFileChunk.Length - 5);

                // Starts at 252 and shrinks only for the last block.
                int chunkCopySize = updateFileChunk.Length - 5;
                string termNull = "\0";

                var silabsRequest = new BLEFirmwareUpdateRequestNEW();

                // With a bootloader, both files are read up front so the total covers both passes
                // and the percentage runs once from 0 to 100.
                if(!string.IsNullOrEmpty(bootloaderFile))
                {
                    updateFileBuf = File.ReadAllBytes(bootloaderFile);
                    bootloaderFirst = true;

                    var firmwareBytes = File.ReadAllBytes(fwFile);

                    this.progressLength = updateFileBuf.Length + firmwareBytes.Length;
                }
                else
                {
                    updateFileBuf = File.ReadAllBytes(fwFile);

                    // In the recursive firmware pass, progressLength still holds the combined
                    // total, so it is kept.
                    if (this.progressLength == 0)
                    {
                        this.progressLength = updateFileBuf.Length;
                    }
                }

                while (buffOffset < updateFileBuf.Length)
                {
                    // For example, a 600-byte file goes as 252, 252 and 96 bytes.
                    if (updateFileBuf.Length - buffOffset < chunkCopySize)
                    {
                        chunkCopySize = updateFileBuf.Length - buffOffset;
                    }
                    Buffer.BlockCopy(updateFileBuf, buffOffset, updateFileChunk, 5, chunkCopySize);
                    // BitConverter gives "0A-1B" style text; dropping the dashes leaves two hex
                    // characters per byte, 514 for a full frame.
                    silabsRequest.Data = BitConverter.ToString(updateFileChunk).Replace("-", "");

                    // Clearing the payload after each send means a short last block is padded with
                    // zeros instead of stale bytes.
                    Array.Clear(updateFileChunk, 5, updateFileChunk.Length - 5);

                    var response = await communicator.SendRequestAsync<BLEFirmwareUpdateResponseNEW, BLEFirmwareUpdateRequestNEW>(silabsRequest).ConfigureAwait(false);
                    // buffOffset is not yet advanced here, so the message names the start of the
                    // refused block.
                    if (response.State != 0)
                        throw new BleFirmwareTransmissionException($"BLE module did not accept the block at {buffOffset}");

                    buffOffset += chunkCopySize;

                    Console.WriteLine(silabsRequest.ToString());


                    if (buffOffset == updateFileBuf.Length)
                    {
                        // queue zero packet
                        silabsRequest.Data = termNull;
                    }

                    // The offset passed is the count of bytes sent from the current image.
                    // AddProgress adds the bootloader size to it during the firmware pass.
                    AddProgress(buffOffset, progressCallback, bootloaderFirst);
                }
                //after sending all data from firmware file, for register changes to take effect, we must send the close command
                if (bootloaderFirst)
                {
                    // Only bytes 0 to 3 are rewritten, so the close frame still carries 252 in
                    // byte 4 and the zeroed payload left by the last clear.
                    updateFileChunk[0] = 2; //BLE_CMD_CLOSE OF BOOTLOADER
                    updateFileChunk[1] = 0;
                    updateFileChunk[2] = 0;
                    updateFileChunk[3] = 3;
                    silabsRequest.Data = BitConverter.ToString(updateFileChunk).Replace("-", "");

                    string tempDataBootloader = silabsRequest.Data.ToString();
                    tempDataBootloader = tempDataBootloader.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty);

                    silabsRequest.Data = tempDataBootloader;


                    await communicator.SendRequestAsync<BLEFirmwareUpdateResponseNEW, BLEFirmwareUpdateRequestNEW>(silabsRequest).ConfigureAwait(false);

                    // recursive call fw file flash
                    firstProgressLength = updateFileBuf.Length;
                    // firstProgressLength now holds the bootloader size, and passing null sends
                    // this call down the firmware-only branch, which keeps the combined total.
                    await DoBLESilabsFirmwareUpdateAsyncInternal(communicator, fwFile, progressCallback, null);

                    return;
                }
                else
                {
                    // 100 percent is reported before the final frame is sent.
                    progressCallback?.Invoke(new FirmwareUpdateProgress() { StatusText = $"Done", ProgressPercentage = 100 });
                    // The final frame has 32 (0x20) in byte 0, zeros in bytes 1 to 3, the leftover
                    // header and zeroed payload, and a trailing "\0" after the hex.
                    updateFileChunk[0] = 32;
                    updateFileChunk[1] = 0;
                    updateFileChunk[2] = 0;
                    updateFileChunk[3] = 0;
                    silabsRequest.Data = BitConverter.ToString(updateFileChunk).Replace("-", "") + ("\0");

                    string tempData = silabsRequest.Data.ToString();
                    tempData = tempData.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ",string.Empty);

                    silabsRequest.Data = tempData;

                    await communicator.SendRequestAsync<BLEFirmwareUpdateResponseNEW, BLEFirmwareUpdateRequestNEW>(silabsRequest).ConfigureAwait(false);
                }

            }
            else
            {
                throw new BleFirmwareTransmissionException("Something went wrong");
            }            
        }


        /// <summary>
        /// Picks the older or newer start command from the lock's type and firmware version. If the
        /// module answers with state 0, it hands the whole file and the lock to QN_ISP and then
        /// reports 100 percent; any other answer throws BleFirmwareTransmissionException.
        /// </summary>
        public async Task DoBleFirmwareUpdateAsync(EcoLockCommunicator communicator, string fwFile, Action<FirmwareUpdateProgress> progressCallback, EcoLock ecoLock)
        {

            BLEStartBootloaderResponseNEW responseNEW = null;
            BLEStartFirmwareUpdateResponse response = null;

            if (EcoLockTypeConverter.BLEUpdateUseNewCommandDecider(ecoLock.LockType, ecoLock.FirmwareVersion))
            {
                responseNEW = await communicator.SendRequestAsync<BLEStartBootloaderResponseNEW, BLEStartBootloaderRequestNEW>(new BLEStartBootloaderRequestNEW()).ConfigureAwait(false);
            }
            else
            {
                response = await communicator.SendRequestAsync<BLEStartFirmwareUpdateResponse, BLEStartFirmwareUpdateRequest>(new BLEStartFirmwareUpdateRequest()).ConfigureAwait(false);
            }

            

            // Only one of the two responses is ever set, so this checks whichever start command
            // was sent.
            if ((response != null && response.State == 0) || (responseNEW != null && responseNEW.State == 0))
            {
                QN_ISP qn = new QN_ISP(communicator, progressCallback);

                // This local array hides the field of the same name, so this path leaves the
                // Silabs state untouched.
                byte[] updateFileBuf = File.ReadAllBytes(fwFile);

                await qn.Download_app_with_ota_user(updateFileBuf, ecoLock).ConfigureAwait(false);
                progressCallback?.Invoke(new FirmwareUpdateProgress() { StatusText = $"Done", ProgressPercentage = 100 });
            }
            else
            {
                throw new BleFirmwareTransmissionException("Something went wrong");
            }
        }

        /// <summary>
        /// Treats the image as records, each led by a 2-byte big-endian length, and adds up the
        /// lengths without the headers. For example, bytes 00 03 a b c 00 02 d e give 3 + 2 = 5 for
        /// a 9-byte file.
        /// </summary>
        int CountChunkSize(byte[] fwImage)
        {
            int fwChunksIteratorPosition = 0;
            int length = 0;
            int chunkSize = 0;

            while (fwChunksIteratorPosition < fwImage.Length)
            {
                // first 2 bytes in file defines chunk size
                chunkSize |= fwImage[fwChunksIteratorPosition] << 8;
                // A final header of only one byte makes this index run past the array and throw
                // IndexOutOfRangeException.
                chunkSize |= fwImage[fwChunksIteratorPosition + 1];
                length += chunkSize;
                // go to next chunk position (ignore first 2 bytes - they define chunk size) 
                fwChunksIteratorPosition += chunkSize + 2;
                chunkSize = 0;
            }
            return length;
        }

        /// <summary>
        /// Reports progress for the Silabs path as bytes sent over the total. The label depends on
        /// which pass is running.
        /// </summary>
        private void AddProgress(int amount, Action<FirmwareUpdateProgress> progressCallback, bool bootloaderUpdate)
        {
            string processName;

            if (bootloaderUpdate)
            {
                processName = "BLE Bootloader Update";
            }
            else
            {
                processName = "BLE Firmware Update";
            }

            // For example, with a 4000-byte bootloader and a 6000-byte firmware, 3000 firmware
            // bytes sent give 7000 of 10000.
            progress = amount + firstProgressLength;

            // Multiplying before the integer division keeps precision, so 7000 of 10000 gives 70.
            // progress * 100 overflows int above about 21 million bytes.
            var percentageDone = (progress *100) / progressLength;
            if (progressCallback != null)
            {
                progressCallback.Invoke(new FirmwareUpdateProgress($" {processName}  Bytes copied: {progress}/{progressLength}", percentageDone));
            }
        }
    }
}
