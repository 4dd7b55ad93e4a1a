/*
 * Decodes a sniffed stream of IO-Link raw frames and tracks the link's communication state.
 * IolinkParser passes each raw frame to a frame parser, gives it a sequential id and labels it
 * with the state it was captured in. It then updates that state from the wakeup, pre-operate,
 * operate or fallback command in the frame. After a capability read, the process data descriptor
 * reads yield process and on-request data lengths, which are pushed back into the frame parser so
 * later frames are split with them. Callers pass parsed frames on to the ISDU, event and transfer
 * parsers, and RestartParsing resets everything from the configured settings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ellenex.Iolink
{
    public class IolinkParser : INotifyPropertyChanged
    {
        /// <summary>
        /// Configured settings, held by reference and read only by RestartParsing, so a caller's
        /// edits to this object take effect at the next restart.
        /// </summary>
        IolinkParserSettings _frameParserSettingsConf;

        IolinkFrameParser _frameParser = new IolinkFrameParser();
        IolinkEventParser _eventParser = new IolinkEventParser();
        IolinkIsduParser _isduParser = new IolinkIsduParser();
        IolinkTransferParser _transferParser = new IolinkTransferParser();

        /// <summary>
        /// Working copy that ParseRawFrame updates from captured descriptors; RestartParsing copies
        /// the configured lengths into it field by field, so detected values never flow back into
        /// the configured object.
        /// </summary>
        IolinkParserSettings _frameParserSettingsCurrent = new IolinkParserSettings();

        /// <summary>
        /// Descriptor reads are acted on only after this is set, because the OD length calculation
        /// needs the capability codes stored below.
        /// </summary>
        bool _mSequenceCapabilityDetected = false;
        PreOperateMSequenceCapabilityCode _preOperateCode;
        OperateMSequenceCapabilityCode _operateCode;

        /// <summary>
        /// Each counter starts at 0 after RestartParsing and is post-incremented, so the first
        /// frame, ISDU or event gets id 0.
        /// </summary>
        int _uniqueFrameIdCounter;
        int _uniqueIsduIdCounter;
        int _uniqueEventIdCounter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings"></param>
        public IolinkParser(IolinkParserSettings settings)
        {
            // Must run before RestartParsing, which dereferences the stored settings.
            this.SetSettings(settings);

            // Any frame parser change is re-raised as this object's PropertyChanged with an empty
            // property name, so listeners bound to OperateState see state changes.
            _frameParser.PropertyChanged += frameParserPropertyChangedHandler;

            RestartParsing();
        }

        public OperateState OperateState
        {
            get
            {
                return _frameParser.OperateState;
            }
        }

        private void frameParserPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// A new snapshot of the frame, ISDU and event counts since the last RestartParsing.
        /// </summary>
        public IolinkParserStatistics Statistics
        {
            get
            {
                return new IolinkParserStatistics(_uniqueFrameIdCounter, _uniqueIsduIdCounter, _uniqueEventIdCounter);
            }
        }

        /// <summary>
        /// Clears the counters and all four sub-parsers, then reapplies the configured frame
        /// settings and the starting state: POWERUP starts in STARTUP, and every other mode assumes
        /// the link is already in OPERATE.
        /// </summary>
        public void RestartParsing()
        {
            _uniqueFrameIdCounter = 0;
            _uniqueIsduIdCounter = 0;
            _uniqueEventIdCounter = 0;

            _frameParser.RestartParsing();
            _isduParser.RestartParsing();
            _eventParser.RestartParsing();
            _transferParser.RestartParsing();


            _mSequenceCapabilityDetected = false;

            _frameParser.SetSettings(_frameParserSettingsConf.FrameParserSettings);

            if (_frameParserSettingsConf.Mode == ParserMode.POWERUP)
            {
                _frameParser.OperateState = OperateState.STARTUP;
            }
            else
            {
                _frameParser.OperateState = OperateState.OPERATE;
            }

            // Copied value by value rather than by reference, so later descriptor-derived lengths
            // do not overwrite the configuration.
            _frameParserSettingsCurrent.Mode = _frameParserSettingsConf.Mode;
            _frameParserSettingsCurrent.FrameParserSettings.ODLenOperate = _frameParserSettingsConf.FrameParserSettings.ODLenOperate;
            _frameParserSettingsCurrent.FrameParserSettings.ODLenPreOperate = _frameParserSettingsConf.FrameParserSettings.ODLenPreOperate;
            _frameParserSettingsCurrent.FrameParserSettings.PDInLenOperate = _frameParserSettingsConf.FrameParserSettings.PDInLenOperate;
            _frameParserSettingsCurrent.FrameParserSettings.PDOutLenOperate = _frameParserSettingsConf.FrameParserSettings.PDOutLenOperate;
        }

        public void SetSettings(IolinkParserSettings settings)
        {
            _frameParserSettingsConf = settings;
        }

        /// <summary>
        /// Returns null whenever the frame parser yields no frame; otherwise the frame is numbered,
        /// labelled and may change the state and the framing for the frames that follow.
        /// </summary>
        public Frame ParseRawFrame(IolinkRawFrame rawFrame)
        {
            Frame frame = null;

            frame = _frameParser.ParseRawFrame(rawFrame);
            if (frame != null)
            {
                frame.Id = _uniqueFrameIdCounter++;

                // set the operate state of the frame (matching the start state)
                switch (OperateState)
                {
                    // The label uses the state from before this frame's own command is applied, so
                    // a command frame carries the state it was sent in; FALLBACK frames are
                    // labelled STARTUP.
                    case OperateState.STARTUP:
                    case OperateState.FALLBACK:
                        frame.OperateState = OperateState.STARTUP;
                        break;
                    case OperateState.PRE_OPERATE:
                        frame.OperateState = OperateState.PRE_OPERATE;
                        break;
                    case OperateState.OPERATE:
                        frame.OperateState = OperateState.OPERATE;
                        break;
                    default:
                        frame.OperateState = OperateState.UNKNOWN;
                        break;
                }


                // ok, now de command changes are important for updating the internal states of the system bases on the sniffer content

                // wakeup request
                if (frame.IsWakeupAttempt)
                {
                    // Checked in this order, and at most one of these commands changes the state
                    // per frame.
                    _frameParser.OperateState = OperateState.STARTUP;
                }
                // preoperate mode entered
                else if (frame.IsPreOperateCmd)
                {
                    _frameParser.OperateState = OperateState.PRE_OPERATE;
                }
                // operate mode entered
                else if (frame.IsOperateCmd)
                {
                    _frameParser.OperateState = OperateState.OPERATE;
                }
                // fallback mode entered
                else if (frame.IsFallbackCmd)
                {
                    _frameParser.OperateState = OperateState.FALLBACK;
                }

                // commCapability read?
                if (frame.IsFrameCapabilitiesReadCommand)
                {
                    // Reads the first on-request byte, so it needs at least one. For example, 0x3A
                    // gives pre-operate value (0x30 >> 4) = 3 and operate value (0x0A >> 1) = 5.
                    _preOperateCode = (PreOperateMSequenceCapabilityCode)((frame.OnRequestData[0] & 0x30) >> 4);
                    _operateCode = (OperateMSequenceCapabilityCode)((frame.OnRequestData[0] & 0x0E) >> 1);

                    _mSequenceCapabilityDetected = true;
                }

                // PD-In descriptor
                if (frame.IsProcessDataInDescriptorRead && _mSequenceCapabilityDetected)
                {
                    // Only stored here; the framer is not updated until a PD-Out descriptor read
                    // arrives, so a PD-In read after that stays unapplied until the next PD-Out
                    // read.
                    _frameParserSettingsCurrent.FrameParserSettings.PDInLenOperate = calcPdLenOfOd(frame.OnRequestData[0]);
                }
                // PD-Out descriptor
                if (frame.IsProcessDataOutDescriptorRead && _mSequenceCapabilityDetected)
                {
                    // The PD-Out read is the trigger: both OD lengths are recomputed from the
                    // stored codes and PD lengths, and the whole working settings object is
                    // applied to the framer.
                    _frameParserSettingsCurrent.FrameParserSettings.PDOutLenOperate = calcPdLenOfOd(frame.OnRequestData[0]);


                    // we have received PD-In and PD-Out descriptors so we can calulate the ODlens
                    _frameParserSettingsCurrent.FrameParserSettings.ODLenOperate = calcOdLenOperate(_operateCode,
                                                                                                    _frameParserSettingsCurrent.FrameParserSettings.PDInLenOperate,
                                                                                                    _frameParserSettingsCurrent.FrameParserSettings.PDOutLenOperate);
                    _frameParserSettingsCurrent.FrameParserSettings.ODLenPreOperate = calcOdLenPreOperate(_preOperateCode);

                    //apply to the framer
                    _frameParser.SetSettings(_frameParserSettingsCurrent.FrameParserSettings);
                }

                // Always true here, since the outer branch already checked for null.
                if (frame != null)
                {
                    return frame;
                }
            }
            return null;
        }

        public IolinkTransfer ParseTransferFrame(Frame frame)
        {
            // Delegates to the transfer parser without numbering; transfers carry no id from this
            // class.
            IolinkTransfer transfer = _transferParser.ParseFrame(frame);
            return transfer;
        }

        public IolinkTransfer ParseTransferIsdu(Isdu isdu)
        {
            IolinkTransfer transfer = _transferParser.ParseIsdu(isdu);
            return transfer;
        }

        public IolinkEvent ParseEvent(Frame frame)
        {
            // Only non-null events consume an id.
            IolinkEvent eventFrame = _eventParser.parseFrame(frame);
            if (eventFrame != null)
            {
                eventFrame.Id = _uniqueEventIdCounter++;
            }

            return eventFrame;
        }

        public Isdu ParseIsdu(Frame frame)
        {
            Isdu isdu = _isduParser.parseFrame(frame);

            if (isdu != null)
            {
                // IDLE ISDUs still consume an id before being discarded, so the ids callers see
                // can have gaps and Statistics includes the idle ones.
                isdu.Id = _uniqueIsduIdCounter++;

                if (isdu.Type != Isdu.IsduType.IDLE)
                {
                    return isdu;
                }
                else
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// With no process data, codes 0, 1, 6 and 7 give 1, 2, 8 and 32, and any other code gives
        /// 1. With process data, CODE_0 gives 2 if either direction is 3 or more (e.g. in=3, out=0
        /// gives 2) and 1 otherwise; CODE_4 to CODE_7 give 1, 2, 8 and 32; any other code, CODE_1
        /// included, gives 0.
        /// </summary>
        private int calcOdLenOperate(OperateMSequenceCapabilityCode capability, int pdInLength, int pdOutLength)
        {
            int odLen = 0;
            if (pdInLength == 0 && pdOutLength == 0)
            {
                // no ISDU support on process_data
                switch (capability)
                {
                    case OperateMSequenceCapabilityCode.CODE_0:
                    default:
                        odLen = 1;
                        break;
                    case OperateMSequenceCapabilityCode.CODE_1:
                        odLen = 2;
                        break;
                    case OperateMSequenceCapabilityCode.CODE_6:
                        odLen = 8;
                        break;
                    case OperateMSequenceCapabilityCode.CODE_7:
                        odLen = 32;
                        break;
                }
            }
            else if (capability == OperateMSequenceCapabilityCode.CODE_0)
            {
                if (pdInLength >= 3)
                {
                    // ISDU in process data
                    odLen = 2;
                }
                else if (pdOutLength >= 3)
                {
                    // ISDU in process data
                    odLen = 2;
                }
                else
                {
                    // ISDU not in process data
                    odLen = 1;
                }
            }
            else if (capability == OperateMSequenceCapabilityCode.CODE_4)
            {
                odLen = 1;
            }
            else if (capability == OperateMSequenceCapabilityCode.CODE_5)
            {
                odLen = 2;
            }
            else if (capability == OperateMSequenceCapabilityCode.CODE_6)
            {
                odLen = 8;
            }
            else if (capability == OperateMSequenceCapabilityCode.CODE_7)
            {
                odLen = 32;
            }
            else
            {
                odLen = 0;
            }

            return odLen;
        }

        /// <summary>
        /// Codes 1 to 3 give 2, 8 and 32; CODE_0 and any unlisted value give 1.
        /// </summary>
        private int calcOdLenPreOperate(PreOperateMSequenceCapabilityCode capability)
        {
            int odLen = 0;
            switch (capability)
            {
                case PreOperateMSequenceCapabilityCode.CODE_0:
                default:
                    odLen = 1;
                    break;
                case PreOperateMSequenceCapabilityCode.CODE_1:
                    odLen = 2;
                    break;
                case PreOperateMSequenceCapabilityCode.CODE_2:
                    odLen = 8;
                    break;
                case PreOperateMSequenceCapabilityCode.CODE_3:
                    odLen = 32;
                    break;
            }

            return odLen;
        }

        /// <summary>
        /// actually it woudl be sufficent to hambled wihtout the CC - while we asume the frame to be complete it doesn't matter
        /// </summary>
        /// <param name="od"></param>
        /// <returns></returns>
        private int calcPdLenOfOd(byte od)
        {
            // Only the low five bits and bit 7 are read. With bit 7 clear, 0 gives 0, 1 to 8 give
            // 1, and 9 to 31 give 2 (e.g. 0x09 gives 2). With bit 7 set, a value below 2 gives 0
            // and any other value n gives n + 1 (e.g. 0x85 gives 6).
            int pdLen = 0;

            // CC=0
            if ((od & (1 << 7)) == 0)
            {
                int pdBytes = (od & 0x1F);

                if (pdBytes == 0)
                {
                    pdLen = 0;
                }
                else if (pdBytes <= 8)
                {
                    pdLen = 1;
                }
                else
                {
                    pdLen = 2;
                }
            }
            // CC=1-4
            else
            {
                int pdBits = (od & 0x1F);

                if (pdBits < 2)
                {
                    // single bit
                    pdLen = 0;
                }
                else
                {
                    pdLen = (pdBits + 1);
                }
            }

            return pdLen;
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised only through NotifyPropertyChanged, and every call in this class passes an empty
        /// name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
