/*
 * Frame holds one decoded exchange between master and device: its header fields, its process-data
 * and on-request buffers, the checksums it carried and the ones calculated for it, and the raw
 * frame it was built from. Its boolean properties classify the frame from those fields, covering
 * wakeups, page writes and reads at fixed addresses, ISDU transfers and a combined filter for
 * frames worth showing. Those fields and RawFrame have to be filled in before the properties are
 * read. IolinkFrameComparer checks two raw frames against each other, first by speed and then byte
 * by byte.
 */
using System;
using System.Linq;

namespace Ellenex.Iolink
{
    public class Frame
    {
        public const int PROCESS_DATA_LENGTH_MAX = 32; /* Devices can have a packet size up to 32 bytes */
        public const int ON_REQUEST_DATA_LENGTH_MAX = 32;
        /// <summary>
        /// RawBytes is sized from this and the two maximums below, giving 3 + 32 + 32 + 32 = 99
        /// bytes.
        /// </summary>
        public const int FRAME_OVERHEAD_LENGTH = 3;

        public int Id { get; set; }
        public AccessType AccessType { get; set; }
        public ComChannel ComChannel { get; set; }
        public int Address { get; set; }
        public MSequenceType MSequenceType { get; set; }
        public byte[] ProcessDataIn { get; set; }
        public uint ProcessDataInLen { get; set; }
        public byte[] ProcessDataOut { get; set; }
        public uint ProcessDataOutLen { get; set; }
        public byte[] OnRequestData { get; set; }
        public uint OnRequestDataLen { get; set; }
        public uint MasterChecksum { get; set; }
        public uint DeviceChecksum { get; set; }
        public uint MasterChecksumCalculated { get; set; }
        public uint DeviceChecksumCalculated { get; set; }

        public byte[] RawBytes { get; set; }
        public OperateState OperateState { get; set; }
        public bool ParsingError { get; set; }

        /* These parameters are between the Iolink master and the Iolink device.
         *
         * This is the part that interests us mostly if we're trying to monitor
         * the communication between master and device. */
        public EventFlag EventFlag;
        public PDValid PDValid;
        public uint RawDataLen;

        
        /// <summary>
        /// Every buffer is allocated at its maximum size, so the actual lengths live in the
        /// separate *Len fields and not in the array lengths.
        /// </summary>
        public Frame()
        {
            ProcessDataIn = new byte[PROCESS_DATA_LENGTH_MAX];
            ProcessDataOut = new byte[PROCESS_DATA_LENGTH_MAX];
            /* RawBytes contains the process data in and out AND the on request,
             * contiguously. */
            RawBytes = new byte[FRAME_OVERHEAD_LENGTH +
                                    ON_REQUEST_DATA_LENGTH_MAX +
                                    PROCESS_DATA_LENGTH_MAX +
                                    PROCESS_DATA_LENGTH_MAX];
            OnRequestData = new byte[ON_REQUEST_DATA_LENGTH_MAX];
            ParsingError = false;
        }

        public IolinkRawFrame RawFrame{ get; set; }
    
        /// <summary>
        /// RawFrame is not set by the constructor, so it must be assigned before this is read,
        /// directly or through the wakeup and IsInterestingFrame properties.
        /// </summary>
        public bool IsWakeupAttempt {
            get {
                if (RawFrame.IsWakeupFrame) {
                    return true;
                }
                return (false);
            }
        }

        public bool IsWakeupWithSuccess {
            get {
                bool success = false;
                // A wakeup succeeds only when both checksums match. IsDeviceChecksumCorrect is
                // false when RawDataLen is 2 or less, so a short wakeup frame always counts as
                // unsuccessful.
                if (this.IsWakeupAttempt
                    && IsMasterChecksumCorrect
                    && IsDeviceChecksumCorrect
                )
                {
                    success = true;
                }
                return (success);
            }
        }

        public bool IsWakeupWithoutSuccess {
            get {
                // This is true exactly for wakeup frames where either checksum check fails.
                return (this.IsWakeupAttempt && !IsWakeupWithSuccess);
            }
        }

        public bool IsMasterChecksumCorrect {
            get {
                return (MasterChecksum == MasterChecksumCalculated);
            }
        }

        public bool IsDeviceChecksumCorrect {
            get {
                // With RawDataLen at 0, 1 or 2 this returns false even when both checksum fields
                // hold equal values, such as their default 0.
                if (RawDataLen <= 2) {
                    /* An incorrect frame, no data, e.g. a short frame during wake up? */
                    return (false);
                }
                return (DeviceChecksum == DeviceChecksumCalculated);
            }
        }

        public bool IsOperateCmd {
            get {
                // Operate, PreOperate and Fallback apply the same test (a page write to address 0)
                // and differ only in the constant compared with OnRequestData[0]. Index 0 exists
                // while the constructor's 32-byte array, or any non-empty replacement, is in
                // place.
                if (AccessType == AccessType.ACCESS_WRITE
                    && ComChannel == ComChannel.PAGE
                    && Address == 0
                    && OnRequestData[0] == 0x99)
                {
                    return (true);
                }
                return (false);
            }
        }

        public bool IsPreOperateCmd {
            get {
                if (AccessType == AccessType.ACCESS_WRITE
                    && ComChannel == ComChannel.PAGE
                    && Address == 0
                    && OnRequestData[0] == 0x9A)
                {
                    return (true);
                }
                return (false);
            }
        }
    
        public bool IsFallbackCmd {
            get {
                if (AccessType == AccessType.ACCESS_WRITE
                    && ComChannel == ComChannel.PAGE
                    && Address == 0
                    && OnRequestData[0] == 0x5A)
                {
                    return (true);
                }
                return (false);
            }
        }

        public bool IsFrameCapabilitiesReadCommand {
            get {
                // The three page-read checks look only at Address (3, 5 or 6). They never inspect
                // the data.
                if (AccessType == AccessType.ACCESS_READ
                    && ComChannel == ComChannel.PAGE
                    && Address == 3)
                {
                    return (true);
                }
                return (false);
            }
        }

        public bool IsProcessDataInDescriptorRead {
            get {
                if (AccessType == AccessType.ACCESS_READ
                    && ComChannel == ComChannel.PAGE
                    && Address == 5)
                {
                    return (true);
                }
                return (false);
            }
        }
        
        public bool IsProcessDataOutDescriptorRead {
            get {
                if (AccessType == AccessType.ACCESS_READ
                    && ComChannel == ComChannel.PAGE
                    && Address == 6)
                {
                    return (true);
                }
                return (false);
            }
        }
        
        public bool IsIsduTransfer {
            get {
                if (ComChannel == ComChannel.ISDU) {
                    // On the ISDU channel, only addresses of at most 16, or exactly 31, count as a
                    // transfer. For example, Address 20 on that channel gives false.
                    if (Address <= 16 || Address == 31) {
                        return (true);
                    }
                }
                return (false);
            }
        }
        
        public bool IsInterestingFrame {
            // This is true if any term holds. PAGE and DIAGNOSIS accept any address, while ISDU is
            // limited by IsIsduTransfer. Because || short-circuits, RawFrame is only read when
            // every earlier term is false.
            get {
                /* The interesting frames are all communication channels,
                 * that is, frames containing useful data between the IO Link
                 * master and device. */
                return (this.ComChannel == ComChannel.PAGE ||
                        this.IsIsduTransfer ||
                        this.ComChannel == ComChannel.DIAGNOSIS ||
                        this.EventFlag == EventFlag.SET ||
                        this.IsWakeupAttempt
                       );
            }
        }
    }

    public class FrameCompareOptions {
        /* Compare the frames, but ignore the timestamp in them. One reason is that
         * an ouput from a PLC has a timestamp on the millisecond level, which is lower
         * than the timestamp from the embedded device. */
        public bool IgnoreTimestamp { get; set; }

        public FrameCompareOptions() {
            // A new options object therefore ignores timestamps unless the caller clears this
            // flag.
            IgnoreTimestamp = true;
        }
    }

    public class IolinkFrameComparer {
        public static FrameCompareError Compare (FrameCompareOptions options, IolinkRawFrame a, IolinkRawFrame b)
        {
            FrameCompareError err = FrameCompareError.NO_ERROR;

            // Speed is checked first and takes precedence, so the raw data is compared only when
            // the speeds are equal. SequenceEqual also treats arrays of different lengths as
            // unequal. NO_ERROR is returned only when both checks pass.
            if (a.Speed != b.Speed) {
                err = FrameCompareError.BAUDRATE_MISMATCH;
            }
            else if (!a.RawData.SequenceEqual(b.RawData)) {
                err = FrameCompareError.RAW_DATA_MISMATCH;
            }

            return err;
        }
    }
}
