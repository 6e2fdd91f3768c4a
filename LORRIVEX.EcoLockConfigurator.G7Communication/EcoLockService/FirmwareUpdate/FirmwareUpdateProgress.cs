/*
 * One progress report passed to update callbacks: status text, a percentage and a status. The
 * shorter constructors all chain to the three-argument one, defaulting the percentage to 0 and the
 * status to Active.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate
{
    public class FirmwareUpdateProgress
    {
        /// <summary>
        /// FirmwareUpdateHelper fills this with whole-number percentages of bytes sent.
        /// </summary>
        public int ProgressPercentage { get; set; }
        public string StatusText { get; set; } = "";
        public FirmwareUpdateStatus Status { get; set; }

        public FirmwareUpdateProgress(string message, int progress, FirmwareUpdateStatus status)
        {
            ProgressPercentage = progress;
            StatusText = message;
            Status = status;
        }

        public FirmwareUpdateProgress(string message) : this(message, 0, FirmwareUpdateStatus.Active)
        {
           
        }

        public FirmwareUpdateProgress(string message, FirmwareUpdateStatus status) : this(message, 0, status)
        {

        }

        public FirmwareUpdateProgress(string message, int progress) : this(message, progress, FirmwareUpdateStatus.Active)
        {

        }

        public FirmwareUpdateProgress() : this("", 0, FirmwareUpdateStatus.Active)
        {
            
        }
    }
}
