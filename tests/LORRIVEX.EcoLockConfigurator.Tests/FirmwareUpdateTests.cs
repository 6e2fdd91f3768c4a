using System.Text;
using LORRIVEX.EcoLockConfigurator.G7Communication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// Firmware updates of the lock and its modules, through EcoLockService and its firmware
/// helpers to the lock stand-in, with firmware files made here in the formats the code parses.
/// </summary>
[Collection(LockCollection.Name)]
public class FirmwareUpdateTests : IDisposable
{
    private readonly LockChain _chain;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly List<FirmwareUpdateProgress> _progress = new();

    public FirmwareUpdateTests(LockChain chain)
    {
        _chain = chain;
        Directory.CreateDirectory(_folder);
    }

    public void Dispose() => Directory.Delete(_folder, true);

    private EcoLockService Service => _chain.Service;

    private void Progress(FirmwareUpdateProgress progress)
    {
        lock (_progress)
            _progress.Add(progress);
    }

    private string File(string name, byte[] content)
    {
        string path = Path.Combine(_folder, name);
        System.IO.File.WriteAllBytes(path, content);
        return path;
    }

    /// <summary>
    /// The stand-in's output comes on its own pipe and can trail its reply on the port.
    /// </summary>
    private static async Task AssertPrinted(LockDevice device, string line)
    {
        for (int i = 0; i < 300 && !Printed(device, line); i++)
            await Task.Delay(100);
        Assert.True(Printed(device, line), $"stand-in did not print \"{line}\"");
    }

    private static bool Printed(LockDevice device, string line)
    {
        lock (device.Output)
            return device.Output.Contains(line);
    }

    private static byte[] Bytes(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * seed + 1)).ToArray();

    /// <summary>
    /// A main firmware file (.enc): header text, section sizes, then the bootloader and firmware
    /// sections, each an image header (the lock's: kind, length, version) and the image.
    /// </summary>
    private static byte[] MainFirmware(string version, byte[] firmware, string bootloaderVersion, byte[] bootloader)
    {
        static byte[] Header(byte kind, string version, int length) =>
            [kind, .. BitConverter.GetBytes(length), .. Encoding.ASCII.GetBytes(version.PadRight(5))];
        byte[] text = Encoding.ASCII.GetBytes($"Lock firmware\r\nFirmware version: {version}\r\n");
        byte[] bootloaderHeader = Header(1, bootloaderVersion, bootloader.Length);
        byte[] firmwareHeader = Header(0, version, firmware.Length);
        var file = new List<byte>(BitConverter.GetBytes(text.Length));
        file.AddRange(text);
        foreach (int value in new[] { 24, 0, bootloaderHeader.Length, bootloader.Length, firmwareHeader.Length, firmware.Length, 0 })
            file.AddRange(BitConverter.GetBytes(value));
        return [.. file, .. bootloaderHeader, .. bootloader, .. firmwareHeader, .. firmware];
    }

    /// <summary>
    /// Records of a HID SE firmware file: tag, two-byte big-endian length, data.
    /// </summary>
    private static byte[] HidRecords(params (byte Tag, string Hex)[] records) =>
        records.Select(r => (r.Tag, Data: Convert.FromHexString(r.Hex))).SelectMany(r => new[] { r.Tag, (byte)(r.Data.Length >> 8), (byte)r.Data.Length }.Concat(r.Data)).ToArray();

    [Fact]
    public async Task Main_firmware_with_bootloader_is_flashed_in_bootloader_mode_then_skipped_once_installed()
    {
        using LockDevice device = await _chain.PlugInAsync("COM61");
        byte[] firmware = Bytes(1100, 7);
        // The second block holds 1B 1B 03 and 1B 03, which the NTG framing has to escape.
        new byte[] { 0x1B, 0x1B, 0x03, 0x00, 0x1B, 0x03 }.CopyTo(firmware, 600);
        string file = File("lock_2.9.0.enc", MainFirmware("2.9.0", firmware, "1.0.6", Bytes(700, 3)));
        var parameters = new FirmwareUpdateParameters { FwFile = file, FwVersion = "2.9.0", SkipIfAlreadyInstalled = true };

        bool bootloaderFlashed = await Service.UpdateFirmwareAsync(Progress, parameters, false);

        Assert.True(bootloaderFlashed);
        await AssertPrinted(device, "installed bootloader 1.0.6, 700 bytes; 2 blocks received");
        await AssertPrinted(device, "installed firmware 2.9.0, 1100 bytes; 5 blocks received");
        Assert.Equal(("2.9.0", "1.0.6", CommunicationProtocol.Normal),
            (Service.CurrentEcoLock!.FirmwareVersion, Service.CurrentEcoLock.DeviceBootLoaderVersion, Service.CurrentSelectedCommunicator!.Protocol));

        var result = new UpdateResult();
        Assert.False(await Service.UpdateFirmwareAsync(Progress, parameters, false, result: result));
        Assert.Equal((true, 0), (result.FwUpdateSkipped, result.FirmWareUpdateCounter));
    }

    [Fact]
    public async Task Reader_firmware_is_sent_in_chunks_and_the_lock_restarts()
    {
        using LockDevice device = await _chain.PlugInAsync("COM62");
        // Chunks of 100, 100 and 50 bytes, each behind its big-endian size.
        byte[] image = [0, 100, .. Bytes(100, 5), 0, 100, .. Bytes(100, 9), 0, 50, .. Bytes(50, 11)];
        string file = File("reader_1.4.0.dat", image);

        await Service.UpdateReaderFirmwareAsync(Progress, new FirmwareUpdateParameters { FwFile = file, FwVersion = "1.4.0" });

        // One report per 64-byte block, each block accepted by the lock.
        Assert.Equal(4, _progress.Count(p => p.StatusText == "Reader Update"));
        await AssertPrinted(device, "reboot COM62");
        Assert.Equal(CommunicationProtocol.Normal, Service.CurrentSelectedCommunicator!.Protocol);
    }

    [Fact]
    public async Task Silabs_module_gets_its_bootloader_then_its_firmware()
    {
        using LockDevice device = await _chain.PlugInAsync("COM63", "--ble", "3");
        string bootloader = File("silabs_bl.gbl", Bytes(300, 13));
        string firmware = File("silabs_app.gbl", Bytes(600, 17));
        Assert.True(Service.CurrentEcoLock!.BLEBootLoaderUpdatePossible);

        await Service.UpdateBLESilabsFirmwareAsync(true, Progress, new FirmwareUpdateParameters { FwFile = firmware, FwVersion = "2.9.0" },
            new FirmwareUpdateParameters { FwFile = bootloader });

        // One progress total spans both files.
        Assert.Contains(_progress, p => p.StatusText == " BLE Bootloader Update  Bytes copied: 300/900");
        Assert.Contains(_progress, p => p.StatusText == " BLE Firmware Update  Bytes copied: 900/900" && p.ProgressPercentage == 100);
        Assert.Equal("Done", _progress[^1].StatusText);

        // An image larger than the module's flash: the module refuses the block past its end.
        string tooLarge = File("silabs_large.gbl", Bytes(0x10000, 17));
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => Service.UpdateBLESilabsFirmwareAsync(false, Progress, new FirmwareUpdateParameters { FwFile = tooLarge, FwVersion = "2.9.0" }, null));
        Assert.Contains("did not accept", refused.Message);
    }

    [Fact]
    public async Task Silabs_firmware_goes_to_the_lock_whose_communicator_is_passed()
    {
        // The selected lock has no radio module; a second lock, on another port, has one.
        using LockDevice selected = await _chain.PlugInAsync("COM67");
        using LockDevice other = _chain.Start("COM68", "--ble", "3");
        var manager = _chain.Services.GetRequiredService<SerialPortManager>();
        SerialPortClient? client = null;
        for (int i = 0; i < 300 && (client = manager.AvailableClients.Find(c => c.ComPortName() == "COM68")) == null; i++)
            await Task.Delay(100);
        var communicator = new EcoLockCommunicator(client!, _chain.Services.GetRequiredService<ILogger<EcoLockCommunicator>>());

        await Service.UpdateBLESilabsFirmwareAsync(false, Progress, new FirmwareUpdateParameters { FwFile = File("silabs_app.gbl", Bytes(600, 17)), FwVersion = "2.9.0" }, null, communicator);

        Assert.Equal("Done", _progress[^1].StatusText);
    }

    [Theory]
    [InlineData("COM64", "57", "1")] // Quintic on a lock type that takes the QN90XX commands
    [InlineData("COM66", "56", "4")] // STM32WB on a lock that takes the BLEModule commands
    public async Task Ble_module_image_is_downloaded_through_QN_ISP(string port, string lockType, string bleType)
    {
        using LockDevice device = await _chain.PlugInAsync(port, "--type", lockType, "--ble", bleType);
        string file = File("ble.bin", Bytes(600, 19));

        await Service.UpdateBLEFirmwareAsync(Progress, new FirmwareUpdateParameters { FwFile = file, FwVersion = "2.9.0" });

        await AssertPrinted(device, "BLE module image received: 600 bytes");
        Assert.Equal(100, _progress[^1].ProgressPercentage);
    }

    [Fact]
    public async Task Hid_secure_element_gets_its_bootloader_and_firmware_records()
    {
        using LockDevice device = await _chain.PlugInAsync("COM65", "--hid");
        string file = File("okse.enc", HidRecords((0x12, "80E6020000"), (0x13, "9000"), (0x12, "80E8000004A1B2C3D4"), (0x13, "9000"),
            (0x10, "00A4040007A0000003060300"), (0x10, "80D0000004DEADBEEF"), (0x10, "80D0000101FF")));

        await Service.UpdateHIDSEChip(Progress, new FirmwareUpdateParameters { FwFile = file });

        Assert.Contains(_progress, p => p.StatusText == "Update HID SE bootloader" && p.ProgressPercentage == 100);
        Assert.Contains(_progress, p => p.StatusText == "Update HID SE firmware" && p.ProgressPercentage == 100);

        // A bootloader record whose expected answer is not the element's answer stops the update.
        string wrong = File("okse_wrong.enc", HidRecords((0x12, "80E6020000"), (0x13, "6A82"), (0x10, "00A4040007A0000003060300")));
        await Assert.ThrowsAsync<FirmwareTransmissionException>(() => Service.UpdateHIDSEChip(Progress, new FirmwareUpdateParameters { FwFile = wrong }));
    }

    [Fact]
    public async Task Invalid_firmware_files_are_refused_by_their_readers()
    {
        // Each announces more bytes than the file holds.
        string main = File("broken.enc", [0xFF, 0xFF, 0xFF, 0xFF, 0x00]);
        string hid = File("broken_okse.enc", [0x10, 0x00, 0x08, 0x01]);

        Assert.Throws<InvalidFirmwareFileException>(() => _chain.Services.GetRequiredService<FirmwareUpdateHelper>().GetFirmwareUpdateFile(main));
        await Assert.ThrowsAsync<NotSupportedException>(() => _chain.Services.GetRequiredService<HidUpdateHelper>().ReadHIDSEencFileData(hid));
    }
}
