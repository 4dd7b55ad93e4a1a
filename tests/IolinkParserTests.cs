/*
 * Tests IolinkParser. Frame layouts come from OD and PD lengths that the parser learns from page
 * reads, and the operate state follows master commands and wake-ups. Other tests cover ISDUs
 * rebuilt over several frames, transfers paired from requests and responses, events decoded from
 * the diagnosis channel, the statistics and the frame comparer. The frames come from TestFrames
 * helpers and from the fixed byte arrays below.
 */
using System.Linq;
using Ellenex.Iolink;
using Xunit;
using static Ellenex.Tests.TestFrames;

namespace Ellenex.Tests
{
    public class IolinkParserTests
    {
        // Frames with their IO-Link checksums: capability read 0x1B (pre-operate code 1, operate
        // code 5), PD-In descriptor 0x83 (4 bytes), PD-Out descriptor 0x00, a TYPE_2 process
        // read with 2 OD bytes and PD In 11 22 33 44, and the master's PREOPERATE command.
        static readonly byte[] CapabilityRead = { 0xA3, 0x11, 0x1B, 0x2B };
        static readonly byte[] PdInDescriptorRead = { 0xA5, 0x22, 0x83, 0x35 };
        static readonly byte[] PdOutDescriptorRead = { 0xA6, 0x12, 0x00, 0x2D };
        static readonly byte[] Type2ProcessRead = { 0x80, 0xAD, 0x00, 0x00, 0x11, 0x22, 0x33, 0x44, 0x27 };
        static readonly byte[] PreoperateCommand = { 0x20, 0x36, 0x9A, 0x2D };

        [Fact]
        public void ParseRawFrame_LearnsLengthsFromCapabilityAndDescriptorReads_UntilRestart()
        {
            var parser = new IolinkParser(new IolinkParserSettings());
            // The three page reads teach the parser the OD length and the PD In and PD Out lengths
            // used by the next process frame.
            parser.ParseRawFrame(Raw(CapabilityRead));
            parser.ParseRawFrame(Raw(PdInDescriptorRead));
            parser.ParseRawFrame(Raw(PdOutDescriptorRead));

            Frame frame = parser.ParseRawFrame(Raw(Type2ProcessRead));

            Assert.Equal(AccessType.ACCESS_READ, frame.AccessType);
            Assert.Equal(ComChannel.PROCESS, frame.ComChannel);
            Assert.Equal(0, frame.Address);
            Assert.Equal(MSequenceType.TYPE_2, frame.MSequenceType);
            Assert.Equal(2u, frame.OnRequestDataLen);
            Assert.Equal(4u, frame.ProcessDataInLen);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, frame.ProcessDataIn.Take(4));
            // Both checksums hold only when the frame is split with the learned lengths.
            Assert.True(frame.IsMasterChecksumCorrect);
            Assert.True(frame.IsDeviceChecksumCorrect);

            // After the restart the learned lengths are gone: the same bytes are split as 1 OD and
            // 2 PD In bytes, and the device checksum no longer matches.
            parser.RestartParsing();
            frame = parser.ParseRawFrame(Raw(Type2ProcessRead));

            Assert.Equal(1u, frame.OnRequestDataLen);
            Assert.Equal(2u, frame.ProcessDataInLen);
            Assert.False(frame.IsDeviceChecksumCorrect);

            // In OPERATE a TYPE_1 frame takes the configured PD-Out length, none by default.
            frame = parser.ParseRawFrame(Raw(0x80, 0x40, 0x11, 0x22, 0x33, 0x00));
            Assert.Equal(0u, frame.ProcessDataOutLen);
            Assert.Equal(0x11, frame.OnRequestData[0]);
            Assert.Equal(new byte[] { 0x22, 0x33 }, frame.ProcessDataIn.Take(2));

            // Eight bits in bit mode fit in one byte.
            parser.ParseRawFrame(Raw(CapabilityRead));
            // Type0 feeds the parser directly; the returned frames are not needed here.
            Type0(parser, READ | PAGE | 5, 0x08);
            Type0(parser, READ | PAGE | 6, 0x00);
            Assert.Equal(1u, parser.ParseRawFrame(Raw(Type2ProcessRead)).ProcessDataInLen);
        }

        [Fact]
        public void ParseRawFrame_FollowsMasterCommandsFromTheNextFrame()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // The command frame itself still reports OPERATE, and the new state shows only from
            // the next frame on.
            Frame command = parser.ParseRawFrame(Raw(PreoperateCommand));
            Assert.True(command.IsPreOperateCmd);
            Assert.True(command.IsMasterChecksumCorrect && command.IsDeviceChecksumCorrect);
            Assert.Equal(OperateState.OPERATE, command.OperateState);
            Assert.Equal(OperateState.PRE_OPERATE, Type0(parser, READ | PAGE | 1, 0).OperateState);

            // The master command 0x99 written to page address 0 puts the parser into OPERATE, read
            // here straight from the parser.
            Type0(parser, WRITE | PAGE, 0x99);
            Assert.Equal(OperateState.OPERATE, parser.OperateState);

            // A wake-up (status bit 2) takes the link back to STARTUP.
            Frame wakeup = parser.ParseRawFrame(new IolinkRawFrame(new IolinkFrameTimestamp(0), new byte[] { 0xA2, 0, 0, 0 }, 0x05));
            Assert.True(wakeup.IsWakeupAttempt);
            Assert.Equal(OperateState.STARTUP, parser.OperateState);
        }

        [Fact]
        public void RestartParsing_StartsInStartupOnlyInPowerupMode()
        {
            var settings = new IolinkParserSettings();
            settings.Mode = ParserMode.POWERUP;
            var parser = new IolinkParser(settings);
            // The mode is read when the parser is built: POWERUP starts in STARTUP.
            Assert.Equal(OperateState.STARTUP, parser.OperateState);

            // The change is made on the settings object the parser holds, and it takes effect at
            // the next restart: MANUAL starts in OPERATE.
            settings.Mode = ParserMode.MANUAL;
            parser.RestartParsing();
            Assert.Equal(OperateState.OPERATE, parser.OperateState);
        }

        [Fact]
        public void ParseIsdu_RebuildsIsduOverFrames_AndDropsIdle()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // SendIsdu gives one result per frame; only the frame that completes the ISDU returns
            // it, so entries 0 and 1 are null.
            var request = SendIsdu(parser, WRITE, ReadIndex16Request);
            Assert.Null(request[0]);
            Assert.Null(request[1]);
            Isdu isdu = request[2];
            Assert.Equal(Isdu.IsduType.REQUEST, isdu.Type);
            Assert.Equal(Isdu.Iservice.READ_REQUEST_INDEX8, isdu.IService);
            Assert.Equal(16, isdu.Index);
            Assert.True(isdu.IsChecksumCorrect);

            // The response completes on its fourth frame, index 3.
            Isdu response = SendIsdu(parser, READ, ReadResponseAB)[3];
            Assert.Equal(Isdu.IsduType.RESPONSE, response.Type);
            Assert.Equal(2, response.PayloadLength);
            Assert.Equal(new byte[] { 0x41, 0x42 }, response.PayloadData.Take(2));
            Assert.True(response.IsChecksumCorrect);

            // A 0x00 byte on a read is idle and gives no ISDU.
            Assert.Null(SendIsdu(parser, READ, 0x00)[0]);
        }

        [Fact]
        public void ParseIsdu_ReadsSubindexPayloadAndErrorCode_AndChecksChkpdu()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // Write index 0x18, subindex 1, payload AA BB, with a wrong CHKPDU.
            Isdu write = SendIsdu(parser, WRITE, 0x26, 0x18, 0x01, 0xAA, 0xBB, 0x00)[5];
            Assert.Equal(Isdu.Iservice.WRITE_REQUEST_INDEX8_SUBINDEX, write.IService);
            Assert.Equal(0x18, write.Index);
            Assert.Equal(1, write.Subindex);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, write.PayloadData.Take(write.PayloadLength));
            // A wrong CHKPDU only clears IsChecksumCorrect; the fields are still decoded.
            Assert.False(write.IsChecksumCorrect);

            // The error code is taken from the two bytes in order: 0x80, 0x11 → 0x8011.
            Isdu negative = SendIsdu(parser, READ, 0xC4, 0x80, 0x11, 0x55)[3];
            Assert.True(negative.HasErrorCode);
            Assert.Equal(0x8011, negative.ErrorCode);
            Assert.True(negative.IsChecksumCorrect);
        }

        [Fact]
        public void ParseTransferIsdu_PairsRequestAndResponse()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // A request alone gives no transfer; the parser holds it until the response arrives.
            Assert.Null(parser.ParseTransferIsdu(SendIsdu(parser, WRITE, ReadIndex16Request)[2]));
            IolinkTransfer transfer = parser.ParseTransferIsdu(SendIsdu(parser, READ, ReadResponseAB)[3]);

            Assert.Equal(IolinkTransfer.ChannelType.ISDU, transfer.Channel);
            Assert.Equal(IolinkTransfer.TransferType.READ_INDEX, transfer.Type);
            Assert.Equal(16, transfer.Index);
            Assert.Equal(new byte[] { 0x41, 0x42 }, transfer.Payload);
            Assert.True(transfer.Success);
            Assert.False(transfer.HasErrorCode);
        }

        [Fact]
        public void ParseTransferIsdu_NegativeResponseFails_AndResponseWithoutRequestIsDropped()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // A response with no earlier request is dropped.
            Assert.Null(parser.ParseTransferIsdu(SendIsdu(parser, READ, ReadResponseAB)[3]));

            parser.ParseTransferIsdu(SendIsdu(parser, WRITE, ReadIndex16Request)[2]);
            // A negative response still pairs with its request and yields a failed transfer that
            // carries the error code.
            IolinkTransfer transfer = parser.ParseTransferIsdu(SendIsdu(parser, READ, 0xC4, 0x80, 0x11, 0x55)[3]);
            Assert.False(transfer.Success);
            Assert.True(transfer.HasErrorCode);
            Assert.Equal(0x8011, transfer.ErrorCode);
        }

        [Fact]
        public void ParseTransferFrame_TurnsPageFrameIntoDirectParameterTransfer()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // A page read of address 3 becomes a READ_SUBINDEX with index 0, subindex 3 and the OD
            // byte 0x1B as payload.
            IolinkTransfer transfer = parser.ParseTransferFrame(parser.ParseRawFrame(Raw(CapabilityRead)));

            Assert.Equal(IolinkTransfer.ChannelType.DIRECT_PARAMETER, transfer.Channel);
            Assert.Equal(IolinkTransfer.TransferType.READ_SUBINDEX, transfer.Type);
            Assert.Equal(0, transfer.Index);
            Assert.Equal(3, transfer.Subindex);
            Assert.Equal(new byte[] { 0x1B }, transfer.Payload);
            Assert.True(transfer.ChecksumCorrect);
            // Diagnosis channel frames give no direct parameter transfer.
            Assert.Null(parser.ParseTransferFrame(Type0(parser, READ | DIAGNOSIS, 0)));
        }

        [Fact]
        public void ParseEvent_DecodesNewStyleLegacyAndConfirmation()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // The first three diagnosis bytes return null and the fourth completes the event; the
            // last two bytes form the event code, 0x18 and 0x20 → 0x1820.
            Assert.Null(parser.ParseEvent(Type0(parser, READ | DIAGNOSIS, 0x81)));
            Assert.Null(parser.ParseEvent(Type0(parser, READ | DIAGNOSIS, 0x94)));
            Assert.Null(parser.ParseEvent(Type0(parser, READ | DIAGNOSIS, 0x18)));
            IolinkEvent ev = parser.ParseEvent(Type0(parser, READ | DIAGNOSIS, 0x20));
            Assert.False(ev.IsLegacyType);
            Assert.Equal(StatusCodeType.TYPE_2, ev.StatusCodeType);
            Assert.Equal("E0 ", ev.ActivatedEvents.ToString());
            Assert.Equal(EventInstance.APPLICATION, ev.Instance);
            Assert.Equal(EventSource.DEVICE, ev.Source);
            Assert.Equal(EventType.NOTIFICATION, ev.Type);
            Assert.Equal(EventMode.EVENT_DISAPPEARS, ev.Mode);
            Assert.Equal(0x1820, ev.EventCode);

            // A single byte makes a legacy event whose code is that byte, 5.
            IolinkEvent legacy = parser.ParseEvent(Type0(parser, READ | DIAGNOSIS, 0x05));
            Assert.True(legacy.IsLegacyType);
            Assert.Equal(StatusCodeType.TYPE_1, legacy.StatusCodeType);
            Assert.Equal(5, legacy.EventCode);

            // A write on the diagnosis channel is taken as the confirmation.
            Assert.True(parser.ParseEvent(Type0(parser, WRITE | DIAGNOSIS, 0x00)).IsConfirmation);
            // Page channel frames never give an event, whatever the byte.
            Assert.Null(parser.ParseEvent(Type0(parser, READ | PAGE, 0x81)));
        }

        [Fact]
        public void Statistics_CountsSinceLastRestart()
        {
            var parser = new IolinkParser(new IolinkParserSettings());
            // The request takes three frames and the event one more, so 4 frames; the completed
            // ISDU is counted even though ParseTransferIsdu is never called.
            SendIsdu(parser, WRITE, ReadIndex16Request);
            parser.ParseEvent(Type0(parser, READ | DIAGNOSIS, 0x05));

            IolinkParserStatistics statistics = parser.Statistics;
            Assert.Equal(4, statistics.Frames);
            Assert.Equal(1, statistics.Isdus);
            Assert.Equal(1, statistics.Events);
            Assert.Equal("Frames: 4  ISDUs: 1  Events: 1", statistics.ToString());

            // RestartParsing zeroes the counts.
            parser.RestartParsing();
            Assert.Equal(0, parser.Statistics.Frames);
        }

        [Fact]
        public void FrameComparer_ChecksSpeedBeforeRawData()
        {
            var options = new FrameCompareOptions();
            var com1 = new IolinkRawFrame(new IolinkFrameTimestamp(0), new byte[] { 1, 2 }, 0x01);
            var com2 = new IolinkRawFrame(new IolinkFrameTimestamp(5), new byte[] { 1, 3 }, 0x02);
            var com1Other = new IolinkRawFrame(new IolinkFrameTimestamp(9), new byte[] { 1, 3 }, 0x01);
            var com1Same = new IolinkRawFrame(new IolinkFrameTimestamp(9), new byte[] { 1, 2 }, 0x01);

            // The frames differ in both status bits (0x01 and 0x02) and data, and the speed
            // mismatch is the one reported. Timestamps differ in every pair, yet with default
            // options they do not affect the result.
            Assert.Equal(FrameCompareError.BAUDRATE_MISMATCH, IolinkFrameComparer.Compare(options, com1, com2));
            Assert.Equal(FrameCompareError.RAW_DATA_MISMATCH, IolinkFrameComparer.Compare(options, com1, com1Other));
            Assert.Equal(FrameCompareError.NO_ERROR, IolinkFrameComparer.Compare(options, com1, com1Same));
        }
    }
}
