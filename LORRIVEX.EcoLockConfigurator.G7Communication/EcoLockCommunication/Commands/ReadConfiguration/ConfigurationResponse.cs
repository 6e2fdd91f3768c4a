/*
 * Model of the lock's GRReadConfigResult reply: Newtonsoft fills a list of entries from the
 * "values" array, and each entry describes one setting with its group path, item id, value type,
 * limits, default and current value. The ToString methods turn the reply into readable text, one
 * block of lines for each entry, and they do this through reflection rather than code for each
 * field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.ReadConfiguration;

[CommandName("GRReadConfigResult")]
public class ConfigurationResponse : IResponse
{
    [JsonProperty("values")]
    public List<ConfigurationEntry>? configuration { get; set; }

    public override string ToString()
    {
        string returnValue = "";
        // Empty when "values" was absent, because configuration is then null.
        configuration?.ForEach(element => returnValue += element.ToString() + "\n");
        return returnValue;
    }
    
    public class ConfigurationEntry
    {
        [JsonProperty("GID")]
        public int[]? GroupId { get; set; }
        public int ItemId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int HelpId { get; set; }
        public string? Name { get; set; }

        [JsonProperty("T")]
        public ConfigurationValueType Type { get; set; }
        [JsonProperty("RO")]
        public bool ReadOnly { get; set; }
        /// <summary>
        /// A missing Max or Min leaves the int at 0, so a limit of 0 cannot be told apart from an
        /// absent one.
        /// </summary>
        [JsonProperty("Max", NullValueHandling = NullValueHandling.Ignore)]
        public int MaxValue { get; set; }
        [JsonProperty("Min", NullValueHandling = NullValueHandling.Ignore)]
        public int MinValue { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? RegEx { get; set; }
        [JsonProperty("Def", NullValueHandling = NullValueHandling.Ignore)]
        public string? DefaultValue { get; set; }

        /// <summary>
        /// Typed as object because the JSON value may be a number, text or boolean; Newtonsoft
        /// stores plain JSON values as the matching primitive, such as long or string, and stores
        /// arrays or objects as JToken instances.
        /// </summary>
        [JsonProperty("Val")]
        public object? Value { get; set; }

        [JsonProperty("ValList", NullValueHandling = NullValueHandling.Ignore)]
        public string?[]? Values { get; set; }

        /// <summary>
        /// Walks the public properties by reflection and prints each non-null one as "Name: value"
        /// on its own line. Arrays print element by element with a trailing comma, so GroupId [1,
        /// 2] gives "GroupId: 1, 2, ". The int and bool properties are never null, so they always
        /// appear.
        /// </summary>
        public override string ToString()
        {
            PropertyInfo[] properties = GetType().GetProperties();
            StringBuilder stringBuilder = new StringBuilder();
            foreach (PropertyInfo info in properties)
            {
                if (info.GetValue(this) != null)
                {
                    if (info.GetValue(this)!.GetType().IsArray)
                    {
                        stringBuilder.Append(info.Name).Append(": ");
                        var values = (Array)info.GetValue(this);
                        for (int i = 0; i < values.Length; i++)
                        {
                            stringBuilder.Append(values.GetValue(i)).Append(", ");
                        }
                        stringBuilder.AppendLine();
                    }
                    else
                    {
                        stringBuilder.Append(info.Name).Append(": ").Append(info.GetValue(this)).AppendLine();
                    }
                }
            }

            return stringBuilder.ToString();
        }
    }
}
