using System;
using System.Collections.Generic;
/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining all Messages created and numbers used bye the IoLink-Protocoll
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	#region Enums

	/// <summary>Message IDs</summary>
	public enum MsgId{
		UNKNOWN                 = 0x00,
		ERROR                   = 0xFF,
		IO_LINK_FRAME           = 0x10,
		DEVICE_INFO_REQUEST     = 0x02,
		DEVICE_INFO             = 0x20,
		DOWNLOAD_START          = 0x80,
		DOWNLOAD_PACKET         = 0x90,
		DOWNLOAD_FINISHED       = 0xA0,
		SET_MODE                = 0x04,
		STATE_REPORT            = 0x70,
		SET_TEST_MODE           = 0xE0,
		DOWNLOAD_START_CONFIRM  = 0x08,
		DOWNLOAD_PACKET_CONFIRM = 0x09,
		DOWNLOAD_FINISHED_CONFIRM = 0x0A,
		SET_MODE_CONFIRM        = 0x40,
		RESET                   = 0xE1,
		BOOT_LOGICAL_BLOCK      = 0xB0,
		START_BOOTLOADER        = 0xE5,
		CONFIRM                 = 0xFE,
	};

	public enum SetMode{
		SILENT                  = 0x00,
		AUTO                    = 0x01,
		TEST_MODE1              = 0x80,
	};
	#endregion

	/// <summary>Base class all messages are beeing derived from</summary>
	public class AnalyzerProtocolMessage
	{
		#region private members

		private byte u8_STX = 0x02;
		private byte u8_ETX = 0x03;
		private byte u8_ESC = 0x1B;
		private byte u8_CR = 0x0D;

		#endregion


		#region public members
		public MsgId MsgId;
		
		#endregion

		/// <summary>Checksum</summary>
		protected Byte Checksum;
		
		#region public methods: class methods

		/// <summary>
		/// Reads one byte at index as a value from 0 to 255. There is no bounds check, so an index
		/// past the end throws IndexOutOfRangeException.
		/// </summary>
		public static int ParseUint8(byte[] buf, int index)
		{
			int ret = 0;

			ret += buf[index];

			return ret;
		}

		/// <summary>
		/// Little-endian: the byte at index is the low byte. For example, bytes 0x34, 0x12 give
		/// 0x1234.
		/// </summary>
		public static int ParseUint16(byte[] buf, int index)
		{
			int ret = 0;

			ret += buf[index+0];
			ret += buf[index+1] << 8;

			return ret;
		}

		/// <summary>
		/// Little-endian, low byte first. The top byte is widened to Int64 before the shift, so a
		/// high bit lands as a positive value: 0xFF,0xFF,0xFF,0xFF gives 4294967295, not -1.
		/// </summary>
		public static Int64 ParseUint32(byte[] buf, int index)
		{
			Int64 ret = 0;

			ret += buf[index+0];
			ret += buf[index+1] << 8;
			ret += buf[index+2] << 16;
			ret += (Int64)buf[index+3] << 24;
			return ret;
		}

		/// <summary>
		/// Parse the Uint64 from a byte-array
		/// </summary>
		/// <param name="buf">Byte array to serialize the number from</param>
		/// <param name="index">start index of least significant 8 bit</param>
		/// <returns>the 64 bit number</returns>
		public static UInt64 ParseUint64(byte[] buf, int index)
		{
			// Every byte above the first is cast to UInt64 before its shift, so shifts of 32 and
			// more keep their bits instead of wrapping.
			UInt64 ret = 0;

			ret += buf[index+0];
			ret += (UInt64)buf[index+1] << 8;
			ret += (UInt64)buf[index+2] << 16;
			ret += (UInt64)buf[index+3] << 24;
			ret += (UInt64)buf[index+4] << 32;
			ret += (UInt64)buf[index+5] << 40;
			ret += (UInt64)buf[index+6] << 48;
			ret += (UInt64)buf[index+7] << 56;
			return ret;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Create the byte array from all the data set in this message.
		/// Needs to be overridden by specific Messages.
		/// </summary>
		/// <returns>Byte-array containing the message</returns>
		public virtual byte[] CompileMessage()
		{
			return null;
		}

		/// <summary>
		/// Writes low byte first, matching ParseUint32. Each byte is escaped on its own, so one
		/// value can take up to 8 bytes on the wire.
		/// </summary>
		protected void SendUint32(List<byte> buffer, uint u32_Value)
		{
			SendByteEscapedWithChecksum(buffer, (byte)(u32_Value & 0xFF));
			SendByteEscapedWithChecksum(buffer, (byte)((u32_Value & 0xFF00) >> 8));
			SendByteEscapedWithChecksum(buffer, (byte)((u32_Value & 0xFF0000) >> 16));
			SendByteEscapedWithChecksum(buffer, (byte)((u32_Value & 0xFF000000) >> 24));
		}
		/// <summary>
		/// Low byte first, matching ParseUint16.
		/// </summary>
		protected void SendUint16(List<byte> buffer, UInt16 u16_Value)
		{
			SendByteEscapedWithChecksum(buffer, (byte)(u16_Value & 0xFF));
			SendByteEscapedWithChecksum(buffer, (byte)((u16_Value & 0xFF00) >> 8));
		}
		/// <summary>
		/// Start a message
		/// </summary>
		/// <param name="buffer">serial output stream</param>
		protected void SendStartMessage(List<byte> buffer)
		{
			// Send Start of text
			SendByteRaw(buffer, u8_STX);
		}
		
		/// <summary>
		/// Stop a message
		/// </summary>
		/// <param name="buffer">serial output stream</param>
		protected void SendEndMessage(List<byte> buffer)
		{
			// Send end of text
			SendByteRaw(buffer, u8_ETX);
		}
		
		/// <summary>
		/// Send a byte on the stream 
		/// </summary>
		/// <param name="u8_Byte">Byte to escape</param>
		/// <param name="buffer">serial output stream</param>
		protected void SendByteEscaped(List<byte> buffer, byte u8_Byte)
		{
			// Any payload byte equal to a framing byte gets an ESC prefix, so STX and ETX only
			// ever mark frame edges. For example, 0x02 is sent as 0x1B 0x02.
			if((u8_Byte == u8_STX) || (u8_Byte == u8_ETX) || (u8_Byte == u8_ESC) || (u8_Byte == u8_CR))
			{
				SendByteRaw(buffer, u8_ESC);
			}
			SendByteRaw(buffer, u8_Byte);
		}
		
		/// <summary>
		/// Send a byte on the stream 
		/// </summary>
		/// <param name="u8_Byte">Byte to escape</param>
		/// <param name="buffer">serial output stream</param>
		protected void SendByteRaw(List<byte> buffer, byte u8_Byte)
		{
			// Adds the byte without escaping. Only the framing bytes from SendStartMessage and
			// SendEndMessage should come through here directly.
			buffer.Add(u8_Byte);
		}
		
		/// <summary>
		/// Escaping bytes and adding them to checksum
		/// </summary>
		/// <param name="u8_Byte">the byte to send</param>
		/// <param name="buffer">serial output stream</param>
		protected void SendByteEscapedWithChecksum(List<byte> buffer, byte u8_Byte)
		{
			// The checksum is fed the unescaped value, so ESC prefixes never count toward it.
			ChecksumAdd(u8_Byte);
			SendByteEscaped(buffer, u8_Byte);
		}
		
		/// <summary>
		/// Sends every byte escaped and counted. An empty array adds nothing, and a null array
		/// throws.
		/// </summary>
		protected void SendByteArrayEscapedWithChecksum(List<byte> buffer, byte[] bytes)
		{
			foreach(byte u8_Byte in bytes)
			{
				SendByteEscapedWithChecksum(buffer, u8_Byte);
			}
		}
		
		/// <summary>
		/// Send the final checksum
		/// </summary>
		/// <param name="buffer">serial output stream</param>
		protected void SendChecksum(List<byte> buffer)
		{
			// The checksum byte is escaped like any other payload byte, so a checksum that equals
			// a framing byte still gets its ESC prefix.
			SendByteEscapedWithChecksum(buffer, Checksum);
		}
		
		/// <summary>
		/// Start the checksum
		/// </summary>
		/// <param name="u8_Byte">The first byte of a message</param>
		protected void ChecksumStart(byte u8_Byte)
		{
			Checksum = 0x00;
		}

		
		/// <summary>
		/// Adding to the checksum
		/// </summary>
		/// <param name="u8_Byte">byte to add</param>
		protected void ChecksumAdd(byte u8_Byte)
		{
			// XOR, so feeding the checksum itself back in leaves it at 0 for the next frame.
			Checksum ^= u8_Byte;
		}
		#endregion
	}
}
