/*
 * Keeps local firmware folders in step with the OneDrive archive listed by MicrosoftGraphClient. A
 * caller connects, loads the file list with GetFileInfos, then asks for one firmware group by
 * reader, BLE, HID or lock-type folder. For a group, records whose path contains the folder name
 * and that carry a version are picked, local version folders with no matching version are deleted,
 * and each record is downloaded only when its local copy looks older or differs in size. Each call
 * returns one LocalFirmwareFile per record with its local file, version and the .info file beside
 * it.
 */
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.Exceptions;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.Firmware;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.FirmwareAccess;
using LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess;
using LORRIVEX.EcoLockConfigurator.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace LORRIVEX.EcoLockConfigurator.OneDriveFiles
{
    public class OneDriveUpdateService
    {
        public const string READER_FW_FOLDER = "Reader_module";
        public const string BLE_QUINTEC_FW_FOLDER = "Quintec/Application";
        public const string BLE_SILABS_APP_FOLDER = "Silabs/Application";
        public const string BLE_STM32WB_APP_FOLDER = "STM32WB/Application";
        public const string HID_FOLDER = "OMNIKEY_SE/Application";
        public const string BLE_SILABS_BOOTLOADER_FOLDER = "Silabs/Bootloader";
        public const string CONFIGURATION_DESCRIPTION_FILE_NAME = "lock_configuration_help*.json";
        public const string CONFIGURATION_LOCKTYPEMAPPER_FILE_NAME = "LockType_Mapper.json";

        private readonly ILogger _logger;
        private readonly MicrosoftGraphClient _microsoftGraphClient;
        private readonly AppConfig _config;
        private readonly string _firmwareFolder;
        public OneDriveUpdateService(MicrosoftGraphClient microsoftGraphClient, IOptions<AppConfig> config, ILogger<OneDriveUpdateService> logger)
        {
            _microsoftGraphClient = microsoftGraphClient;
            _logger = logger;
            _config = config.Value;
            // Plain concatenation with no separator added, so FirmwareFolder and the archive paths
            // appended later must carry their own slashes.
            _firmwareFolder = _config.ApplicationData + _config.FirmwareFolder;
        }

        /// <summary>
        /// Returns false and logs the error if building the client throws; after one success, later
        /// calls reuse the same client.
        /// </summary>
        public bool ConnectWithOneDrive()
        {
            var isConnected = true;
            try
            {
                _microsoftGraphClient.CreateMicrosoftGraphClient(_config);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "OneDrive connection failed.");
                isConnected = false;
            }

            return isConnected;
        }
        public async Task<bool> GetFileInfos()
        {
            _logger.LogDebug("Start getting files from OneDrive via MicrosoftGraph");
            return await _microsoftGraphClient.GetFileInfos();
        }

        /// <summary>
        /// Returns records whose parent path contains configFileName, as matched by SearchForFiles.
        /// </summary>
        public List<MicrosoftGraphFileInfo> GetConfigurationFilePaths(string configFileName)
        {
            return _microsoftGraphClient.SearchForFiles(".json", configFileName, 0);
        }

        /// <summary>
        /// Makes sure the local reader folder exists before syncing it.
        /// </summary>
        public async Task<List<LocalFirmwareFile>> UpdateReaderFirmwareFiles()
        {
            if (!Directory.Exists(_config.ApplicationData + _config.FirmwareFolder + READER_FW_FOLDER))
            {
                Directory.CreateDirectory(_config.ApplicationData + _config.FirmwareFolder + READER_FW_FOLDER);
            }
            return await DownloadFirmwareFiles(READER_FW_FOLDER);
        }

        /// <summary>
        /// bleTypeName picks a folder under BLE_module, e.g. Silabs syncs every archive file whose
        /// path contains BLE_module/Silabs.
        /// </summary>
        public async Task<List<LocalFirmwareFile>> UpdateBLEFirmware(string bleTypeName)
        {
            if (!Directory.Exists(_config.ApplicationData + _config.FirmwareFolder + "BLE_module/" + bleTypeName))
            {
                Directory.CreateDirectory(_config.ApplicationData + _config.FirmwareFolder + "BLE_module/" + bleTypeName);
            }
            return await DownloadFirmwareFiles("BLE_module/" + bleTypeName);
        }

        public async Task<List<LocalFirmwareFile>> UpdateHIDFirmware(string hidTypeName)
        {
            if (!Directory.Exists(_config.ApplicationData + _config.FirmwareFolder + "HID_Module/" + hidTypeName))
            {
                Directory.CreateDirectory(_config.ApplicationData + _config.FirmwareFolder + "HID_Module/" + hidTypeName);
            }
            return await DownloadFirmwareFiles("HID_Module/" + hidTypeName);
        }

        /// <summary>
        /// Syncs one folder group; GetFileInfos must have filled the record list first.
        /// </summary>
        private async Task<List<LocalFirmwareFile>> DownloadFirmwareFiles(string folderName)
        {
            // Files met before any numeric folder in the walk have no version and are left out.
            List<MicrosoftGraphFileInfo> mgHwFileInfos = _microsoftGraphClient.SearchForFiles("*", folderName, 1).Where(x => x.Version != null).ToList();

            List<MicrosoftGraphFileInfo> onlyMGFiles = [];
            foreach (MicrosoftGraphFileInfo fileInfo in mgHwFileInfos)
            {
                onlyMGFiles.Add(fileInfo);
            }
            // Stale local version folders go before downloading, so a folder whose version is
            // still listed survives and is refreshed below.
            DeleteRemovedFirmwareFiles(onlyMGFiles, folderName);

            List<LocalFirmwareFile> localFwFiles = new List<LocalFirmwareFile>();
            foreach (MicrosoftGraphFileInfo fw in onlyMGFiles)
            {
                // fw.Path is already relative to the HW folder, so the local tree mirrors the
                // archive, e.g. Reader_module/1.2.
                var fwDirectory = _firmwareFolder + fw.Path;
                if (!Directory.Exists(fwDirectory))
                {
                    Directory.CreateDirectory(fwDirectory);
                }
                // Downloads run one at a time, in list order.
                localFwFiles.Add(await UpdateLocalFirmwareFolder(fw, fwDirectory));
            }
            return localFwFiles;
        }

        public async Task DownloadFile(MicrosoftGraphFileInfo mgFile, string destinationPath)
        {
            await _microsoftGraphClient.DownloadFileAsync(mgFile, destinationPath);
        }

        /// <summary>
        /// An unknown lock type number throws LockTypeDoesNotExistException before anything is
        /// deleted or downloaded.
        /// </summary>
        public async Task<List<LocalFirmwareFile>> UpdateFirmwareFilesForLockType(int lockType)
        {
            if (!LockTypeFwFolder.LookupTable.TryGetValue(lockType, out string? fwFolder)) throw new LockTypeDoesNotExistException();

            return await DownloadFirmwareFiles(fwFolder);
        }

        /// <summary>
        /// Downloads fw into fwDirectory when IsOutdatedFile says so, then describes the local
        /// result.
        /// </summary>
        private async Task<LocalFirmwareFile> UpdateLocalFirmwareFolder(MicrosoftGraphFileInfo fw, string fwDirectory)
        {
            LocalFirmwareFile localFile = new LocalFirmwareFile();

            var filePath = fwDirectory + '/' + fw.Name;
            if (IsOutdatedFile(fw, filePath))
            {
                await _microsoftGraphClient.DownloadFileAsync(fw, filePath);
            }
            localFile.FirmwareFile = new FileInfo(filePath);
            localFile.Version = fw.Version;
            localFile.FirmwareFolderType = localFile.FirmwareTypeConverter(filePath);
            // The info file is the archive's .info file in the same version folder, or null.
            localFile.InfoFile = _microsoftGraphClient.SearchForFiles("*", fw.Path).Where(x => x.Path == fw.Path && x.Name.EndsWith(".info"))
                .Select(x => new FileInfo(fwDirectory + '/' + x.Name)).FirstOrDefault();
            // InfoFile points at the local .info path; that file is a record too, so its copy is
            // written by its own pass of the loop in DownloadFirmwareFiles, before or after this
            // one.
            return localFile;
        }

        /// <summary>
        /// Returns a list of all subfolders belonging to the given path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private List<string>? GetSubFolders(string path, List<string>? foldernames = null)
        {
            // Collects leaf directories only: a folder with subfolders is descended into and a
            // folder with none is added, e.g. Reader_module holding empty folders 1.1 and 1.2
            // yields those two paths.
            string[] folders = Directory.GetDirectories(path);

            if (foldernames == null)
            {
                foldernames = new List<string>();
            }

            if (folders != null && folders.Any())
            {
                foreach (var folder in folders)
                {
                    // The same list is passed down, so every level appends into one result.
                    GetSubFolders(folder, foldernames);
                }
            }
            else
            {
                foldernames.Add(path);
            }

            return foldernames;

        }

        /// <summary>
        /// Deletes local files and folders if no more firmware version belonging to this file exist on OneDrive
        /// </summary>
        /// <param name="oneDriveFiles"></param>
        private void DeleteRemovedFirmwareFiles(List<MicrosoftGraphFileInfo> oneDriveFiles, string folderName)
        {
            string localfolder = _firmwareFolder + folderName + "/";

            if (Directory.Exists(localfolder))
            {
                // Both separators, since paths can mix / from configured strings with \ returned
                // by Directory.GetDirectories on Windows.
                char[] charSeparators = new char[] { '/', '\\' };
                List<string>? localLockTypeSubFolder = GetSubFolders(localfolder);
                if (localLockTypeSubFolder != null && localLockTypeSubFolder.Any())
                {
                    foreach (var folder in localLockTypeSubFolder)
                    {
                        // Each leaf folder's last name segment is matched against the versions of
                        // the current records, e.g. a local 1.1 is deleted with all its contents
                        // when only 1.2 and 1.3 remain online.
                        if (!oneDriveFiles.Select(r => r.Version).Contains(folder.Split(charSeparators).Last()))
                        {
                            Directory.Delete(folder.Replace("\\", "/"), true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the local file must be downloaded again.
        /// </summary>
        private bool IsOutdatedFile(MicrosoftGraphFileInfo oneDriveFile, string localFile)
        {
            if (!localFile.EndsWith(oneDriveFile.Name)) return true;

            FileInfo file = new FileInfo(localFile);

            // A missing file reports a creation time far in the past, so this first test is
            // already true and Length, which throws for a missing file, is never read; a fresh
            // download normally gets a creation time later than the archive's change time.
            if (file.CreationTime < oneDriveFile.LastChanged //date of creation is older than the lastChange-Stamp from mircrosft Graph
                || file.Length != oneDriveFile.Size) //or file has a different size
                return true;

            return false;
        }
    }


}
