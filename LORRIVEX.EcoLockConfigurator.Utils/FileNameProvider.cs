/*
 * Names exports as the prefix followed by the current local time, to the minute.
 */
namespace LORRIVEX.EcoLockConfigurator.Utils;

public class FileNameProvider
{
    /// <summary>
    /// Calls made within the same minute produce identical names.
    /// </summary>
    private static string DateTimeString => DateTime.Now.ToString("yyyy.MM.dd_HH.mm");

    public static string GetExportFileName(string prefix)
    {
        return $"{prefix}{DateTimeString}";
    }
}
