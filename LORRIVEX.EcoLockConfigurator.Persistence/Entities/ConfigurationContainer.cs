/*
 * Wraps a LockConfiguration as a LiteDB document with an id, a last-update time and a parent
 * folder. The Configuration getter hands out the result of Clone rather than the held instance,
 * while the setter stores the reference it is given. Name reads and writes the wrapped
 * configuration's description. Equals treats two containers with the same nonzero Id as equal;
 * when the Ids are 0 it compares timestamp, name and configuration.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LiteDB;

namespace LORRIVEX.EcoLockConfigurator.Persistence.Entities;

public class ConfigurationContainer
{
    [BsonId] 
    public int Id { get; set; }

    /// <summary>
    /// Defaults to construction time; PersistenceManager resets it on every update and insert goes
    /// through with this value.
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.Now;

    private LockConfiguration _configuration;
    
    public string Name
    {
        get => _configuration.ConfigurationDescription;
        set
        {
            // With no configuration assigned the new name is dropped, since it is kept only in the
            // description.
            if (_configuration != null)
            {
                _configuration.ConfigurationDescription = value;
            }
        }
    }
    public LockConfiguration Configuration
    {
        get { return _configuration?.Clone(); }
        set
        {
            _configuration = value;
        }
    }
    
    public ConfigurationFolder Parent { get; set; }

    public ConfigurationContainer(LockConfiguration lockConfiguration)
    {
        Configuration = lockConfiguration;
    }

    public ConfigurationContainer()
    {
        
    }

    public override bool Equals(object? obj)
    {
        if (obj is ConfigurationContainer config)
        {
            if (Id == config.Id && Id != 0)
            {
                return true;
            }

            // Only two unsaved containers (both Id 0) reach this with matching Ids, so their
            // contents decide.
            if (Id == config.Id &&
                LastUpdated.Equals(config.LastUpdated) &&
                Name.Equals(config.Name) &&
                _configuration.Equals(config._configuration))
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Saved containers hash by id alone, as Equals matches them; unsaved ones include the
    /// contents.
    /// </summary>
    public override int GetHashCode()
    {
        if (Id != 0)
        {
            return Id.GetHashCode();
        }

        var code = new HashCode();
        code.Add(Id);
        code.Add(Name.GetHashCode());
        code.Add(LastUpdated.GetHashCode());
        code.Add(_configuration.GetHashCode());
        return code.ToHashCode();
    }
}
