/*
 * Brings the local firmware and description files in line with the cloud file library and reports
 * each step as a status message. UpdateOneDriveFiles sets the order. It first loads the local
 * firmware list, description texts and lock type mapping, then connects and fetches the file
 * infos. Only when that succeeds does it sync the description files, reload the texts and mapping
 * from them, and update the lock, BLE, HID and reader firmware, before refreshing the local list
 * again. Each update step catches and logs its own failure, so a failing step does not stop the
 * next one.
 */
using System;
using LORRIVEX.EcoLockConfigurator.Settings;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using LORRIVEX.EcoLockConfigurator.Messaging;
using System.Globalization;
using LORRIVEX.EcoLockConfigurator.Messaging.Messages;
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using LORRIVEX.EcoLockConfigurator.OneDriveFiles;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector;
using System.Linq;
using System.Collections.Generic;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector.Firmware;
using LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess;

namespace LORRIVEX.EcoLockConfigurator.Managers
{
    public class UpdateManager
    {
        private readonly AppConfig _config;
        private readonly OneDriveUpdateService _oneDriveManager;
        private readonly ILogger _logger;
        private readonly IMessenger _messenger;
        private readonly FileAccessService _fileManager;

        /// <summary>
        /// The logger's category is that of OneDriveUpdateService, so this class's entries appear
        /// under that name.
        /// </summary>
        public UpdateManager(OneDriveUpdateService oneDriveManager, FileAccessService fileManager, IOptions<AppConfig> config, ILogger<OneDriveUpdateService> logger, IMessenger messenger)
        {
            _logger = logger;
            _config = config.Value;
            _oneDriveManager = oneDriveManager;
            _fileManager = fileManager;
            _messenger = messenger;
        }

        public async Task UpdateOneDriveFiles()
        {
            try
            {
                _logger.LogDebug($"Start LORRIVEX App File Sharepoint file update");
                SendUpdateMessage("Refresh local LORRIVEX  firmware files", true);
                // Loaded before any network step, so the local firmware list is available even
                // when the connection or login below fails.
                await _fileManager.RefreshLocalFirmwareList();

                //Download File list from LORRIVEX App sharepoint library 
                SendUpdateMessage("Connect to LORRIVEX App File Sharepoint", true);

                // load local descriprionfiles
                _fileManager.RefreshConfigurationDescriptionTexts(CultureInfo.CurrentCulture);
                // The local texts and mapping are read before connecting; both branches below read
                // them again.
                _fileManager.ReadLockTypeMapper();

                // connect with sharepoint
                _oneDriveManager.ConnectWithOneDrive();

                //Download Files from LORRIVEX App sharepoint library 
                SendUpdateMessage("Get File Infos from LORRIVEX App File Sharepoint", true);
                // A false result falls back to the local files in the else branch. An exception
                // anywhere in this block ends in the outer catch instead.
                var success = await _oneDriveManager.GetFileInfos();

                if (success)
                {
                    // sync description jsons

                    await UpdateConfigParameterDescription().ConfigureAwait(false);

                    // reload lock type mapping after config param description update
                    _fileManager.ReadLockTypeMapper();
                    // Reloaded because the sync above may have replaced or deleted the files that
                    // were read at the start.
                    _fileManager.RefreshConfigurationDescriptionTexts(CultureInfo.CurrentCulture);

                    //map all lock types to lock type folders
                    await UpdateLockFirmwareFiles().ConfigureAwait(false);


                    await UpdateBleFirmwareFiles().ConfigureAwait(false);
                    await UpdateHIDFirmwareFiles().ConfigureAwait(false);
                    await UpdateReaderFirmwareFiles().ConfigureAwait(false);

                    SendUpdateMessage("Refresh local LORRIVEX  firmware files", true);
                    await _fileManager.RefreshLocalFirmwareList();

                    // A null text sends a status message whose Info is null, so it carries nothing
                    // to show.
                    SendUpdateMessage(null, true);
                }
                else
                {
                    // update local description files
                    _fileManager.RefreshConfigurationDescriptionTexts(CultureInfo.CurrentCulture);
                    _fileManager.ReadLockTypeMapper();
                    await _fileManager.RefreshLocalFirmwareList();

                    SendUpdateMessage("FileSharing platform login failed", false);
                }

                _logger.LogDebug($"FileSharing file update.");
            }
            catch (Exception e)
            {
                // Reached by failures outside the per-step handlers, such as while connecting or
                // fetching file infos. These are logged at debug level only.
                SendUpdateMessage("FileSharing connection failed", false);
                _logger.LogDebug($"FileSharing file update. {e}");
            }
        }

        private async Task UpdateConfigParameterDescription()
        {
            try
            {
                SendUpdateMessage("Updating description files", true);
                var localLanguageFiles = _fileManager.GetLanguageConfigurationFilePaths();
                var localConfigurationFiles = _fileManager.GetConfigurationFilePaths();
                // Remote files are listed per folder name. The language texts and the
                // configuration mapping are each synced against their own local list, so a local
                // file is deleted only when it is missing from its own remote folder.
                var oneDriveFilesMultiLangList = _oneDriveManager.GetConfigurationFilePaths("lock_configuration_language");
                var oneDriveFilesMappingList = _oneDriveManager.GetConfigurationFilePaths("Configuration");
                await SyncConfigurationDescriptionFiles(localLanguageFiles, oneDriveFilesMultiLangList).ConfigureAwait(false);
                await SyncConfigurationDescriptionFiles(localConfigurationFiles, oneDriveFilesMappingList).ConfigureAwait(false);
                SendUpdateMessage(null, true);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Updating configuration files failed");
                SendUpdateMessage("Configuration files update failed", false);
            }
        }

        /// <summary>
        /// Only local files that the cloud no longer holds are deleted; the others are replaced by
        /// their download, so a failed download leaves the local file in place.
        /// </summary>
        private async Task SyncConfigurationDescriptionFiles(List<string> localFiles, List<MicrosoftGraphFileInfo> mgFiles)
        {
            // File names are compared exactly. For example, a local "de.json" with a remote list
            // holding only "en.json" is deleted.
            foreach (var localFile in localFiles.Where(x => !mgFiles.Any(f => f.Name == System.IO.Path.GetFileName(x))))
            {
                System.IO.File.Delete(localFile);
            }

            // The target path joins ApplicationData and the file name by plain concatenation, so
            // ApplicationData must end with a path separator.
            foreach (var item in mgFiles)
            {
                // Sync with OneDrive ...
                await _oneDriveManager.DownloadFile(item, _config.ApplicationData + item.Name);
            }
        }

        private async Task UpdateLockFirmwareFiles()
        {
            Dictionary<int, List<LocalFirmwareFile>> firmwareFilesByLockType = new Dictionary<int, List<LocalFirmwareFile>>();

            // The try sits inside the loop, so a failure for one lock type key is logged and the
            // remaining lock types are still updated.
            foreach (int lockType in OneDriveConnector.FirmwareAccess.LockTypeFwFolder.LookupTable.Keys)
            {
                try
                {
                    SendUpdateMessage("Updating lock firmware", true);
                    firmwareFilesByLockType.Add(lockType, await _oneDriveManager.UpdateFirmwareFilesForLockType(lockType));
                    SendUpdateMessage(null, true);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Updating FW for lock " + EcoLockTypeConverter.GetDescriptionFromInt(lockType) + "failed");
                    SendUpdateMessage("Lock firmware update failed", false);
                }
            }
        }

        private async Task UpdateBleFirmwareFiles()
        {
            // The four folders are fetched in order inside a single try, so a failure skips the
            // folders after it.
            try
            {
                // quintec 

                SendUpdateMessage("Updating BLE Quintec firmwares", true);
                await _oneDriveManager.UpdateBLEFirmware("Quintec/Application");

                // silabs

                SendUpdateMessage("Updating BLE Silabs firmwares", true);
                await _oneDriveManager.UpdateBLEFirmware("Silabs/Application");

                SendUpdateMessage("Updating BLE Silabs BootLaoder", true);
                await _oneDriveManager.UpdateBLEFirmware("Silabs/Bootloader");

                SendUpdateMessage("Updating BLE STM32WB firmwares", true);
                await _oneDriveManager.UpdateBLEFirmware("STM32WB/Application");

                SendUpdateMessage(null, true);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Updating BLE firmware from OneDrive failed");
                SendUpdateMessage("BLE firmware update failed", false);
            }
        }
        private async Task UpdateHIDFirmwareFiles()
        {
            try
            {
                SendUpdateMessage("Updating HID SE firmwares", true);
                await _oneDriveManager.UpdateHIDFirmware("OMNIKEY_SE/Application");

                SendUpdateMessage(null, true);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Updating BLE firmware from OneDrive failed");
                SendUpdateMessage("BLE firmware update failed", false);
            }
        }

        private async Task UpdateReaderFirmwareFiles()
        {
            try
            {
                SendUpdateMessage("Updating reader firmwares", true);
                await _oneDriveManager.UpdateReaderFirmwareFiles();
                SendUpdateMessage(null, true);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Updating Reader firmware from OneDrive failed");
                SendUpdateMessage("Reader firmware update failed", false);
            }
        }

        /// <summary>
        /// Sends on the "ApplicationStatus" bus. Messenger.Send runs each callback through the UI
        /// dispatcher, so this can be called after ConfigureAwait(false) has moved work off the UI
        /// thread. A null text leaves Info null, and active is then ignored.
        /// </summary>
        private void SendUpdateMessage(string text, bool active = true)
        {
            var status = new ApplicationStatusUpdateMessage();

            if (text != null)
            {
                status.Info = new ApplicationStatusViewModel
                {
                    Info = text,
                    ShowActive = active
                };
            }
            
            _messenger.Send(status, "ApplicationStatus");
        }
    }
}
