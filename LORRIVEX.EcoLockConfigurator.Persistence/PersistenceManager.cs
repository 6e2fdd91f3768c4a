/*
 * Stores a tree of configuration folders and containers in a LiteDB file, in two collections,
 * "folders" and "configurations", linked by DbRef references. Each public method opens its own
 * LiteDatabase on the configured path, loads the documents it needs with Include so references
 * come back filled in, edits the parent and child lists on both sides, and writes them back before
 * the database is disposed. Folder id 1 is the root and is created on first load. Names must be
 * unique among the entries of one folder, which insert and move methods enforce with
 * NameAlreadyExistsException.
 */
using System.Linq.Expressions;
using LORRIVEX.EcoLockConfigurator.Persistence.Entities;
using LORRIVEX.EcoLockConfigurator.Persistence.Exceptions;
using LORRIVEX.EcoLockConfigurator.Settings;
using LiteDB;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace LORRIVEX.EcoLockConfigurator.Persistence;

public class PersistenceManager
{
    private ILogger _logger;
    private string _dbFile;

    public PersistenceManager(ILogger<PersistenceManager> logger, IOptions<AppConfig> config)
    {
        _logger = logger;
        // Joined by plain concatenation, so ApplicationData must end with a path separator for the
        // file to land inside that directory.
        _dbFile = config.Value.ApplicationData + config.Value.DatabaseName;
        
        // Registered on the global mapper, so it applies to every LiteDatabase here; stored
        // documents hold only the referenced ids, and reads need Include to load the referenced
        // documents.
        BsonMapper.Global.Entity<ConfigurationFolder>()
            .DbRef(x => x.Configurations, "configurations")
            .DbRef(x => x.ChildFolders, "folders")
            .DbRef(x => x.Parent, "folders");
        
        BsonMapper.Global.Entity<ConfigurationContainer>()
            .DbRef(x => x.Parent, "folders");
    }

    /// <summary>
    /// Only one level is resolved: child folders and configurations come back in full, but their
    /// own children are references carrying just the Id, needing another LoadFolder call.
    /// </summary>
    public ConfigurationFolder LoadFolder(int id = 1)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var folders = db.GetCollection<ConfigurationFolder>("folders");
            var root = folders.Include(x => x.ChildFolders)
                .Include(x => x.Configurations)
                .FindById(id);
            
            // Only id 1 is created on demand: in an empty collection the auto-increment int id
            // gives the new "root" folder Id 1. Any other missing id returns null.
            if(id == 1 && root == null)
            {
                root = new ConfigurationFolder()
                {
                    Name = "root"
                };
                folders.Insert(root);
            }

            return root;
        }
    }
    
    public void UpdateConfiguration(ConfigurationContainer config)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var configurations = db.GetCollection<ConfigurationContainer>("configurations");
            // The caller's object replaces the stored one, but Parent is restored from the stored
            // copy, so a configuration cannot be moved through this method; config.Id must already
            // be stored.
            config.Parent = configurations.Include(x => x.Parent).FindById(config.Id).Parent;
            config.LastUpdated = DateTime.Now;
            configurations.Update(config);
        }
    }
    
    public void UpdateFolder(ConfigurationFolder folder)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var folders = db.GetCollection<ConfigurationFolder>("folders");
            var storedFolder = folders.Include(x => x.Configurations)
                .Include(x => x.ChildFolders)
                .Include(x => x.Parent).FindById(folder.Id);
            // Only Name and LastUpdated are taken from the caller; the stored lists and parent are
            // kept, so edits to the caller's lists are ignored.
            storedFolder.Name = folder.Name;
            storedFolder.LastUpdated = DateTime.Now;
            
            folders.Update(storedFolder);
        }
    }
    
    public void InsertFolder(int parentFolderId, ConfigurationFolder folder)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var folders = db.GetCollection<ConfigurationFolder>("folders");
            var parent = folders.Include(x => x.ChildFolders).FindById(parentFolderId);
            
            // Uniqueness is checked only among the parent's direct child folders.
            if (parent.ChildFolders.Exists(x => x.Name == folder.Name))
            {
                throw new NameAlreadyExistsException();
            }
            
            folder.Parent = parent;
            // Insert assigns the new folder its Id; adding it to the parent's DbRef list
            // afterwards makes the stored reference carry that Id rather than 0.
            folders.Insert(folder);
            parent.ChildFolders.Add(folder);
            
            folders.Update(parent);
        }
    }
    
    public void InsertConfiguration(int folderId, ConfigurationContainer configuration)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var configurations = db.GetCollection<ConfigurationContainer>("configurations");
            var folders = db.GetCollection<ConfigurationFolder>("folders");

            // Creates the GUID index on first use and reuses it later; duplicate GUIDs are
            // rejected across the whole database, not only within the folder.
            configurations.EnsureIndex(x => x.Configuration.GUID);
            if (configurations.Exists(x => x.Configuration.GUID == configuration.Configuration.GUID))
            {
                throw new ArgumentException("Configuration already in db");
            }
            
            var folder = folders
                .Include(x => x.ChildFolders)
                .Include(x => x.Configurations)
                .FindById(folderId);
            
            if(folder.Configurations.Exists(x => x.Name.Equals(configuration.Name)))
            {
                throw new NameAlreadyExistsException();
            }
            
            configuration.Parent = folder;
            // Inserted before joining the folder's list for the same reason as folders: the
            // reference needs the assigned Id.
            configurations.Insert(configuration);
            
            
            folder.Configurations.Add(configuration);
            folders.Update(folder);
        }
    }
    
    public void DeleteFolder(int folderId)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            DeleteFolderRecursive(folderId, db);
        }
    }

    private void DeleteFolderRecursive(int folderId, LiteDatabase db)
    {
        var configurations = db.GetCollection<ConfigurationContainer>("configurations");
        var folders = db.GetCollection<ConfigurationFolder>("folders");

        var folder = folders.Include(x => x.Configurations)
            .Include(x => x.ChildFolders)
            .Include(x => x.Parent)
            .FindById(folderId);
        
        // Depth-first: each child's call unlinks it from this folder's stored document, while the
        // in-memory list being iterated stays unchanged, so the loop continues.
        foreach (var childFolder in folder.ChildFolders)
        {
            DeleteFolderRecursive(childFolder.Id, db);
        }
        
        // No list update is needed here because this folder's own document is deleted at the end.
        foreach (var config in folder.Configurations)
        {
            configurations.Delete(config.Id);
        }

        if(folder.Parent != null)
        {
            // The parent is reloaded with Include because folder.Parent carries only an Id, and
            // Remove needs the Name and LastUpdated that Equals compares.
            var parent = folders.Include(x => x.Configurations)
                .Include(x => x.ChildFolders)
                .Include(x => x.Parent)
                .FindById(folder.Parent.Id);
            parent.ChildFolders.Remove(folder);
            folders.Update(parent);
        }
        
        folders.Delete(folder.Id);
    }

    public void DeleteConfiguration(int configurationId)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var configurations = db.GetCollection<ConfigurationContainer>("configurations");
            var folders = db.GetCollection<ConfigurationFolder>("folders");

            var config = configurations.Include(x => x.Parent).FindById(configurationId);
            var parent = folders.Include(x => x.ChildFolders)
                .Include(x => x.Parent)
                .Include(x => x.Configurations)
                .FindById(config.Parent.Id);
            // Remove matches through ConfigurationContainer.Equals, which for a saved container
            // compares the Id alone.
            parent.Configurations.Remove(config);
            folders.Update(parent);
            // The configuration is unlinked from its folder first, then deleted.
            configurations.Delete(configurationId);
        }
    }
    
    public void MoveFolder(int targetFolderId, int destinationFolderId)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var configurations = db.GetCollection<ConfigurationContainer>("configurations");
            var folders = db.GetCollection<ConfigurationFolder>("folders");
            
            // The target must have a parent, so the root folder cannot be moved.
            var targetFolder = folders.Include(x => x.Configurations)
                .Include(x => x.Parent).FindById(targetFolderId);
            var oldParent = folders.Include(x => x.Configurations)
                .Include(x => x.ChildFolders)
                .Include(x => x.Parent)
                .FindById(targetFolder.Parent.Id);
            
            var newParent = folders.Include(x => x.Configurations)
                .Include(x => x.ChildFolders)
                .Include(x => x.Parent)
                .FindById(destinationFolderId);

            // A folder cannot move into itself or into one of its own subfolders.
            for (var ancestor = newParent; ancestor != null; ancestor = ancestor.Parent == null ? null : folders.FindById(ancestor.Parent.Id))
            {
                // Example: moving folder 3 into its grandchild 7 visits 7, then 7's parent 5, then
                // 3 and throws; a lookup without Include still yields the Parent Id needed to
                // climb.
                if (ancestor.Id == targetFolderId)
                {
                    throw new ArgumentException("Folder cannot be moved into itself or its subfolders");
                }
            }

            // Moving a folder into the parent it already has throws here, as it finds its own
            // name. Checks run before any write, so a rejected move leaves the database unchanged.
            if (newParent.ChildFolders.Exists(x => x.Name == targetFolder.Name))
            {
                throw new NameAlreadyExistsException();
            }
            
            oldParent.ChildFolders.Remove(targetFolder);
            folders.Update(oldParent);

            newParent.ChildFolders.Add(targetFolder);
            targetFolder.Parent = newParent;
            folders.Update(newParent);
            // targetFolder was loaded without including ChildFolders, but its list still holds the
            // child ids and DbRef stores only ids, so saving it keeps its children.
            folders.Update(targetFolder);
        }
    }
    
    public void MoveConfiguration(int targetConfigurationId, int destinationFolderId)
    {
        using (var db = new LiteDatabase(_dbFile))
        {
            var configurations = db.GetCollection<ConfigurationContainer>("configurations");
            var folders = db.GetCollection<ConfigurationFolder>("folders");
            
            var targetConfiguration = configurations.Include(x => x.Parent).FindById(targetConfigurationId);
            var oldParent = folders.Include(x => x.Configurations)
                .Include(x => x.ChildFolders)
                .Include(x => x.Parent)
                .FindById(targetConfiguration.Parent.Id);
            
            var newParent = folders.Include(x => x.Configurations)
                .Include(x => x.ChildFolders)
                .Include(x => x.Parent)
                .FindById(destinationFolderId);

            // As with folders, moving into the current folder throws because the configuration
            // finds its own name.
            if (newParent.Configurations.Exists(x => x.Name == targetConfiguration.Name))
            {
                throw new NameAlreadyExistsException();
            }
            
            // Removed by Id through ConfigurationContainer.Equals, then the old parent is saved
            // before the new one is linked.
            oldParent.Configurations.Remove(targetConfiguration);
            folders.Update(oldParent);

            newParent.Configurations.Add(targetConfiguration);
            targetConfiguration.Parent = newParent;
            folders.Update(newParent);
            // Saves the container with its new Parent reference, so both sides of the link match.
            configurations.Update(targetConfiguration);
        }
    }
}
