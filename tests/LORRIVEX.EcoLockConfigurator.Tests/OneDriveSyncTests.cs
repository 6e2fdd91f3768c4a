/*
 * Runs the firmware and configuration download against a DriveItemServer that serves a temporary
 * archive folder, then checks the files that land in application data and the lists
 * FileAccessService builds from them. The constructor gives both services one AppConfig, so the
 * archive URL, the application data folder and the firmware folder are shared. Sync replays the
 * update sequence. The tests call it once, twice with archive changes in between, or with no
 * server running. Each test gets a fresh temporary directory, and Dispose stops the server and
 * deletes it.
 */
using System.Globalization;
using GraphServer;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.Firmware;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.FirmwareAccess;
using LORRIVEX.EcoLockConfigurator.OneDriveFiles;
using LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess;
using LORRIVEX.EcoLockConfigurator.Settings;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;

namespace LORRIVEX.EcoLockConfigurator.Tests;

/// <summary>
/// The firmware library synced from the OneDrive archive (the GraphServer
/// stand-in serving a folder made by the test) and the local firmware lists.
/// </summary>
public class OneDriveSyncTests : IDisposable
{
    /// <summary>
    /// Archive paths are relative to the archive root; as the Local paths in the asserts show, the
    /// local library mirrors them without the leading HW/.
    /// </summary>
    private const string Lock = "HW/LORRIVEX ECO.Lock_71x0_FISO/"; // lock type 51
    private const string Quintic = "HW/BLE_module/Quintec/Application/";
    private const string Hid = "HW/HID_Module/OMNIKEY_SE/Application/";

    /// <summary>
    /// The trailing slash lets every path below be built by plain concatenation.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("onedrive").FullName + "/";
    private readonly DriveItemServer _archive;
    private readonly FileAccessService _files;
    private readonly OneDriveUpdateService _oneDrive;

    public OneDriveSyncTests()
    {
        // The server's root is the archive subfolder; tests start it only after Put has filled it.
        _archive = new DriveItemServer(_dir + "archive");
        var config = Options.Create(new AppConfig
        {
            ApplicationData = _dir + "appdata/", FirmwareFolder = "lock_firmware/",
            Access = new AppConfig.AccessSettings { GraphBaseUrl = _archive.BaseUrl },
        });
        Directory.CreateDirectory(_dir + "appdata");
        _files = new FileAccessService(NullLogger<FileAccessService>.Instance, config);
        _oneDrive = new OneDriveUpdateService(new MicrosoftGraphClient(), config, NullLogger<OneDriveUpdateService>.Instance);
    }

    public void Dispose()
    {
        _archive.Stop();
        Directory.Delete(_dir, true);
    }

    private void Put(string path, string content)
    {
        // Put creates missing parent folders, so a nested version path takes one call, and it
        // overwrites existing files, which the second sync round uses to change content.
        Directory.CreateDirectory(Path.GetDirectoryName(_dir + "archive/" + path)!);
        File.WriteAllText(_dir + "archive/" + path, content);
    }

    private string Local(string path) => _dir + "appdata/lock_firmware/" + path;

    /// <summary>
    /// Sorting before joining makes the string independent of list order; an empty list gives "".
    /// </summary>
    private static string Versions(List<LocalFirmwareFile> list) => string.Join(" ", list.Select(f => f.Version).Order());

    /// <summary>
    /// The steps of the program's UpdateManager.UpdateOneDriveFiles, in its order.
    /// </summary>
    private async Task<bool> Sync()
    {
        // The local list, texts and type mapper are loaded before the archive is contacted, so
        // they exist even when the archive cannot be reached.
        await _files.RefreshLocalFirmwareList();
        _files.RefreshConfigurationDescriptionTexts(CultureInfo.CurrentCulture);
        _files.ReadLockTypeMapper();
        _oneDrive.ConnectWithOneDrive();
        // On failure the local list is refreshed once more and nothing local is deleted, which the
        // archive-less test relies on.
        if (!await _oneDrive.GetFileInfos())
        {
            await _files.RefreshLocalFirmwareList();
            return false;
        }
        foreach (var (local, archive) in new[] { (_files.GetLanguageConfigurationFilePaths(), _oneDrive.GetConfigurationFilePaths("lock_configuration_language")),
                                                (_files.GetConfigurationFilePaths(), _oneDrive.GetConfigurationFilePaths("Configuration")) })
        {
            // Local language and configuration files are deleted before the archive's copies are
            // downloaded, flat under appdata by file name, so files dropped from the archive do
            // not linger.
            local.ForEach(File.Delete);
            foreach (var file in archive) await _oneDrive.DownloadFile(file, _dir + "appdata/" + file.Name);
        }
        // The mapper and texts are read again so the downloaded files take effect, e.g. the name
        // for 9051 from the archive's LockType_Mapper.json.
        _files.ReadLockTypeMapper();
        _files.RefreshConfigurationDescriptionTexts(CultureInfo.CurrentCulture);
        // Every lock type in the lookup table is updated, not only 51.
        foreach (int lockType in LockTypeFwFolder.LookupTable.Keys) await _oneDrive.UpdateFirmwareFilesForLockType(lockType);
        foreach (var ble in new[] { "Quintec/Application", "Silabs/Application", "Silabs/Bootloader", "STM32WB/Application" }) await _oneDrive.UpdateBLEFirmware(ble);
        await _oneDrive.UpdateHIDFirmware("OMNIKEY_SE/Application");
        await _oneDrive.UpdateReaderFirmwareFiles();
        await _files.RefreshLocalFirmwareList();
        return true;
    }

    [Fact]
    public async Task Sync_fills_the_library_then_follows_the_archive_changes()
    {
        // The archive holds help texts, a mapper naming type 9051, two lock versions of which only
        // 1.2.0 has an info file, and one version each for the reader, Quintic BLE and HID
        // modules.
        Put("SW/lock_configuration_language/lock_configuration_help_en-US.json", """{"configuration_help_text":{"7":"Number of the locker"}}""");
        Put("SW/Configuration/LockType_Mapper.json", """{"LockTypeBLEFirmwareMapper":{},"LockTypeToNameMapper":{"9051":"Archive test lock"}}""");
        Put(Lock + "1.2.0/lock.bin", "lock 1.2.0");
        Put(Lock + "1.2.0/lock.info", "<Firmware><VersionNumber>1.2.0</VersionNumber></Firmware>");
        Put(Lock + "1.3.0/lock.bin", "lock 1.3.0");
        Put("HW/Reader_module/3.1/reader.bin", "reader 3.1");
        Put(Quintic + "1.0.1/ble.bin", "ble 1.0.1");
        Put(Hid + "2.0.0/se.bin", "se 2.0.0");
        // The server starts only after the archive is complete, so the first sync sees every file.
        _archive.Start();

        Assert.True(await Sync());

        Assert.Equal("lock 1.2.0", File.ReadAllText(Local("LORRIVEX ECO.Lock_71x0_FISO/1.2.0/lock.bin")));
        Assert.Equal("ble 1.0.1", File.ReadAllText(Local("BLE_module/Quintec/Application/1.0.1/ble.bin")));
        Assert.Equal("Number of the locker", FileAccessService.ConfigurationDescriptionByHelpId[7]);
        Assert.Equal("Archive test lock", EcoLockTypeConverter.GetDescriptionFromInt(9051));
        // Both lock versions are listed, including 1.3.0, which has no info file.
        Assert.Equal("1.2.0 1.3.0", Versions(_files.LockFirmwaresByType[51]));
        Assert.Equal("1.2.0", _files.GetVersion(_files.LockFirmwaresByType[51].Single(f => f.Version == "1.2.0").FirmwareFile.FullName));
        Assert.Equal(("3.1", "1.0.1", "2.0.0"), (Versions(_files.ReaderFirmwares), Versions(_files.BleQuinticFirmwares), Versions(_files.HIDSEFirmwares)));
        // Calling the lock-type update directly returns its firmware entries; the 1.2.0 bin is
        // paired with the info file in the same folder and typed as Lock.
        var fetched = (await _oneDrive.UpdateFirmwareFilesForLockType(51)).Single(f => f.Version == "1.2.0" && f.FirmwareFile.Name == "lock.bin");
        Assert.Equal((FirmwareType.Lock, "lock.info"), (fetched.FirmwareFolderType, fetched.InfoFile?.Name));

        // The archive changes: one file grows, versions come and go in every module.
        Put(Lock + "1.2.0/lock.bin", "lock 1.2.0 fixed");
        // The archive's lock.bin grows while lock.info keeps its size, so the second round can
        // tell a changed file, fetched again, from an unchanged one that is kept even though the
        // local copy differs.
        File.WriteAllText(Local("LORRIVEX ECO.Lock_71x0_FISO/1.2.0/lock.info"), "<Firmware><VersionNumber>9.9.9</VersionNumber></Firmware>");  // local copy altered, same size
        Put(Lock + "1.4.0/lock.bin", "lock 1.4.0");
        Put("HW/Reader_module/3.2/reader.bin", "reader 3.2");
        Put(Quintic + "1.0.2/ble.bin", "ble 1.0.2");
        Put(Hid + "2.1.0/se.bin", "se 2.1.0");
        // One version per module is deleted from the archive; the second sync must drop it from
        // the local lists as well.
        foreach (var removed in new[] { Lock + "1.3.0", "HW/Reader_module/3.1", Quintic + "1.0.1", Hid + "2.0.0" }) Directory.Delete(_dir + "archive/" + removed, true);

        Assert.True(await Sync());

        Assert.Equal("lock 1.2.0 fixed", File.ReadAllText(Local("LORRIVEX ECO.Lock_71x0_FISO/1.2.0/lock.bin")));
        Assert.Contains("9.9.9", File.ReadAllText(Local("LORRIVEX ECO.Lock_71x0_FISO/1.2.0/lock.info"))); // unchanged in the archive: not fetched again
        // 1.3.0 has disappeared and 1.4.0 has arrived; 1.2.0 stays.
        Assert.Equal("1.2.0 1.4.0", Versions(_files.LockFirmwaresByType[51]));
        Assert.Equal(("3.2", "1.0.2", "2.1.0"), (Versions(_files.ReaderFirmwares), Versions(_files.BleQuinticFirmwares), Versions(_files.HIDSEFirmwares)));
        // After 3.1's folder was removed, the archive listing under Reader_module holds a single
        // entry.
        Assert.Single(_oneDrive.GetConfigurationFilePaths("Reader_module"));
    }

    [Fact]
    public async Task Sync_without_the_archive_reports_failure_and_keeps_the_library()
    {
        // A reader version is seeded locally, with no archive involved at all.
        Directory.CreateDirectory(Local("Reader_module/3.1"));
        File.WriteAllText(Local("Reader_module/3.1/reader.bin"), "reader 3.1");

        Assert.False(await Sync()); // the stand-in is not started: nothing listens on its port

        // The failure path leaves the existing firmware file in place and still lists it.
        Assert.Equal("reader 3.1", File.ReadAllText(Local("Reader_module/3.1/reader.bin")));
        Assert.Equal("3.1", Versions(_files.ReaderFirmwares));
    }

    [Fact]
    public async Task Local_firmware_list_sorts_files_by_lock_type_and_module()
    {
        // The local files cover two lock types and every module; the 71x0 1.1.0 folder holds only
        // an info file, and the reader notes folder holds only a text file.
        foreach (var file in new[] { "LORRIVEX ECO.Lock_71x0_FISO/1.0.0/lock.bin", "LORRIVEX ECO.Lock_71x0_FISO/1.0.0/lock.info", "LORRIVEX ECO.Lock_71x1_FISO/2.0.0/lock.bin",
                     "LORRIVEX ECO.Lock_71x0_FISO/1.1.0/lock.info", // download not finished
                     "Reader_module/2.0/reader.bin", "Reader_module/notes/readme.txt", "BLE_module/Silabs/Application/3.0.0/app.gbl",
                     "BLE_module/Silabs/Bootloader/1.0/boot.gbl", "BLE_module/STM32WB/Application/1.1.0/wb.bin", "HID_Module/OMNIKEY_SE/Application/1.0/se.bin" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Local(file))!);
            File.WriteAllText(Local(file), file);
        }
        // Counts LockFirmwareChanged events raised during the single refresh below.
        int changed = 0;
        _files.LockFirmwareChanged += (_, _) => changed++;

        await _files.RefreshLocalFirmwareList();

        // 71x0 maps to type 51 and 71x1 to 56; 1.1.0 has only an info file and is not listed, so
        // Single holds.
        var lock51 = _files.LockFirmwaresByType[51].Single();
        Assert.Equal(("1.0.0", "lock.bin", "lock.info"), (lock51.Version, lock51.FirmwareFile.Name, lock51.InfoFile.Name));
        Assert.Equal("2.0.0", Versions(_files.LockFirmwaresByType[56]));
        // Type 106 has no folder here but still has a key with an empty list, so lookups by known
        // type do not fail.
        Assert.Empty(_files.LockFirmwaresByType[106]);
        Assert.Equal("2.0", Versions(_files.ReaderFirmwares));
        Assert.Equal(("3.0.0", "1.0", "1.1.0", "1.0"),
            (Versions(_files.BleSilabsFirmwares), Versions(_files.BleBootloader), Versions(_files.BleSTM32WBFirmware), Versions(_files.HIDSEFirmwares)));
        // No Quintec folder exists, so its list is empty rather than missing.
        Assert.Empty(_files.BleQuinticFirmwares);
        // One refresh raises the event once, not once per file or per lock type.
        Assert.Equal(1, changed);
    }
}
