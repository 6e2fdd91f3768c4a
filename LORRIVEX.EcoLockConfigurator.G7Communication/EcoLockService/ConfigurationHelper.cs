using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;

public static class ConfigurationHelper
{
    /// <summary>
    /// Merges a new configuration with an old configuration.
    /// Properties of the old configuration that are not present in the new configuration will be added from the old configuration.
    /// Properties with the same ID that are not read only will be overwritten by the old configuration.
    /// </summary>
    /// <param name="newConfig">The new configuration to merge (a copy of it is modified and returned)</param>
    /// <param name="oldConfig">The old configuration to merge</param>
    /// <returns>The merged configuration</returns>
    public static LockConfiguration MergeConfig(LockConfiguration newConfig, LockConfiguration oldConfig)
    {
        // Working on a clone leaves the caller's new configuration untouched; the old one is only
        // read.
        newConfig = newConfig.Clone();
        RecursiveMergeOfPropertyGroups(newConfig, oldConfig);
        return newConfig;
    }

    /// <summary>
    /// Walks the old configuration tree depth first, looking up each property in the merged result
    /// by group and item ID, so nesting depth in the old tree does not matter.
    /// </summary>
    private static void RecursiveMergeOfPropertyGroups(LockConfiguration newConfiguration, PropertyGroup currentGroup)
    {

        foreach (var keyValuePair in currentGroup.Properties)
        {
            var newProperty = newConfiguration.GetItem(keyValuePair.Value.GroupId, keyValuePair.Value.ItemId);
            if (newProperty is not null)
            {
                // Update if not read only
                if (!newProperty.ReadOnly)
                {
                    // Read-only values stay as the new configuration defines them; only writable
                    // ones take the old value.
                    newProperty.Value = keyValuePair.Value.Value;
                }
            }
            else
            {
                // Neue Eigenschaft hinzufügen
                newConfiguration.AddConfigurationItem(keyValuePair.Value.Clone());
            }
        }

        foreach (var keyValuePair in currentGroup.PropertyGroups)
        {
            RecursiveMergeOfPropertyGroups(newConfiguration, keyValuePair.Value);
        }
    }

    /// <summary>
    /// Unlike MergeConfig, this never adds entries, so the result keeps exactly the shape of the
    /// current lock configuration.
    /// </summary>
    public static LockConfiguration MergeValidValues(LockConfiguration currentLockConfig, LockConfiguration mappedConfig)
    {
        currentLockConfig = currentLockConfig.Clone();
        RecursiveValueMerge(currentLockConfig, mappedConfig);
        return currentLockConfig;
    }

    private static void RecursiveValueMerge(LockConfiguration newConfig, PropertyGroup currentGroup)
    {
        foreach (var keyValuePair in currentGroup.Properties)
        {
            Property? newProperty = newConfig.GetItem(keyValuePair.Value.GroupId, keyValuePair.Value.ItemId);
            // A value is copied only when the types match, so a mapped value of another type never
            // lands in a property; unknown IDs are skipped rather than added.
            if (newProperty is not null && !newProperty.ReadOnly && newProperty.Type == keyValuePair.Value.Type)
            {
                newProperty.Value = keyValuePair.Value.Value;
            }
        }

        foreach (var keyValuePair in currentGroup.PropertyGroups)
        {
            RecursiveValueMerge(newConfig, keyValuePair.Value);
        }
    }
}
