/*
 * Holds a block flag, true by default and fixed at construction, plus two counters that callers
 * read and set freely.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService
{
    public class ExecutionTracker
    {

        public bool Block { get; } = true;
        public int ExecutionDepth { get; set; }
        public int FwUpdateSkipCounter { get; set; }

        public ExecutionTracker()
        {

        }

        public ExecutionTracker(bool block)
        {
            Block = block;
        }
    }
}
