/*
 * Exception for a firmware file that cannot be used. One constructor also records the file's path
 * in a private field.
 */
using System;
using System.Runtime.Serialization;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate.Exceptions
{
    [Serializable]
    public class InvalidFirmwareFileException : Exception
    {
        private readonly string? _filePath;

        public InvalidFirmwareFileException() : base()
        {
        }

        public InvalidFirmwareFileException(string message) : base(message)
        {
        }

        /// <summary>
        /// This is the only constructor that stores the path. All the others leave it null.
        /// </summary>
        public InvalidFirmwareFileException(string message, Exception innerException, string filePath) : base(message, innerException)
        {
            _filePath = filePath;
        }

        protected InvalidFirmwareFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public InvalidFirmwareFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
