namespace LORRIVEX.EcoLockConfigurator.Settings;

/// <summary>
/// The application settings kept in appsettings.json. Folder settings end with '/' and are
/// joined with '+'; FirmwareFolder is relative to ApplicationData.
/// </summary>
public class AppConfig
{
    public string ApplicationData { get; set; }

    public string DatabaseName { get; set; }

    public string FirmwareFolder { get; set; }

    public bool ExtendedOptions { get; set; }

    public AccessSettings Access { get; set; }

    /// <summary>
    /// Fills the defaults; ApplicationData is the program's folder under the user's application
    /// data.
    /// </summary>
    public void LoadSettings()
    {
        ApplicationData = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/LORRIVEX/LORRIVEX ECO Lock Configurator/").Replace("\\", "/");
        DatabaseName = "EcoLockConfigurator.db";
        FirmwareFolder = "lock_firmware/";
        Access = new AccessSettings { Version = "1.0.0" };
    }

    public bool IsAppSettingsValid()
    {
        return Access != null && !string.IsNullOrEmpty(ApplicationData) && !string.IsNullOrEmpty(DatabaseName) && !string.IsNullOrEmpty(FirmwareFolder);
    }

    /// <summary>
    /// Version of the settings file and the OneDrive access. TenantId, ClientId and ClientSecret
    /// are AES cipher texts. GraphBaseUrl, when set, points the Graph client at another server
    /// without credentials.
    /// </summary>
    public class AccessSettings
    {
        public string Version { get; set; }

        public string TenantId { get; set; } = string.Empty;

        public string ClientId { get; set; } = string.Empty;

        public string ClientSecret { get; set; } = string.Empty;

        public string GraphBaseUrl { get; set; } = string.Empty;
    }
}
