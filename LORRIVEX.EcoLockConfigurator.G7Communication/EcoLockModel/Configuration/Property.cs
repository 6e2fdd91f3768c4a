/*
 * Represents one configuration item, addressed by a group id path and an ItemId, with its value,
 * allowed values, limits, help and default data. Equals compares address, Name and Value;
 * GetHashCode hashes the same fields, and GetHashCodeWithoutValues hashes the address alone. Clone
 * gives a shallow copy.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using System.ComponentModel;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration
{
    [Serializable]
    public class Property : IConfiguration
    {
        /// <summary>
        /// Defaults to the one-element path [0].
        /// </summary>
        public int[] GroupId { get; set; } = new int[1];
        public int ItemId { get; set; }
        public string Name { get; set; }
        public dynamic Value { get; set; }
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Lists the allowed values; EcoLock.Mode reads the stored Value as an index into this
        /// array.
        /// </summary>
        public dynamic[] PossibleValues { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        /// <summary>
        /// a help text below the property
        /// </summary>
        public int HelpId { get; set; }
        /// <summary>
        /// the default value of the property
        /// </summary>
        public object DefaultValue { get; set; }
        /// <summary>
        /// the type for wich the the property value object can be casted
        /// </summary>
        public ConfigurationValueType Type { get; set; }

        public Property Clone()
        {
            // MemberwiseClone is shallow: the copy shares the GroupId and PossibleValues arrays
            // with the original, so changing their elements changes both.
            return (Property)this.MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            if(obj is not Property)
                return false;
            

            var comparable = (Property)obj;

            // Paths are compared element by element; two null paths count as equal, one null path
            // as different.
            var groupIdEqual = GroupId == null || comparable.GroupId == null
                ? GroupId == comparable.GroupId
                : GroupId.SequenceEqual(comparable.GroupId);

            // Value is compared with == resolved at run time on the actual value types, so two
            // boxed ints of 5 compare equal through dynamic.
            return groupIdEqual && ItemId == comparable.ItemId && Name == comparable.Name && Value == comparable.Value;
        }
        public override int GetHashCode()
        {
            HashCode hashCode = new HashCode();

            // Each path element is added in order, so [1, 2] and [2, 1] hash differently.
            for (int i = 0; i < GroupId.Length; i++) hashCode.Add(GroupId[i]);

            hashCode.Add(ItemId);
            hashCode.Add(Name);
            hashCode.Add(Value);

            return hashCode.ToHashCode();
        }

        /// <summary>
        /// Two items with the same GroupId path and ItemId give the same result whatever their Name
        /// or Value.
        /// </summary>
        public int GetHashCodeWithoutValues()
        {
            HashCode hashCode = new HashCode();

            for (int i = 0; i < GroupId.Length; i++) hashCode.Add(GroupId[i]);

            hashCode.Add(ItemId); 

            return hashCode.ToHashCode();
        }
    }
}
