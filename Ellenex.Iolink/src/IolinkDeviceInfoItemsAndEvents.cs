/*
 * Decodes the bytes a device reports about itself (cycle time, process data descriptors,
 * activated-event bits and event records) and wraps decoded values in display items that keep a
 * set/unset status and render themselves as text. CycleTime and PdDescriptor turn single bytes
 * into times and sizes. The DeviceInfo*Item classes hold such values, change status when a value
 * arrives over the communication channel or from the master, and raise a change notification on
 * each set or reset. IolinkEventParser is fed frames in order and keeps its state between calls.
 * It builds one event from up to four read frames on the diagnosis channel and returns it only on
 * the frame that completes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ellenex.Iolink
{
    /// <summary>
    /// Splits one encoded byte into a two-bit time base and a six-bit multiplier, and converts them
    /// to a duration on each read.
    /// </summary>
    public class CycleTime
    {
        private int timeBase;
        private int multiplier;
        /// <summary>
        /// Recomputed from the two fields on every read. The setter discards what is assigned, so
        /// the value changes only by building a new CycleTime.
        /// </summary>
        public int CycleTimeUs
        {
            get { return calcTimeUs(); }
            set {}
        }

	/// <summary>
	/// Microseconds divided by 1000 as a float, e.g. 10400 us gives 10.4 ms.
	/// </summary>
	public float CycleTimeMs
        {
            get { return (float)calcTimeUs() / 1000; }
            set { }
        }

        /// <summary>
        /// Bits 7 and 6 give the time base (0 to 3) and bits 5 to 0 the multiplier (0 to 63), e.g.
        /// 0x4A = 0100 1010 gives time base 1 and multiplier 10.
        /// </summary>
        public CycleTime(byte value)
        {
            timeBase = (value & (1 << 7 | 1 << 6)) >> 6;
            multiplier = value & 0x3F;
        }

        /// <summary>
        /// Each time base is a linear range: base 0 covers 0 to 6300 us in 100 us steps, base 1
        /// covers 6400 to 31600 us in 400 us steps, base 2 covers 32000 to 132800 us in 1600 us
        /// steps, and base 3 gives 0. Base 1 with multiplier 10 yields 6400 + 4000 = 10400 us.
        /// </summary>
        private int calcTimeUs()
        {
            if (timeBase == 0)
            {
                return 100 * multiplier;
            }
            else if (timeBase == 1)
            {
                return 6400 + 400 * multiplier;
            }
            else if (timeBase == 2)
            {
                return 32000 + 1600 * multiplier;
            }
            else
            {
                return 0;
            }
        }
    }


    public class PdDescriptor
    {
        public bool IsPdIn { get; set; }
        public bool IsByte { get; set; }
        public int Size { get; set; }
        public int ByteSize { get; set; }
        public int BitSize { get; set; }
        public bool IsSioSupported { get; set; }


        /// <summary>
        /// Bit 7 is the byte/bit unit flag, bit 6 the SIO flag and bits 4 to 0 a size code; bit 5
        /// is not read. The direction flag comes from the argument, not from the byte.
        /// </summary>
        public static PdDescriptor ParseDescriptorByte(bool isPdInDescriptor, byte od)
        {
            PdDescriptor dsc = new PdDescriptor();
            bool isByte, isSioSupported;
            int dirSize;
            int sizeByte = 0, sizeBits = 0, sizeVariable = 0;

            isByte = (od & (1 << 7)) != 0 ? true : false;
			isSioSupported = (od & (1 << 6)) != 0 ? true : false;
			dirSize = od & 0x1F;

            dsc.IsPdIn = isPdInDescriptor;

            // No data
            if (dirSize == 0x00)
            {
                // A size code of 0 means no process data, whatever the unit flag says.
                sizeVariable = 0;
                sizeByte = 0;
                sizeBits = 0;
            }
            else if (isByte == false)
            {
                // Size up to 1 byte
                if (dirSize <= 8)
                {
                    // Up to eight bits still take one whole byte.
                    sizeByte = 1;
                }
                else
                {   // Larger than 8 bits
                    // Codes 9-31 mean that many bits, which take two bytes.
                    sizeByte = 2;
                }
                // In bit mode the code is the bit count itself, e.g. 0x0C gives 12 bits held in 2
                // bytes.
                sizeBits = dirSize;
                sizeVariable = dirSize;
            }
            else
            {
                // Is variable size 

                if (dirSize < 2)
                {
                    // Byte-mode codes 0 and 1 yield no data; code 0 already took the first branch,
                    // so only code 1 lands here.
                    sizeByte = 0;
                    sizeBits = 0; ;
                    sizeVariable = 0;
                }
                else
                {
                    // In byte mode the size is the code plus one, e.g. 0x85 gives code 5, so 6
                    // bytes and 48 bits, while Size keeps the raw code 5.
                    sizeByte = dirSize + 1;
                    sizeBits = sizeByte * 8;
                    sizeVariable = dirSize;
                }
            }

            dsc.IsByte = isByte;
            dsc.IsPdIn = isPdInDescriptor;
            dsc.IsSioSupported = isSioSupported;
            dsc.ByteSize = sizeByte;
            dsc.BitSize = sizeBits;
            dsc.Size = sizeVariable;
            return dsc;
        }
    }

    /// <summary>
    /// Holds one decoded PdDescriptor. The parameterless constructor and Reset both install an
    /// all-zero descriptor.
    /// </summary>
    public class DeviceInfoPdDescItem : DeviceInfoItem
    {
        private PdDescriptor _descriptor;

        public DeviceInfoPdDescItem(PdDescriptor descriptor)
        {
            _descriptor = descriptor;
        }

        public DeviceInfoPdDescItem()
        {
            _descriptor = new PdDescriptor();
        }

        public void SetValueByCom(PdDescriptor value)
        {
            this._descriptor = value;
            this.Status = DeviceInfoItemStatus.SET_BY_COM;
            // The empty name points to no single property, so listeners that follow the
            // INotifyPropertyChanged convention refresh everything. The same call ends every
            // setter and Reset in this file.
            this.NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Exposes the SIO flag as this item's boolean value, whatever the item's status.
        /// </summary>
        public override bool GetBoolValue()
        {
            return _descriptor.IsSioSupported;
        }

        /// <summary>
        /// Text is built only while the base reports the item as set. Byte-mode descriptors show
        /// ByteSize and bit-mode ones show BitSize, e.g. "6 bytes" or "12 bits".
        /// </summary>
        public override string GetAsciiString()
        {
            string resString = "";

            if (IsSet)
            {
                if (_descriptor.IsByte)
                {
                    resString += string.Format("{0} bytes", _descriptor.ByteSize);
                }
                else
                {
                    resString += string.Format("{0} bits", _descriptor.BitSize);
                }
            }
            return resString;
        }

        public override void Reset()
        {
            _descriptor = new PdDescriptor();
            Status = DeviceInfoItemStatus.NOT_SET;
            NotifyPropertyChanged(string.Empty);
        }

    }

    /// <summary>
    /// Renders the stored text only while the base reports it as set, and an empty string
    /// otherwise.
    /// </summary>
    public class DeviceInfoStringItem : DeviceInfoItem
    {
        private string _value = "";

        public void SetValueByCom(string value)
        {
            this._value = value;
            this.Status = DeviceInfoItemStatus.SET_BY_COM;
            this.NotifyPropertyChanged(string.Empty);
        }

        public override string GetAsciiString()
        {
            return IsSet ? _value : "";
        }

        public override void Reset()
        {
            _value = "";
            Status = DeviceInfoItemStatus.NOT_SET;
            NotifyPropertyChanged(string.Empty);
        }


    }

    /// <summary>
    /// Keeps two numbers, one reported by the device over the communication channel and one
    /// supplied by the master. Text is decimal or uppercase hex depending on the flag given at
    /// construction, which defaults to decimal.
    /// </summary>
    public class DeviceInfoIntegerItem : DeviceInfoItem, INotifyPropertyChanged
    {
        private int _value;
        private int _valueMaster;
        private bool _hex;

        public DeviceInfoIntegerItem()
        {
        }

        public DeviceInfoIntegerItem(bool hex)
        {
            this._hex = hex;
        }

        public void SetValueByCom(int value)
        {
            this._value = value;
            this.Status = DeviceInfoItemStatus.SET_BY_COM;
            this.NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Only the master value and the status change. The device value from SetValueByCom is
        /// kept, and a later SetValueByCom switches the status back without clearing this value.
        /// </summary>
        public void SetValueByMaster(int value)
        {
            this._valueMaster = value;
            this.Status = DeviceInfoItemStatus.SET_BY_MASTER;
            this.NotifyPropertyChanged(string.Empty);
        }

        public override void Reset()
        {
            this._value = 0;
            this._valueMaster = 0;
            this.Status = DeviceInfoItemStatus.NOT_SET;
            this.NotifyPropertyChanged(string.Empty);
        }


        public override string GetAsciiString()
        {
            string resString = "";

            if (IsSet)
            {
                // When the master value applies, both values are shown, e.g. master 255 and device
                // 16 in hex give M: FF D: 10. Negative numbers in hex appear in two's complement,
                // so -1 shows as FFFFFFFF.
                if (IsSetByMaster)
                {
                    if (_hex)
                        resString = String.Format("M: {0:X} D: {1:X}", _valueMaster, _value);
                    else
                        resString = String.Format("M: {0} D: {1}", _valueMaster, _value);
                }
                else
                {

                    if (_hex)
                        resString = String.Format("{0:X}", _value);
                    else
                        resString = String.Format("{0}", _value);
                }
            }


            return resString;
        }

    }

    /// <summary>
    /// Starts with and resets to CycleTime(0), time base 0 and multiplier 0, which decodes to 0 us.
    /// </summary>
    public class DeviceInfoCycleTimeItem : DeviceInfoItem, INotifyPropertyChanged
    {
        private CycleTime _value = new CycleTime(0);

        public void SetValueByCom(CycleTime value)
        {
            this._value = value;
            this.Status = DeviceInfoItemStatus.SET_BY_COM;
            this.NotifyPropertyChanged(string.Empty);
        }

        public override void Reset()
        {
            _value = new CycleTime(0);
            this.Status = DeviceInfoItemStatus.NOT_SET;
            this.NotifyPropertyChanged(string.Empty);
        }


        public override string GetAsciiString()
        {
            string resString = "";

            if (IsSet)
            {
                // float.ToString uses the current culture, so 10.4 ms may show a comma as the
                // decimal separator.
                resString = _value.CycleTimeMs.ToString() + " ms";
            }
            return resString;
        }


    }

    public class IolinkErrorTypeList
    {
        private List<IolinkErrorType> ErrorTypes;

        public IolinkErrorTypeList()
        {
            ErrorTypes = new List<IolinkErrorType>();

        }

    }

    public class IolinkErrorType
    {
        public int ErrorNr { get; set; }
        public string Incident { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public IolinkErrorType()
        {
            this.ErrorNr = 0;
            this.Incident = "";
            this.Name = "";
            this.Description = "";
        }

    }

    public class ActivatedEvents
    {
        private bool[] activatedEvents = new bool[5];

        /// <summary>
        /// Bits 0 to 4 become flags E0 to E4 and bits 5 to 7 are ignored, which lets the parser
        /// pass in a status byte with bit 7 set as it is.
        /// </summary>
        public ActivatedEvents(byte b)
        {
            activatedEvents[0] = (b & (1 << 0)) != 0 ? true : false;
            activatedEvents[1] = (b & (1 << 1)) != 0 ? true : false;
            activatedEvents[2] = (b & (1 << 2)) != 0 ? true : false;
            activatedEvents[3] = (b & (1 << 3)) != 0 ? true : false;
            activatedEvents[4] = (b & (1 << 4)) != 0 ? true : false;
        }

        /// <summary>
        /// Lists each set flag followed by a space. For example, 0x89 (bits 0, 3 and 7) gives "E0
        /// E3 " with a trailing space, and a byte with none of bits 0 to 4 set gives an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            for (int i = 0; i < activatedEvents.Length; i++)
            {
                if (activatedEvents[i])
                {
                    s += "E" + i;
                    s += " ";
                }
            }

            return s;
        }
    }


    /// <summary>
    /// Besides the start-frame fields and OperateState, a confirmation sets only IsConfirmation. A
    /// legacy event also gets the type fields, a five-bit EventCode and EndFrameId. A new-style
    /// event gets ActivatedEvents, the qualifier fields and a 16-bit EventCode, but EndFrameId
    /// stays 0.
    /// </summary>
    public class IolinkEvent
    {
        public bool IsLegacyType;
        public bool IsConfirmation;
        public StatusCodeType StatusCodeType;
        public ActivatedEvents ActivatedEvents;
        public UInt16 EventCode;
        public EventInstance Instance;
        public EventSource Source;
        public EventType Type;
        public EventMode Mode;
        public int Id = 0;
        public OperateState OperateState;
        public int StartFrameId = 0;
        public int EndFrameId = 0;
        public Frame StartFrame = new Frame();
    }

    /// <summary>
    /// Keeps its position in the event byte sequence between calls, so frames must arrive in
    /// capture order; feeding two streams into one instance would mix their bytes.
    /// </summary>
    class IolinkEventParser
    {
        enum ParseState
        {
            STATUS_CODE,
            EVENT_QUALIFIER,
            EVENT_CODE_1,
            EVENT_CODE_2,
            WAIT_FOR_END_OF_FRAME
        };

        ParseState state;
        IolinkEvent currentEvent;

        public IolinkEventParser()
        {
            RestartParsing();
        }

        /// <summary>
        /// Drops any partly built event so that the next read byte is treated as a status code. The
        /// constructor relies on this for its starting state.
        /// </summary>
        public void RestartParsing()
        {
            state = ParseState.STATUS_CODE;
            currentEvent = null;
        }

        /// <summary>
        /// Uses only OnRequestData[0] of each frame, and reads it before the channel is checked, so
        /// every frame passed in needs a byte there. Frames on other channels return null and leave
        /// the state as it was.
        /// </summary>
        public IolinkEvent parseFrame(Frame frame)
        {
            bool isNewEvent = false;

            // Usally we are interested in the first data byte of an OD frame only
            for (int i = 0; i < 1; i++)
            {
                byte b = frame.OnRequestData[i]; // Event status code byte
                bool isLastByte = (i == (frame.OnRequestDataLen - 1) ? true : false);
                isLastByte = true; // Hack: just take the first data byte of an OD frame into account, for now
                if ((frame.ComChannel == ComChannel.DIAGNOSIS) && (frame.AccessType == AccessType.ACCESS_WRITE))
                {
                    // Also parse confirmation of an event, as this is send via ISDU handling not via regular channel....

                    currentEvent = new IolinkEvent();
                    currentEvent.StartFrameId = frame.Id;
                    currentEvent.StartFrame = frame;
                    currentEvent.IsConfirmation = true;
                    currentEvent.OperateState = frame.OperateState;
                    isNewEvent = true;

                    // A write on the diagnosis channel is returned at once as a confirmation, and
                    // any half-built read event is dropped by going back to the status-code step.
                    state = ParseState.STATUS_CODE;
                }
                else if (   (frame.ComChannel == ComChannel.DIAGNOSIS) 
                         && (frame.AccessType == AccessType.ACCESS_READ))
                {
                    // Parse actual Event transfer during read access via OD channel
                    switch (state)
                    {
                        case ParseState.STATUS_CODE:
                            currentEvent = new IolinkEvent();
                            currentEvent.StartFrameId = frame.Id;
                            currentEvent.StartFrame = frame;
                            isNewEvent = false;
                            currentEvent.IsConfirmation = false;
                            currentEvent.OperateState = frame.OperateState;


                            // Decide which Event format is beeing used. Legacy or new event type
                            if ((b & (1 << 7)) != 0)
                            {
                                // We got a new style Event (starting at event qualifier byte, see below)
                                currentEvent.IsLegacyType = false;
                                // Bit 7 set starts a four-frame sequence: this status byte, the
                                // qualifier, then the high and low event-code bytes. Nothing is
                                // returned until the last of them.
                                currentEvent.StatusCodeType = StatusCodeType.TYPE_2;
                                currentEvent.ActivatedEvents = new ActivatedEvents(b);
                                state = ParseState.EVENT_QUALIFIER;
                            }
                            else
                            {
                                // We got a legacy Event (directly finsihing event structure here)
                                currentEvent.IsLegacyType = true;
                                currentEvent.StatusCodeType = StatusCodeType.TYPE_1;
                                // A legacy status byte carries the whole event: the low five bits
                                // are the code, so 0x05 gives EventCode 5. The event completes in
                                // this frame, and the state stays at the status-code step.
                                currentEvent.EventCode = (ushort)(b & 0x1F);
                                currentEvent.EndFrameId = frame.Id;
                                isNewEvent = true;
                            }
                            break;

                        // Bits 0 to 2 give the instance (0 unknown, 4 application, any other value
                        // reserved), bit 3 the source (0 device, 1 master), and bits 4 to 5 and 6
                        // to 7 are cast directly to type and mode. E.g. 0x54 gives application,
                        // device, (EventType)1 and (EventMode)1.
                        case ParseState.EVENT_QUALIFIER:
                            // Instance
                            if ((b & 7) == 0)
                                currentEvent.Instance = EventInstance.UNKNOWN;
                            else if ((b & 7) >= 1 && ((b & 7) <= 3))
                                currentEvent.Instance = EventInstance.RESRVED;
                            else if ((b & 7) == 4)
                                currentEvent.Instance = EventInstance.APPLICATION;
                            else
                                currentEvent.Instance = EventInstance.RESRVED;

                            // Source 
                            if ((b & 8) == 0)
                                currentEvent.Source = EventSource.DEVICE;
                            else
                                currentEvent.Source = EventSource.MASTER;

                            // Type
                            currentEvent.Type = (EventType)((b & (3 << 4)) >> 4);

                            // Mode
                            currentEvent.Mode = (EventMode)((b & (3 << 6)) >> 6);

                            // Since this was our last byte in the frame, and an event qualifier is not a valid result of an event, this frame can be skipped....

                            state = ParseState.EVENT_CODE_1;
                            break;

                        case ParseState.EVENT_CODE_1:
                            // The first code byte is the high byte, so 0x18 followed by 0x00 gives
                            // EventCode 0x1800.
                            currentEvent.EventCode = (UInt16)(b << 8);
                            state = ParseState.EVENT_CODE_2;
                            break;

                        case ParseState.EVENT_CODE_2:
                            // ORing in the low byte completes the code, so this frame returns the
                            // event.
                            currentEvent.EventCode |= b;
                            isNewEvent = true;

                            if (isLastByte == false)
                            {
                                // Skip on to next frame (if there is one)
                                state = ParseState.WAIT_FOR_END_OF_FRAME;
                            }
                            else
                            {
                                state = ParseState.STATUS_CODE;
                            }
                            break;

                        // Consumes frames without decoding them until one is flagged as the last
                        // byte, then goes back to the status-code step.
                        case ParseState.WAIT_FOR_END_OF_FRAME:
                            if (isLastByte == true)
                                state = ParseState.STATUS_CODE;
                            break;

                        default:
                            // Ignore the rest of the frame, No event start detected.
                            break;
                    }
                }
                else
                {
                    // Ignore frame/byte ... No event related info found.
                }
            }

            // currentEvent is still held after it is returned, but each new event gets a fresh
            // object, so later calls do not change a returned event.
            if (isNewEvent)
            {
                return currentEvent;
            }

            return null;

        }
    }

}
