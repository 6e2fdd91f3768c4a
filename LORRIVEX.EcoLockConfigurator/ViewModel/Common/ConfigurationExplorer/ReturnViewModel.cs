using FontAwesome5;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.Persistence.Entities;
using System.Collections.Generic;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationExplorer
{
    /// <summary>
    /// The entry that leads back up to the parent folder; it is listed first in Items for every
    /// folder except the root.
    /// </summary>
    public class ReturnViewModel : ViewModelBase, IExplorerItemViewModel
    {
        /// <summary>
        /// Returns a return icon.
        /// </summary>
        public static EFontAwesomeIcon Icon => EFontAwesomeIcon.Solid_TurnDownSolid;

        /// <summary>
        /// A return entry has no rename or delete, so no context menu.
        /// </summary>
        public static bool ContextMenu { get => false; }

        public ConfigurationFolder Folder { get; }

        /// <summary>
        /// An empty list of commands.
        /// </summary>
        public List<RelayCommand> Commands { get; } = new List<RelayCommand>();

        /// <summary>
        /// Creates a new return view model.
        /// </summary>
        /// <param name="folder">The return target folder.</param>
        public ReturnViewModel(ConfigurationFolder folder)
        {
            // The target is the parent folder, not the folder being shown.
            Folder = folder;
        }

    }
}
