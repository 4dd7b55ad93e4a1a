using System;
using System.Linq;

namespace Ellenex.Iolink
{ 
    /// <summary>
    /// Represents a raw IO-Link Frame
    /// </summary>
    public class IolinkRawFrame
    {
        /// <summary>
        /// Typeset containing possible speeds
        /// </summary>
        public enum ComSpeed
        {
            NONE=0,
            COM1=1,
            COM2,
            COM3
        }

        /// <summary>
        /// Timestamp of the frame
        /// </summary>
        public IolinkFrameTimestamp Timestamp { get; private set; }
        /// <summary>
        /// Status field, indicating WURQ, etc.
        /// These will not be transferred to the parser lib
        /// </summary>
        public int StatusBits { get; set; }
        /// <summary>
        /// Raw data array, containing the raw frame
        /// </summary>
        public byte[] RawData { get; private set; }
        
        /// <summary>
        /// Basic constructor
        /// </summary>
        public IolinkRawFrame()
        {
            StatusBits = 0;
        }

        /// <summary>
        /// Construct frame by byte array.
        /// First byte is skipped
        /// next 4 bytes = Timestamp
        /// next 2 bytes = Status bytes
        /// rest = data
        /// </summary>
        /// <param name="bytes">Byte Array</param>
        /// <param name="len">Length of the byte array</param>
        public IolinkRawFrame( byte[] bytes, int len )
        {
            //Timestamp from the 4 bytes after the first byte
            Int64 tempTS = 0;
            Int32 tempStatus = 0;
            int localIndex = 1;

            // Little-endian, 32 bits: bytes 0x10 0x27 0x00 0x00 give 10000 microseconds.
            tempTS += bytes[localIndex++];
            tempTS += bytes[localIndex++] << 8;
            tempTS += bytes[localIndex++] << 16;
            // The top byte is widened to long so values of 0x80 and above stay positive and the
            // full 32-bit range keeps its unsigned meaning.
            tempTS += (long)bytes[localIndex++] << 24;
            Timestamp = new IolinkFrameTimestamp(tempTS);

            // Status is a little-endian 16-bit word; IsSioFrame, IsWakeupFrame and Speed read only
            // the low byte.
            tempStatus += bytes[localIndex++];
            tempStatus += bytes[localIndex++] << 8;
            StatusBits = tempStatus;

            // Requires len of at least 7 and bytes.Length of at least len. A len of exactly 7
            // gives an empty payload; a smaller len makes the array size negative and throws.
            RawData = new byte[len - localIndex];
            Array.Copy(bytes, localIndex, RawData, 0, len - localIndex);
        }


        /// <summary>
        /// Constructor. Sets the values to the inputs
        /// </summary>
        /// <param name="timestamp">Item's Timestamp object</param>
        /// <param name="rawData">Array of the raw data bytes</param>
        public IolinkRawFrame(IolinkFrameTimestamp timestamp, byte[] rawData)
        {
            // The array is kept by reference and not copied, so later changes to it show up in the
            // frame.
            RawData = rawData;
            Timestamp = timestamp;
        }

        /// <summary>
        /// Constructor. Sets the values to the inputs
        /// </summary>
        /// <param name="timestamp">Item's Timestamp object</param>
        /// <param name="rawData">Array of the raw data bytes</param>
        /// <param name="statusBits">Status bits of the frame</param>
        public IolinkRawFrame(IolinkFrameTimestamp timestamp, byte[] rawData, int statusBits)
        {
            RawData = rawData;
            Timestamp = timestamp;
            StatusBits = statusBits;
        }

        /// <summary>
        /// Is SIO frame indication Bit set
        /// </summary>
        public bool IsSioFrame
        {
            get
            {
                // Bit 6 (0x40). A status of 0x42 reports an SIO frame at COM2.
                return((StatusBits & 0x40) > 1) ? true : false;
            }
        }

        /// <summary>
        /// Is WURQ Frame indication bit set
        /// </summary>
        public bool IsWakeupFrame
        {
            get
            {
                // Bit 2 (0x04), which is independent of the speed bits 0 and 1.
                return ((StatusBits & 0x04) > 1) ? true : false;
            }
        }

        /// <summary>
        /// Returns the speed information out of the status bits
        /// </summary>
        public ComSpeed Speed
        {
            get
            {
                // Only bits 0 and 1 are used, so 0x42 & 0x03 = 2 gives COM2. A value of 0 maps to
                // NONE.
                int tempSpeed = StatusBits & 0x03;
                switch(tempSpeed)
                {
                    case 0x01:
                        return ComSpeed.COM1;
                    case 0x02:
                        return ComSpeed.COM2;
                    case 0x03:
                        return ComSpeed.COM3;
                    default:
                        return ComSpeed.NONE;
                }
            }
        }

    }
}
