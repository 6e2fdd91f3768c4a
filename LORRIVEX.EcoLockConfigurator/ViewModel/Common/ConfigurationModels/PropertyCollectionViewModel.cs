using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    /// <summary>
    /// Encapsulates a value list property: the value is the index of the chosen entry of
    /// PossibleValues.
    /// </summary>
    public class PropertyCollectionViewModel : PropertyViewModelBase
    {
        public PropertyCollectionViewModel(Property configurationItem) : base(configurationItem)
        {
        }

        /// <summary>
        /// The entries the lock offers for this property.
        /// </summary>
        public dynamic[] PossibleValues => _property.PossibleValues;

        /// <summary>
        /// Index of the chosen entry.
        /// </summary>
        public int Value
        {
            get => (int)_property.Value;
            set
            {
                if (value != (int)_property.Value)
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
