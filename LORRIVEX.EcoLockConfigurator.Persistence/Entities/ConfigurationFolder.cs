/*
 * Folder node of the configuration tree, stored in LiteDB with a parent, child folders and the
 * configuration containers it holds. Equality and hashing use Id, Name and LastUpdated only,
 * ignoring both lists, so renaming or re-timestamping a folder makes it unequal to copies loaded
 * earlier.
 */
using LiteDB;

namespace LORRIVEX.EcoLockConfigurator.Persistence.Entities;

public class ConfigurationFolder
{
    [BsonId] 
    public int Id { get; set; }

    public string Name { get; set; }

    public ConfigurationFolder Parent { get; set; }

    public DateTime LastUpdated { get; set; } = DateTime.Now;

    public List<ConfigurationFolder> ChildFolders { get; set; } = new();

    public List<ConfigurationContainer> Configurations { get; set; } = new();
    /// <summary>
    /// List.Remove calls in PersistenceManager find folders through this comparison, so all three
    /// fields must match.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is ConfigurationFolder configurationFolder)
        {
            if (Id == configurationFolder.Id && LastUpdated.Equals(configurationFolder.LastUpdated) && Name.Equals(configurationFolder.Name))
            {
                return true;
            }
        }

        return false;
    }

    public override int GetHashCode()
    {
        var code = new HashCode();
        code.Add(Id);
        code.Add(Name.GetHashCode());
        code.Add(LastUpdated.GetHashCode());
        return code.ToHashCode();
    }
}
