/*
 * Drives a HID secure element update through an EcoLockCommunicator: it reads state, resets the
 * element, switches it to its bootloader and parses a firmware file into a container.
 * ReadHIDSEencFileData splits the file into two record streams. DoHidBootLoaderUpdate and
 * DoHIDFirmwareUpdateAsync then replay those streams through SendLinesAsync, which sends each
 * request record with TransmitAsync. The container's read cursor is state that these methods
 * share: CountLines walks it once to count records and rewinds it, so the send pass starts at the
 * first record.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Command;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationHID.Enums;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions;
using Microsoft.Extensions.Logging;
using static LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.HidSeFirmwareContainer;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;

/// <summary>
/// Updates the HID (OMNIKEY) secure element behind the lock with the HID_OKSE_* requests. A HID SE
/// firmware file is a row of records: a tag byte, a two-byte big-endian length and the data. SNMP
/// records (request and expected response) make up the bootloader part, APDU requests the firmware
/// part; each request goes to the element as a transmit APDU and must come back with state 0.
/// </summary>
public class HidUpdateHelper
{
    /// <summary>
    /// The APDU that switches the secure element into its bootloader.
    /// </summary>
    private const string EnterBootloaderApdu = "FFF0000000";
    /// <summary>
    /// Passed as the timeout argument of every HID request made by this class.
    /// </summary>
    private const int Timeout = 10000;

    private readonly ILogger _logger;

    public HidUpdateHelper(ILogger<HidUpdateHelper> logger)
    {
        _logger = logger;
    }

    public async Task<HID_OKSE_GET_STATEResult> GetHidStateAsync(EcoLockCommunicator communicator, Action<FirmwareUpdateProgress>? progressCallback, ExecutionTracker? tracker)
    {
        progressCallback?.Invoke(new FirmwareUpdateProgress("Read HID SE state"));
        var result = await communicator.SendHidRequestAsync<HID_OKSE_GET_STATEResult, HID_OKSE_GET_STATE>(
            new HID_OKSE_GET_STATE { HID_OKSE_Control = new HID_OKSE_Control { Command = SamCommand.HID_OKSE_GET_STATE } }, Timeout).ConfigureAwait(false);
        _logger.LogInformation($"{communicator}: HID SE state {result.HID_OKSE_ControlResult.SC_State}");
        return result;
    }

    public async Task<HID_OKSE_RESET_APDU_Result> ResetHidAsync(EcoLockCommunicator communicator, Action<FirmwareUpdateProgress>? progressCallback, ExecutionTracker? tracker)
    {
        progressCallback?.Invoke(new FirmwareUpdateProgress("Reset HID SE"));
        var result = await communicator.SendHidRequestAsync<HID_OKSE_RESET_APDU_Result, HID_OKSE_RESET_APDU>(
            new HID_OKSE_RESET_APDU { HID_OKSE_Control = new HID_OKSE_Control { Command = SamCommand.HID_OKSE_RESET_APDU } }, Timeout).ConfigureAwait(false);
        _logger.LogInformation($"{communicator}: HID SE reset state {result.HID_OKSE_ControlResult.State}, ATR {result.HID_OKSE_ControlResult.ATR}");
        return result;
    }

    /// <summary>
    /// Throws NotSupportedException for a file with an unknown tag, a cut record or an empty record,
    /// or without both parts.
    /// </summary>
    public async Task<HidSeFirmwareContainer> ReadHIDSEencFileData(string path)
    {
        // The whole file is loaded into memory and parsed from a byte offset that advances one
        // record at a time.
        byte[] file = await File.ReadAllBytesAsync(path).ConfigureAwait(false);
        List<byte> snmp = new(), apdu = new();
        int pos = 0;
        while (pos < file.Length)
        {
            // For example, header bytes tag, 0x01, 0x02 give a length of 258, so end = pos + 3 +
            // 258. When fewer than 3 bytes remain, the length bytes are not read, and end becomes
            // int.MaxValue so the check below rejects the record.
            int end = pos + 3 <= file.Length ? pos + 3 + (file[pos + 1] << 8 | file[pos + 2]) : int.MaxValue;
            // SNMP requests and SNMP responses go into the same list, so a response stays right
            // after the request it answers.
            List<byte>? part = (TAG_TYPE)file[pos] switch
            {
                TAG_TYPE.TAG_TYPE_APDU_REQ => apdu,
                TAG_TYPE.TAG_TYPE_SNMP_REQ or TAG_TYPE.TAG_TYPE_SNMP_RESP => snmp,
                _ => null
            };
            // Rejects an unknown tag, a record that runs past the end of the file, and a record
            // whose length field is zero.
            if (part == null || end > file.Length || end == pos + 3)
                throw new NotSupportedException($"{path} is not a HID SE firmware file");
            // The whole record, header included, is copied into its part.
            part.AddRange(file[pos..end]);
            pos = end;
        }

        // A file must contain at least one record of each kind.
        if (snmp.Count == 0 || apdu.Count == 0)
            throw new NotSupportedException($"{path} is not a HID SE firmware file");
        return new HidSeFirmwareContainer(snmp.ToArray(), apdu.ToArray());
    }

    public async Task SetHidToBootloaderAsync(EcoLockCommunicator communicator, Action<FirmwareUpdateProgress>? progressCallback, ExecutionTracker? tracker)
    {
        progressCallback?.Invoke(new FirmwareUpdateProgress("Set HID SE to bootloader"));
        await TransmitAsync(communicator, EnterBootloaderApdu).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the SNMP requests; each expected response must equal the answer to the request before
    /// it.
    /// </summary>
    public Task DoHidBootLoaderUpdate(HidSeFirmwareContainer container, EcoLockCommunicator communicator, Action<FirmwareUpdateProgress>? progressCallback, ExecutionTracker? tracker)
    {
        return SendLinesAsync(container, true, communicator, progressCallback, "Update HID SE bootloader");
    }

    public Task DoHIDFirmwareUpdateAsync(HidSeFirmwareContainer container, EcoLockCommunicator communicator, Action<FirmwareUpdateProgress>? progressCallback, ExecutionTracker? tracker)
    {
        return SendLinesAsync(container, false, communicator, progressCallback, "Update HID SE firmware");
    }

    private async Task SendLinesAsync(HidSeFirmwareContainer container, bool snmp, EcoLockCommunicator communicator, Action<FirmwareUpdateProgress>? progressCallback, string text)
    {
        _logger.LogInformation($"{communicator}: {text}");
        // The total is counted before sending so each step can report a percentage; this also
        // rewinds the container.
        int lines = CountLines(container, snmp);
        // Holds the answer to the most recent request. While it is still null, a response record
        // at the start of a stream fails the comparison and throws.
        string? response = null;
        for (int line = 1; ; line++)
        {
            TAG_TYPE tag;
            bool eof;
            byte[] data = snmp ? container.GetNextSnmpData(out tag, out eof) : container.GetNextApduData(out tag, out eof);
            if (eof)
                return;

            // Convert.ToHexString yields uppercase hex, so the comparison ignores case when
            // matching the element's answer.
            if (tag != TAG_TYPE.TAG_TYPE_SNMP_RESP)
                response = await TransmitAsync(communicator, Convert.ToHexString(data)).ConfigureAwait(false);
            else if (!string.Equals(response, Convert.ToHexString(data), StringComparison.OrdinalIgnoreCase))
                throw new FirmwareTransmissionException($"{text}: line {line} answered {response}, expected {Convert.ToHexString(data)}");

            progressCallback?.Invoke(new FirmwareUpdateProgress(text, line * 100 / lines));
        }
    }

    private static int CountLines(HidSeFirmwareContainer container, bool snmp)
    {
        // Rewinds before counting, so the count does not depend on where an earlier pass left the
        // cursor.
        container.ResetIndexes();
        bool eof = false;
        while (!eof)
        {
            if (snmp) container.GetNextSnmpData(out _, out eof);
            else container.GetNextApduData(out _, out eof);
        }

        // The container's own line counter, advanced by the walk above, gives the total.
        int lines = snmp ? container.LineNumberSnmp : container.LineNumberApdu;
        // Rewinds again so SendLinesAsync reads from the first record.
        container.ResetIndexes();
        return lines;
    }

    private static async Task<string> TransmitAsync(EcoLockCommunicator communicator, string apdu)
    {
        var result = await communicator.SendHidRequestAsync<HID_OKSE_Transmit_APDU_Result, HID_OKSE_TRANSMIT_APDU>(
            new HID_OKSE_TRANSMIT_APDU(apdu, false, false), Timeout).ConfigureAwait(false);
        // Any non-zero state aborts the update with an exception. Otherwise the element's response
        // hex string is returned for comparison with the next expected response.
        if (result.HID_OKSE_ControlResult.State != 0)
            throw new FirmwareTransmissionException($"HID SE did not accept APDU {apdu}: state {result.HID_OKSE_ControlResult.State}");
        return result.HID_OKSE_ControlResult.APDU_RSP;
    }
}
