/*
 * Builds a Microsoft Graph client once, then walks two fixed OneDrive folder trees and keeps one
 * record per file in a list that the search and download methods read. CreateMicrosoftGraphClient
 * must run before GetFileInfos, and GetFileInfos must succeed before SearchForFiles, since both
 * depend on fields that start out null. The walk goes depth first and labels each file with a
 * version taken from its own folder name when that parses as a number, or else from the last such
 * folder met under the same top-level item. Downloads fetch the record's Graph download URL and
 * write the body to a local path.
 */
using Azure.Identity;
using LORRIVEX.EcoLockConfigurator.Settings;
using LORRIVEX.EcoLockConfigurator.Utils;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;

namespace LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess
{
 
    public class MicrosoftGraphClient
    {
        /// <summary>
        /// Null until CreateMicrosoftGraphClient runs; set at most once after that.
        /// </summary>
        private GraphServiceClient? _microsoftGraphClient;
        /// <summary>
        /// Records from the latest GetFileInfos run; null before the first run, and left partly
        /// filled if a run throws midway.
        /// </summary>
        private List<MicrosoftGraphFileInfo>? _listMicrosoftGraphFiles;

        /// <summary>
        /// A folder, which has no File facet, is listed and each child is walked with the same
        /// infoFile, so a version set in one folder carries over to later files under the same
        /// top-level item; a file becomes one record appended to the list.
        /// </summary>
        private async Task SearchAndGetFileInfoRecursive(string documentDriveId, Microsoft.Graph.Models.DriveItem childDriveItem, MicrosoftGraphFileInfo infoFile)
        {
            if (childDriveItem.File == null)
            {
                var foundChildren = await _microsoftGraphClient!.Drives[documentDriveId].Items[childDriveItem.Id].Children.GetAsync();
                foreach (var child in foundChildren!.Value!)
                {
                    await SearchAndGetFileInfoRecursive(documentDriveId, child, infoFile);
                }
            }
            else //found firmware file
            {
                // The last segment of the parent path is the name of the folder holding the file.
                var pathSegments = childDriveItem.ParentReference!.Path!.Split('/');
                string folderName = pathSegments[pathSegments.Count() - 1];

                string folderNameversionbeginning = folderName.Replace(".", "");
                // Dots are stripped before parsing, so 1.2.3 tests as 123 and counts as a version
                // while Application does not; names whose digits overflow int are not taken
                // either.
                if (int.TryParse(folderNameversionbeginning, out int _))
                {
                    infoFile.Version = folderName;
                }
                // Path keeps only the part after the first HW/, e.g. x/HW/Reader_module/1.2
                // becomes Reader_module/1.2; paths without it are kept whole. Version stays null
                // if no numeric folder was met yet, and a missing download URL key throws, which
                // GetFileInfos turns into false.
                _listMicrosoftGraphFiles!.Add(new MicrosoftGraphFileInfo()
                {
                    Version = infoFile.Version, //version is folder name in onedrive archive -> can be set over parents alot only once
                    LockTypeName = infoFile.LockTypeName,
                    Path = childDriveItem.ParentReference.Path.IndexOf("HW/") < 0 ? childDriveItem.ParentReference.Path : childDriveItem.ParentReference.Path.Remove(0, childDriveItem.ParentReference.Path.IndexOf("HW/") + 3),
                    Name = childDriveItem.Name!,
                    OneDriveID = childDriveItem.Id!,
                    Size = (long)childDriveItem.Size!,
                    LastChanged = childDriveItem.LastModifiedDateTime!.Value.LocalDateTime,
                    WebURLDownloadPath = childDriveItem.AdditionalData["@microsoft.graph.downloadUrl"].ToString()!
                });
            }
        }

        /// <summary>
        /// Rebuilds the record list from the children of the SW and HW root folders; any exception,
        /// including a client not yet created, yields false.
        /// </summary>
        public async Task<bool> GetFileInfos()
        {
            try
            {
                // A new list on every call, so a second run does not append duplicate entries.
                _listMicrosoftGraphFiles = new List<MicrosoftGraphFileInfo>();
                // Drive and folder ids the walk starts from.
                const string documentDrive = "<document-drive-id>";
                const string swFolderId = "<sw-folder-id>";
                const string hwFolderId = "<hw-folder-id>";

                var swDriveItems = await _microsoftGraphClient!.Drives[documentDrive].Items[swFolderId].Children.GetAsync();
                // hw files
                var hwDriveItems = await _microsoftGraphClient.Drives[documentDrive].Items[hwFolderId].Children.GetAsync();


                // Each top-level item gets its own infoFile, so a version found under one item
                // cannot label files under the next.
                foreach (var swDriveItem in swDriveItems!.Value!)
                {
                    MicrosoftGraphFileInfo infoFile = new MicrosoftGraphFileInfo(); //with every parent-folder data are overwritten -> to prevent wrong data the fileInfo is to shared outside
                    await SearchAndGetFileInfoRecursive(documentDrive, swDriveItem, infoFile);
                }
                foreach (var hwDriveItem in hwDriveItems!.Value!)
                {
                    MicrosoftGraphFileInfo infoFile = new MicrosoftGraphFileInfo(); //with every parent-folder data are overwritten -> to prevent wrong data the fileInfo is to shared outside
                    await SearchAndGetFileInfoRecursive(documentDrive, hwDriveItem, infoFile);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the content behind fileInfo's download URL to systemFilePath, replacing any
        /// existing file; CreateFolder is called with isFolder false, so it only returns the path
        /// and the parent directory must already exist.
        /// </summary>
        public async Task DownloadFileAsync(MicrosoftGraphFileInfo fileInfo, string systemFilePath)
        {
            var downloadURLPath = fileInfo.WebURLDownloadPath; // URL with authorization
            var firmwareFilePath = CreateFolder(systemFilePath, false);
            HttpClient client = new HttpClient();
            HttpResponseMessage response = await client.GetAsync(downloadURLPath);

            // Removing the old file first lets FileMode.CreateNew succeed, since it throws when
            // the file is still there.
            if (File.Exists(firmwareFilePath))
            {
                File.Delete(firmwareFilePath);
            }
            using var fs = new FileStream(firmwareFilePath, FileMode.CreateNew);
            // Copies the response body into the new file; the using declaration closes the stream
            // when the method ends.
            await Task.Run(() => response.Content.CopyToAsync(fs));
        }

        /// <summary>
        /// Returns each record whose Path contains folder as a substring, e.g. Silabs matches
        /// BLE_module/Silabs/Application/1.0; throws if GetFileInfos has not yet built the list.
        /// </summary>
        public List<MicrosoftGraphFileInfo> SearchForFiles(string expression, string folder = "", int levels = int.MaxValue)
        {
            return _listMicrosoftGraphFiles!.Where(x=> x.Path.Contains(folder)).ToList();
        }

        /// <summary>
        /// With isFolder true, deletes the folder and everything in it, then recreates it empty;
        /// with false, returns folderPath untouched.
        /// </summary>
        private string CreateFolder(string folderPath, bool isFolder = true)
        {
            if (isFolder)
            {
                //Delete target folder to make the copy action cleaner
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath, true);
                }
                Directory.CreateDirectory(folderPath);
            }

            return folderPath;
        }

        /// <summary>
        /// Creates the Graph client only when none exists; later calls keep the existing one.
        /// </summary>
        public void CreateMicrosoftGraphClient(AppConfig config)
        {
            // A set GraphBaseUrl points the client at that server with no credential.
            if (_microsoftGraphClient == null && !string.IsNullOrEmpty(config.Access.GraphBaseUrl))
            {
                _microsoftGraphClient = new GraphServiceClient(new AnonymousAuthenticationProvider(), config.Access.GraphBaseUrl);
            }

            if (_microsoftGraphClient == null)
            {
                // Tenant id, client id and secret are kept AES-encrypted in the config and
                // decrypted here; the .default scope requests the application permissions granted
                // to that app registration.
                _microsoftGraphClient = new GraphServiceClient(
                       new ClientSecretCredential(
                           EcoLockConfiguratorConverter.DecryptUsingAES(config.Access.TenantId),
                           EcoLockConfiguratorConverter.DecryptUsingAES(config.Access.ClientId),
                           EcoLockConfiguratorConverter.DecryptUsingAES(config.Access.ClientSecret)),
                       new[] { "https://graph.microsoft.com/.default" }
                );
            }
        }
    }
}
