/*
 * Holds the result of an update: a firmware update counter and flags for skipped firmware, BLE and
 * reader updates.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication
{
    public class UpdateResult
    {
        public int FirmWareUpdateCounter { get; set; }
        public bool FwUpdateSkipped { get; set; }
        public bool BleUpdateSkipped { get; set; }
        public bool ReaderUpdateSkipped { get; set; }

    }
}
