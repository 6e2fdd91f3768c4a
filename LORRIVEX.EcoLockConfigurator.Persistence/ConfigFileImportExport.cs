/*
 * Loads a lock configuration from a file and picks the parser by file extension. A .json file is
 * deserialized directly into LockConfiguration. A .gatconfig file is XML whose elements hold a
 * device model id, a description, a JSON envelope carrying the configuration response, and a JSON
 * array of group names. The hex group ids in that array are turned into int arrays before both
 * parts go to CommandModelMapper. Parse failures in either format surface as FileParsingException,
 * and export writes JSON only.
 */
using System.Globalization;
using System.Xml;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.Persistence.Exceptions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LORRIVEX.EcoLockConfigurator.Persistence;
public class ConfigFileImportExport
{
    public static string FILE_FILTER = "Configuration Files (*.json;*.gatconfig)|*.json;*.gatconfig";
    public static string JSON_FILTER = "Configuration File (*.json)|*.json";

    private ILogger _logger;
    public ConfigFileImportExport(ILogger<ConfigFileImportExport> logger)
    {
        _logger = logger;
    }

    public LockConfiguration ParseConfiguration(string filePath)
    {
        FileInfo fileInfo;
        // Any failure building the FileInfo is rethrown as FileNotFoundException, so callers catch
        // one exception type for an unusable path.
        try { fileInfo = new(filePath); } catch (Exception ex) { throw new FileNotFoundException("Load file info failed", ex); }
        if (!fileInfo.Exists)
        {
            throw new FileNotFoundException(filePath + " does not exist");
        }

        // The comparison ignores case, so ".JSON" also selects the JSON parser.
        if (fileInfo.Extension.Equals(".json", StringComparison.OrdinalIgnoreCase))
        {
            return ParseJsonFile(filePath);
        } else if (fileInfo.Extension.Equals(".gatconfig", StringComparison.OrdinalIgnoreCase))
        {
            return ParseOldXmlConfiguration(filePath);
        }
        throw new ArgumentException("File did not end with '.json' or '.gatconfig'");
    }

    public void ExportConfigurations(LockConfiguration config, string filePath)
    {
        // Output is JSON whatever extension filePath has, and ParseConfiguration only reads it
        // back from a file ending in .json.
        var json = JsonConvert.SerializeObject(config);
        File.WriteAllText(filePath, json);
    }

    private LockConfiguration ParseJsonFile(string filePath)
    {
        // The read happens outside the try, so I/O errors propagate unchanged and only
        // deserialization failures become FileParsingException.
        var jsonString = File.ReadAllText(filePath);
        try
        {
            return JsonConvert.DeserializeObject<LockConfiguration>(jsonString);
        } catch
        {
            throw new FileParsingException(filePath);
        }
    }

    /// <summary>
    /// parses .gatconfig to lockconfiguration
    /// </summary>
    /// <param name="xmlFileName"></param>
    private LockConfiguration ParseOldXmlConfiguration(string xmlFileName)
    {
        _logger.LogDebug($"Parse XML file: {xmlFileName} to configuration");

        XmlDocument doc = new XmlDocument();
        // Load also runs before the try, so malformed XML throws its own exception rather than
        // FileParsingException.
        doc.Load(xmlFileName);
        try
        {
            // Item(0) returns null when an element is missing, and the resulting exception is
            // rethrown as FileParsingException by the catch below.
            string deviceModelID = doc.GetElementsByTagName("devicemodelid").Item(0).InnerText;
            string description = doc.GetElementsByTagName("description").Item(0).InnerText;
            G7Communication.EcoLockCommunication.Commands.ReadConfiguration.ConfigurationResponse configurationResponse =
                JToken.Parse(doc.GetElementsByTagName("configuration").Item(0).InnerText).ToObject<G7Communication.EcoLockCommunication.Envelope>().Payload.ToObject<G7Communication.EcoLockCommunication.Commands.ReadConfiguration.ConfigurationResponse>();
            JArray configurationGroupNames = JArray.Parse(doc.GetElementsByTagName("configurationgroupnames").Item(0).InnerText);
            // used to correct the GID from hex string to int array
            foreach (JToken groupName in configurationGroupNames)
            {
                var gid = groupName.SelectToken("GID");
                var replacement = JArray.FromObject(CreateArrayFromHexGid(gid.Value<string>()));
                // Replacing in place mutates configurationGroupNames, so the group response built
                // below sees the int arrays, for example "0A1F" becomes [10, 31].
                gid.Replace(replacement);
            }

            // deviceModelID is parsed as a decimal integer, and non-numeric text also ends in
            // FileParsingException.
            var result = CommandModelMapper.GetConfigurationFromResponse(
                new JObject
                {
                    ["values"] = configurationGroupNames
                }.ToObject<G7Communication.EcoLockCommunication.Commands.ReadConfiguration.ConfigurationGroupResponse>(),
                configurationResponse,
                int.Parse(deviceModelID));
            result.ConfigurationDescription = description;
            return result;
        } catch
        {
            throw new FileParsingException(xmlFileName);
        }
    }

    private int[] CreateArrayFromHexGid(string value)
    {
        // Each entry takes two hex digits, and an odd trailing digit is dropped, so "ABC" gives
        // [171].
        var result = new int[value.Length / 2];
        for (int i = 0; i < result.Length; i++)
        {
            result[i] = int.Parse(value.Substring(i * 2, 2), NumberStyles.HexNumber);
        }
        return result;
    }
}
