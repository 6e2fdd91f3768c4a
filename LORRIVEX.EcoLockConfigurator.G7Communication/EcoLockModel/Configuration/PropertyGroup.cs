namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration
{
    /// <summary>
    /// One node of the settings tree: its child groups and its own settings, each keyed by its id
    /// at this level. Equality and hashes follow the keys, not the order of insertion.
    /// </summary>
    [Serializable]
    public class PropertyGroup : IConfiguration
    {
        public int[] GroupId { get; set; } = new int[1];
        public string Name { get; set; }
        /// <summary>
        /// The group's own id at its level (the last id of GroupId); sibling groups are shown in
        /// this order.
        /// </summary>
        public int LevelId { get; set; }
        public Dictionary<int, PropertyGroup> PropertyGroups { get; set; } = new();
        public Dictionary<int, Property> Properties { get; set; } = new();

        public PropertyGroup()
        {
        }

        public PropertyGroup(int[] groupId, string name)
        {
            GroupId = groupId;
            Name = name;
            LevelId = groupId[groupId.Length - 1];
        }

        public override bool Equals(object obj)
        {
            return obj is PropertyGroup group && Name == group.Name &&
                SameContent(Properties, group.Properties) && SameContent(PropertyGroups, group.PropertyGroups);
        }

        public override int GetHashCode()
        {
            return Hash(p => p.GetHashCode(), g => g.GetHashCode(), Name);
        }

        /// <summary>
        /// Depends only on which groups and settings exist where, so changed values or names keep
        /// the hash, while an added or removed setting changes it.
        /// </summary>
        public int GetHashCodeWithoutValues()
        {
            return Hash(p => p.GetHashCodeWithoutValues(), g => g.GetHashCodeWithoutValues(), null);
        }

        private static bool SameContent<T>(Dictionary<int, T> items, Dictionary<int, T> other)
        {
            return items.Count == other.Count && items.All(item => other.TryGetValue(item.Key, out var value) && Equals(item.Value, value));
        }

        private int Hash(Func<Property, int> propertyHash, Func<PropertyGroup, int> groupHash, string? name)
        {
            HashCode hash = new HashCode();
            hash.Add(name);
            foreach (var item in Properties.OrderBy(item => item.Key)) hash.Add(propertyHash(item.Value));
            foreach (var group in PropertyGroups.OrderBy(group => group.Key))
            {
                hash.Add(group.Key);
                hash.Add(groupHash(group.Value));
            }

            return hash.ToHashCode();
        }
    }
}
