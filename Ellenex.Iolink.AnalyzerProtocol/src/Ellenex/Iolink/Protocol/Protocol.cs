using Ellenex.ProtocolParser;

namespace Ellenex.Iolink.Protocol
{
	/// <summary>
	/// Protocol class that parses the raw messages character by character,
	/// trying to find valid messages
	/// </summary>
	public class Protocol
	{
		private ProtocolParser.ProtocolParser protocolParser = new ProtocolParser.ProtocolParser();

		/// <summary>
		/// The parser is initialised once here. Every byte must then go through the same instance,
		/// since a message can span many calls.
		/// </summary>
		public Protocol()
		{
			protocolParser.Init();
		}

		/// <summary>
		/// Process a character input.
		/// </summary>
		/// <param name="u8_Byte">character to parse</param>
		public ProtocolRawMessage ParseByte(byte u8_Byte)
		{
			// Feed bytes one at a time in the order received.
			return protocolParser.ParseByte(u8_Byte);
		}
	}
}
