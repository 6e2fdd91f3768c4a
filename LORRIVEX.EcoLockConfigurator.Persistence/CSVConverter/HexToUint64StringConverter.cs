/*
 * Turns a hex string into the decimal text of its unsigned 64-bit value, and formats other values
 * with ToString.
 */
using LORRIVEX.EcoLockConfigurator.Utils;

namespace LORRIVEX.EcoLockConfigurator.Persistence.CSVConverter;

public class HexToUint64StringConverter : ICSVValueConverter
{
    public string Convert(object value)
    {
        if (value is string hexString)
        {
            return UtilsBinaryConverter.HexStringToUInt64(hexString).ToString();
        }

        return value.ToString();
    }
}
