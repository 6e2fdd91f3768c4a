/*
 * Scans a local firmware folder tree and sorts the firmware found there into per-category lists:
 * one list per lock type id from LockTypeFwFolder, plus reader, three BLE variants, BLE bootloader
 * and HID. RefreshLocalFirmwareList clears every list, collects entries through the recursive
 * GetLocalFiles and filters them by FirmwareFolderType and path fragments, then raises
 * LockFirmwareChanged. Other methods read JSON files from ApplicationData: a lock type mapper that
 * patches EcoLockTypeConverter, and help texts that replace the static
 * ConfigurationDescriptionByHelpId shared by all instances. GetVersion reads a version number from
 * the XML .info file next to a firmware file. Most failures are logged instead of thrown.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.Exceptions;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.Firmware;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.FirmwareAccess;
using LORRIVEX.EcoLockConfigurator.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Enumeration;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Resources;
using System.Threading.Tasks;
using System.Xml;

namespace LORRIVEX.EcoLockConfigurator.OneDriveConnector;

public class FileAccessService
{
    // --------------------------------------------------------------------------------
    // FIELDS
    // --------------------------------------------------------------------------------

    private readonly ILogger _logger;
    /// <summary>
    /// Settings snapshot taken once in the constructor; ApplicationData and FirmwareFolder are
    /// joined by plain string concatenation, so any path separator between them must come from the
    /// configured values.
    /// </summary>
    private readonly AppConfig _config;
    /// <summary>
    /// Firmware root used for scanning; ClearFirmwareFolder builds the same path again from _config
    /// instead of reading this field.
    /// </summary>
    private readonly string _firmwareFolder;

    // --------------------------------------------------------------------------------
    // PROPERTIES
    // --------------------------------------------------------------------------------

    public Dictionary<int, List<LocalFirmwareFile>> LockFirmwaresByType { get; set; } = new();

    /// <summary>
    /// Static, so every instance shares it; RefreshConfigurationDescriptionTexts swaps in a whole
    /// new dictionary, keyed by the integer help ids read from the JSON file.
    /// </summary>
    public static Dictionary<int, string> ConfigurationDescriptionByHelpId { get; set; } = new();

    /// <summary>
    /// The firmware lists are get-only and are cleared and refilled in place, so a caller holding a
    /// reference sees the new content after each refresh.
    /// </summary>
    public List<LocalFirmwareFile> ReaderFirmwares { get; } = new();

    public List<LocalFirmwareFile> HIDSEFirmwares { get; } = new();

    public List<LocalFirmwareFile> BleQuinticFirmwares { get; } = new();

    public List<LocalFirmwareFile> BleSilabsFirmwares { get; } = new();

    public List<LocalFirmwareFile> BleBootloader { get; } = new();

    public List<LocalFirmwareFile> BleSTM32WBFirmware { get; } = new();

    // --------------------------------------------------------------------------------
    // CTOR
    // --------------------------------------------------------------------------------

    public FileAccessService(ILogger<FileAccessService> logger, IOptions<AppConfig> config)
    {
        this._logger = logger;
        _config = config.Value;
        _firmwareFolder = _config.ApplicationData + _config.FirmwareFolder;
    }

    // --------------------------------------------------------------------------------
    // EVENTS
    // --------------------------------------------------------------------------------

    public event EventHandler LockFirmwareChanged;

    // --------------------------------------------------------------------------------
    // METHODS
    // --------------------------------------------------------------------------------

    public async Task RefreshLocalFirmwareList()
    {
        // Every list is emptied first because the steps below only append, and
        // LockFirmwaresByType.Add would fail for a key that is already present; the method has no
        // await, so all of this runs synchronously before the returned Task completes.
        LockFirmwaresByType.Clear();
        ReaderFirmwares.Clear();
        BleQuinticFirmwares.Clear();
        BleSilabsFirmwares.Clear();
        BleBootloader.Clear();
        BleSTM32WBFirmware.Clear();
        HIDSEFirmwares.Clear();


        // A null folder setting becomes "", for which Directory.Exists is false, so every list
        // stays empty and the event still fires; Distinct drops the repeated references
        // GetLocalFiles adds for folders that hold several files.
        var files = GetLocalFiles(_firmwareFolder ?? "").Distinct().ToList();

        // Each lock type id gets an entry, even one with an empty list; a lock file belongs to an
        // id when its full path contains that id's folder name, e.g. id 49 collects lock files
        // under "LORRIVEX ECO.Side_Lock_7000_FISO".
        foreach (KeyValuePair<int, string> lockTypeFwFolderKeyValuePair in LockTypeFwFolder.LookupTable)
        {
            try
            {
                LockFirmwaresByType.Add(lockTypeFwFolderKeyValuePair.Key,
                    files.Where(x => x.FirmwareFolderType == FirmwareType.Lock &&
                                     x.FirmwareFile.FullName.Contains(lockTypeFwFolderKeyValuePair.Value)).ToList());
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Can't access lock firmware directory");
            }
        }



        try
        {
            ReaderFirmwares.AddRange(files.Where(x => x.FirmwareFolderType == FirmwareType.Reader)
                .ToList());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't access reader firmware directory");
        }

        try
        {
            // Backslashes become slashes so the fragment also matches Windows paths; each BLE and
            // HID list is picked by the path fragment of its vendor folder plus Application or
            // Bootloader.
            BleQuinticFirmwares.AddRange(files.Where(x => x.FirmwareFolderType == FirmwareType.BLE &&
                                                          x.FirmwareFile.FullName.Replace("\\", "/")
                                                              .Contains("Quintec/Application"))
                .ToList());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't access BLE Quintic firmware directory");
        }

        try
        {
            BleSilabsFirmwares.AddRange(files.Where(x => x.FirmwareFolderType == FirmwareType.BLE &&
                                                         x.FirmwareFile.FullName.Replace("\\", "/")
                                                             .Contains("Silabs/Application"))
                .ToList());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't access BLE Silabs firmware directory");
        }

        try
        {
            BleBootloader.AddRange(files.Where(x => x.FirmwareFolderType == FirmwareType.BLE &&
                                                    x.FirmwareFile.FullName.Replace("\\", "/")
                                                        .Contains("Silabs/Bootloader"))
                .ToList());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't access BLE Silabs firmware directory");
        }

        try
        {
            BleSTM32WBFirmware.AddRange(files.Where(x => x.FirmwareFolderType == FirmwareType.BLE &&
                                                         x.FirmwareFile.FullName.Replace("\\", "/")
                                                             .Contains("STM32WB/Application"))
                .ToList());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't access BLE STM32WB firmware directory");
        }

        try
        {
            HIDSEFirmwares.AddRange(files.Where(x => x.FirmwareFolderType == FirmwareType.HID &&
                                                     x.FirmwareFile.FullName.Replace("\\", "/")
                                                         .Contains("OMNIKEY_SE/Application"))
                .ToList());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't access HID firmware directory");
        }

        // Raised once after all lists are rebuilt, even when some of the steps above failed and
        // logged an error.
        LockFirmwareChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Delete the firmware folder with all containing firmware files and create a new empty firmware folder.
    /// </summary>
    public void ClearFirmwareFolder()
    {
        // The folder is deleted recursively and then recreated, so an empty folder exists
        // afterwards even if none existed before; the firmware lists keep their old entries until
        // RefreshLocalFirmwareList runs again.
        if (Directory.Exists(_config.ApplicationData + _config.FirmwareFolder))
        {
            Directory.Delete(_config.ApplicationData + _config.FirmwareFolder, true);
        }

        Directory.CreateDirectory(_config.ApplicationData + _config.FirmwareFolder);
    }

    public void ReadLockTypeMapper()
    {
        try
        {
            // GetFiles returns an empty array when nothing matches; FirstOrDefault then yields
            // null, ReadAllText throws, and the catch below logs the failure.
            var files = Directory.GetFiles(_config.ApplicationData, "LockType_Mapper.json");
            if (files != null)
            {
                EcoLockTypeConverter.PatchEcoLockTypeConverterData(File.ReadAllText(files.FirstOrDefault()));
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Can't Patch EcoLockTypeConverterData firmware directory");
        }

    }


    public void RefreshConfigurationDescriptionTexts(CultureInfo cultureInfo)
    {
        try
        {
            _logger.LogDebug("Update ConfigParameter description texts");
            // A culture named exactly "de-DE" prefers a file whose name contains de-DE or de_DE,
            // and any other culture prefers en-US or en_US; e.g. culture "fr-FR" with files
            // help_de_DE.json and help_en_US.json picks the en_US file, and "de-AT" also takes the
            // English branch.
            var files = Directory.GetFiles(_config.ApplicationData, "lock_configuration_help*.json");
            string? selectedFilePath = null;
            if (files.Length == 0)
            {
                _logger.LogError("No ConfigParameter description file available");
            }
            else if (cultureInfo.Name == "de-DE")
            {
                selectedFilePath = files.FirstOrDefault(f => f.Contains("de-DE") || f.Contains("de_DE"));
            }
            else
            {
                selectedFilePath = files.FirstOrDefault(f => f.Contains("en-US") || f.Contains("en_US"));
            }
            // Falls back to the first matching file; with no files the path stays null, so the
            // read below throws and the parse error is logged after the "no file" error.
            selectedFilePath ??= files.FirstOrDefault();

            try
            {
                // The object under "configuration_help_text" must have integer keys; the
                // dictionary is assigned only after parsing succeeds, so on any failure (including
                // a missing token, whose null value throws despite the null-forgiving operator)
                // the previous texts stay in place.
                ConfigurationDescriptionByHelpId =
                    JObject.Parse(File.ReadAllText(selectedFilePath)).SelectToken("configuration_help_text")!
                    .ToObject<Dictionary<int, string>>();
            }
            catch
            {
                _logger.LogError("It was not possible to parse the ConfigParameter description file");
            }
        }
        catch
        {
            // Reached when ApplicationData itself cannot be listed, e.g. the folder does not
            // exist.
            _logger.LogError($"Folder \"{_config.ApplicationData}\" was not accessible");
        }
    }



    /// <summary>
    /// The folder directly containing the file counts as a version folder when its name, with the
    /// dots removed, parses as an int: ".../Application/1.2.3/fw.bin" gives "1.2.3" → "123" → true,
    /// while ".../Application/beta/fw.bin" gives false and an empty version.
    /// </summary>
    private bool CheckIfCorrectFolderPath(string path, out string version)
    {
        path = path.Replace("\\", "/");
        string[] folders = path.Split('/');

        string possibleVersion = folders[folders.Count() - 2];

        if (int.TryParse(possibleVersion.Replace(".", ""), out _))
        {
            version = possibleVersion;
            return true;
        }

        version = string.Empty;
        return false;
    }

    /// <summary>
    /// Recurses through subdirectories but reads files only from leaf folders, those with files and
    /// no subfolders; files lying directly in the given path, or in a folder that also has
    /// subfolders, are never picked up.
    /// </summary>
    private List<LocalFirmwareFile> GetLocalFiles(string path)
    {
        List<LocalFirmwareFile> localFirmwareFiles = new List<LocalFirmwareFile>();

        if (Directory.Exists(path))
        {
            foreach (string directoryPath in Directory.GetDirectories(path))
            {
                string[] files = Directory.GetFiles(directoryPath);
                string[] subDirectories = Directory.GetDirectories(directoryPath) ?? Enumerable.Empty<string>().ToArray();

                if (files.Count() > 0 && subDirectories.Count() < 1)
                {
                    // One instance serves the whole folder: each file that passes the version
                    // check sets the same properties again and adds the same reference again, so a
                    // folder with a firmware file and an .info file adds it twice.
                    LocalFirmwareFile localFirmwareFile = new LocalFirmwareFile();

                    foreach (var file in files)
                    {
                        if (CheckIfCorrectFolderPath(file, out var version))
                        {
                            // The type comes from the folder below "lock_firmware" in the file's
                            // path.
                            localFirmwareFile.FirmwareFolderType = localFirmwareFile.FirmwareTypeConverter(file);
                            localFirmwareFile.Version = version;
                            // The firmware file is the first file without the .info extension; the
                            // info file is the first with it, or null. A folder without a firmware
                            // file (only an .info file) yields no entry.
                            localFirmwareFile.FirmwareFile = files.Select(x => new FileInfo(x)).FirstOrDefault(x => x.Extension != ".info");
                            localFirmwareFile.InfoFile =
                                files.Select(x => new FileInfo(x)).FirstOrDefault(x => x.Extension == ".info");
                            if (localFirmwareFile.FirmwareFile != null)
                            {
                                localFirmwareFiles.Add(localFirmwareFile);
                            }
                        }
                    }
                }

                // Folders that have subfolders are only descended into, and their results are
                // appended after any entries of earlier sibling folders.
                if (subDirectories.Count() > 0)
                {
                    localFirmwareFiles.AddRange(GetLocalFiles(directoryPath));
                }
            }
        }
        return localFirmwareFiles;
    }

    /// <summary>
    /// Unlike GetLocalFiles, this method throws DirectoryNotFoundException for a missing path and
    /// reads only the direct subfolders of the path, adding one entry for each subfolder that holds
    /// a firmware file.
    /// </summary>
    private List<LocalFirmwareFile> LoadFirmwares(string path)
    {
        var localFirmwareList = new List<LocalFirmwareFile>();

        if (!Directory.Exists(path))
        {
            throw new DirectoryNotFoundException();
        }

        foreach (string directory in Directory.GetDirectories(path))
        {
            var localFirmware = LoadFirmware(directory);
            if (localFirmware != null)
            {
                localFirmwareList.Add(localFirmware);
            }
        }

        return localFirmwareList;
    }

    private LocalFirmwareFile? LoadFirmware(string path)
    {
        var files = Directory.GetFiles(path);
        var firmware = new LocalFirmwareFile();

        // The version is the last "/"-separated segment of the folder path, e.g. ".../Reader/2.1"
        // gives "2.1".
        var pathSplit = path.Split("/");
        firmware.Version = pathSplit[pathSplit.Length - 1];

        firmware.FirmwareFile = files.Select(x => new FileInfo(x)).FirstOrDefault(x => x.Extension != ".info");
        firmware.InfoFile = files.Select(x => new FileInfo(x)).FirstOrDefault(x => x.Extension == ".info");

        return firmware.FirmwareFile == null ? null : firmware;
    }

    public List<string> GetLanguageConfigurationFilePaths()
    {
        // Full paths of the help text files in ApplicationData, in the order GetFiles returns
        // them, or an empty list when there are none.
        return Directory.GetFiles(_config.ApplicationData, "lock_configuration_help*.json").ToList();
    }

    public List<string> GetConfigurationFilePaths()
    {
        return Directory.GetFiles(_config.ApplicationData, "LockType_Mapper.json").ToList();
    }

    /// <summary>
    /// Returns "" for a blank path, a folder without .info, or an unreadable .info file; returns
    /// null when the XML loads but has no VersionNumber element, whose first occurrence anywhere in
    /// the document is used.
    /// </summary>
    public string GetVersion(string firmwareFilePath)
    {
        if (string.IsNullOrWhiteSpace(firmwareFilePath))
        {
            return "";
        }

        var directoryInfo = Directory.GetParent(firmwareFilePath);
        // Only the first .info file in the firmware file's own folder is consulted.
        var infoFilePath = directoryInfo.GetFiles("*.info").FirstOrDefault()?.FullName;

        if (string.IsNullOrWhiteSpace(infoFilePath))
        {
            return "";
        }

        try
        {
            var doc = new XmlDocument();
            doc.Load(infoFilePath);
            var node = doc.SelectSingleNode("//VersionNumber");
            return node?.InnerText;
        }
        catch
        {
            return "";
        }
    }
}
