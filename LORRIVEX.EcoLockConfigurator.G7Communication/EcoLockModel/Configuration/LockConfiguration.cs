/*
 * Holds a lock's configuration as a tree of property groups keyed by integer ids, rooted in the
 * inherited PropertyGroups dictionary. A group is addressed by an id path such as [2, 5] (group 5
 * inside top-level group 2), and an item by that path plus its ItemId.
 * GetOrCreateConfigurationGroup walks a path and creates any missing levels; AddGroup and
 * AddConfigurationItem build the tree through it. GetGroupId walks a path without changing
 * anything and gives null on the first missing step, which GetItem passes on. Clone makes a deep
 * copy by a Newtonsoft JSON round trip.
 */
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration
{
    [Serializable]
    public class LockConfiguration : PropertyGroup, IConfiguration
    {
        /// <summary>
        /// Each new instance gets its own GUID, and the description defaults to the local creation
        /// time as text; Equals and GetHashCode ignore both.
        /// </summary>
        public Guid GUID { get; set; } = Guid.NewGuid();
        public string ConfigurationDescription { get; set; } = DateTime.Now.ToString();

        public int LockType { get; set; } = -1;
        /// <summary>
        /// The root group gets the one-element id path [0] and the name "root".
        /// </summary>
        public LockConfiguration(int lockType) : base(new int[1], "root")
        {
            LockType = lockType;
        }

        /// <summary>
        /// Public parameterless constructor; Newtonsoft's JsonConvert in Clone can build the object
        /// through it and then fill the settable properties.
        /// </summary>
        public LockConfiguration() : base()
        {
        }

        public LockConfiguration(int lockType, Dictionary<int,PropertyGroup> rootElement) : base(new int[1], "root")
        {
            LockType = lockType;
            // The given dictionary becomes the root level itself, so later changes to the tree
            // also show in the caller's dictionary.
            PropertyGroups = rootElement;
        }

        /// <summary>
        /// Finds or creates the group at the path and sets its name, overwriting any earlier name,
        /// including the empty name given to groups created on the way.
        /// </summary>
        public void AddGroup(int[] groupId, string name)
        {
            GetOrCreateConfigurationGroup(groupId).Name = name;
        }

        public void AddConfigurationItem(Property item)
        {            
            // Missing groups along item.GroupId are created first, so items can be added before
            // their groups are named.
            GetOrCreateConfigurationGroup(item.GroupId).Properties.Add(item.ItemId, item);
        }

        public Property? GetItem(int[] groupId, int itemId)
        {
            var group = GetGroupId(groupId);

            if(group == null)
                return null;

            // Gives null when the group exists but has no item with this id.
            return group.Properties.GetValueOrDefault(itemId);
        }

        public List<Property> GetAllConfigurationItems()
        {
            List<Property> items = new List<Property>();
            // Depth first: each top-level group's own items come before those of its subgroups, in
            // dictionary enumeration order.
            foreach (var property in PropertyGroups.Values)
            {
                GetConfigurationItemsFromConfigurationGroup(items, property);                 
            }
           

            return items;
        }

        /// <summary>
        /// The path must hold at least one id, since the last id is read after the loop. Trace for
        /// [2, 5]: root has 2, so previous becomes root and current becomes group 2's children;
        /// those have 5, so previous becomes group 2's children; the result is previous[5], the
        /// group at 2 then 5.
        /// </summary>
        private PropertyGroup? GetGroupId(int[] groupId)
        {
            var currentPropertyGroup = PropertyGroups;
            var previousPropertyGroup = PropertyGroups;

            

            for (int i = 0; i < groupId.Length; i++)
            {
                if (currentPropertyGroup.ContainsKey(groupId[i]))
                {
                    previousPropertyGroup = currentPropertyGroup;
                    // The loop descends into child dictionaries, so after the last step previous
                    // holds the level that contains the wanted group.
                    currentPropertyGroup = currentPropertyGroup.GetValueOrDefault(groupId[i]).PropertyGroups;
                    continue;
                }
                else
                {
                    return null;
                }
            }

            // Looking the last id up in previous, not current, returns the group itself rather
            // than its children.
            return previousPropertyGroup.GetValueOrDefault(groupId[groupId.Length - 1]);
        }

        /// <summary>
        /// Same walk as GetGroupId, but a missing level is added. For [2, 5] where only 2 exists,
        /// group 5 is created under group 2 with GroupId [2, 5] and returned; the path must not be
        /// empty.
        /// </summary>
        private PropertyGroup GetOrCreateConfigurationGroup(int[] groupId)
        {
            var currentPropertyGroup = PropertyGroups;
            var previousPropertyGroup = PropertyGroups;

            for (int i = 0; i < groupId.Length; i++)
            {
                if (currentPropertyGroup.ContainsKey(groupId[i]))
                {
                    previousPropertyGroup = currentPropertyGroup;
                    currentPropertyGroup = currentPropertyGroup.GetValueOrDefault(groupId[i]).PropertyGroups;
                    continue;
                }
                else
                {
                    // Previous moves in step with current here too, so the final lookup finds the
                    // newly created group.
                    previousPropertyGroup = currentPropertyGroup;
                    // A newly created group is given the id path up to this level and an empty
                    // name.
                    var newGroup = new PropertyGroup(groupId[..(i + 1)],"");
                    currentPropertyGroup.Add(groupId[i], newGroup);
                    currentPropertyGroup = newGroup.PropertyGroups;
                }
            }

            return previousPropertyGroup.GetValueOrDefault(groupId[groupId.Length - 1]);
        }

        private void GetConfigurationItemsFromConfigurationGroup(List<Property> items, PropertyGroup currentGroup)
        {
            // Adds the group's own items before recursing, so parents' items come before
            // children's.
            items.AddRange(currentGroup.Properties.Values);

            foreach (var nextGroup in currentGroup.PropertyGroups.Values)
            {
                GetConfigurationItemsFromConfigurationGroup(items, nextGroup);
            }
        }

        /// <summary>
        /// Two configurations are equal when they share LockType and their top-level groups match
        /// one by one, in enumeration order, by PropertyGroup's own equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not LockConfiguration)
                return false;

            var compareConfig = obj as LockConfiguration;


            return LockType == compareConfig.LockType && 
                PropertyGroups.Values.SequenceEqual(compareConfig.PropertyGroups.Values);
        }

        /// <summary>
        /// Uses only LockType and the top-level groups, the same data Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();

            hash.Add(LockType);
            // Combines the top-level groups in the order Equals compares them.
            foreach (var group in PropertyGroups.Values) hash.Add(group);

            return hash.ToHashCode();
        }

        public LockConfiguration Clone()
        {
            // Copies every serialized member, including GUID and description, so the copy keeps
            // the same GUID.
            string jsonString = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<LockConfiguration>(jsonString);
        }
    }
}
