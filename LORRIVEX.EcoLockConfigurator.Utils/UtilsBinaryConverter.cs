using System.Text;

namespace LORRIVEX.EcoLockConfigurator.Utils;

/// <summary>
/// Helping class to convert several Binary Format
/// </summary>
public static class UtilsBinaryConverter
{
    /// <summary>
    /// Converts the the hexadecimal string representation of a number to an equivalent unsigned long [uint64] number representation. 
    /// </summary>
    /// <param name="strValue">String of HEX-Number (0-9a-f)</param>
    /// <returns>uint64 value</returns>
    /// <exception cref="FormatException">If given string is null, empty or not hex value</exception>
    public static ulong HexStringToUInt64(string strValue)
    {
        try
        {
            if (string.IsNullOrEmpty(strValue))
                throw new ArgumentOutOfRangeException("given value was empty");

            strValue = FillUpString(strValue);

            var bytes = StringToByteArray(strValue);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            return ByteArrayToUint(bytes);
        }
        catch (Exception ex)
        {
            throw new FormatException("value was no HEX number", ex);
        }
    }

    /// <summary>
    /// Converts the given <see cref="ulong"/> to hexadecimal string representation.
    /// </summary>
    /// <param name="uIntValue">Unsigned Int64 Value</param>
    /// <returns>ToString of hexadecimal</returns>
    public static string UInt64ToHexString(ulong uIntValue)
    {
        var bytes = BitConverter.GetBytes(uIntValue);
        if (!BitConverter.IsLittleEndian)
            Array.Reverse(bytes);

        return ByteArrayToString(bytes).ToUpper();
    }

    /// <summary>
    /// Reverses the Byte-Order of the given HEX String. LSB<->MSB
    /// </summary>
    /// <param name="lsbString">Given value as LSB First String</param>
    /// <returns>The given value as MSB First upper case HEX String</returns>
    /// <exception cref="FormatException">If given string is null, empty or not hex value</exception>
    public static string LSBHexStringToMSBHexString(string lsbString)
    {
        try
        {
            if (string.IsNullOrEmpty(lsbString))
                throw new ArgumentOutOfRangeException("given value was empty");

            lsbString = FillUpString(lsbString);

            var bytes = StringToByteArray(lsbString);
            Array.Reverse(bytes);

            return ByteArrayToString(bytes).ToUpper();
        }
        catch (Exception ex)
        {
            throw new FormatException("value was no HEX number", ex);
        }
    }

    private static ulong ByteArrayToUint(byte[] binary)
    {
        ulong returnValue = 0;

        if (binary.Length <= 8)
        {
            if (binary.Length > 4)
            {
                Array.Resize(ref binary, 8);
                returnValue = BitConverter.ToUInt64(binary);
            }
            else if (binary.Length > 1)
            {
                Array.Resize(ref binary, 4);
                returnValue = BitConverter.ToUInt32(binary);
            }
            else
            {
                Array.Resize(ref binary, 2);
                returnValue = BitConverter.ToUInt16(binary);
            }
        }

        return returnValue;
    }

    private static string FillUpString(string inputStr)
    {
        var sb = new StringBuilder(inputStr);
        while (sb.Length % 2 is not 0) sb.Insert(0, '0');

        return sb.ToString();
    }

    private static byte[] StringToByteArray(string hex)
    {
        return Enumerable
            .Range(0, hex.Length)
            .Where(x => x % 2 == 0)
            .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
            .ToArray();
    }

    private static string ByteArrayToString(byte[] bytes)
    {
        var hex = new StringBuilder(bytes.Length * 2);
        foreach (var b in bytes)
            hex.AppendFormat("{0:x2}", b);

        return hex.ToString();
    }
}
