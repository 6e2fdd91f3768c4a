/*
 * Exposes an integer configuration property to the view as text, with increase and decrease
 * commands kept within the property's minimum and maximum. Text edits are parsed and written back
 * to the wrapped property. Validation runs on every IDataErrorInfo query and raises a
 * validation-changed event only when the error text changes.
 */
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration;
using System.ComponentModel;
using System.Windows.Input;
using LORRIVEX.EcoLockConfigurator.Common;

namespace LORRIVEX.EcoLockConfigurator.ViewModel.Common.ConfigurationModels;

public class PropertyIntViewModel : PropertyViewModelBase, IDataErrorInfo
{
    public PropertyIntViewModel(Property configurationItem) : base(configurationItem)
    {
        IncreaseCmd = new RelayCommand
            (
             _ => 
             { 
                 Increase(); 
             },
             _ =>
             {
                 // When MinValue equals MaxValue there is no upper limit, so increasing stays
                 // enabled; for example, with min 0, max 0 and value 5, the value can still go to
                 // 6.
                 return  (MinValue == MaxValue || _property.Value < MaxValue);
             }
         );

         DecreaseCmd = new RelayCommand
             (
              _ =>
              {
                  Decrease();
              },
              _ =>
              {
                  return _property.Value > MinValue;
              }
          );
    }

    public string Value
    {
        get => ((int)_property.Value).ToString();
        set
        {
            if (value != ((int)_property.Value).ToString())
            {
                // Text that does not parse as an integer is ignored, and the property keeps its
                // old value.
                if (!int.TryParse(value, out var parsedValue))
                    return;
                else
                {
                    _property.Value = parsedValue;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }
    }

    public int MaxValue => _property.MaxValue;  
    public int MinValue => _property.MinValue;

    public ICommand IncreaseCmd { get; }
    public ICommand DecreaseCmd { get; }

    internal string Validate()
    {
        string result = null;
        // MaxValue counts as a bound only when it is greater than MinValue; otherwise only the
        // lower bound is checked.
        if (MinValue < MaxValue)
        {
            if (_property.Value < MinValue)
                result = "Value out of range";
            else if (_property.Value > MaxValue)
                result = "Value out of range";
        }
        else
        {
            if (_property.Value < MinValue)
                result = "Value out of range";
        }

        // Comparing with the previous result stops the event from firing on every repeated query
        // from the binding.
        if (_lastValidationResult != result)
            InvokeValidationChanged(new ValidationEventArg(_property.GroupId, result));

        _lastValidationResult = result;
        
        return result;
    }
    
    private string _lastValidationResult;

    public string this[string columnName] => Validate();
    public string Error => Validate();

    private void Increase()
    {
        if (MinValue != MaxValue && _property.Value >= MaxValue) return;
        // Setting the value through the Value property raises the change notification.
        Value = ((int)_property.Value + 1).ToString();
    }

    private void Decrease()
    {
        if (_property.Value > MinValue)
        {
            Value = ((int)_property.Value - 1).ToString();
        }
    }

    public override void Revalidate()
    {
        Validate();
    }
}
