/*
 * Exposes a configuration Property's value as a bool for read-only display. Reads and writes go
 * straight to the model. Revalidate does nothing, so ValidationChanged is never raised.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    /// <summary>
    /// Encapsulates a readonly bool property.
    /// </summary>
    public class PropertyReadOnlyBooleanViewModel : PropertyViewModelBase
    {
        public PropertyReadOnlyBooleanViewModel(Property configurationItem) : base(configurationItem)
        {
        }

        /// <summary>
        /// Provides the encapsulated value.
        /// </summary>
        public bool Value
        {
            get => _property.Value;
            // The setter raises no PropertyChanged, so bound views do not refresh from it.
            set
            {
                _property.Value = value;
            }
        }

        /// <inheritdoc/>
        public override void Revalidate()
        {
        }
    }
}
