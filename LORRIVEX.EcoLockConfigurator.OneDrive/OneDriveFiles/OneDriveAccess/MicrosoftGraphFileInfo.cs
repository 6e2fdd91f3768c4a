/*
 * Record built by MicrosoftGraphClient for each archive file: its name, Graph item id, download
 * URL, parent path trimmed after HW/, size, last change time and the version folder it sits under.
 */
using Microsoft.Kiota.Abstractions.Serialization;
using Microsoft.Graph.Models;

namespace LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess
{
    public class MicrosoftGraphFileInfo
    {
        public string LockTypeName { get; set; } = null!;
        public string Version { get; set; } = null!;
        public string Name { get; set; } = null!; //with file extension
        public string OneDriveID { get; set; } = null!;
        public string WebURLDownloadPath { get; set; } = null!;
        public string Path { get; set; } = null!;
        public long Size { get; set; }
        public DateTime LastChanged { get; set; }
        public LockerFolderType FolderType { get; set; }
    }
}
