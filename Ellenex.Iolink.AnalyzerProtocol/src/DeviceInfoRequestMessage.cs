using System;
using System.Collections.Generic;
/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to initiate a device info communication with the IoLink detector
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	/// <summary>
	/// Sent after starting the serial connection to wake up the device and to get the firmware version
	/// </summary>
	public class DeviceInfoRequestMessage : AnalyzerProtocolMessage
	{
		/// <summary>
		/// MsgId is set here because CompileMessage reads the field instead of using a constant.
		/// </summary>
		public DeviceInfoRequestMessage()
		{
			MsgId = MsgId.DEVICE_INFO_REQUEST;
		}
		
		/// <summary>
		/// compile the messes to a byte array
		/// </summary>
		/// <returns>Byte array with message</returns>
		public override byte[] CompileMessage()
		{
			// Frame layout: STX, 0x00, MsgId, checksum, ETX. Every byte between STX and ETX is
			// escaped.
			List<byte> buffer = new List<byte>();
			SendStartMessage(buffer);
			SendByteEscapedWithChecksum(buffer, 0);
			SendByteEscapedWithChecksum(buffer, (byte)MsgId);
			SendChecksum(buffer);
			SendEndMessage(buffer);

			return buffer.ToArray();
		}
		
	}
}
