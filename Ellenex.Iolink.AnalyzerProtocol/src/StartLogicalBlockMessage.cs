using System;
using System.Collections.Generic;
/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to start the logical block download process
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Sent to DUT to start the download of a logical block
	/// </summary>
	public class StartLogicalBlockMessage : AnalyzerProtocolMessage
	{
		private int _blockNr = 0;
		/// <summary>
		/// The block number is stored as an int but sent as a single byte when the message is
		/// compiled.
		/// </summary>
		public StartLogicalBlockMessage(int blockNr)
		{
			_blockNr = blockNr; 
		}

		
		/// <summary>
		/// Create the byte array from data set in this message.
		/// </summary>
		/// <returns>Byte-array containing the message</returns>
		public override byte[] CompileMessage()
		{
			List<byte> buffer = new List<byte>();

			SendStartMessage(buffer);
			SendByteEscapedWithChecksum(buffer, 0);
			SendByteEscapedWithChecksum(buffer, (byte)MsgId.BOOT_LOGICAL_BLOCK);
			// The mask keeps only the low byte. For example, 0x1FF is sent as 0xFF.
			SendByteEscapedWithChecksum(buffer, (byte)(_blockNr&0xFF));
			SendChecksum(buffer);
			SendEndMessage(buffer);
			
			return buffer.ToArray();
		}

	}
}
