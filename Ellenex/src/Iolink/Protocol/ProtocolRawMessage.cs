/*
 * Holds one frame's payload bytes and the count of them in use; the array may be longer than that
 * count.
 */
namespace Ellenex.Iolink.Protocol
{

    public class ProtocolRawMessage
    {
        private byte[] _payload;

        public int PayloadLen;

        public ProtocolRawMessage()
        {
            _payload = new byte[195];
        }
        public ProtocolRawMessage(byte[] payload)
        {
            // Keeps the caller's array itself rather than a copy.
            _payload = payload;
            PayloadLen = payload.Length;
        }

        public byte[] Payload
        {
            get
            {
                return _payload;
            }
        }
    }




}
