using Ellenex.Iolink;
using System;
using System.Xml.Serialization;

namespace Ellenex.Iolink
{
    /// <summary>
    /// Defines the possible event instances
    /// </summary>
    public enum EventInstance
    {
        /// <summary>
        /// Unknown origin
        /// </summary>
        UNKNOWN = 0b000,
        /// <summary>
        /// Reserved
        /// </summary>
        RESRVED = 0b001,
        /// <summary>
        /// Application (no further details)
        /// </summary>
        APPLICATION = 0b010
    }

    /// <summary>
    /// Defines the possible event modes
    /// </summary>
    public enum EventMode
    {
        /// <summary>
        /// Reserved for future usage
        /// </summary>
        RESERVED = 0b00,
        /// <summary>
        /// Single shot event
        /// </summary>
        SINGLE_SHOT = 0b01,
        /// <summary>
        /// Event disappears (no details)
        /// </summary>
        EVENT_DISAPPEARS = 0b10,
        /// <summary>
        /// Event appears (no details)
        /// </summary>
        EVENT_APPEARS = 0b11
    }

    /// <summary>
    /// Types of possible events
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Reserved for future usage
        /// </summary>
        RESERVED = 0b000,
        /// <summary>
        /// Notification
        /// </summary>
        NOTIFICATION = 0b001,
        /// <summary>
        /// Warning
        /// </summary>
        WARNING = 0b010,
        /// <summary>
        /// Error (no further details)
        /// </summary>
        ERROR = 0b011
    }

    /// <summary>
    /// Event Source type (Device Event, Master Alarm)
    /// </summary>
    public enum EventSource
    {
        /// <summary>
        /// Device (Event)
        /// </summary>
        DEVICE = 0b00,
        /// <summary>
        /// Master (Alarm)
        /// </summary>
        MASTER = 0b01
    }

    /// <summary>
    /// Event Flags set or not set
    /// </summary>
    public enum EventFlag
    {
        /// <summary>
        /// Flag not set
        /// </summary>
        NONE = 0b00,
        /// <summary>
        /// Flag set
        /// </summary>
        SET = 0b01
    }

    /// <summary>
    /// Possible Status Code Types of IO-Link:
    /// Represents the handling of status code and event code field
    /// </summary>
    public enum StatusCodeType
    {
        /// <summary>
        /// Type 1 has no event code
        /// </summary>
        TYPE_1,
        /// <summary>
        /// Type 2  has event codes and usually error codes
        /// </summary>
        TYPE_2
    }

    /// <summary>
    /// M-Sequence Capability Indication in Preoperate (Startup) and Operate State
    /// </summary>
    public enum PreOperateMSequenceCapabilityCode
    { 
        /// <summary>
        /// ID1/2
        /// </summary>
        CODE_0=0,
        /// <summary>
        /// ID3/4
        /// </summary>
        CODE_1,
        /// <summary>
        /// ID3/5
        /// </summary>
        CODE_2,
        /// <summary>
        /// ID3/6
        /// </summary>
        CODE_3
    }

    /// <summary>
    /// M-Sequence capability, Process Data capability and Read-Write indication for OPERATE
    /// </summary>
    public enum OperateMSequenceCapabilityCode
    { 
        /// <summary>
        /// ID1/2 TYP0
        /// </summary>
        CODE_0=0,
        /// <summary>
        /// ID3 TY0
        /// </summary>
        CODE_1=1,
        /// <summary>
        /// ID3/4
        /// </summary>
        CODE_4=4,
        /// <summary>
        /// ID3/5
        /// </summary>
        CODE_5=5,
        /// <summary>
        /// ID3/6
        /// </summary>
        CODE_6=6,
        /// <summary>
        /// ID3/5.1
        /// </summary>
        CODE_7=7,
    }

    /// <summary>
    /// C/Q Flag Value
    /// </summary>
    public enum PDValid
    {
        /// <summary>
        /// Process Data Check Valid
        /// </summary>
        VALID=0,
        /// <summary>
        /// Process Data Check Invalid
        /// </summary>
        INVALID=1
    }

    /// <summary>
    /// Types of M-Sequences
    /// </summary>
    public enum MSequenceType
    { 
        /// <summary>
        /// Type 0
        /// </summary>
        TYPE_0 =0,
        /// <summary>
        /// Type 1
        /// </summary>
        TYPE_1=1,
        /// <summary>
        /// Type 2
        /// </summary>
        TYPE_2=2,
        /// <summary>
        /// Value Reserved for future use
        /// </summary>
        TYPE_RESERVED=3
    }

    /// <summary>
    /// Communications channel (PROCESS, PAGE, DIAGNOSIS, ISDU or ILLEGAL)
    /// </summary>
    public enum ComChannel
    {
        /// <summary>
        /// Process Channel
        /// </summary>
        PROCESS=0,
        /// <summary>
        /// Page Channel
        /// </summary>
        PAGE=1,
        /// <summary>
        /// Diagnosis Channel
        /// </summary>
        DIAGNOSIS=2,
        /// <summary>
        /// ISDU Channel
        /// </summary>
        ISDU=3,
        /// <summary>
        /// Illegal - should not occur
        /// </summary>
        ILLEGAL=4
    }

    /// <summary>
    /// Defines if already read in the array
    /// </summary>
    public enum DeviceInfoItemStatus
    {
        /// <summary>
        /// Entry is undefined    
        /// </summary>
        NOT_SET,
        /// <summary>
        /// Value has been set by Communication
        /// </summary>
        SET_BY_COM,
        /// <summary>
        /// Value has been set by Master application
        /// </summary>
        SET_BY_MASTER,
        /// <summary>
        /// Expected Config Error
        /// </summary>
        ERROR_BY_CONFIG,
        /// <summary>
        /// Unexpected Config Error
        /// </summary>
        ERROR_BY_COM
    }

    /// <summary>
    /// Defines the Access type (Read/Write)
    /// </summary>
    public enum AccessType
    {
        /// <summary>
        /// Access is READ
        /// </summary>
        ACCESS_READ = 0,
        /// <summary>
        /// Access is WRITE
        /// </summary>
        ACCESS_WRITE = 1
    }

    /// <summary>
    /// IO-Link Operate State Description:
    /// Device State during startup mode
    /// Device State during Pre-Operate or
    /// Device state during Operate mode or
    /// Device state during fallback
    /// </summary>
    public enum OperateState
    {
        /// <summary>
        /// Startup State. Reset to Adress 0, no frames
        /// </summary>
        STARTUP,
        /// <summary>
        /// PreOperate State .
        /// </summary>
        PRE_OPERATE,
        /// <summary>
        /// Operate State, a common M-Sequence Type has been detected
        /// </summary>
        OPERATE,
        /// <summary>
        /// SIO Mode, device has reset no sown known frames have arrived
        /// </summary>
        FALLBACK,
        /// <summary>
        /// Don't know what ist going on here
        /// </summary>
        UNKNOWN
    }

    /// <summary>
    /// Errors that might occur during frame analysis
    /// </summary>
    public enum FrameCompareError
    {
        /// <summary>
        /// No Error occured
        /// </summary>
        NO_ERROR = 0,
        /// <summary>
        /// Raw frame data mismatch
        /// </summary>
        RAW_DATA_MISMATCH,
        /// <summary>
        /// Baudrate mismatch between raw data and parse result
        /// </summary>
        BAUDRATE_MISMATCH
    }

    /// <summary>
    /// Defines how the parser library receives data
    /// </summary>
    public enum ParserMode
    {
        /// <summary>
        /// Automatic data exchange through global callback
        /// </summary>
        AUTO = 0,
        /// <summary>
        /// Manual method calls needed
        /// </summary>
        MANUAL = 1,
        /// <summary>
        /// Capture starts at power-up, so parsing starts in STARTUP
        /// </summary>
        POWERUP = 2,
        /// <summary>
        /// Mode of a capture file that holds no settings
        /// </summary>
        Device = 3
    }

}
