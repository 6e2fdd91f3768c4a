namespace LORRIVEX.EcoLockConfigurator.Utils;

/// <summary>
/// Random class for doing TimeZone Time related work
/// </summary>
public static class TimeZoneDateHelper
{
    /// <summary>
    /// Gets the correct local time for TimeZone.
    /// </summary>
    /// <param name="input">Local Datetime unspecified value</param>
    /// <param name="zone">The TimeZone</param>
    /// <returns>The converted <see cref="DateTime"/></returns>
    public static DateTime GetCorrectLocalTime(DateTime input, TimeZoneInfo zone)
    {
        return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(input, DateTimeKind.Unspecified), zone);
    }

    /// <summary>
    /// Gets the correct local time for TimeZone
    /// </summary>
    /// <param name="input">String of date. Will use default parser, unless you provide a format.</param>
    /// <param name="zone">The TimeZone</param>
    /// <param name="format">Optional: If necessary Format which is used to parse input. Use roundtrip o which allows specification of TZ.
    /// Consider <see cref="DateTime.ParseExact(string, string, IFormatProvider)"/> too.</param>
    /// <returns>The converted <see cref="DateTime"/></returns>
    public static DateTime GetCorrectLocalTime(string input, TimeZoneInfo zone, string? format = null)
    {
        DateTime datetime;

        if (!string.IsNullOrWhiteSpace(format))
        {
            datetime = DateTime.ParseExact(input, format, null);
        }
        else
        {
            datetime = DateTime.Parse(input);
        }

        return GetCorrectLocalTime(datetime, zone);
    }

    /// <summary>
    /// Gets the correct UTC time for TimeZone.
    /// </summary>
    /// <param name="input">Local Datetime unspecified value</param>
    /// <param name="zone">TimeZone</param>
    /// <returns>The converted <see cref="DateTime"/></returns>
    public static DateTime GetCorrectUtc(DateTime input, TimeZoneInfo zone)
    {
        return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(input, DateTimeKind.Unspecified), zone);
    }

    /// <summary>
    /// Checks if the provided datetime is in daylight saving time for the given time zone.
    /// </summary>
    /// <param name="input">Local Datetime unspecified value</param>
    /// <param name="zone">TimeZone</param>
    /// <returns>True, if local time is DST"</returns>
    public static bool IsDst(DateTime input, TimeZoneInfo zone)
    {
        var dateTime = DateTime.SpecifyKind(input, DateTimeKind.Unspecified);

        return zone.IsDaylightSavingTime(dateTime);
    }
}
