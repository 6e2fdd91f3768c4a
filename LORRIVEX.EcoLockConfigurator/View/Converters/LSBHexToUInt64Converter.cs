using System.Globalization;
using System.Windows.Data;
using LORRIVEX.EcoLockConfigurator.Utils;

namespace LORRIVEX.EcoLockConfigurator.View.Converters;

/// <summary>
/// Shows a card id stored as LSB-first hex string as its number and turns an entered number back
/// into the LSB-first hex string. A value that is no hex number comes back unchanged as string.
/// </summary>
public class LSBHexToUInt64Converter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            return UtilsBinaryConverter.HexStringToUInt64(value as string);
        }
        catch (FormatException)
        {
            return value?.ToString() ?? string.Empty;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (ulong.TryParse(value?.ToString(), out ulong number))
        {
            return UtilsBinaryConverter.UInt64ToHexString(number);
        }

        return value;
    }
}
