/*
 * Locker operating modes, with explicit numbers fixing the value stored for each.
 */
namespace LORRIVEX.EcoLockConfigurator.Persistence;

public enum OperationMode
{
    FreeLocker = 0,
    PersonalLocker_ProgrammingCard = 1,
    PersonalLocker_ExpiryDate = 2,
    FreeLocker_UniqueNumber = 3,
    FreeLocker_Universal = 4,
}
