using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService;
using LORRIVEX.EcoLockConfigurator.Managers;
using LORRIVEX.EcoLockConfigurator.View;
using LORRIVEX.EcoLockConfigurator.View.Converters;
using LORRIVEX.EcoLockConfigurator.ViewModel.Dialogs;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels
{
    /// <summary>
    /// Class to encapsulate a master card property value.
    /// </summary>
    public class PropertyMasterCardViewModel : PropertyViewModelBase, IDataErrorInfo
    {
        #region private fields

        /// <summary>
        /// Used only to check the communicator state and to read the master card over NFC; the
        /// value itself lives in the wrapped property.
        /// </summary>
        private readonly EcoLockService _lockService;
        private readonly IUIManager _uiManager;
        private readonly RelayCommand _readMasterCardCommand;
        /// <summary>
        /// Last result of Validate, kept so ValidationChanged fires only when the result actually
        /// changes (null means valid).
        /// </summary>
        private string _lastValidationResult = null;

        #endregion private fields

        #region public constructors

        /// <summary>
        /// Standard constructor for a master card property object.
        /// </summary>
        /// <param name="configurationItem">Reference to the master card property object in the configuration data model.</param>
        /// <param name="lockService">Reference to an instance of EcoLockService if assignment of a real master card is required.</param>
        public PropertyMasterCardViewModel(Property configurationItem, EcoLockService lockService, IUIManager uIManager) : base(configurationItem)
        {
            _lockService = lockService;
            _uiManager = uIManager;
            // The read command can run only while an EcoLock communicator is selected and the
            // service is ready.
            _readMasterCardCommand = new RelayCommand(
                (_) => { ReadMasterCard(); },
                (parameter) => CanExecuteReadCardCommand(parameter)
                );
        }

        #endregion public constructors

        /// <summary>
        /// Returns the read card command.
        /// </summary>
        public ICommand ReadMasterCardCommand => _readMasterCardCommand;

        #region public properties

        /// <summary>
        /// Provides the encapsulated value.
        /// </summary>
        public string Value
        {
            get => _property.Value;
            set
            {
                _property.Value = value;
                OnPropertyChanged("Value");
            }
        }

        #endregion public properties

        /// <summary>
        /// Async void because it is run straight from a command; any exception is shown to the user
        /// here so it cannot escape to the dispatcher.
        /// </summary>
        private async void ReadMasterCard()
        {
            try
            {
                _uiManager.SetMouseCursorBusy(true);

                // ConfigureAwait(true) keeps the rest of the method on the UI thread.
                var masterCard = await _lockService.ReadMasterCardFromNFC().ConfigureAwait(true);
                // A null or empty read leaves the stored value unchanged instead of clearing it.
                if (!string.IsNullOrEmpty(masterCard))
                {
                    _property.Value = masterCard;
                    OnPropertyChanged("Value");
                }
            }
            catch (Exception)
            {
                _ = _uiManager.ShowMessage(new InformationDialogViewModel
                {
                    Title = "Read master card failed",
                    Message = "The master card could not be read. Please check the lock connection and try again.",
                    OkText = "OK"
                });
                return;
            }
            finally
            {
                // The busy cursor is reset and the UI refreshed on success, on failure and on an
                // empty read.
                _uiManager.SetMouseCursorBusy(false);
                _uiManager.Refresh();
            }
        }

#pragma warning disable IDE0051
        /// <summary>
        /// Reads two hex digits per byte, so "0a1b" gives {0x0A, 0x1B}; an odd length makes the
        /// last Substring throw.
        /// </summary>
        private byte[] StringToByteArray(string hex) => Enumerable.Range(0, hex.Length)
                     .Where(x => x % 2 == 0)
                     .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                     .ToArray();

        private string ByteArrayToString(byte[] bytes)
        {
            var hex = new StringBuilder(bytes.Length * 2);
            foreach (var hexDigit in bytes)
            {
                // Lower-case, two digits per byte: {0x0A, 0x1B} gives "0a1b".
                hex.AppendFormat("{0:x2}", hexDigit);
            }

            return hex.ToString();
        }
#pragma warning restore IDE0051


        #region public methods

        /// <inheritdoc/>
        public override void Revalidate()
        {
            //IDataErrorInfaceImplementation to re trigger the validation
            //Error property is by default always invoked when a bound value is changed
            Validate();
        }

        /// <summary>
        /// The same card-wide result is returned whatever column is asked for.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return Validate();
            }
        }

        public string Error
        {
            get
            {
                return Validate();
            }
        }

        internal string Validate()
        {
            string validationResult = null;

            var converter = new LSBHexToUInt64Converter();
            // The converter returning a string (not a number) is taken as an unconvertible value.
            if (converter.Convert(_property.Value, null, null, null) is string)
            {
                validationResult = "Error";
            }

            if (_lastValidationResult != validationResult)
            {
                // Reports only transitions, valid to invalid and back, keyed by the property's
                // group.
                InvokeValidationChanged(new(_property.GroupId, validationResult));
            }

            _lastValidationResult = validationResult;
            return validationResult;
        }

        #endregion public methods

        #region private methods

        private bool CanExecuteReadCardCommand(object parameter)
        {
            var communicator = _lockService.CurrentSelectedCommunicator;
            // Null-checked first because no communicator may be selected.
            return (communicator != null) && communicator.Protocol == CommunicationProtocol.EcoLock && _lockService.Ready;
        }

        #endregion private methods
    }
}
