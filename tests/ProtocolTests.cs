/*
 * Checks the analyzer's serial protocol in both directions. Commands compile to a frame of 0x02,
 * 0x00, the escaped payload, the escaped XOR of the payload and 0x03. A Protocol instance parses a
 * byte stream back into raw messages. Typed message classes decode the payload fields of device
 * info, state reports and raw IO-Link frames.
 */
using System.Collections.Generic;
using Ellenex.Iolink;
using Ellenex.Iolink.AnalyzerProtocol;
using Ellenex.Iolink.Protocol;
using Xunit;

namespace Ellenex.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Feeds the stream one byte at a time and keeps each non-null result. Protocol carries its
        /// state between calls, so one frame spans many calls. A stream with no complete valid
        /// frame gives an empty list.
        /// </summary>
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

        /// <summary>
        /// In each expected frame, the payload bytes 0x02, 0x03, 0x0D and 0x1B are preceded by
        /// 0x1B, and so is the checksum. For example, DownloadPackage gives the payload 90 34 12 00
        /// 00 0D AA, and 0x90^0x34^0x12^0x0D^0xAA = 0x11. The leading 0x00 is not part of the XOR.
        /// </summary>
        public static TheoryData<AnalyzerProtocolMessage, byte[]> CommandFrames = new TheoryData<AnalyzerProtocolMessage, byte[]>
        {
            { new DeviceInfoRequestMessage(), new byte[] { 0x02, 0x00, 0x1B, 0x02, 0x1B, 0x02, 0x03 } },
            { new SetModeMessage(SetMode.AUTO), new byte[] { 0x02, 0x00, 0x04, 0x01, 0x05, 0x03 } },
            { new ResetMessage(), new byte[] { 0x02, 0x00, 0xE1, 0xE1, 0x03 } },
            { new StartBootloaderMessage(), new byte[] { 0x02, 0x00, 0xE5, 0xE5, 0x03 } },
            { new DownloadStartMessage(3), new byte[] { 0x02, 0x00, 0x80, 0x1B, 0x03, 0x83, 0x03 } },
            { new DownloadPackageMessage(0x1234, new byte[] { 0x0D, 0xAA }), new byte[] { 0x02, 0x00, 0x90, 0x34, 0x12, 0x00, 0x00, 0x1B, 0x0D, 0xAA, 0x11, 0x03 } },
            { new DownloadFinishedMessage(), new byte[] { 0x02, 0x00, 0xA0, 0xA0, 0x03 } },
            { new StartLogicalBlockMessage(0x1FF), new byte[] { 0x02, 0x00, 0xB0, 0xFF, 0x4F, 0x03 } },
            { new SetTestModeMessage(SetTestModeMessage.TestMode.LED_TEST, new byte[] { 0x1B }), new byte[] { 0x02, 0x00, 0xE0, 0x1B, 0x03, 0x00, 0x1B, 0x1B, 0xF8, 0x03 } },
        };

        [Theory]
        [MemberData(nameof(CommandFrames))]
        public void CompileMessage_GivesEscapedFrameWithXorChecksum_AgainOnEveryCall(AnalyzerProtocolMessage message, byte[] expected)
        {
            // Compiling a second time must give the same bytes, so CompileMessage must not change
            // the message it builds from.
            Assert.Equal(expected, message.CompileMessage());
            Assert.Equal(expected, message.CompileMessage());
        }

        [Fact]
        public void CompiledFrame_ParsesBackToItsUnescapedPayload()
        {
            // The data holds 0x02, 0x0D, 0x1B and 0x03, so every one of these is escaped on the
            // way out and must be unescaped on the way back.
            byte[] frame = new SetTestModeMessage(SetTestModeMessage.TestMode.COMM_TEST, new byte[] { 0x02, 0x0D, 0x1B, 0x03 }).CompileMessage();

            ProtocolRawMessage message = Assert.Single(ParseAll(new Protocol(), frame));

            // The parsed payload is the unescaped message: 0xE0, the COMM_TEST mode 0x01, 0x00 and
            // the four data bytes. The buffer can be longer than that, so only PayloadLen bytes
            // are compared.
            Assert.Equal(new byte[] { 0xE0, 0x01, 0x00, 0x02, 0x0D, 0x1B, 0x03 }, message.Payload[..message.PayloadLen]);
            // The checksum covers the unescaped bytes: E0^01^02^0D^1B^03 = 0xF6. That value needs
            // no escape, so it is the byte just before ETX.
            Assert.Equal(0xE0 ^ 0x01 ^ 0x02 ^ 0x0D ^ 0x1B ^ 0x03, frame[^2]);
        }

        [Fact]
        public void DeviceInfoMessage_DecodesEveryFieldInOrder()
        {
            // Multi-byte numbers are little endian, and each string or serial number is preceded
            // by its byte count.
            byte[] payload =
            {
                0x20, 0x01,                                     // MsgId, info version
                0x01, 0x00, 0x00, 0x00,                         // features: firmware download
                0x02, 0x01, 0x02, 0x03,                         // protocol, firmware 1-2-3
                0xEF, 0xBE, 0x00, 0x00,                         // unique build number
                0x03, 0x46, 0x57, 0x00,                         // label "FW"
                0x04, 0x05, 0x00, 0x00, 0x00, 0x00,             // hardware, site, POST result
                0x08, 0xBC, 0x9A, 0x78, 0x56, 0x34, 0x12, 0x00, 0x00, // serial number
                0x04, 0x50, 0x43, 0x30, 0x31,                   // product code "PC01"
            };

            DeviceInfo info = new DeviceInfoMessage(payload).DeviceInfo;

            Assert.Equal(1, info.DeviceInfoVersion);
            Assert.Equal(2, info.ProtocolVersion);
            Assert.Equal(4, info.HardwareVersion);
            Assert.Equal(5, info.ProductionSite);
            // The serial bytes BC 9A 78 56 34 12 are read as 0x123456789ABC and shown as three
            // groups of four hex digits.
            Assert.Equal("1234-5678-9ABC", info.SerialNumberString);
            Assert.Equal("1-2-3", info.FirmwareVersionString);
            // The summary joins the label, the firmware version, the build number 0xBEEF in hex
            // and the serial number.
            Assert.Equal("FW 1-2-3:BEEF 1234-5678-9ABC", info.SummaryString);
            Assert.True(info.CanDownloadFirmware);
            Assert.Equal("PC01", info.PCode);
        }

        [Fact]
        public void ParseByte_SkipsNoise_DropsAbortedAndCorruptFrames_AndUnescapesPayload()
        {
            var protocol = new Protocol();

            // The noise is skipped because no frame has started yet. The bare 0x02 in the second
            // frame drops the bytes collected so far. The third frame is dropped because
            // 0x20^0x02^0x06 = 0x24, not 0x27.
            var messages = ParseAll(protocol,
                0x55, 0x03,                               // noise before STX
                0x02, 0x00, 0x70, 0x02,                   // frame aborted by a bare STX
                0x02, 0x00, 0x20, 0x1B, 0x02, 0x06, 0x27, 0x03, // payload not matching its checksum
                0x02, 0x00, 0x20, 0x1B, 0x02, 0x05, 0x27, 0x03);

            ProtocolRawMessage message = Assert.Single(messages);
            Assert.Equal(3, message.PayloadLen);
            Assert.Equal(new byte[] { 0x20, 0x02, 0x05 }, message.Payload[..3]);
            Assert.Equal(MsgId.DEVICE_INFO, (MsgId)message.Payload[0]);

            // The same parser is reused after all those dropped frames, which shows that its state
            // is back at the start and the next frame parses on its own.
            ProtocolRawMessage confirm = Assert.Single(ParseAll(protocol, 0x02, 0x00, 0x09, 0x09, 0x03));
            Assert.Equal(MsgId.DOWNLOAD_PACKET_CONFIRM, (MsgId)confirm.Payload[0]);
        }

        [Fact]
        public void StateReportAndRawFrameMessages_DecodeTheirFields()
        {
            var report = new StateReportMessage(new byte[] { 0x70, 0x04, 0x02 });
            Assert.Equal(StateReportMessage.DetectState.FRAME_DETECT, report.State);
            Assert.Equal(StateReportMessage.ComSpeed.COM2, report.Speed);

            // MsgId, timestamp 0x80002710 little endian, status 0x0046, two frame bytes, one unused.
            byte[] payload = { 0x10, 0x10, 0x27, 0x00, 0x80, 0x46, 0x00, 0xA3, 0x11, 0xEE };
            // The length 9 excludes the trailing 0xEE. A 7-byte header (id, 4-byte timestamp,
            // 2-byte status) leaves 9 - 7 = 2 frame bytes.
            var frame = new IolinkRawFrame(payload, 9);
            Assert.Equal(0x80002710L, frame.Timestamp.Stamp);
            // The 0x46 status word is what yields the SIO, wakeup and COM2 results checked next.
            Assert.Equal(0x46, frame.StatusBits);
            Assert.True(frame.IsSioFrame);
            Assert.True(frame.IsWakeupFrame);
            Assert.Equal(IolinkRawFrame.ComSpeed.COM2, frame.Speed);
            Assert.Equal(new byte[] { 0xA3, 0x11 }, frame.RawData);
        }
    }
}
