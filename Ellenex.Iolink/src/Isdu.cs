using System;
using System.Linq;

namespace Ellenex.Iolink
{
    /* Note: The ISDU payload length is set when parsing the ISDU data from the frames */
       
    public class Isdu
    {
        /// <summary>
        /// Both buffers are allocated at this fixed size for every instance; PayloadLength and
        /// IsduLength mark how much of them is used.
        /// </summary>
        public const int ISDU_MAX_RAW_LENGTH = 238;
        
        public bool ExtendedLength; /* settig from first read in array data. setting: byte 1, bit 4 */
        public int IsduLength; /* setting from first read in array data. setting: byte 1, bits 0..3 */
        public int Subindex; /* setting calculated from raw parameter data */
        public int Chkpdu; /* setting from parsing the raw data */
        public int ChkpduCalculated; /* Settig calculated from isdu raw data */
        /// <summary>
        /// Without extended length, the payload is the length nibble minus 3 header/trailer bytes;
        /// e.g. a length of 7 leaves 4 payload bytes.
        /// </summary>
        public int PayloadLength; /* setting calculated from extended length if it is set, or else isdu length const  minus the length of the header plus trailer [3]*/
        public int ErrorCode; /* error code if negative response -- setting assumed based on access type READ/WRITE from isduservice message */
        
		/// <summary>
		/// Values are the 4-bit service codes from the header; 6 to 8 are unused and everything
		/// undefined maps to RESERVED.
		/// </summary>
		public enum Iservice
        {
            NO_SERVICE                      = 0,
            WRITE_REQUEST_INDEX8            = 1,
            WRITE_REQUEST_INDEX8_SUBINDEX   = 2,
            WRITE_REQUEST_INDEX16_SUBINDEX  = 3,
            WRITE_RESPONSE_NEG              = 4,
            WRITE_RESPONSE_POS              = 5,
            READ_REQUEST_INDEX8             = 9,
            READ_REQUEST_INDEX8_SUBINDEX    = 10,
            READ_REQUEST_INDEX16_SUBINDEX   = 11,
            READ_RESPONSE_NEG               = 12,
            READ_RESPONSE_POS               = 13,
            RESERVED                        = 14
            
        }

        public enum IsduType
        {
            REQUEST,
            RESPONSE,
            BUSY,
            IDLE
        }

        public int            Id { get; set; }
        public IsduType       Type { get; set; }
        public Iservice       IService { get; set; }
        public int            Index { get; set; }

        /* These frame ids helps filtering on the output procudec from
         * a dissector and web client,
         * so that they can fetch and display all frames belonging to
         * the Isdu frame */
        public int StartFrameId { get; set; }
        public Frame StartFrame { get; set; }
        public int EndFrameId { get; set; }


        /* When the Isdu was last transfer it might come with an error, this
         * can be seen from this variable. */
        public OperateState OperateState { get; set; }

        public byte[] PayloadData = new byte[ISDU_MAX_RAW_LENGTH];
        public byte[] RawData     = new byte[ISDU_MAX_RAW_LENGTH];

        public bool IsReadRequest {
            get {
                return (this.IService == Iservice.READ_REQUEST_INDEX8
                    || this.IService == Iservice.READ_REQUEST_INDEX8_SUBINDEX
                    || this.IService == Iservice.READ_REQUEST_INDEX16_SUBINDEX
                    );
            }
        }

        public bool IsWriteRequest {
            get {
                return (this.IService == Iservice.WRITE_REQUEST_INDEX8
                    || this.IService == Iservice.WRITE_REQUEST_INDEX8_SUBINDEX
                    || this.IService == Iservice.WRITE_REQUEST_INDEX16_SUBINDEX
                    );
            }
        }

        public bool IsChecksumCorrect {
            get {
                return (Chkpdu == ChkpduCalculated);
            }
        }

        /// <summary>
        /// Every request carries an index, so this matches the six request services and no
        /// response.
        /// </summary>
        public bool HasIndex {
            get {
                return (this.IService == Iservice.WRITE_REQUEST_INDEX8_SUBINDEX
                    || this.IService == Iservice.WRITE_REQUEST_INDEX16_SUBINDEX
                    || this.IService == Iservice.READ_REQUEST_INDEX8_SUBINDEX
                    || this.IService == Iservice.READ_REQUEST_INDEX16_SUBINDEX
                    || this.IService == Iservice.READ_REQUEST_INDEX8
                    || this.IService == Iservice.WRITE_REQUEST_INDEX8
                    );
            }
        }

        /// <summary>
        /// Only the SUBINDEX variants carry a subindex; the plain INDEX8 requests are left out.
        /// </summary>
        public bool HasSubIndex {
            get {
                return (this.IService == Iservice.WRITE_REQUEST_INDEX8_SUBINDEX
                    || this.IService == Iservice.WRITE_REQUEST_INDEX16_SUBINDEX
                    || this.IService == Iservice.READ_REQUEST_INDEX8_SUBINDEX
                    || this.IService == Iservice.READ_REQUEST_INDEX16_SUBINDEX
                    );
            }
        }

        public bool HasErrorCode {
            get {
                return (this.IService == Iservice.WRITE_RESPONSE_NEG
                    || this.IService == Iservice.READ_RESPONSE_NEG
                    );
            }
        }
        /// <summary>
        /// Any number not among the enum values, including 6 to 8 and anything above 14, becomes
        /// RESERVED instead of an undefined enum value.
        /// </summary>
        public static Iservice GetIServiceFromValue(int value)
        {
            Iservice iserv;
            if (Enum.IsDefined(typeof(Iservice), value)) {
                iserv = (Iservice)value;
            }
            else {
                iserv = Iservice.RESERVED;
            }
            return iserv;
        }
        
        /// <summary>
        /// NO_SERVICE and RESERVED fall through to the default and are classed as RESPONSE; BUSY
        /// and IDLE are never returned here.
        /// </summary>
        public static IsduType GetIsduType (Isdu.Iservice iservice)
        {
            IsduType retv;
            switch (iservice) {
                case Iservice.WRITE_REQUEST_INDEX8:
                case Iservice.WRITE_REQUEST_INDEX8_SUBINDEX:
                case Iservice.WRITE_REQUEST_INDEX16_SUBINDEX:
                case Iservice.READ_REQUEST_INDEX8:
                case Iservice.READ_REQUEST_INDEX8_SUBINDEX:
                case Iservice.READ_REQUEST_INDEX16_SUBINDEX:
                    retv = IsduType.REQUEST;
                    break;
                case Iservice.WRITE_RESPONSE_POS:
                case Iservice.WRITE_RESPONSE_NEG:
                case Iservice.READ_RESPONSE_POS:
                case Iservice.READ_RESPONSE_NEG:
                default:
                    retv = IsduType.RESPONSE;
                    break;
            }
            return retv;
        }


    }
}
