/*
 * Maps numeric lock type ids to the names of their firmware folders, which FileAccessService
 * matches as path fragments and LocalFirmwareFile matches as exact folder names.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.OneDriveConnector.FirmwareAccess;

public static class LockTypeFwFolder
{
    public static Dictionary<int, string> LookupTable { get; set; } =
        new Dictionary<int, string>()
        {
            { 49, "LORRIVEX ECO.Side_Lock_7000_FISO" },
            { 50, "LORRIVEX ECO.Side_Lock_7000_BA" },
            { 51, "LORRIVEX ECO.Lock_71x0_FISO" },
            { 52, "LORRIVEX ECO.Side_Lock_7010_FISO" },
            { 53, "LORRIVEX GL7p.x50x FISO" },
            { 54, "LORRIVEX GL7p.x30x BA" },
            { 55, "LORRIVEX ECO.Lock_71xx_BA" },
            { 56, "LORRIVEX ECO.Lock_71x1_FISO" },
            { 57, "LORRIVEX ECO.Lock_71x2_FISO" },
            { 106, "LORRIVEX ECO.Lock_7002_NW_TCOS" },
        };

    /// <summary>
    /// Built once from LookupTable at type initialization, so later changes to LookupTable do not
    /// reach it, and duplicate folder names would make ToDictionary throw.
    /// </summary>
    public static Dictionary<string, int> ReverseLookupTable =
        LookupTable.ToDictionary(x => x.Value, x => x.Key);
}
