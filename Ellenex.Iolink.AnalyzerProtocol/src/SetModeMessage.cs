using System;
using System.Collections.Generic;
/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to set the operational mode of the device
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Sent to set the operational mode
	/// </summary>
	public class SetModeMessage : AnalyzerProtocolMessage
	{
		/// <summary>
		/// The mode is fixed at construction because the setter is private.
		/// </summary>
		public SetModeMessage(SetMode mode)
		{
			SetMode = mode;
		}
		
		public SetMode SetMode
		{
			get;
			private set;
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
			SendByteEscapedWithChecksum(buffer, (byte)MsgId.SET_MODE);
			// The SetMode enum values fit in one byte. For example, TEST_MODE1 is sent as 0x80.
			SendByteEscapedWithChecksum(buffer, (byte)SetMode);
			SendChecksum(buffer);
			SendEndMessage(buffer);
			
			return buffer.ToArray();
		}
		
	}
}
