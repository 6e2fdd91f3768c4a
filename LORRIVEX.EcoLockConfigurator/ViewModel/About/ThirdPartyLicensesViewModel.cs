/*
 * Loads the third-party license list once, from ThirdPartyLicenses.json in the application's base
 * folder, when the view model is constructed. It exposes the entries as an observable collection
 * sorted by name. A missing file gives an empty collection, and read or parse errors are only
 * logged.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.About
{
    public class ThirdPartyLicensesViewModel : ViewModelBase
    {
        /// <summary>
        /// The null-conditional check together with &gt; 0 makes an empty collection report false.
        /// </summary>
        public bool ThirdPartyLicensesAvailable => ThirdPartyLicenses?.Count > 0;

        public ObservableCollection<ThirdPartyLicenseViewModel> ThirdPartyLicenses { get; } = new ObservableCollection<ThirdPartyLicenseViewModel>();
        private string _licenseOverviewPath;
        private readonly ILogger _logger;

        public ThirdPartyLicensesViewModel(ILogger<ThirdPartyLicensesViewModel> logger)
        {
            _logger = logger;
            _licenseOverviewPath = System.IO.Path.Combine(AppContext.BaseDirectory, "ThirdPartyLicenses.json");
            LoadLicenseOverview();
        }

        private void LoadLicenseOverview()
        {
            try
            {
                _logger.LogDebug($"Load license file: {_licenseOverviewPath}");
                if (File.Exists(_licenseOverviewPath))
                {
                    using (TextReader reader = new StreamReader(_licenseOverviewPath))
                    {
                        var content = reader.ReadToEnd();
                        // Empty JSON content deserializes to null, and a document without Licenses
                        // leaves the list null. In both cases the ?. chains below add nothing.
                        var overview = JsonConvert.DeserializeObject<LicenseOverview>(content);


                        // Sorts by Name with string.CompareTo, which is culture-sensitive. A null
                        // Name can throw here, and the error then ends in the catch before
                        // anything is added.
                        overview?.Licenses?.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
                        overview?.Licenses?.ForEach((x) => ThirdPartyLicenses.Add(x));
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Was not able to load license file");
            }
        }
    }

    public class LicenseOverview
    {
        /// <summary>
        /// Maps the top-level "Licenses" array of the JSON file.
        /// </summary>
        [JsonProperty("Licenses")]
        public System.Collections.Generic.List<ThirdPartyLicenseViewModel> Licenses { get; set; }
    }
}
