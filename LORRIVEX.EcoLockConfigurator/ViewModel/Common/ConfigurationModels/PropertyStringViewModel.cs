using System;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    /// <summary>
    /// Class to encapsulate a string property value.
    /// </summary>
    public class PropertyStringViewModel : PropertyViewModelBase
    {
        /// <summary>
        /// The standard constructor for a string property.
        /// </summary>
        /// <param name="configurationItem">Reference to the string property object in the data model.</param>
        public PropertyStringViewModel(Property configurationItem) : base(configurationItem)
        {
        }

        /// <summary>
        /// Provides the encapsulated value.
        /// </summary>
        public string Value
        {
            get => _property.Value;
            set
            {
                // The comparison uses the untrimmed input, so typing only extra spaces still
                // stores the trimmed text and raises Value.
                if (value != _property.Value)
                {
                    // A null value throws here, unless the stored value is also null.
                    _property.Value = value.Trim();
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
