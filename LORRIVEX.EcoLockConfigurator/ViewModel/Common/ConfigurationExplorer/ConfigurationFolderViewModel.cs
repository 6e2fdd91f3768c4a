/*
 * Shows a configuration folder in the explorer and builds its child entries. Items creates new
 * view models on every read: a return entry when the folder has a parent, then one per child
 * folder, then one per configuration. All of them share this folder's parent
 * ConfigurationsViewModel. SortItems reorders the entity's own lists in place, so the next Items
 * read shows the new order. Equality and hashing follow the Folder entity.
 */
using FontAwesome5;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.Persistence.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationExplorer
{
    public class ConfigurationFolderViewModel : ViewModelBase, IExplorerItemViewModel
    {
        private ConfigurationsViewModel _parent;        

        public static EFontAwesomeIcon Icon => EFontAwesomeIcon.Duotone_Folder;
    
        public ConfigurationFolder Folder { get; set; }

        public List<RelayCommand> Commands { get; set; } = new();        

        public static bool ContextMenu => true;

        public ConfigurationFolderViewModel(ConfigurationFolder folder, ConfigurationsViewModel parent)
        {
            _parent = parent;
           
            Folder = folder;

            Commands.Add(new RelayCommand("Rename Folder", (_) => { RenameCommand(); }));
            Commands.Add(new RelayCommand("Delete Folder", (_) => { DeleteCommand(); }));
        }

        public string Name
        {
            get => Folder.Name;
            set
            {
                if (Folder.Name != value)
                {
                    Folder.Name = value;
                    OnPropertyChanged(nameof(Name));
                }                    
            }
        }

        public DateTime LastUpdated
        {
            get => Folder.LastUpdated;
        }

        /// <summary>
        /// Method to re-sort the configuration explorer either by name, last updated date, or lock type.
        /// </summary>
        /// <param name="sortValue">Determines the sorting property. Valid strings are 'Name', 'Last Updated' or 'LockType'.</param>
        public void SortItems(string sortValue)
        {
            // The current order is copied before sorting. Comparing against the copy afterwards
            // lets a repeated sort on the same key toggle the direction.
            var containersBefore = new List<ConfigurationContainer>(Folder.Configurations);
            var foldersBefore = new List<ConfigurationFolder>(Folder.ChildFolders);

            switch (sortValue)
            {
                // string.Compare is culture-sensitive and places null names first.
                case "Name":

                    // The configurations always haven to be sorted alphabetically primarily
                    Folder.Configurations.Sort((ConfigurationContainer x, ConfigurationContainer y) => { return string.Compare(x.Name, y.Name); });

                    // Additionally sort the folders
                    Folder.ChildFolders.Sort((ConfigurationFolder x, ConfigurationFolder y) => { return string.Compare(x.Name, y.Name); });

                    // If sorting changed nothing, the list was already ascending, so it is flipped
                    // to descending. Example: names A, B, C sort to A, B, C, which equals the
                    // copy, so the result is C, B, A. A second call sorts back to A, B, C, which
                    // differs, so it stays ascending.
                    if (containersBefore.SequenceEqual(Folder.Configurations))
                    {
                        Folder.Configurations.Reverse();
                    }

                    if (foldersBefore.SequenceEqual(Folder.ChildFolders))
                    {
                        Folder.ChildFolders.Reverse();
                    }

                    break;
                // Configurations go oldest first, but child folders are still ordered by name.
                // Each list toggles its direction on its own.
                case "Last Updated":

                    // The configurations always haven to be sorted by their last updated date primarily
                    Folder.Configurations.Sort((ConfigurationContainer x, ConfigurationContainer y) => { return DateTime.Compare(x.LastUpdated, y.LastUpdated); });

                    // Additionally sort the folders
                    Folder.ChildFolders.Sort((ConfigurationFolder x, ConfigurationFolder y) => { return string.Compare(x.Name, y.Name); });

                    if (containersBefore.SequenceEqual(Folder.Configurations))
                    {
                        Folder.Configurations.Reverse();
                    }

                    if (foldersBefore.SequenceEqual(Folder.ChildFolders))
                    {
                        Folder.ChildFolders.Reverse();
                    }

                    break;
                // Only configurations are reordered here; child folders keep their current order.
                // Any other sortValue leaves both lists untouched.
                case "LockType":

                    // The configurations always haven to be sorted numerically to their lock type primarily
                    Folder.Configurations.Sort((ConfigurationContainer x, ConfigurationContainer y) => {                         
                        return x.Configuration.LockType.CompareTo(y.Configuration.LockType);
                    });

                    if (containersBefore.SequenceEqual(Folder.Configurations))
                    {
                        Folder.Configurations.Reverse();
                    }

                    break;
            }
        }

        public List<IExplorerItemViewModel> Items
        {
            get
            {
                // Each read returns new instances, so bindings get fresh objects and no state kept
                // on earlier instances carries over.
                List<IExplorerItemViewModel> items = new();

                // If not the root folder add a return item
                if (Folder.Parent != null)
                    items.Add(new ReturnViewModel(Folder.Parent));
                                
                // Folders are listed before configurations, and the order of each follows the
                // entity lists that SortItems rearranges.
                items.AddRange(Folder.ChildFolders.Select(f => new ConfigurationFolderViewModel(f, _parent)).ToList());
                items.AddRange(Folder.Configurations.Select(c => new ConfigurationContainerViewModel(c, _parent)).ToList());
                
                return items;
            }
        }

        /// <summary>
        /// Equality rests on Folder.Equals, so two view models built over the same folder, such as
        /// those from separate Items reads, compare equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is ConfigurationFolderViewModel viewModel &&
                   Folder.Equals(viewModel.Folder);
        }

        public override int GetHashCode()
        {
            return Folder.GetHashCode();
        }

        #region Command delegate methods

        private void RenameCommand()
        {
            // This passes the folder view model itself, so the parent's command receives the item
            // to rename.
            _parent.RenameActionCommand.Execute(this);
        }

        private void DeleteCommand()
        {
            _parent.DeleteItemCommand.Execute(this);
        }

        #endregion
    }
}
