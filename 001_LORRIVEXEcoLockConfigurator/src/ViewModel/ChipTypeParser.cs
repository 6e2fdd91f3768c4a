using System.Xml.Serialization;
namespace LORRIVEX.EcoLockConfigurator.ViewModel;

public static class ChipTypeParser
{
    public static ChipType Parse(int value)
    {
        try {
            // A cast to an enum accepts any int, so this returns the value as-is.
            return (ChipType)value;
        } catch {
            return ChipType.Quintic;
        }
    }
}
