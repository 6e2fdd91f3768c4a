/*
 * Hand-written serializer for a configuration write: WriteJson emits an object with the group path
 * under "GID", the item under "ItemID" and the new value under "Val". It picks the JSON type of
 * "Val" from the entry's value type. Reading is not supported.
 */
using System;
using Newtonsoft.Json;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration;

public class WriteConfigurationRequestJsonConverter : JsonConverter
{
    /// <summary>
    /// Throws, so the converter only works where Newtonsoft applies it without asking, as through a
    /// JsonConverter attribute; adding it to a serializer's converter list would throw at the first
    /// CanConvert check.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        throw new NotSupportedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        WriteConfigurationRequest request = (WriteConfigurationRequest)value;
        writer.WriteStartObject();
        writer.WritePropertyName("GID");
        writer.WriteStartArray();
        for (int i = 0; i < request.GroupId.Length; i++)
        {
            writer.WriteValue(request.GroupId[i]);
        }

        writer.WriteEndArray();
        writer.WritePropertyName("ItemID");
        writer.WriteValue(request.ItemId);
        writer.WritePropertyName("Val");
        switch (request.Type)
        {
            case ConfigurationValueType.BOOL:
                // A bool or its text; case and surrounding spaces are ignored, so " True " becomes
                // true; any other text throws instead of sending a value the lock would reject.
                switch (request.Value.ToString().ToLower().Trim())
                {
                    case "true":
                        writer.WriteValue(true);
                        break;
                    case "false":
                        writer.WriteValue(false);
                        break;
                    default: throw new Exception("Configuration Parameter boolean - Parsing Exception");
                }

                break;
            case ConfigurationValueType.HEX_STR or ConfigurationValueType.PRINT_STR or ConfigurationValueType.NUMBER_STR
                or ConfigurationValueType.UTCTIME or ConfigurationValueType.IP_ADDRESS:
                writer.WriteValue(request.Value);
                break;
            // Written without conversion, unlike the numeric path below.
            case ConfigurationValueType.DECIAML:
                writer.WriteValue(request.Value);
                break;
            case ConfigurationValueType.BYTE or ConfigurationValueType.DWORD or ConfigurationValueType.DAYS_SINCE or 
                ConfigurationValueType.VALUE_LIST
                or ConfigurationValueType.DWORD or ConfigurationValueType.STRING_PASSWORD or ConfigurationValueType.HEX_STR_PASSWORD:
            default:
                // Numeric and remaining types: text that Int32.Parse accepts goes out as a JSON
                // number, and anything else, including text that fails to parse or overflows, goes
                // out unchanged. For example, " 42" gives 42, "3000000000" overflows and is sent
                // as given, and "0x10" stays text. WORD and SECS_SINCE reach this point through
                // default.
                try
                {
                    writer.WriteValue(Int32.Parse(request.Value));
                }
                catch
                {
                    writer.WriteValue(request.Value);
                }

                break;
        }

        writer.WriteEndObject();
    }
}
