/*
 * Converts an integer to BLEChipType by a direct enum cast, with Quintic returned from the catch
 * branch.
 */
using System.Xml.Serialization;
using LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel;
namespace LORRIVEX.EcoLockConfigurator.ViewModel;

public static class ChipTypeParser
{
    public static BLEChipType Parse(int value)
    {
        try {
            return (BLEChipType)value;
        } catch {
            return BLEChipType.Quintic;
        }
    }
}
