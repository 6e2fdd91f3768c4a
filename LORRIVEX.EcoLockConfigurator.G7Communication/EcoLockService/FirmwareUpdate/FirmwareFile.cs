/*
 * Holds one parsed firmware container as GetFirmwareUpdateFile fills it: the whole file's bytes in
 * Data, the raw header and data arrays for bootloader and firmware, their hex-string forms, the
 * target hardware value and the version text. Dispose releases only Data and swallows any error
 * that throws.
 */
using System.Collections.Generic;
using System.IO;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;

public class FirmwareFile : IDisposable
{
    public FirmwareFile(MemoryStream data, string deviceFilePath)
    {
        Data = data;
        DeviceFilePath = deviceFilePath;
    }

    /// <summary>
    /// Leaves DeviceFilePath null.
    /// </summary>
    public FirmwareFile(MemoryStream data)
    {
        Data = data;
    }

    public uint TargetHardware { get; set; }

    public MemoryStream Data { get; }

    public string DeviceFilePath { get; }

    public List<string> FirmwareData { get; set; }

    public string FirmwareHeaderData { get; set; }

    public List<string> BootloaderData { get; set; }

    public string BootloaderHeaderData { get; set; }

    public byte[] BootloaderHeaderByte { get; set; }

    public byte[] FirmwareHeaderByte { get; set; }

    public byte[] FirmwareDataByte { get; set; }

    public byte[] BootloaderDataByte { get; set; }

    public string Version { get; internal set; }

    public void Dispose()
    {
        try
        {
            Data?.Dispose();
        }
        catch
        {
            //ignore
        }
    }
}
