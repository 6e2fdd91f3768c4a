/*
 * Attached to a property, the attribute creates an instance of the converter type it is given and
 * hands CSV formatting to it. If the type does not implement the converter interface, or the
 * converter throws, the value's own ToString is used.
 */
using LORRIVEX.EcoLockConfigurator.Persistence.CSVConverter;

namespace LORRIVEX.EcoLockConfigurator.Persistence.CustomAttributes;

[AttributeUsage(AttributeTargets.Property, Inherited = true)]
public class CSVTypeConverterAttribute : Attribute, ICSVValueConverter
{
    private ICSVValueConverter _converter;

    public CSVTypeConverterAttribute(Type type)
    {
        if (Activator.CreateInstance(type) is ICSVValueConverter converter)
        {
            _converter = converter;
        }
    }
    public string Convert(object value)
    {
        if(_converter is not null)
        {
            try
            {
                return _converter.Convert(value);
            }
            catch {}
        }
        return value.ToString();
    }
}
