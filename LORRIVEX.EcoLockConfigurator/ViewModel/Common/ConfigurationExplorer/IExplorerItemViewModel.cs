/*
 * Explorer entries must supply Commands. Icon and ContextMenu here are the interface's own
 * statics, separate from implementers' statics.
 */
using FontAwesome5;
using LORRIVEX.EcoLockConfigurator.Common;
using System.Collections.Generic;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationExplorer
{
    public interface IExplorerItemViewModel
    {        
        static EFontAwesomeIcon Icon { get; set; }

        List<RelayCommand> Commands { get; }

        public static bool ContextMenu { get; }
    }
}
