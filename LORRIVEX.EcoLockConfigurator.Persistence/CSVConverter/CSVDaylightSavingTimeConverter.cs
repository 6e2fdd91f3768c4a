/*
 * Formats a value as CSV text, moving a DateTime that falls in local daylight saving time forward
 * one hour before calling ToString.
 */
namespace LORRIVEX.EcoLockConfigurator.Persistence.CSVConverter;

public class CSVDaylightSavingTimeConverter : ICSVValueConverter
{
    public string Convert(object value)
    {
        if (value is DateTime date)
        {
            if (TimeZoneInfo.Local.SupportsDaylightSavingTime)
            {
                if (date.IsDaylightSavingTime())
                {
                    return date.AddHours(1).ToString();
                }
            }
        }

        return value.ToString();
    }
}
