using System;
using System.Collections.Generic;
/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to download data to flash
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Message that contains partial data for the firmware download
	/// </summary>
	public class DownloadPackageMessage : AnalyzerProtocolMessage
	{
		public int Address;
		public Byte[] Data;
		
		/// <summary>
		/// Data is kept by reference, so changes to the array made before CompileMessage shows up
		/// in the frame. A null Data throws during CompileMessage.
		/// </summary>
		public DownloadPackageMessage(int address, byte[] data)
		{
			Address = address;
			Data = data;
		}
		
		/// <summary>
		/// Create the byte array from data set in this message.
		/// </summary>
		/// <returns>Byte-array containing the message</returns>
		public override byte[] CompileMessage()
		{
			List<byte>buffer = new List<byte>();
			SendStartMessage(buffer);
			SendByteEscapedWithChecksum(buffer, 0);
			SendByteEscapedWithChecksum(buffer, (byte)MsgId.DOWNLOAD_PACKET);
			// The address goes out as 4 bytes, low byte first. A negative int is reinterpreted as
			// its two's-complement uint.
			SendUint32(buffer, (uint)Address);
			// Data length is not sent in the frame. The receiver finds the end only by the ETX
			// that follows the checksum.
			foreach (byte u8_Byte in Data)
			{
				SendByteEscapedWithChecksum(buffer, u8_Byte);
			}
			SendChecksum(buffer);
			SendEndMessage(buffer);
			
			return buffer.ToArray();
		}
		
	}
}
