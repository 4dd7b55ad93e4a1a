/*
 * Decodes IO-Link M-sequence frames one byte at a time. A state machine reads the FC and CKT
 * bytes, then process data out, on-request data and process data in, then the device's CKS byte;
 * the segment lengths come from the M-sequence type, the current OperateState and the settings.
 * Between calls, ParseByte keeps the frame being built and the read positions in fields, and it
 * returns the Frame only when the CKS byte arrives. ParseRawFrame resets that state and feeds a
 * whole captured buffer through it. calcChecksum recomputes the 6-bit master and device checksums
 * so they can be compared with the received ones.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ellenex.Iolink
{
	public class IolinkFrameParser : INotifyPropertyChanged
	{
		private OperateState operateState;

		private ParseState parseState;

		private Frame currentFrame;

		/// <summary>
		/// Write positions into ProcessDataIn, ProcessDataOut and OnRequestData; each is zeroed
		/// when a CKT byte is parsed.
		/// </summary>
		private uint pdInPtr;

		private uint pdOutPtr;

		private uint odPtr;

		/// <summary>
		/// Next free index in currentFrame.RawBytes; reset to 0 on every FC byte.
		/// </summary>
		private uint rawDataPtr;

		/// <summary>
		/// Segment lengths chosen when a CKT byte is parsed and kept until the next one;
		/// RestartParsing does not clear them.
		/// </summary>
		private int pdInLenCurrent;

		private int pdOutLenCurrent;

		private int odLenCurrent;

		/// <summary>
		/// Private copy filled by SetSettings, so later edits to the caller's object do not reach
		/// the parser.
		/// </summary>
		private IolinkFrameParserSettings _settings = new IolinkFrameParserSettings();

		/// <summary>
		/// Read at each CKT byte to pick the segment lengths, so a change affects only frames whose
		/// CKT byte comes afterwards.
		/// </summary>
		public OperateState OperateState
		{
			get
			{
				return operateState;
			}
			set
			{
				operateState = value;
				NotifyPropertyChanged("OperateState");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public IolinkFrameParser()
		{
			OperateState = OperateState.OPERATE;
			RestartParsing();
		}

		public void RestartParsing()
		{
			pdInPtr = 0;
			pdOutPtr = 0;
			odPtr = 0;
			rawDataPtr = 0;
			parseState = ParseState.FC;
		}

		/// <summary>
		/// Always returns a Frame; when parsing yields nothing, a new frame flagged with
		/// ParsingError stands in.
		/// </summary>
		public Frame ParseRawFrame(IolinkRawFrame rawFrame)
		{
			Frame frame = parseFrameBytes(rawFrame.RawData, 0, rawFrame.RawData.Length);
			if (frame == null)
			{
				frame = new Frame();
				frame.ParsingError = true;
			}
			// The whole input is copied over RawBytes, so RawBytes and RawDataLen also include any
			// bytes after the first completed frame.
			frame.RawBytes = new byte[rawFrame.RawData.Length];
			frame.RawDataLen = (uint)rawFrame.RawData.Length;
			Array.Copy(rawFrame.RawData, frame.RawBytes, rawFrame.RawData.Length);
			frame.RawFrame = rawFrame;
			return frame;
		}

		public void SetSettings(IolinkFrameParserSettings settings)
		{
			_settings.ODLenOperate = settings.ODLenOperate;
			_settings.ODLenPreOperate = settings.ODLenPreOperate;
			_settings.PDInLenOperate = settings.PDInLenOperate;
			_settings.PDOutLenOperate = settings.PDOutLenOperate;
		}

		/// <summary>
		/// Stops feeding bytes once the first frame completes. If none completes, it returns the
		/// partly filled currentFrame instead.
		/// </summary>
		private Frame parseFrameBytes(byte[] bytes, int startIndex, int nrOfBytes)
		{
			Frame frame = null;
			RestartParsing();
			for (int i = startIndex; i < startIndex + nrOfBytes; i++)
			{
				if (frame == null)
				{
					frame = ParseByte(bytes[i]);
				}
			}
			if (frame == null)
			{
				frame = currentFrame;
			}
			return frame;
		}

		/// <summary>
		/// Feed bytes in order; returns the finished frame on its CKS byte, or on a bounds error
		/// while reading OD, and null otherwise.
		/// </summary>
		public Frame ParseByte(byte b)
		{
			bool isFrameDone = false;
			switch (parseState)
			{
			case ParseState.FC:
				currentFrame = new Frame();
				rawDataPtr = 0;
				currentFrame.RawBytes[rawDataPtr++] = b;
				// FC layout: bit 7 set means read, bits 6-5 select the channel, bits 4-0 are the
				// address; e.g. 0xA3 gives read, PAGE, address 3.
				if ((b & 0x80) != 0)
				{
					currentFrame.AccessType = AccessType.ACCESS_READ;
				}
				else
				{
					currentFrame.AccessType = AccessType.ACCESS_WRITE;
				}
				switch ((b & 0x60) >> 5)
				{
				case 0:
					currentFrame.ComChannel = ComChannel.PROCESS;
					break;
				case 1:
					currentFrame.ComChannel = ComChannel.PAGE;
					break;
				case 2:
					currentFrame.ComChannel = ComChannel.DIAGNOSIS;
					break;
				case 3:
					currentFrame.ComChannel = ComChannel.ISDU;
					break;
				default:
					currentFrame.ComChannel = ComChannel.ILLEGAL;
					break;
				}
				currentFrame.Address = (byte)(b & 0x1F);
				parseState = ParseState.CKT;
				break;
			case ParseState.CKT:
			{
				currentFrame.RawBytes[rawDataPtr++] = b;
				switch ((b & 0xC0) >> 6)
				{
				case 0:
					currentFrame.MSequenceType = MSequenceType.TYPE_0;
					break;
				case 1:
					currentFrame.MSequenceType = MSequenceType.TYPE_1;
					break;
				case 2:
					currentFrame.MSequenceType = MSequenceType.TYPE_2;
					break;
				default:
					currentFrame.MSequenceType = MSequenceType.TYPE_RESERVED;
					break;
				}
				// CKT layout: bits 7-6 are the M-sequence type, bits 5-0 the checksum the master
				// sent.
				currentFrame.MasterChecksum = (uint)(b & 0x3F);
				pdOutPtr = 0;
				odPtr = 0;
				pdInPtr = 0;
				// TYPE_0 carries exactly one OD byte and no process data. For TYPE_1 in
				// PRE_OPERATE only the pre-operate OD length applies; in OPERATE, or for TYPE_2 in
				// OPERATE or FALLBACK, all three operate lengths apply.
				if (currentFrame.MSequenceType == MSequenceType.TYPE_0)
				{
					pdOutLenCurrent = 0;
					pdInLenCurrent = 0;
					odLenCurrent = 1;
				}
				else if (currentFrame.MSequenceType == MSequenceType.TYPE_1)
				{
					if (operateState == OperateState.PRE_OPERATE)
					{
						odLenCurrent = _settings.ODLenPreOperate;
						pdOutLenCurrent = 0;
						pdInLenCurrent = 0;
					}
					else if (operateState == OperateState.OPERATE)
					{
						odLenCurrent = _settings.ODLenOperate;
						pdOutLenCurrent = _settings.PDOutLenOperate;
						pdInLenCurrent = _settings.PDInLenOperate;
					}
				}
				else if (currentFrame.MSequenceType == MSequenceType.TYPE_2 && (operateState == OperateState.OPERATE || operateState == OperateState.FALLBACK))
				{
					odLenCurrent = _settings.ODLenOperate;
					pdOutLenCurrent = _settings.PDOutLenOperate;
					pdInLenCurrent = _settings.PDInLenOperate;
				}
				// Segments follow in the order PD out, OD, PD in, and the first non-empty one is
				// chosen.
				if (pdOutLenCurrent > 0)
				{
					parseState = ParseState.PD_OUT;
				}
				else if (odLenCurrent > 0)
				{
					if (currentFrame.AccessType == AccessType.ACCESS_READ)
					{
						// On a read, the master's part ends with FC and CKT (plus any PD out), so
						// its checksum can be computed now; on a write it waits for the OD bytes.
						currentFrame.MasterChecksumCalculated = calcChecksum(currentFrame.RawBytes, 0, rawDataPtr, master: true);
						parseState = ParseState.OD_READ;
					}
					else
					{
						parseState = ParseState.OD_WRITE;
					}
				}
				else if (pdInLenCurrent > 0)
				{
					parseState = ParseState.PD_IN;
				}
				break;
			}
			// Both arrays are bounds-checked here; an overflow ends the frame with ParsingError
			// and sends the machine back to FC.
			case ParseState.OD_READ:
				if (rawDataPtr < currentFrame.RawBytes.Length)
				{
					currentFrame.RawBytes[rawDataPtr++] = b;
				}
				else
				{
					currentFrame.ParsingError = true;
					isFrameDone = true;
					RestartParsing();
					break;
				}
				if (odPtr < currentFrame.OnRequestData.Length)
				{
					currentFrame.OnRequestData[odPtr] = b;
				}
				else
				{
					currentFrame.ParsingError = true;
					isFrameDone = true;
					RestartParsing();
					break;
				}
				odPtr++;
				if (odPtr >= odLenCurrent)
				{
					currentFrame.OnRequestDataLen = (uint)odLenCurrent;
					if (pdInLenCurrent > 0)
					{
						parseState = ParseState.PD_IN;
					}
					else
					{
						parseState = ParseState.CKS;
					}
				}
				break;
			case ParseState.OD_WRITE:
				currentFrame.RawBytes[rawDataPtr++] = b;
				currentFrame.OnRequestData[odPtr] = b;
				odPtr++;
				if (odPtr >= odLenCurrent)
				{
					currentFrame.OnRequestDataLen = (uint)odLenCurrent;
					// The write OD bytes belong to the master's part, so the master checksum is
					// taken after the last of them.
					currentFrame.MasterChecksumCalculated = calcChecksum(currentFrame.RawBytes, 0, rawDataPtr, master: true);
					if (pdInLenCurrent > 0)
					{
						parseState = ParseState.PD_IN;
					}
					else
					{
						parseState = ParseState.CKS;
					}
				}
				break;
			case ParseState.PD_OUT:
				currentFrame.RawBytes[rawDataPtr++] = b;
				currentFrame.ProcessDataOut[pdOutPtr] = b;
				pdOutPtr++;
				if (pdOutPtr >= pdOutLenCurrent)
				{
					currentFrame.ProcessDataOutLen = (uint)pdOutLenCurrent;
					if (currentFrame.AccessType == AccessType.ACCESS_READ)
					{
						currentFrame.MasterChecksumCalculated = calcChecksum(currentFrame.RawBytes, 0, rawDataPtr, master: true);
						parseState = ParseState.OD_READ;
					}
					else
					{
						parseState = ParseState.OD_WRITE;
					}
				}
				break;
			case ParseState.PD_IN:
				currentFrame.RawBytes[rawDataPtr++] = b;
				currentFrame.ProcessDataIn[pdInPtr] = b;
				pdInPtr++;
				if (pdInPtr >= pdInLenCurrent)
				{
					currentFrame.ProcessDataInLen = (uint)pdInLenCurrent;
					parseState = ParseState.CKS;
				}
				break;
			case ParseState.CKS:
			{
				currentFrame.RawBytes[rawDataPtr++] = b;
				currentFrame.DeviceChecksum = (uint)(b & 0x3F);
				// The device part starts after FC, CKT, PD out and, on a write, the OD bytes; e.g.
				// 2 PD out bytes and 1 OD byte on a write give start 2+2+1 = 5.
				uint start = 0;
				start += 2;
				start += (uint)pdOutLenCurrent;
				if (currentFrame.AccessType == AccessType.ACCESS_WRITE)
				{
					start += (uint)odLenCurrent;
				}
				currentFrame.DeviceChecksumCalculated = calcChecksum(currentFrame.RawBytes, start, rawDataPtr - start, master: false);
				// Bit 7 of CKS is the event flag and bit 6 marks process data invalid when set;
				// bits 5-0 are the device checksum.
				if ((b & 0x80) >> 7 != 0)
				{
					currentFrame.EventFlag = EventFlag.SET;
				}
				else
				{
					currentFrame.EventFlag = EventFlag.NONE;
				}
				if ((b & 0x40) >> 6 != 0)
				{
					currentFrame.PDValid = PDValid.INVALID;
				}
				else
				{
					currentFrame.PDValid = PDValid.VALID;
				}
				currentFrame.RawDataLen = rawDataPtr;
				isFrameDone = true;
				parseState = ParseState.FC;
				break;
			}
			}
			if (isFrameDone)
			{
				return currentFrame;
			}
			return null;
		}

		/// <summary>
		/// XORs the bytes with seed 0x52, but first puts the checksum byte back with its low 6 bits
		/// cleared. That byte is CKT at start+1 for the master and the last byte (CKS) for the
		/// device. It then folds the 8-bit result into 6 bits.
		/// </summary>
		private uint calcChecksum(byte[] bytes, uint start, uint len, bool master)
		{
			// Returns 0 when the last index start+len-1 would fall outside the array.
			if ((long)(start - 1ul + len) >= bytes.Length)
			{
				return 0;
			}
			uint topBits;
			if (master)
			{
				topBits = (uint)(bytes[start + 1] & 0xC0);
			}
			else
			{
				topBits = (uint)(bytes[start + len - 1] & 0xC0);
			}
			uint checksum8 = 0x52;
			if (master)
			{
				for (uint i = start; i < start + len; i++)
				{
					if (i != start + 1)
					{
						checksum8 ^= bytes[i];
					}
				}
			}
			else
			{
				for (uint i = start; i < start + len - 1; i++)
				{
					checksum8 ^= bytes[i];
				}
			}
			checksum8 ^= topBits;
			uint checksum6 = 0;
			// Bits 0-3 are XORs of adjacent bit pairs, bit 4 the XOR of the even bits and bit 5 of
			// the odd bits; e.g. 0x52 folds to 1+4+8+32 = 0x2D.
			checksum6 += ((checksum8 & 1) ^ ((checksum8 & 2) >> 1)) << 0;
			checksum6 += (((checksum8 & 4) >> 2) ^ ((checksum8 & 8) >> 3)) << 1;
			checksum6 += (((checksum8 & 0x10) >> 4) ^ ((checksum8 & 0x20) >> 5)) << 2;
			checksum6 += (((checksum8 & 0x40) >> 6) ^ ((checksum8 & 0x80) >> 7)) << 3;
			checksum6 += ((checksum8 & 1) ^ ((checksum8 & 4) >> 2) ^ ((checksum8 & 0x10) >> 4) ^ ((checksum8 & 0x40) >> 6)) << 4;
			checksum6 += (((checksum8 & 2) >> 1) ^ ((checksum8 & 8) >> 3) ^ ((checksum8 & 0x20) >> 5) ^ ((checksum8 & 0x80) >> 7)) << 5;
			return checksum6;
		}

		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Declared in the order the segments are visited; the switch relies on no numeric values.
		/// </summary>
		private enum ParseState
		{
			FC,
			CKT,
			PD_OUT,
			OD_WRITE,
			OD_READ,
			PD_IN,
			CKS
		}
	}
	/// <summary>
	/// Segment byte counts per operating state, copied into the parser by SetSettings.
	/// </summary>
	public class IolinkFrameParserSettings : INotifyPropertyChanged
	{
		/// <summary>
		/// Defaults: 2 PD in bytes, no PD out bytes and 1 OD byte in either state.
		/// </summary>
		private int _pdInLenOperate = 2;

		private int _pdOutLenOperate;

		private int _odLenOperate = 1;

		private int _odLenPreOperate = 1;

		public event PropertyChangedEventHandler PropertyChanged;

		public int PDInLenOperate
		{
			get
			{
				return _pdInLenOperate;
			}
			set
			{
				_pdInLenOperate = value;
				// Each setter raises PropertyChanged with an empty name rather than its own
				// property name.
				NotifyPropertyChanged(string.Empty);
			}
		}

		public int PDOutLenOperate
		{
			get
			{
				return _pdOutLenOperate;
			}
			set
			{
				_pdOutLenOperate = value;
				NotifyPropertyChanged(string.Empty);
			}
		}

		public int ODLenOperate
		{
			get
			{
                return _odLenOperate;
			}
			set
			{
				_odLenOperate = value;
				NotifyPropertyChanged(string.Empty);
			}
		}

		public int ODLenPreOperate
		{
			get
			{
				return _odLenPreOperate;
			}
			set
			{
				_odLenPreOperate = value;
				NotifyPropertyChanged(string.Empty);
			}
		}

		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
