/*
 * Exposes one bool configuration Property for binding: Value reads and writes the wrapped property
 * directly, and a change notice goes out only when a set actually changes it.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    /// <summary>
    /// Encapsulates an editable bool property.
    /// </summary>
    public class PropertyBooleanViewModel : PropertyViewModelBase
    {
        public PropertyBooleanViewModel(Property configurationItem) : base(configurationItem)
        {
        }

        /// <summary>
        /// Provides the encapsulated value.
        /// </summary>
        public bool Value
        {
            get => _property.Value;
            set
            {
                // Setting the current value again writes nothing and raises no notice, so bindings
                // are not refreshed needlessly.
                if (value != _property.Value)
                {
                    _property.Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <inheritdoc/>
        public override void Revalidate()
        {
        }
    }
}
