namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration
{
    /// <summary>
    /// Configuration entries that the program reads or sets by their position in the lock's
    /// configuration tree.
    /// </summary>
    public static class SpecialProperties
    {
        public static readonly int[] GetLockNumberGroupId = { 1, 1 };
        public const int GetLockNumberItemId = 1;

        public static readonly int[] GetOperationModeGroupId = { 1, 1 };
        public const int GetOperationModeItemId = 2;

        public static readonly int[] SiteKeyGroupId = { 3 };
        public const int SiteKeyItemID = 1;
        public const string DefaultSiteKey = "00000000";

        public static readonly int[] MasterCardsGroupId = { 4 };
    }
}
