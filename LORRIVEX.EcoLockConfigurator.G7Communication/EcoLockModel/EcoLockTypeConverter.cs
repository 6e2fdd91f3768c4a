/*
 * Holds process-wide lookup tables: lock type or article number to display name, and lock type to
 * the lowest BLE firmware version that takes the new BLE update commands. Both are static mutable
 * dictionaries; PatchEcoLockTypeConverterData can add entries from JSON but never replace existing
 * ones. The lookup methods read these tables and fall back to the id as text, the article number
 * itself, or null when a key is missing.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands;
using LORRIVEX.EcoLockConfigurator.Utils;
using System.Text.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel
{
    public static class EcoLockTypeConverter
    {
        /// <summary>
        /// Keys mix small lock type ids and larger numbers that are also matched against parsed
        /// article numbers; id 0 maps to "Unknown", which also catches unparsable article numbers.
        /// </summary>
        public static Dictionary<int, string> LockTypeToName { get; private set; } =
          new Dictionary<int, string>
          {
            { 0, "Unknown" },

            // 7k => 1110 0001x bzw 1111 0000x
            { 49, "LORRIVEX ECO.Sidelock 7000 F/ISO" },
            { 50, "LORRIVEX ECO.Sidelock 7000 BA" },
            { 51, "LORRIVEX ECO.Lock 7000 F/ISO" },
            { 52, "LORRIVEX ECO.Sidelock 7010 F/ISO " },
            { 53, "GL7p.x5xx" },
            { 54, "GL7p.x3xx" },
            { 55, "LORRIVEX ECO.Lock 7100 BA" },
            { 56, "LORRIVEX ECO.Lock 7101 F/ISO" },
            { 57, "LORRIVEX ECO.Lock 7102 F/ISO" },
            { 106, "LORRIVEX ECO.Lock 7102 NW TCOS" },

            { 1111128, "GL7p.2300 BK/GY" },
            { 1111129, "GL7p.3300 BK/GY" },
            { 1111130, "GL7p.3301 BK/GY" },
            { 1111131, "GL7p.3302 BK/GY" },
            { 1111140, "GL7p.2500 BK/GY" },
            { 1111141, "GL7p.3500 BK/GY" },
            { 1111142, "GL7p.3501 BK/GY" },
            { 1111143, "GL7p.3502 BK/GY" },
            { 1113074, "LORRIVEX ECO.Lock 7102 NW TCOS" },

            { 81, "LORRIVEX ECO.Sidelock 7000 BA CardNET" },
            { 82, "LORRIVEX ECO.Sidelock 7000 BA OSS" },
            { 83, "LORRIVEX ECO.Lock 7100 BA CardNET" },
            { 84, "LORRIVEX ECO.Lock 7100 BA OSS" },
            { 85, "LORRIVEX ECO.Doorlock 7100 BA CardNET" },
            { 86, "LORRIVEX ECO.Doorlock 7100 BA OSS" },

            { 1107737, "GL7p.2300 CardNET" },
            { 1107739, "GL7p.3300 CardNET" },
            { 1107741, "GL7p.3301 CardNET" },
            { 1107743, "GL7p.3302 CardNET" },
            { 1111132, "GL7p.2300 BK/GY CardNET " },
            { 1111133, "GL7p.3300 BK/GY CardNET" },
            { 1111134, "GL7p.3301 BK/GY CardNET" },
            { 1111135, "GL7p.3302 BK/GY CardNET" },
                                                             
            { 1107738, "GL7p.2300 OSS" },
            { 1107740, "GL7p.3300 OSS" },
            { 1107742, "GL7p.3301 OSS" },
            { 1107744, "GL7p.3302 OSS" },
            { 1111136, "GL7p.2300 BK/GY OSS" },
            { 1111137, "GL7p.3300 BK/GY OSS" },
            { 1111138, "GL7p.3301 BK/GY OSS" },
            { 1111139, "GL7p.3302 BK/GY OSS" },
                                                             
            { 1105111, "LORRIVEX ECO.Side Lock 7000 NW BA CardNET" },
            { 1106343, "LORRIVEX ECO.Side Lock 7000 NW BA OSS" },
            { 1107407, "LORRIVEX ECO.Lock 7100 NW BA CardNET" },
            { 1107408, "LORRIVEX ECO.Lock 7100 NW BA OSS" },
            };

        /// <summary>
        /// Maps a lock type to the lowest BLE firmware version at which
        /// BLEUpdateUseNewCommandDecider returns true.
        /// </summary>
        public static Dictionary<int, string> BLECommandDecider { get; private set; } =
            new Dictionary<int, string>()
            {
                { 52, "2.5.0" },//wireless updatepackage, Lock7010F/ISO
                { 54, "2.0.0" },
                { 56, "2.0.0" },
                { 53, "2.7.0" },
                { 50, "2.8.1" }

            };


        /// <summary>
        /// Deserializes with System.Text.Json; a JSON null literal gives a null model, so nothing
        /// changes.
        /// </summary>
        public static void PatchEcoLockTypeConverterData(string json)
        {
            var typeMapper = JsonSerializer.Deserialize<TypeMapperModel>(json);

            if (typeMapper != null)
            {
                foreach (var item in typeMapper.LockTypeBLEFirmwareMapper)
                {
                    // Existing keys are kept, so a patch can only add types: an entry for 52 is
                    // ignored, while a key not yet listed is added.
                    if (!BLECommandDecider.ContainsKey(item.Key))
                    {
                        BLECommandDecider.Add(item.Key, item.Value);
                    }
                }

                foreach (var item in typeMapper.LockTypeToNameMapper)
                {
                    if (!LockTypeToName.ContainsKey(item.Key))
                    {
                        LockTypeToName.Add(item.Key, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Unlisted ids come back as their number in text, e.g. 12 gives "12", while 0 gives
        /// "Unknown".
        /// </summary>
        public static string GetDescriptionFromInt(int id)
        {
            var description = id.ToString();
            if (LockTypeToName.TryGetValue(id, out var name))
                description = name;
            return description;
        }

        /// <summary>
        /// determines for ble update between new or old commands by checking the lock type: only used when a delivery information is required
        /// </summary>
        /// <param name="lockTypeId"></param>
        /// <param name="firmwareVersion"></param>
        /// <returns></returns>
        public static bool BLEUpdateUseNewCommandDecider(int lockTypeId, string firmwareVersion)
        {
            // True only for a listed type whose firmware is at least the threshold. For type 53,
            // with threshold "2.7.0", firmware "2.8.0" gives true and "2.6.3" gives false; an
            // unlisted type always gives false.
            if (BLECommandDecider.ContainsKey(lockTypeId))
            {
                var version = BLECommandDecider[lockTypeId];
                var parsedVersion = VersionHelper.SafeParseVersion(version);
                var bleFirmware = VersionHelper.SafeParseVersion(firmwareVersion);

                if (bleFirmware >= parsedVersion)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Starts with the name for DeviceType, which is null when the type is unlisted.
        /// </summary>
        public static string? GetDescriptionFromDeviceInfo(NTGDeviceInfo deviceInfo)
        {
            string? description;

            LockTypeToName.TryGetValue(deviceInfo.DeviceType, out description);

            // For types 53 and 54, a listed article number overrides the type name. Article number
            // "1111140" gives "GL7p.2500 BK/GY"; an unparsable one gives 0 and keeps the type
            // name.
            if (deviceInfo.DeviceType == 53 || deviceInfo.DeviceType == 54)//53 - 7p-x5xx 54 - 7p-x3xx
            {
                var number = 0;
                int.TryParse(deviceInfo.ArticleNumber, out number);
                if (number > 0 && LockTypeToName.ContainsKey(number))
                {
                    LockTypeToName.TryGetValue(number, out description);
                }
            }
            
            return description;
        }

        /// <summary>
        /// Returns the article number itself when it parses to an unlisted number. An unparsable or
        /// null string parses as 0, which maps to "Unknown".
        /// </summary>
        public static string? GetDescriptionFromArticleNumber(string articleNumber)
        {
            string? description = articleNumber;

            int.TryParse(articleNumber, out var result);

            if (LockTypeToName.TryGetValue(result, out var name))
                description = name;

            return description;
        }
    }
}
