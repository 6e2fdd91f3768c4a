/*
 * Describes one configuration write to the lock: a group id array, an item id, a value type and a
 * dynamic value. The class-level JsonConverter attribute routes serialization through
 * WriteConfigurationRequestJsonConverter, so the JsonProperty names here take effect only as far
 * as that converter uses them. Equals and GetHashCode compare requests by content, not by
 * reference.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Common;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.Commands.WriteConfiguration
{
    [CommandName("GRWriteConfig")]
    [JsonConverter(typeof(WriteConfigurationRequestJsonConverter))]
    public class WriteConfigurationRequest : IRequest
    {
        /// <summary>
        /// Get the Configuration Group Id
        /// </summary>
        [JsonProperty("GID")]
        public int[] GroupId { get; set; }

        /// <summary>
        /// Gets the Configuration Item Id
        /// </summary>
        [JsonProperty("ItemID")]
        public int ItemId { get; set; }

        /// <summary>
        /// Gets the type of the Configuration value
        /// </summary>
        [JsonProperty("T")]
        public ConfigurationValueType Type { get; set; }

        /// <summary>
        /// Gets the Configurations Lock related value
        /// </summary>
        [JsonProperty("Val")]
        public dynamic Value { get; set; }

        /// <summary>
        /// GroupId arrays match element by element when both are set. Otherwise == makes two nulls
        /// equal and a null against an array unequal. Type is not compared, and Value uses == bound
        /// at runtime to the stored values' types.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is WriteConfigurationRequest == false) return false;
            WriteConfigurationRequest other = (WriteConfigurationRequest)obj;
            bool GroupIdEquals;
            if (GroupId != null && other.GroupId != null)
            {
                GroupIdEquals = GroupId.SequenceEqual(other.GroupId);
            }
            else
            {
                GroupIdEquals = GroupId == other.GroupId;
            }

            return (GroupIdEquals) && ItemId == other.ItemId && Value == other.Value;
        }
        /// <summary>
        /// Hashes the same fields Equals checks; a null GroupId adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hashCode = new();
            if (GroupId != null)
            {
                for (int i = 0; i < GroupId.Length; i++)
                {
                    hashCode.Add(GroupId[i]);
                }
            }
            hashCode.Add(ItemId);
            hashCode.Add(Value);
            return hashCode.ToHashCode();
        }
    }
}
