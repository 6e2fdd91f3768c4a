using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.Common;
using System;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    /// <summary>
    /// The base class for all configuration model property classes. Derive from this class to represent a property.
    /// </summary>
    public abstract class PropertyViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Raised by derived classes through InvokeValidationChanged when their validation result
        /// changes.
        /// </summary>
        public event EventHandler<ValidationEventArg>? ValidationChanged;

        #region protected members and constructors

        /// <summary>
        /// The wrapped model property; every derived view model reads and writes its value
        /// directly.
        /// </summary>
        protected Property _property;

        #endregion protected members and constructors

        #region public properties

        /// <summary>
        /// Provides the object's model name.
        /// </summary>
        public string Name => _property.Name;

        /// <summary>
        /// Provides a reference to the configuration model property object.
        /// </summary>
        public Property Property => _property;

        /// <summary>
        /// Provices the id of the help text for the object.
        /// </summary>
        public int HelpTextId => _property.HelpId;

        #endregion public properties

        #region public methods

        
        /// <summary>
        /// Protected constructor for all derived property object.
        /// </summary>
        /// <param name="configurationItem">A reference to the linked configuration model property object.</param>
        protected PropertyViewModelBase(Property configurationItem)
        {
            // Stored as given, with no null check; every member that reads _property needs it
            // non-null.
            _property = configurationItem;
        }

        /// <inheritdoc/>
        public abstract void Revalidate();

        /// <summary>
        /// Lets derived classes raise ValidationChanged, which they cannot invoke directly.
        /// </summary>
        protected void InvokeValidationChanged(ValidationEventArg eventArg)
        {
            ValidationChanged?.Invoke(this, eventArg);
        }

        #endregion public methods
    }
}
