using System;
using System.Collections.Generic;

/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to start the firmware download
 */
namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Sent to DUT to initiate a new firmware download process
	/// </summary>
	public class DownloadStartMessage : AnalyzerProtocolMessage
	{
		public int BlockNr = 0;


        /// <summary>
        /// The block number is sent as one byte, so only values 0 to 255 survive.
        /// </summary>
        public DownloadStartMessage(int blockNr)
		{
            BlockNr = blockNr;
		}
		
		/// <summary>
		/// compile the message string 
		/// </summary>
		/// <returns>Byte array with message</returns>
		public override byte[] CompileMessage()
		{
			List<byte> buffer = new List<byte>();
			SendStartMessage(buffer);
			SendByteEscapedWithChecksum(buffer, 0);
            SendByteEscapedWithChecksum(buffer, (byte)MsgId.DOWNLOAD_START);
            // The cast keeps only the low 8 bits, so 256 is sent as 0.
            SendByteEscapedWithChecksum(buffer, (byte)BlockNr);
			SendChecksum(buffer);
			SendEndMessage(buffer);
			
			return buffer.ToArray();
		}

	}
}
