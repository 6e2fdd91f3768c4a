/*
 * Starts the configurator. It creates or repairs the user's appsettings.json, builds configuration
 * from that file, or from built-in defaults when the file cannot be parsed, and registers services
 * and view models in a dependency injection container. It then replaces the splash window with the
 * main view. Problems found while checking the settings file are collected in a list and logged
 * only once the container has produced a logger. After the main window is shown, a background task
 * watches serial ports, a timer runs the file update every ten minutes, and unhandled UI-thread
 * exceptions become dialogs instead of ending the process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.AutoMode;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.SerialCommunication.Exceptions;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.Messaging;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector;
using LORRIVEX.EcoLockConfigurator.OneDriveFiles;
using LORRIVEX.EcoLockConfigurator.OneDriveFiles.OneDriveAccess;
using LORRIVEX.EcoLockConfigurator.Persistence;
using LORRIVEX.EcoLockConfigurator.Settings;
using LORRIVEX.EcoLockConfigurator.Utils;
using LORRIVEX.EcoLockConfigurator.View;
using LORRIVEX.EcoLockConfigurator.ViewModel;
using LORRIVEX.EcoLockConfigurator.ViewModel.About;
using LORRIVEX.EcoLockConfigurator.ViewModel.AutoMode;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;
using LORRIVEX.EcoLockConfigurator.ViewModel.LockMode;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;

namespace LORRIVEX.EcoLockConfigurator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private IUIManager _uiManager;
        private Microsoft.Extensions.Logging.ILogger _logger;
        /// <summary>
        /// Held in a field so the timer stays referenced for the application's lifetime; an
        /// unreferenced System.Threading.Timer can be garbage-collected and stop firing.
        /// </summary>
        private Timer _updateTimer;

        /// <summary>
        /// Filled by AppSettingsFileHelper before any logger exists, then written to the log by
        /// OnStartup once logging is configured.
        /// </summary>
        private List<string> _appsettingsErrorsToWrite = new List<string>();

        public IServiceProvider ServiceProvider { get; private set; }

        public IConfiguration Configuration { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Makes WPF bindings format numbers and dates with the user's current culture instead
            // of en-US; this is done before the first window is created so every element inherits
            // it.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

            var splash = new SplashWindow();
            splash.Show();

            // %appdata% expands with backslashes; they become forward slashes so this folder and
            // the file names appended to it use one separator.
            var settingsFolder =
                Environment.ExpandEnvironmentVariables("%appdata%/LORRIVEX/LORRIVEX ECO Lock Configurator/").Replace("\\", "/");

            // Must run before the builder reads the file, because it may create, delete or rewrite
            // appsettings.json.
            AppSettingsFileHelper(settingsFolder);

            // optional: true means a missing file gives empty configuration instead of an
            // exception; reloadOnChange reloads the configuration when the file changes on disk.
            var builder = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile(settingsFolder + "appsettings.json", optional: true, reloadOnChange: true);

            try
            {
                // Build throws InvalidDataException when the file is not valid JSON; startup then
                // falls back to the default settings instead of failing.
                Configuration = builder.Build();
            }
            catch (InvalidDataException)
            {
                MessageBox.Show(
                    $"\"appsettings.json\" is not a valid JSON document.\n\nThe application will now start with default settings.\n\nDelete or correct the JSON file to fix the problem.",
                    "LORRIVEX Eco Lock Configurator");

                var defaultOptions = new AppConfig();
                defaultOptions.LoadSettings();
                // Serializes an AppConfig filled by LoadSettings into JSON and loads it from
                // memory, so the configuration has the same shape as a valid file while the broken
                // file on disk is left as it is.
                Configuration = new ConfigurationBuilder().AddJsonStream(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(defaultOptions)))).Build();
            }

            var services = new ServiceCollection();

            ConfigureServices(services);

            ServiceProvider = services.BuildServiceProvider();

            _logger = ServiceProvider.GetService<ILogger<App>>();
            _uiManager = ServiceProvider.GetRequiredService<IUIManager>();

            var assemblyVersion = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyInformationalVersionAttribute));
            _logger.LogInformation($"======================> APPLICATION STARTED ({assemblyVersion.InformationalVersion}) <======================");

            // Runs after the logger and UI manager exist, because its failure path shows a dialog
            // before exiting.
            CheckPrerequisites();

            if (_appsettingsErrorsToWrite.Any())
            {
                foreach (string error in _appsettingsErrorsToWrite)
                {
                    _logger.LogError(error);
                }
            }

            // ApplicationView is registered as transient, so this builds a new view together with
            // a new ApplicationViewModel from its constructor.
            var window = ServiceProvider.GetRequiredService<ApplicationView>();
            // The splash window was created first and so became MainWindow; dialogs take their
            // owner from MainWindow and auto mode maximizes it.
            MainWindow = window;
            window.Show();
            splash.Close();

            // The port check runs on a thread-pool thread so it does not block the UI thread, and
            // it starts only after the main window is up.
            Task.Run(ServiceProvider.GetRequiredService<SerialPortManager>().CheckManuallyForPortChangesAndTriggerEvents);

            // Once the UTC clock passes the fixed cutoff, every start shows a dialog asking the
            // user to download a newer version; the check does not stop startup.
            if (new DateTime(2026, 12, 1) < DateTime.UtcNow)
            {
                _uiManager.ShowMessage(new InformationDialogViewModel()
                {
                    Title = "Warning",
                    Message = "Dear user, please download the latest version of the LORRIVEX EcoLock Configurator to continue to have access to our latest lock firmware.",
                    OkText = "OK",
                });
            }

            // Due time 0 and period 600000 ms make the first update run at once on a thread-pool
            // thread, then every 10 minutes; ConfigureAwait(false) keeps its continuations off the
            // UI thread.
            _updateTimer = new Timer(async _ => await ServiceProvider.GetRequiredService<UpdateManager>().UpdateOneDriveFiles().ConfigureAwait(false), null, 0, 600000);
        }

        /// <summary>
        /// Brings the settings file into a usable state before configuration loads. A missing file
        /// gets the defaults. An unparseable file is deleted and replaced by the defaults. A
        /// parseable file that fails IsAppSettingsValid, or has an older version than the defaults,
        /// is rewritten with the defaults but keeps its ExtendedOptions. Example: a file at "1.2"
        /// with defaults at "1.10" compares 1.10 &gt; 1.2, so it is rewritten. Any other file is
        /// left untouched.
        /// </summary>
        private void AppSettingsFileHelper(string settingsFolder)
        {
            try
            {
                string path = settingsFolder + "appsettings.json";

                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(settingsFolder))
                {
                    Directory.CreateDirectory(settingsFolder);
                }

                // Serves both as the content written to disk and as the version the existing file
                // is compared against.
                var defaultOptions = new AppConfig();
                defaultOptions.LoadSettings();

                if (File.Exists(path))
                {
                    AppConfig? validateOptions = null;
                    try
                    {
                        string json = File.ReadAllText(path);
                        validateOptions = JsonConvert.DeserializeObject<AppConfig>(json);
                    }
                    catch
                    {
                        _appsettingsErrorsToWrite.Add("appsettings.json invalid data, automatically create new and replace the invalid file");
                        File.Delete(path);
                        ExportAppSettings(path, defaultOptions);
                        // Returning skips the version check, because the new file already holds
                        // the defaults.
                        return;
                    }

                    if (validateOptions!.IsAppSettingsValid() == false || GetAppConfigVersion(defaultOptions) > GetAppConfigVersion(validateOptions))
                    {
                        // Only ExtendedOptions survive a rewrite; every other setting from the old
                        // file is replaced by its default.
                        defaultOptions.ExtendedOptions = validateOptions.ExtendedOptions;

                        File.Delete(path);
                        ExportAppSettings(path, defaultOptions);
                    }
                }
                else
                {
                    ExportAppSettings(path, defaultOptions);
                }
            }
            catch
            {
                // Any failure here only adds a log entry; startup goes on and the configuration
                // builder reads whatever file exists.
                _appsettingsErrorsToWrite.Add("appsettings.json version check failed unknown error");
            }
        }

        /// <summary>
        /// Reads a dotted version, compared segment by segment, e.g. "1.10" is newer than "1.2.0".
        /// Empty or non-numeric gives 0.0, so any parseable default version counts as newer.
        /// </summary>
        private Version GetAppConfigVersion(AppConfig config)
        {
            if (string.IsNullOrEmpty(config.Access.Version))
            {
                return new Version();
            }

            // Version.TryParse needs at least a major and a minor part, so a lone "2" also falls
            // through to 0.0; Trim accepts values such as " 1.3 ".
            if (Version.TryParse(config.Access.Version.Trim(), out Version version))
            {
                return version;
            }

            return new Version();
        }

        /// <summary>
        /// Must be called after Configuration is set, because options binding reads it. Services
        /// and the About view model are singletons shared for the app's lifetime; application,
        /// navigation, tab and auto mode view models are transient.
        /// </summary>
        private void ConfigureServices(IServiceCollection services)
        {
            // Binds the whole configuration root to AppConfig, which CheckPrerequisites reads
            // through IOptions<AppConfig>.
            services.Configure<AppConfig>(Configuration);

            string loggingFolder = Environment.ExpandEnvironmentVariables("%appdata%/LORRIVEX/LORRIVEX ECO Lock Configurator/logs/").Replace("\\", "/");
            // Sets the global Serilog logger: Debug level and above go to the debugger output and
            // to log.txt under the logs folder, which rolls every hour with each file capped at
            // 1024*1024*1024 = 1,073,741,824 bytes.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .Enrich.FromLogContext()
                .WriteTo.Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.File(loggingFolder + "log.txt", rollingInterval: RollingInterval.Hour, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1024 * 1024 * 1024)
                .CreateLogger();

            services.AddLogging(loggingBuilder =>
            {
                // AddSerilog without a logger argument uses the static Log.Logger, so that must be
                // assigned first; dispose: true disposes it when the service provider is disposed.
                loggingBuilder.AddSerilog(dispose: true);
            });

            #region Managers
            services.AddSingleton<IUIManager, UIManager>();
            services.AddSingleton<UpdateManager>();

            #region Messaging
            services.AddSingleton<IMessenger, Messenger>();
            #endregion
            #endregion

            #region G7.Communication
            services.AddSingleton<SerialPortManager>();
            services.AddSingleton<EcoLockService>();
            services.AddSingleton<AutoModeHelper>();
            services.AddSingleton<FirmwareUpdateHelper>();
            services.AddSingleton<PeripheralFirmwareUpdateHelper>();
            services.AddSingleton<HidUpdateHelper>();
            #endregion

            #region G7.OneDriveConnector
            services.AddSingleton<MicrosoftGraphClient>();
            services.AddSingleton<OneDriveUpdateService>();
            services.AddSingleton<FileAccessService>();
            #endregion

            #region G7.Persistence
            services.AddSingleton<ConfigFileImportExport>();
            services.AddSingleton<PersistenceManager>();
            #endregion

            #region ViewModels
            #region About
            services.AddSingleton<ThirdPartyLicensesViewModel>();
            #endregion

            #region Application
            services.AddTransient<ApplicationView>();
            services.AddTransient<ApplicationViewModel>();

            #region Tab
            // The order of registration sets the order of the navigation entries, because
            // GetServices returns them in that order.
            services.AddTransient<INavigationEntry, LockModeViewModel>();
            services.AddTransient<INavigationEntry, AutoModeViewModel>();
            services.AddTransient<INavigationEntry, ConfigurationsViewModel>();

            // Each resolve of this list creates new instances of all three entries, since they are
            // transient.
            services.AddTransient<IList<INavigationEntry>>(provider =>
            {
                return provider.GetServices<INavigationEntry>().ToList();
            });
            #endregion
            #endregion

            #region Lock Mode
            #region Tabs
            services.AddTransient<ILockModeTabEntry, ConfigurationTabViewModel>();
            services.AddTransient<ILockModeTabEntry, FirmwareTabViewModel>();
            services.AddTransient<ILockModeTabEntry, BookingsTabViewModel>();
            services.AddTransient<ILockModeTabEntry, CommandsTabViewModel>();

            // The same pattern holds here: four lock mode tabs, in registration order, created
            // fresh on each resolve.
            services.AddTransient<IList<ILockModeTabEntry>>(provider =>
            {
                return provider.GetServices<ILockModeTabEntry>().ToList();
            });
            #endregion
            #endregion

            #region AutoModeViewModel
            services.AddTransient<ActiveAutoModeViewModel>();
            services.AddTransient<AutoModeSettingsViewModel>();
            #endregion
            #endregion
        }

        /// <summary>
        /// Ensures the ApplicationData folder from the settings exists. If it can't be created, or
        /// no options are available, a dialog is shown and the process ends with exit code -1.
        /// </summary>
        private void CheckPrerequisites()
        {
            var options = ServiceProvider.GetRequiredService<IOptions<AppConfig>>()?.Value;
            if (options != null)
            {
                try
                {
                    if (!Directory.Exists(options.ApplicationData))
                    {
                        Directory.CreateDirectory(options.ApplicationData);
                    }
                }
                catch
                {
                    _uiManager.ShowMessage(new InformationDialogViewModel()
                    {
                        Title = "Error",
                        Message = $"Can't access or create directory '{options.ApplicationData}'. Application can't start!",
                        OkText = "OK",
                    });

                    // Environment.Exit ends the process at once, so the rest of OnStartup never
                    // runs.
                    Environment.Exit(-1);
                }
            }
            else
            {
                _uiManager.ShowMessage(new InformationDialogViewModel()
                {
                    Title = "Error",
                    Message = "Configuration not provided. Application can't start!",
                    OkText = "OK",
                });

                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Writes the config as indented JSON; write failures are swallowed and the caller gets no
        /// signal.
        /// </summary>
        private void ExportAppSettings(string path, AppConfig config)
        {
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(config, Formatting.Indented));
            }
            catch
            {
                // ignored
            }
        }

        #region Methods
        /// <summary>
        /// Serial port open failures get a message that names the port, and all other exceptions
        /// get a generic message pointing to the log. The busy cursor is reset in both cases
        /// because the failing operation may have left it set.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var serialException = e.Exception as SerialPortOpenException;

            if (serialException != null)
            {
                _logger.LogError(serialException, "Unhandled serial port exception");
                _uiManager.SetMouseCursorBusy(false);
                _uiManager.ShowMessage(new InformationDialogViewModel()
                {
                    Title = "Serial Port access exception",
                    OkText = "Ok",
                    Message = $"It was not possible to access the serial port. ({serialException.Port})",
                });
            }
            else
            {
                _logger.LogError(e.Exception, "Unhandled exception occurred");
                _uiManager.SetMouseCursorBusy(false);
                _uiManager.ShowMessage(new InformationDialogViewModel()
                {
                    Title = "Unhandled exception",
                    OkText = "Ok",
                    Message = $"An unhandled exception occurred, see log for further informations.",
                });
            }

            // Marks the exception as handled so WPF keeps the application running instead of
            // terminating it.
            e.Handled = true;
        }
        #endregion
    }
}
