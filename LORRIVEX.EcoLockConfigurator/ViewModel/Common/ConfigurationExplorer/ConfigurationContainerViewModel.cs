/*
 * Shows one saved configuration as an explorer entry. Name, last-updated time and lock type are
 * read straight from the ConfigurationContainer entity. Two context-menu commands forward this
 * item to the parent ConfigurationsViewModel's rename and delete commands.
 */
using FontAwesome5;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.Persistence.Entities;
using System;
using System.Collections.Generic;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationExplorer
{
    public class ConfigurationContainerViewModel : ViewModelBase, IExplorerItemViewModel
    {
        private ConfigurationsViewModel _parent;

        public static EFontAwesomeIcon Icon => EFontAwesomeIcon.Solid_PasteSolid;

        public ConfigurationContainer ConfigContainer { get; set; }        

        public List<RelayCommand> Commands { get; set; } = new();

        public static bool ContextMenu => true;

        public ConfigurationContainerViewModel(ConfigurationContainer configContainer, ConfigurationsViewModel parent)
        {
            _parent = parent;

            ConfigContainer = configContainer;

            // The order added here is the menu order, rename before delete. The lambdas ignore the
            // command parameter, so the item forwarded is always this instance.
            Commands.Add(new RelayCommand("Rename Configuration", (_) => { RenameCommand(); }));            
            Commands.Add(new RelayCommand("Delete Configuration", (_) => { DeleteCommand(); }));
        }

        public string Name
        {
            get => ConfigContainer.Name;
            set
            {
                // The new name is written into the entity itself, so anyone holding
                // ConfigContainer sees it. Setting an equal name raises no notification.
                if (value != ConfigContainer.Name)
                {
                    ConfigContainer.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public DateTime LastUpdated
        {
            get => ConfigContainer.LastUpdated;
        }

        /// <summary>
        /// This reads through Configuration, so a container without a Configuration throws here.
        /// </summary>
        public int LockType => ConfigContainer.Configuration.LockType;

        #region Command delegate methods

        private void RenameCommand()
        {
            _parent.RenameActionCommand.Execute(this);
        }

        private void DeleteCommand()
        {
            _parent.DeleteItemCommand.Execute(this);
        }

        #endregion
    }
}
