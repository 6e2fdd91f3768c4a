/*
 * Pairs a configuration view model with the kind of change made to it, for sending through the
 * messenger. The one-argument constructor marks the change as New.
 */
using LORRIVEX.EcoLockConfigurator.ViewModel.Common;
using System;

namespace LORRIVEX.EcoLockConfigurator.Messaging.Messages
{
    public class ConfigurationUpdateMessage
    {
        public ConfigurationViewModel Configuration { get; }
        public ConfigurationUpdateMessageType Type { get; }

        public ConfigurationUpdateMessage(ConfigurationViewModel viewModel, ConfigurationUpdateMessageType type)
        {
            Configuration = viewModel;
            Type = type;
        }

        public ConfigurationUpdateMessage(ConfigurationViewModel viewModel) : this(viewModel, ConfigurationUpdateMessageType.New)
        {
        }
    }
}
