/*
 * Holds one entry of the third-party license list as read from JSON and builds the sentences shown
 * for it. When Link is set, LicenseText puts a ##~## marker where the link goes. LicenseTextPart1
 * and LicenseTextPart2 split the text at that marker, and LinkText supplies "here" when there is a
 * link. The other text properties return an empty string when their source field is empty.
 */
using LORRIVEX.EcoLockConfigurator.Common;
using Newtonsoft.Json;
using System;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.About
{
    public class ThirdPartyLicenseViewModel : ViewModelBase
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public string Version { get; set; }

        [JsonProperty]
        public string License { get; set; }

        [JsonProperty]
        public string Link { get; set; }

        [JsonProperty]
        public string LicensePath { get; set; }

        [JsonProperty]
        public string SourcesPath { get; set; }

        [JsonProperty]
        public string AdditionalInfo { get; set; }

        [JsonProperty]
        public bool Changed { get; set; }

        public string VersionText => "Version " + Version;
        public string LicenseText
        {
            get
            {
                string text;

                // Compared ignoring case, so "proprietary" or "PROPRIETARY" also give the
                // proprietary sentence. License must not be null here.
                if (License.Equals("Proprietary", StringComparison.InvariantCultureIgnoreCase))
                {
                    text = "Licensed under a proprietary license";
                }
                else
                {
                    text = "Licensed under the " + License + " license";
                }

                if (!string.IsNullOrEmpty(Link))
                {
                    // With License "MIT" and a Link, the text becomes "Licensed under the MIT
                    // license which is available ##~##".
                    text = text + " which is available ##~##";
                }

                return text;
            }
        }

        public string LicenseTextPart1 
        {
            get
            {
               string text = LicenseText;

                // For that example, Part1 is the text before the marker, "Licensed under the MIT
                // license which is available ". Without a Link, the whole text is returned.
                if(LicenseText.Contains("##~##"))
                {
                    text = LicenseText.Split("##~##")[0];
                }

                return text;
            }
        }
        public string LicenseTextPart2
        {
            get
            {
                string text = "";

                if (LicenseText.Contains("##~##"))
                {

                    // LicenseText places the marker at the end, so in the example above parts[1]
                    // is the empty string.
                    string[] parts = LicenseText.Split("##~##");

                    if(parts.Length > 1)
                    {
                        text = parts[1];
                    }
                }

                return text;
            }
               
        }
        public string LinkText => string.IsNullOrEmpty(Link) ? "" : "here";

        public string ChangedText => Changed ? "Parts of the source code where changed for this application" : "";

        public string LicenseFileText => string.IsNullOrEmpty(LicensePath) ? "" : "Please find the full license text in the license archive at " + LicensePath;

        public string SourceFileText => string.IsNullOrEmpty(SourcesPath) ? "" : "Please find the full source code in the in the license archive at " + SourcesPath;
    }
}
