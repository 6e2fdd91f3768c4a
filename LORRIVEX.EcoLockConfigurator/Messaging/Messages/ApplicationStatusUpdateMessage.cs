/*
 * Carries one status entry; UpdateManager leaves Info null when it has no text.
 */
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;

namespace LORRIVEX.EcoLockConfigurator.Messaging.Messages
{
    public class ApplicationStatusUpdateMessage
    {
        public ApplicationStatusViewModel Info { get; set; }
    }
}
