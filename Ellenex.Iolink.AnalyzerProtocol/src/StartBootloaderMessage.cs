using System;
using System.Collections.Generic;
/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to start bootloader
 */


namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Sent to DUT to start the bootloader
	/// </summary>
	public class StartBootloaderMessage : AnalyzerProtocolMessage
	{
		public StartBootloaderMessage()
		{
		}
		
		/// <summary>
		/// Create the byte array from data set in this message.
		/// </summary>
		/// <returns>Byte-array containing the message</returns>
		public override Byte[] CompileMessage()
		{
			// Frame layout: STX, 0x00, START_BOOTLOADER, checksum, ETX. The MsgId field is left at
			// its default.
			List<byte> buffer = new List<byte>();
			SendStartMessage(buffer);
			SendByteEscapedWithChecksum(buffer, 0);
			SendByteEscapedWithChecksum(buffer, (byte)MsgId.START_BOOTLOADER);
			SendChecksum(buffer);
			SendEndMessage(buffer);
			
			return buffer.ToArray();
		}
		
	}
}
