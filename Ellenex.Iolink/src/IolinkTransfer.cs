using System;

namespace Ellenex.Iolink
{
    /// <summary>
    /// Represents a transfer (Read, Write)
    /// </summary>
    public class IolinkTransfer
    {
        /// <summary>
        /// Type of the transfer
        /// WRITE_INDEX = 0
        /// WRITE_SUBINDEX
        /// READ_INDEX
        /// READ_SUBINDEX = 3
        /// </summary>
        public enum TransferType
        {
            /// <summary>
            /// Describes write index as type
            /// </summary>
            WRITE_INDEX = 0,
            /// <summary>
            /// Describes write subindex as type
            /// </summary>
            WRITE_SUBINDEX = 1,
            /// <summary>
            /// Describes read index as type
            /// </summary>
            READ_INDEX = 2,
            /// <summary>
            /// Describes read subindex as type
            /// </summary>
            READ_SUBINDEX = 3
        }

        
        /// <summary>
        /// Channel type Enum
        /// </summary>
        public enum ChannelType
        {
            /// <summary>
            /// Direct Parameter Page (0x00000000 or 0x00FF00FF)
            /// </summary>
            DIRECT_PARAMETER = 0,
            /// <summary>
            /// ISDU Channel
            /// </summary>
            ISDU = 1
        }

        /// <summary>
        /// Frame Id of the start frame
        /// </summary>
        public int StartFrameId { get; set; }
        /// <summary>
        /// The frame on which the transmission was started
        /// </summary>
        public Frame StartFrame { get; set; }
        /// <summary>
        /// Frame Id of the end frame 
        /// </summary>
        public int EndFrameId { get; set; }
        /// <summary>
        /// Transfer Type for read/write services
        /// </summary>
        public TransferType Type { get; set; }
        /// <summary>
        /// Indicates if the transfer contains a device-side error code
        /// </summary>
        public bool HasErrorCode { get; set; }
        /// <summary>
        /// Device-Side Error Code
        /// </summary>
        public int ErrorCode { get; set; }
        /// <summary>
        /// Timestamp of transfer end
        /// </summary>
        public IolinkFrameTimestamp Timestamp { get; set; }
        /// <summary>
        /// Indicates if the overall checksum is okay
        /// </summary>
        public bool ChecksumCorrect { get; set; }
        /// <summary>
        /// Indicates if the transfer is successfull (no errors, frame not short enough))
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// Index of access
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Subindex for access
        /// </summary>
        public int Subindex { get; set; }
        /// <summary>
        /// Length of the payload
        /// </summary>
        public int PayloadLength { get; set; }
        /// <summary>
        /// Payload Array
        /// </summary>
        public byte[] Payload { get; set; }
        /// <summary>
        /// Communications Channel
        /// </summary>
        public ChannelType Channel { get; set; }
        /// <summary>
        /// OperateState at transmission start
        /// </summary>
        public OperateState OperateState { get; set; }
        
        /// <summary>
        /// Indicates that the transfer is a command
        /// </summary>
        public bool IsCommand
        {
            get
            {
                bool returnVal = false;
                // Only write transfers can count as commands; a read of the same index and
                // subindex never does.
                if(Type == TransferType.WRITE_INDEX || Type== TransferType.WRITE_SUBINDEX )
                {
                    // Index 0 with subindex 0 counts as a command.
                    if(Index == 0 && Subindex ==0)
                    {
                        returnVal = true;
                    }
                    else if(Index == 2) //System command
                    {
                        returnVal = true;
                    }
                    else if(Index == 3 && Subindex == 1) //DS Command
                    {
                        returnVal = true;
                    }
                }

                return returnVal;
            }
        }

        /// <summary>
        /// Gets a String containing additional Info for te transmission
        /// </summary>
        public string AdditionalInfo
        {
            get
            {
                // Always empty for every transfer, whatever its type or index.
                return "";
            }
        }

        /// <summary>
        /// Indicates that the master tried to wake up the device
        /// </summary>
        public bool IsWakeupAttempt { get; set; }
        /// <summary>
        /// Indicates that a fallback to SIO mode occured during the transfer
        /// </summary>
        public bool IsFallback { get; set; }

        /// <summary>
        /// Checks if device data storage taks place
        /// </summary>
        public bool IsDataStorage
        {
            get
            {
                // Any access to index 3, read or write and with any subindex, counts as data
                // storage. This is wider than the index 3 case in IsCommand, which needs subindex
                // 1.
                return Index == 3;
            }
        }

        /// <summary>
        /// Checks if transfer is a READ
        /// </summary>
        public bool IsRead
        {
            get
            {
                // True for values 2 and 3. Any type value outside the enum gives false here and
                // also fails the write check in IsCommand.
                return (Type == TransferType.READ_INDEX || Type == TransferType.READ_SUBINDEX);
            }
        }

        /// <summary>
        /// Basic Constructor
        /// </summary>
        public IolinkTransfer()
        {    
        }
    }
}
