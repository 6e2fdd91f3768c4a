/*
 * Reads a packed firmware container from disk and streams its bootloader or firmware image to a
 * device as numbered upload frames. GetFirmwareUpdateFile parses the container's length-prefixed
 * layout into a FirmwareFile and decrypts the data sections when the file's flag asks for it.
 * DoBootLoaderUpdate and DoFirmwareUpdateAsync then pick the matching header and data arrays from
 * that object and hand them to UpdateFirmwareAsync. UpdateFirmwareAsync sends the header as block
 * 1, then the data in 512-byte blocks, waiting for each reply before the next and reporting
 * progress through the optional callback.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;

public class FirmwareUpdateHelper
{
    /// <summary>
    /// Header and data frames alike use this one code; the two-byte block number at the start of
    /// the payload is what tells them apart.
    /// </summary>
    private const ushort BootloaderUploadCommandCode = 2310;

    private readonly ILogger _logger;

    public FirmwareUpdateHelper(ILogger<FirmwareUpdateHelper> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Sends the bootloader header and data under the "Updating bootloader" text, then reports a
    /// status-only message once the last block is accepted; a transmission failure propagates
    /// before that message.
    /// </summary>
    public async Task DoBootLoaderUpdate(FirmwareFile firmwareFile, EcoLockCommunicator communicator,
        Action<FirmwareUpdateProgress> progressCallback, ExecutionTracker tracker)
    {
        await UpdateFirmwareAsync(communicator, firmwareFile.BootloaderHeaderByte, firmwareFile.BootloaderDataByte,
            progressCallback, "Updating bootloader").ConfigureAwait(false);

        progressCallback?.Invoke(new FirmwareUpdateProgress("Wait a moment. Device install Bootloader",
            FirmwareUpdateStatus.Active));
    }
    /// <summary>
    /// Reports the waiting message first, then sends the firmware header and data, so
    /// FirmwareHeaderByte and FirmwareDataByte must already be filled by GetFirmwareUpdateFile.
    /// </summary>
    public async Task DoFirmwareUpdateAsync(FirmwareFile firmwareFile, EcoLockCommunicator communicator,
        Action<FirmwareUpdateProgress> progressCallback, ExecutionTracker tracker)
    {
        progressCallback?.Invoke(new FirmwareUpdateProgress("Wait a moment. Device install Bootloader",
            FirmwareUpdateStatus.Active));
        await UpdateFirmwareAsync(communicator, firmwareFile.FirmwareHeaderByte, firmwareFile.FirmwareDataByte,
            progressCallback, "Updating firmware").ConfigureAwait(false);
    }

    /// <summary>
    /// Each frame is a two-byte block number in machine byte order followed by the payload; block 1
    /// carries the header and later blocks carry data. Every frame waits for its reply before the
    /// next is built, and a reply counts as accepted only when its first data byte is 0 or 1.
    /// </summary>
    public async Task UpdateFirmwareAsync(EcoLockCommunicator communicator, byte[] firmwareHeader, byte[] firmwareData,
        Action<FirmwareUpdateProgress> progressCallback, string callbackText)
    {
        progressCallback?.Invoke(new FirmwareUpdateProgress(callbackText));

        // A ushort, so incrementing past 65535 wraps it to 0.
        ushort blockNr = 1;
        NTGCommand
            command = new NTGCommand(BootloaderUploadCommandCode);
        List<byte> dataList = new List<byte>();
        dataList.AddRange(BitConverter.GetBytes(blockNr++));
        dataList.AddRange(firmwareHeader);
        command.Data = dataList.ToArray();
        NTGCommand response;
        try
        {
            response = await communicator
                .SendNtgRequestAsync<NTGCommand, NTGCommand>(command, 7000)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Wrapping the failure with the command keeps the frame, and so its block number,
            // available to whoever catches it.
            throw new FirmwareTransmissionException("Was not able to communicate", command, ex);
        }

        // A null or empty reply, or any first byte other than 0 or 1, counts as rejection; the
        // exception carries both the frame and the reply.
        if (response.Data == null || response.Data.Length == 0 ||
            (response.Data[0] != 0 && response.Data[0] != 1))
        {
            throw new FirmwareTransmissionException("Header was not accepted", command, response);
        }

        MemoryStream rawData = new MemoryStream(firmwareData);
        // Full blocks reuse this buffer; only the final partial block gets a fresh, shorter array,
        // so the last frame carries no leftover bytes. Example: 1300 data bytes go out as blocks
        // 2, 3 and 4 holding 512, 512 and 276 bytes.
        byte[] data = new byte[512];
        // Empty firmwareData skips the loop, so only the header is sent and no percentage is
        // reported.
        while (rawData.Position < rawData.Length)
        {
            if (rawData.Position + 512 > rawData.Length)
            {
                data = new byte[rawData.Length - rawData.Position];
            }

            // The length was clamped to what remains, and a MemoryStream read fills that whole
            // count.
            rawData.Read(data, 0, data.Length);
            command = new NTGCommand(BootloaderUploadCommandCode);
            dataList = new List<byte>();
            dataList.AddRange(BitConverter.GetBytes(blockNr++));
            // AddRange copies the bytes into the new list, so the next read into the shared buffer
            // cannot alter a frame already built.
            dataList.AddRange(data);
            command.Data = dataList.ToArray();

            try
            {
                response = await communicator
                    .SendNtgRequestAsync<NTGCommand, NTGCommand>(command, 3000)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                throw new FirmwareTransmissionException("Was not able to communicate", command, ex);
            }

            if (response.Data == null || response.Data.Length == 0 ||
                (response.Data[0] != 0 && response.Data[0] != 1))
            {
                throw new FirmwareTransmissionException("Firmware block was not accepted", command, response);
            }

            // Inside the loop Length is positive, so the division is safe from zero; the 1300-byte
            // example reports 39, 78 and 100.
            int percentageProgress = (int)(rawData.Position * 100 / rawData.Length);
            progressCallback?.Invoke(new FirmwareUpdateProgress(callbackText, percentageProgress));
        }
    }

    /// <summary>
    /// A name without a case-insensitive .enc extension, or a missing file, gets a bare
    /// FileNotFoundException thrown outside the try, so it is not wrapped. Every later failure,
    /// such as a truncated file or an oversized length, surfaces as InvalidFirmwareFileException
    /// carrying the file name.
    /// </summary>
    public FirmwareFile GetFirmwareUpdateFile(string filename)
    {
        if (!string.Equals(Path.GetExtension(filename), ".enc", StringComparison.OrdinalIgnoreCase) ||
            !File.Exists(filename))
        {
            throw new FileNotFoundException();
        }

        FileStream fwFile = null;

        try
        {
            fwFile = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            FirmwareFile firmwareFile = new FirmwareFile(new MemoryStream(), filename)
            {
                FirmwareData = new List<string>(), BootloaderData = new List<string>()
            };

            // Layout in order: a uint32 text length, that many ASCII header text bytes, seven
            // uint32 fields in machine byte order, a skip, then bootloader header, bootloader
            // data, firmware header and firmware data, each sized by its field.
            byte[] buffer = new byte[4];
            fwFile.Read(buffer, 0, 4);
            uint headerTextLength = BitConverter.ToUInt32(buffer);
            byte[] headerTextBytes = new byte[headerTextLength];
            fwFile.Read(headerTextBytes, 0, (int)headerTextLength);
            string headerText = Encoding.ASCII.GetString(headerTextBytes);
            // Version is the rest of the marker's line, trimmed: "Firmware version: 2.1\r\n"
            // yields "2.1", with Trim removing the carriage return. Without a newline it runs to
            // the end of the text, and without the marker Version stays null.
            int versionIndex = headerText.IndexOf("Firmware version:");
            if (versionIndex > -1)
            {
                int lineEndIndex = headerText.IndexOf('\n', versionIndex);
                if (lineEndIndex < 0)
                {
                    lineEndIndex = headerText.Length;
                }
                firmwareFile.Version = headerText.Substring(versionIndex + "Firmware version:".Length,
                    lineEndIndex - versionIndex - "Firmware version:".Length).Trim();
            }

            fwFile.Read(buffer, 0, 4);
            // headerSize counts the bytes after its own field; the six fields that follow take 24,
            // so the skip below passes over any extra, and a headerSize of 40 skips 16.
            uint headerSize = BitConverter.ToUInt32(buffer);
            fwFile.Read(buffer, 0, 4);
            uint targetHardware = BitConverter.ToUInt32(buffer);
            firmwareFile.TargetHardware = targetHardware;
            fwFile.Read(buffer, 0, 4);
            uint bootloaderHeaderLength = BitConverter.ToUInt32(buffer);
            fwFile.Read(buffer, 0, 4);
            uint bootloaderDataLength = BitConverter.ToUInt32(buffer);
            fwFile.Read(buffer, 0, 4);
            uint firmwareHeaderLength = BitConverter.ToUInt32(buffer);
            fwFile.Read(buffer, 0, 4);
            uint firmwareDataLength = BitConverter.ToUInt32(buffer);
            fwFile.Read(buffer, 0, 4);
            // Any non-zero value marks the two data sections as encrypted; the headers are never
            // decrypted.
            bool isEncrypted = BitConverter.ToUInt32(buffer) != 0;
            fwFile.Position += headerSize - 24u;
            var bootloaderHeader = new byte[bootloaderHeaderLength];
            fwFile.Read(bootloaderHeader, 0, bootloaderHeader.Length);

            firmwareFile.BootloaderHeaderByte = bootloaderHeader;
            byte[] bootloaderData = new byte[bootloaderDataLength];
            fwFile.Read(bootloaderData, 0, bootloaderData.Length);

            firmwareFile.BootloaderDataByte = bootloaderData;

            var firmwareHeader = new byte[firmwareHeaderLength];
            fwFile.Read(firmwareHeader, 0, firmwareHeader.Length);

            byte[] firmwareData = new byte[firmwareDataLength];
            fwFile.Read(firmwareData, 0, firmwareData.Length);
            firmwareFile.FirmwareDataByte = firmwareData;

            firmwareFile.FirmwareHeaderByte = firmwareHeader;
            // The hex strings come from the headers as stored, since decryption touches only the
            // data sections.
            firmwareFile.FirmwareHeaderData = ByteArrayToString(firmwareHeader);
            firmwareFile.BootloaderHeaderData = ByteArrayToString(bootloaderHeader);

            // When encrypted, the raw arrays are replaced, so BootloaderDataByte, FirmwareDataByte
            // and the chunk lists built below all hold plaintext.
            if (isEncrypted)
            {
                firmwareFile.BootloaderDataByte = DecryptFirmware(bootloaderData);
                firmwareFile.FirmwareDataByte = DecryptFirmware(firmwareData);
            }

            MemoryStream bootloaderStream = new MemoryStream(firmwareFile.BootloaderDataByte);
            // Splits the data into 256-byte pieces stored as hex strings: 600 bytes give pieces of
            // 256, 256 and 88 bytes, that is strings of 512, 512 and 176 characters.
            byte[] chunk = new byte[256];
            while (bootloaderStream.Position < bootloaderStream.Length)
            {
                if (bootloaderStream.Position + 256 > bootloaderStream.Length)
                {
                    chunk = new byte[bootloaderStream.Length - bootloaderStream.Position];
                }

                bootloaderStream.Read(chunk, 0, chunk.Length);
                firmwareFile.BootloaderData.Add(ByteArrayToString(chunk));
            }

            MemoryStream firmwareStream = new MemoryStream(firmwareFile.FirmwareDataByte);
            chunk = new byte[256];
            while (firmwareStream.Position < firmwareStream.Length)
            {
                if (firmwareStream.Position + 256 > firmwareStream.Length)
                {
                    chunk = new byte[firmwareStream.Length - firmwareStream.Position];
                }

                firmwareStream.Read(chunk, 0, chunk.Length);
                firmwareFile.FirmwareData.Add(ByteArrayToString(chunk));
            }

            // The whole file is read again by path into Data and rewound to 0, so a consumer reads
            // it from the start.
            var allData = File.ReadAllBytes(filename);
            firmwareFile.Data.Write(allData, 0, allData.Length);
            firmwareFile.Data.Position = 0;
            return firmwareFile;
        }
        catch (Exception ex)
        {
            throw new InvalidFirmwareFileException("Invalid Firmware File", ex, filename);
        }
        finally
        {
            // Closes the file stream on success and failure alike; the returned FirmwareFile holds
            // no reference to it.
            if (fwFile != null)
            {
                fwFile.Close();
            }
        }
    }

    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    private byte[] DecryptFirmware(byte[] firmware)
    {
        // The key is the first 16 characters of the password, each narrowed to a byte, padded with
        // zero bytes when the password is shorter.
        byte[] key = new byte[16];
        var passwordFw = "<firmware-key>";
        for (int i = 0; i < 16; i++)
        {
            if (i < passwordFw.Length)
            {
                key[i] = (byte)passwordFw[i];
            }
            else
            {
                key[i] = 0x00;
            }
        }

        MemoryStream stream = new MemoryStream();
        var aes = Rijndael.Create();
        aes.Key = key;
        // ECB mode does not use the IV, so this value has no effect on the output.
        aes.IV = new byte[16];
        aes.Mode = CipherMode.ECB;
        // Zeros padding strips nothing on decryption, so the output is as long as the input and
        // keeps any trailing zeros; input whose length is not a multiple of 16 makes the closing
        // flush throw, which the caller's catch then wraps.
        aes.Padding = System.Security.Cryptography.PaddingMode.Zeros;
        CryptoStream cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Write);
        cryptoStream.Write(firmware, 0, firmware.Length);
        // Closing flushes the final block into stream, so it must come before ToArray.
        cryptoStream.Close();
        return stream.ToArray();
    }

    /// <summary>
    /// Two uppercase hex digits per byte with the separators removed: {0x0A, 0xFF} gives "0AFF".
    /// </summary>
    private string ByteArrayToString(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
}
