/*
 * Exposes a configuration Property's value as an untyped object for read-only display, reading and
 * writing the model directly. Revalidate is empty, so this never raises ValidationChanged.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    /// <summary>
    /// Encapsulates a readonly text property.
    /// </summary>
    public class PropertyReadOnlyViewModel : PropertyViewModelBase
    {
        public PropertyReadOnlyViewModel(Property configurationItem) : base(configurationItem)
        {
        }

        /// <summary>
        /// Provides the encapsulated value.
        /// </summary>
        public object Value
        {
            get => _property.Value;
            // Writing does not raise PropertyChanged, so bound views keep their old value.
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
