using LORRIVEX.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockCommunication.CommunicationNTG.Commands
{
    /// <summary>
    /// Represents the base NTG command.
    /// </summary>
    public class NTGCommand : INtgResponse, INtgRequest
    {
        /// <summary>
        /// Contains the NTG command data.
        /// </summary>
        private byte[] _commandData = new byte[0];
        /// <summary>
        /// Defines the size of a data block.
        /// </summary>
        private readonly byte _dataBlockSize = 16;
        /// <summary>
        /// Describes if data length is a block value.
        /// </summary>
        private bool _dataLengthAsBlocks;
        /// <summary>
        /// The length of the source address.
        /// </summary>
        private byte _sourceAddressLength;
        /// <summary>
        /// The length of the destination address.
        /// </summary>
        private byte _destinationAddressLength;
        /// <summary>
        /// Describes if the command is incorrect.
        /// </summary>
        public bool IsIncorrectCommand { get; set; }
        /// <summary>
        /// Describes the user data length in bytes.
        /// </summary>
        public ushort UserDataLength { get; private set; }
        /// <summary>
        /// Describes if the NTG Command is a request.
        /// </summary>
        public bool IsRequest { get; set; } = true;
        /// <summary>
        /// Defines the transaction number.
        /// </summary>
        public ushort TransactionNumber { get; set; }
        /// <summary>
        /// Defines the destination address of the command.
        /// </summary>
        public uint DestinationAddress { get; set; }
        /// <summary>
        /// Defines the length of the source address.
        /// The valid values are 0, 1, 2 and 4. 
        /// </summary>
        public byte SourceAddressLength
        {
            get { return _sourceAddressLength; }
            set
            {
                if (value == 0 || value == 1 || value == 2 || value == 4)
                {
                    _sourceAddressLength = value;
                }
                else
                {
                    throw new Exception("Invalid SourceAddressLength value.");
                }
            }
        }
        /// <summary>
        /// Defines the source address of the command.
        /// </summary>
        public uint SourceAddress { get; set; }
        /// <summary>
        /// Describes if data length is a block value.
        /// By setting LengthAsBlocks to true the maximum data length is enabled.
        /// </summary>
        public bool LengthAsBlocks
        {
            get { return _dataLengthAsBlocks; }
            set
            {
                _dataLengthAsBlocks = value;
                // Refresh data length values.
                SetDataLengthValues();
            }
        }
        /// <summary>
        /// Defines the length of the command data. If data length is a block value contains the value X 16.
        /// </summary>
        public byte Length { get; private set; }
        /// <summary>
        /// Defines the command identification code.
        /// </summary>
        public ushort CommandCode { get; set; } = (ushort)NTGCommandCodes.NotSet;
        /// <summary>
        /// Contains the command data.
        /// </summary>
        public byte[] Data
        {
            get
            {
                return _commandData;
            }
            set
            {
                if (value != null)
                {
                    _commandData = value;
                    // Refresh data length values.
                    SetDataLengthValues();
                }
            }
        }
        /// <summary>
        /// Describes the CRC of the command.
        /// </summary>
        public ushort CRC { get; private set; }
        /// <summary>
        /// Describes the CRC algorithm used in the command.
        /// </summary>
        public CRCAlgorithms CRCAlgorithm { get; set; } = CRCAlgorithms.ISOIEC13239;
        /// <summary>
        /// Creates a new instance of NtgCommand.
        /// </summary>
        /// <param name="commandCode">Defines the command identification code.</param>
        public NTGCommand(ushort commandCode)
        {
            this.CommandCode = commandCode;
        }
        /// <summary>
        /// Creates a new instance of NtgCommand.
        /// </summary>
        /// <param name="commandCode">Defines the command identification code.</param>
        /// <param name="commandData">Contains the command data.</param>
        public NTGCommand(ushort commandCode, byte[] commandData)
        {
            this.CommandCode = commandCode;
            this.Data = commandData;
        }
        /// <summary>
        /// Creates a new instance of NtgCommand.
        /// </summary>
        /// <param name="commandBytes">Contains the command data.</param>
        public NTGCommand(byte[] commandBytes)
        {
            if (commandBytes != null)
            {
                this.CreateCommand(commandBytes);
            }
            else
            {
                throw new ArgumentNullException();
            }
        }
        /// <summary>
        /// Gets a string representation of the command.
        /// </summary>
        /// <returns>Returns a string of the command.</returns>
        public override string ToString()
        {
            byte[] commandBytes = this.ToByteArray(false);
            string result;
            if (commandBytes == null || commandBytes.Length == 0)
            {
                result = string.Empty;
            }
            else
            {
                try
                {
                    result = FastHexConverter.ByteArrayToHex(commandBytes);
                }
                catch
                {
                    result = string.Empty;
                }
            }
            return result;
        }
        /// <summary>
        /// Gets the NtgCommand as a list of bytes.
        /// </summary>
        /// <param name="addTransmissionChars">Indicates if the should add serial port transmission chars.</param>
        /// <returns>Returns the NtgCommand as a list of bytes</returns>
        public byte[] ToByteArray(bool addTransmissionChars)
        {
            byte currentByte = 0;
            if (this.Data != null)
            {
                List<byte> bytes = new List<byte>();
                // Type of header
                bytes.Add(this.GetTypeOfHeader());
                // Data length.
                byte dataLength;
                if (_dataLengthAsBlocks)
                {
                    // Bit 7 of the length byte marks the length as a count of 16-byte blocks
                    // instead of bytes.
                    currentByte = 0x80;
                    // 128 value activate blocks length.
                    dataLength = Convert.ToByte(Math.Ceiling(Convert.ToDecimal(this.Data.Length / (decimal)_dataBlockSize)));
                }
                else
                {
                    dataLength = Convert.ToByte(Data.Length);
                }
                // Only 7 bits carry the length, so at most 127 bytes in direct mode or 127 blocks
                // (2032 bytes) in block mode.
                if (dataLength >= 128)
                {
                    throw new Exception("The length of the data is not valid for the current properties.");
                }
                currentByte = Convert.ToByte(currentByte | dataLength);
                bytes.Add(currentByte);
                // The command code is written high byte first, unlike the addresses and numbers
                // that follow.
                bytes.Add(Convert.ToByte((CommandCode & 0XFF00) / 0x100));
                bytes.Add(Convert.ToByte(CommandCode & 0XFF));
                currentByte = 0;
                // Bit 7 set marks a response and bit 6 an incorrect command; the parser reads the
                // same bits back.
                if (!IsRequest)
                {
                    currentByte = Convert.ToByte(currentByte | (byte)NtgTypesOfService.Response);
                }
                if (IsIncorrectCommand)
                {
                    currentByte = Convert.ToByte(currentByte | (byte)NtgTypesOfService.ErrorOnRequest);
                }
                bytes.Add(currentByte);
                // Add destination address.
                switch (_destinationAddressLength)
                {
                    case 4:
                        bytes.Add(Convert.ToByte(DestinationAddress & 0XFF));
                        bytes.Add(Convert.ToByte((DestinationAddress & 0XFF00) / 0x100));
                        bytes.Add(Convert.ToByte((DestinationAddress & 0XFF0000) / 0x10000));
                        bytes.Add(Convert.ToByte((DestinationAddress & 0XFF000000) / 0x1000000));
                        break;
                    case 2:
                        bytes.Add(Convert.ToByte((DestinationAddress & 0XFF)));
                        bytes.Add(Convert.ToByte((DestinationAddress & 0XFF00) / 0x100));
                        break;
                    case 1:
                        bytes.Add(Convert.ToByte((DestinationAddress & 0XFF)));
                        break;
                }
                // Add source address.
                switch (_sourceAddressLength)
                {
                    case 4:
                        bytes.Add(Convert.ToByte(SourceAddress & 0XFF));
                        bytes.Add(Convert.ToByte((SourceAddress & 0XFF00) / 0x100));
                        bytes.Add(Convert.ToByte((SourceAddress & 0XFF0000) / 0x10000));
                        bytes.Add(Convert.ToByte((SourceAddress & 0XFF000000) / 0x1000000));
                        break;
                    case 2:
                        bytes.Add(Convert.ToByte((SourceAddress & 0XFF)));
                        bytes.Add(Convert.ToByte((SourceAddress & 0XFF00) / 0x100));
                        break;
                    case 1:
                        bytes.Add(Convert.ToByte((SourceAddress & 0XFF)));
                        break;
                }
                // Add transaction number.
                if (TransactionNumber > 0)
                {
                    bytes.Add(Convert.ToByte(TransactionNumber & 0XFF));
                    bytes.Add(Convert.ToByte((TransactionNumber & 0XFF00) / 0x100));
                }
                // Add data length.
                byte[] data;
                // In block mode the exact byte count precedes the data so the receiver can drop
                // the padding.
                if (_dataLengthAsBlocks)
                {
                    bytes.Add(Convert.ToByte(UserDataLength & 0XFF));
                    bytes.Add(Convert.ToByte((UserDataLength & 0XFF00) / 0x100));
                    int restBytes = Data.Length % _dataBlockSize;
                    if (restBytes != 0)
                    {
                        // Pads the data with 0xFF up to the next block boundary, e.g. 20 bytes get
                        // 12 padding bytes to make 32.
                        restBytes = _dataBlockSize - restBytes;
                    }
                    data = new byte[UserDataLength + restBytes];
                    for (int c = 0; c < restBytes; c++)
                    {
                        data[UserDataLength + c] = 0xFF;
                    }
                }
                else
                {
                    data = new byte[Data.Length];
                }
                // Copy data to byte array.
                Array.Copy(Data, 0, data, 0, Data.Length);
                bytes.AddRange(data);
                // Calculate CRC.
                CRC = CalculateCRC(bytes.ToArray());
                // Add CRC.
                bytes.Add(Convert.ToByte((CRC & 0XFF00) / 0x100));
                bytes.Add(Convert.ToByte((CRC & 0XFF)));
                // Move tag bytes.
                bytes = GetTaggedData(bytes.ToArray());
                // Frame marks are added after escaping so their tag bytes stay single and can be
                // told apart from data.
                if (addTransmissionChars)
                {
                    bytes.Insert(0, Convert.ToByte(NtgTransmissionChars.Tag));
                    bytes.Insert(1, Convert.ToByte(NtgTransmissionChars.StartTX));
                    bytes.Add(Convert.ToByte(NtgTransmissionChars.Tag));
                    bytes.Add(Convert.ToByte(NtgTransmissionChars.EndTX));
                }
                return bytes.ToArray();
            }
            else
            {
                throw new Exception("The data has the invalid value null.");
            }
        }
        /// <summary>
        /// Parses NtgCommand from contentBytes.
        /// </summary>
        /// <param name="commandContent">The NtgCommand data.</param>
        private void CreateCommand(byte[] commandContent)
        {
            // Five fixed header bytes plus two CRC bytes; the optional parts are added below to
            // get the exact expected size.
            int headerLength = 7;
            byte currentByte;
            // Check the value
            if (commandContent != null)
            {
                // Remove tag bytes.
                commandContent = GetUnTaggedData(commandContent).ToArray();
                // Check for minimum command length.
                if (commandContent.Length >= headerLength)
                {
                    // First byte.
                    byte HeaderByteOne = Convert.ToByte(commandContent[0] & 0xC0);
                    // Destination address length:
                    // 00 = no address.
                    // 01 = 1 byte.
                    // 10 = 2 bytes.
                    // 11 = 4 bytes.
                    currentByte = HeaderByteOne switch
                    {
                        0x80 => 2,
                        0x40 => 1,
                        0xC0 => 4,
                        _ => 0,
                    };
                    _destinationAddressLength = currentByte;
                    headerLength += _destinationAddressLength;
                    // Source address length:
                    // 00 = no address.
                    // 01 = 1 byte.
                    // 10 = 2 bytes.
                    // 11 = 4 bytes.
                    HeaderByteOne = Convert.ToByte(commandContent[0] & 0x30);
                    currentByte = HeaderByteOne switch
                    {
                        0x20 => 2,
                        0x10 => 1,
                        0x30 => 4,
                        _ => 0,
                    };
                    _sourceAddressLength = currentByte;
                    headerLength += _sourceAddressLength;
                    // Transaction number.
                    bool transactionNumberActive = (commandContent[0] & 0x08) == 0x08;
                    if (transactionNumberActive)
                    {
                        headerLength += 2;
                    }
                    // Block length:
                    // 0 = Data Length direct
                    // 1 = Data Length in blocks.
                    _dataLengthAsBlocks = (commandContent[1] & 0x80) == 0x80;
                    Length = Convert.ToByte(commandContent[1] & 0x7F);
                    // Calculate aixecuted data length.
                    if (_dataLengthAsBlocks)
                    {
                        // In block mode the data is padded to full blocks and followed by two
                        // extra bytes for the exact user data length.
                        headerLength += (Length * _dataBlockSize) + 2;
                    }
                    else
                    {
                        headerLength += Length;
                    }
                    // Command code.
                    CommandCode = Convert.ToUInt16((commandContent[2] * 256) + commandContent[3]);
                    // Request/response flag.
                    IsRequest = (commandContent[4] & (byte)NtgTypesOfService.Response) == 0;
                    // Incorrect flag.
                    IsIncorrectCommand = (commandContent[4] & (byte)NtgTypesOfService.ErrorOnRequest) == (byte)NtgTypesOfService.ErrorOnRequest;
                    currentByte = 5;
                    // The frame has to match the computed length exactly; extra or missing bytes
                    // are rejected.
                    if (commandContent.Length == headerLength)
                    {
                        // Destination Address.
                        switch (_destinationAddressLength)
                        {
                            case 4:
                                DestinationAddress = Convert.ToUInt32(commandContent[currentByte + 3] * 0x1000000 + commandContent[currentByte + 2] * 0x10000 + commandContent[currentByte + 1] * 0x100 + commandContent[currentByte]);
                                currentByte += 4;
                                break;
                            case 2:
                                DestinationAddress = Convert.ToUInt32(commandContent[currentByte + 1] * 0x100 + commandContent[currentByte]);
                                currentByte += 2;
                                break;
                            case 1:
                                DestinationAddress = Convert.ToUInt32(commandContent[currentByte] & 0xFF);
                                currentByte += 1;
                                break;
                        }
                        // Source Address.
                        switch (_sourceAddressLength)
                        {
                            case 4:
                                SourceAddress = Convert.ToUInt32(commandContent[currentByte + 3] * 0x1000000 + commandContent[currentByte + 2] * 0x10000 + commandContent[currentByte + 1] * 0x100 + commandContent[currentByte]);
                                currentByte += 4;
                                break;
                            case 2:
                                SourceAddress = Convert.ToUInt32(commandContent[currentByte + 1] * 0x100 + commandContent[currentByte]);
                                currentByte += 2;
                                break;
                            case 1:
                                SourceAddress = commandContent[currentByte];
                                currentByte += 1;
                                break;
                        }
                        // Transaction number.
                        if (transactionNumberActive)
                        {
                            TransactionNumber = Convert.ToUInt16(commandContent[currentByte + 1] * 0x100 + commandContent[currentByte]);
                            currentByte += 2;
                        }
                        // Data length.
                        if (_dataLengthAsBlocks)
                        {
                            UserDataLength = Convert.ToUInt16(commandContent[currentByte + 1] * 0x100 + commandContent[currentByte]);
                            currentByte += 2;
                        }
                        // Data.
                        if (_dataLengthAsBlocks)
                        {
                            // Only the user data length is copied, so block padding is dropped;
                            // the Data setter then recalculates Length and UserDataLength.
                            if (UserDataLength > 0)
                            {
                                Data = new byte[UserDataLength];
                                Array.Copy(commandContent, currentByte, Data, 0, UserDataLength);
                            }
                        }
                        else
                        {
                            if (Length > 0)
                            {
                                Data = new byte[Length];
                                Array.Copy(commandContent, currentByte, Data, 0, Length);
                            }
                        }
                        // CRC.
                        ushort commandCRC = Convert.ToUInt16(commandContent[commandContent.Length - 2] * 0x100 + commandContent[commandContent.Length - 1]);
                        // Validate CRC.
                        byte[] commandData = new byte[headerLength - 2];
                        Array.Copy(commandContent, 0, commandData, 0, commandData.Length);
                        ushort calculatedCRC = CalculateCRC(commandData);
                        if (commandCRC != calculatedCRC)
                        {
                            throw new ArgumentException("The CRC is not valid.");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Parameter does not have the expected length as in the command header.");
                    }
                }
                else
                {
                    throw new ArgumentException("Parameter does not have the minumum length for a command.");
                }
            }
            else
            {
                throw new ArgumentNullException("The commandContent parameter is null.");
            }
        }
        /// <summary>
        /// Calculates the CRC for the specified data.
        /// </summary>
        /// <param name="dataBytes">The data.</param>
        /// <returns>Returns the calculated CRC.</returns>
        private ushort CalculateCRC(byte[] dataBytes)
        {
            CRCAlgorithms algorithm = CRCAlgorithm;
            // Calculate CRC.
            return algorithm switch
            {
                CRCAlgorithms.CCITT => CRCGenerator.CalculateCCITTCRC(dataBytes, computeReverse: false),
                CRCAlgorithms.CRC16 => CRCGenerator.CalculateCRC16CRC(dataBytes, computeReverse: false),
                _ => CRCGenerator.CalculateISOIEC13239CRC(dataBytes, computeReverse: false),
            };
        }
        /// <summary>
        /// Gets the type of command header.
        /// </summary>
        /// <returns>Returns the the command header byte.</returns>
        private byte GetTypeOfHeader()
        {
            byte currentByte, headerByte = 0;
            // Destination Address.
            currentByte = 0;
            switch (_destinationAddressLength)
            {
                case 4:
                    currentByte = 0xC0;
                    break;
                case 2:
                    currentByte = 0x80;
                    break;
                case 1:
                    currentByte = 0x40;
                    break;
            }
            headerByte = Convert.ToByte(headerByte | currentByte);
            // Source Address.
            currentByte = 0;
            switch (_sourceAddressLength)
            {
                case 4:
                    currentByte = 0x30;
                    break;
                case 2:
                    currentByte = 0x20;
                    break;
                case 1:
                    currentByte = 0x10;
                    break;
            }
            headerByte = Convert.ToByte(headerByte | currentByte);
            // Transaction number.
            if (TransactionNumber > 0)
            {
                headerByte = Convert.ToByte(headerByte | 0x08);
            }
            return headerByte;
        }
        /// <summary>
        /// Refresh data length values.
        /// </summary>
        private void SetDataLengthValues()
        {
            if (Data != null)
            {
                // Set blocks size if data length is greater than 127.
                if (Data?.Length > 127)
                {
                    _dataLengthAsBlocks = true;
                }
                // Calculate length.
                if (_dataLengthAsBlocks)
                {
                    Length = Convert.ToByte(Math.Ceiling(Convert.ToDecimal(Data.Length) / _dataBlockSize));
                }
                else
                {
                    Length = Convert.ToByte(Data.Length);
                }
                UserDataLength = Convert.ToUInt16(Data.Length);
            }
            else
            {
                Length = 0;
                UserDataLength = 0;
            }
        }
        /// <summary>
        /// Adds tag bytes to data bytes.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Returns the data with tag bytes.</returns>
        private List<byte> GetTaggedData(byte[] data)
        {
            List<byte> result = new List<byte>();
            try
            {
                if (data != null && data.Length > 0)
                {
                    result = new List<byte>();
                    foreach (byte dataByte in data)
                    {
                        result.Add(dataByte);
                        if (dataByte == (byte)NtgTransmissionChars.Tag)
                        {
                            result.Add(dataByte);
                        }
                    }
                }
            }
            catch
            {
                result = new List<byte>();
            }
            return result;
        }
        /// <summary>
        /// Removes tag bytes from data bytes.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Returns the data without tag bytes.</returns>
        private List<byte> GetUnTaggedData(byte[] data)
        {
            List<byte> result = new List<byte>();
            byte preCharacter = 0;
            try
            {
                if (data != null && data.Length > 0)
                {
                    result = new List<byte>();
                    foreach (byte currentCharacter in data)
                    {
                        if (preCharacter == (byte)NtgTransmissionChars.Tag)
                        {
                            if (currentCharacter != (byte)NtgTransmissionChars.Tag)
                            {
                                result.Add(currentCharacter);
                            }
                            else
                            {
                                preCharacter = 0;
                                continue;
                            }
                        }
                        else
                        {
                            result.Add(currentCharacter);
                        }
                        preCharacter = currentCharacter;
                    }
                }
            }
            catch
            {
                result = new List<byte>();
            }
            return result;
        }
    }
}
