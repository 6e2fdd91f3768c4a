/*
 * Maps an integer to OperationMode by plain cast; undefined values pass through.
 */
namespace LORRIVEX.EcoLockConfigurator.Persistence;

public static class OperationModeParser
    {
    public static OperationMode ParseMode (int value){
        return (OperationMode)value;
        }
    }
