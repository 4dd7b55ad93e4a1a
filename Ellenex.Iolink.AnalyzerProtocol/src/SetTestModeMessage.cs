using System;
using System.Collections.Generic;
/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to set test mode. Not available on every os!
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Sent to set Test mode
	/// </summary>
	public class SetTestModeMessage : AnalyzerProtocolMessage
	{
		byte[] _data;
		TestMode _testMode;

		public enum TestMode
		{
			NORMAL = 0x0000,
			COMM_TEST = 0x0001,
			DETECTOR_TEST = 0x0002,
			LED_TEST = 0x0003
		}

		public SetTestModeMessage(TestMode mode, byte[] data)
		{
			// MsgId must be set before CompileMessage, because that method writes the field.
			MsgId = MsgId.SET_TEST_MODE;
			_testMode = mode;
			_data = data;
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
			SendByteEscapedWithChecksum(buffer, (byte)MsgId);
			
			// The test mode goes out as 2 bytes, low byte first. For example, LED_TEST is sent as
			// 0x03 0x00.
			SendUint16(buffer, (ushort)_testMode);

			// The data bytes follow the mode with no length prefix. An empty array is allowed, and
			// null throws.
			SendByteArrayEscapedWithChecksum(buffer, _data);

			SendChecksum(buffer);
			SendEndMessage(buffer);

			return buffer.ToArray();
		}

	}
}
