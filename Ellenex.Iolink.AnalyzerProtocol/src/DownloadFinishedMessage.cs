using System;
using System.Collections.Generic;

/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to finish the donload process
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Sent to DUT to signal end of firmware download
	/// </summary>
	public class DownloadFinishedMessage : AnalyzerProtocolMessage
	{
		public DownloadFinishedMessage()
		{
		}
		
		/// <summary>
		/// compile the message to a byte array
		/// </summary>
		/// <returns>Byte array with message</returns>
		public  override byte[] CompileMessage()
		{
			// Frame layout: STX, 0x00, DOWNLOAD_FINISHED, checksum, ETX. The MsgId field is never
			// set here; the id is written directly.
			List<byte> buffer = new List<byte>();
			SendStartMessage(buffer);
			SendByteEscapedWithChecksum(buffer, 0);
			SendByteEscapedWithChecksum(buffer, (byte)MsgId.DOWNLOAD_FINISHED);
			SendChecksum(buffer);
			SendEndMessage(buffer);
			
			return buffer.ToArray();
		}
		
	}
}
