using System.Collections.Generic;
using Ellenex.Iolink;
using Ellenex.Iolink.AnalyzerProtocol;
using Ellenex.Iolink.Protocol;
using Xunit;

namespace Ellenex.Tests
{
    public class ProtocolTests
    {
        static List<ProtocolRawMessage> ParseAll(Protocol protocol, params byte[] stream)
        {
            var messages = new List<ProtocolRawMessage>();
            foreach (byte b in stream)
            {
                ProtocolRawMessage message = protocol.ParseByte(b);
                if (message != null)
                {
                    messages.Add(message);
                }
            }
            return messages;
        }

        [Fact]
        public void ParseByte_SkipsNoise_DropsAbortedFrame_AndUnescapesPayload()
        {
            var protocol = new Protocol();

            var messages = ParseAll(protocol,
                0x55, 0x03,                               // noise before STX
                0x02, 0x00, 0x70, 0x02,                   // frame aborted by a bare STX
                0x02, 0x00, 0x20, 0x1B, 0x02, 0x05, 0x27, 0x03);

            ProtocolRawMessage message = Assert.Single(messages);
            Assert.Equal(3, message.PayloadLen);
            Assert.Equal(new byte[] { 0x20, 0x02, 0x05 }, message.Payload[..3]);
            Assert.Equal(MsgId.DEVICE_INFO, (MsgId)message.Payload[0]);
        }

        [Fact]
        public void StateReportAndRawFrameMessages_DecodeTheirFields()
        {
            var report = new StateReportMessage(new byte[] { 0x70, 0x04, 0x02 });
            Assert.Equal(StateReportMessage.DetectState.FRAME_DETECT, report.State);
            Assert.Equal(StateReportMessage.ComSpeed.COM2, report.Speed);

            // MsgId, timestamp 0x80002710 little endian, status 0x0046, two frame bytes, one unused.
            byte[] payload = { 0x10, 0x10, 0x27, 0x00, 0x80, 0x46, 0x00, 0xA3, 0x11, 0xEE };
            var frame = new IolinkRawFrame(payload, 9);
            Assert.Equal(0x80002710L, frame.Timestamp.Stamp);
            Assert.Equal(0x46, frame.StatusBits);
            Assert.True(frame.IsSioFrame);
            Assert.True(frame.IsWakeupFrame);
            Assert.Equal(IolinkRawFrame.ComSpeed.COM2, frame.Speed);
            Assert.Equal(new byte[] { 0xA3, 0x11 }, frame.RawData);
        }
    }
}
