namespace LORRIVEX.EcoLockConfigurator.Utils;

public static class VersionHelper
{
    /// <summary>
    /// Tries to parse a version string (e.g. "1.2.3-beta.1").
    /// Removes any prerelease / suffix and ensures at least 3 components.
    /// </summary>
    public static Version SafeParseVersion(string version)
    {
        if (string.IsNullOrWhiteSpace(version))
            return new Version(0, 0, 0);

        try
        {
            int dashIndex = version.IndexOfAny(new[] { '-', '+' });
            string core = dashIndex >= 0
                ? version.Split('-', '+')[0]
                : version;

            string[] parts = core.Split('.');

            for (int count = parts.Length; count < 3; count++)
                core += ".0";

            return new Version(core);
        }
        catch
        {
            return new Version(0, 0, 0);
        }
    }

    /// <summary>
    /// Compares two version strings.
    /// Returns:
    /// -1 → v1 < v2
    ///  0 → v1 == v2
    ///  1 → v1 > v2
    /// </summary>
    public static int CompareVersions(string v1, string v2)
    {
        var ver1 = SafeParseVersion(v1);
        var ver2 = SafeParseVersion(v2);

        return ver1.CompareTo(ver2);
    }
}
