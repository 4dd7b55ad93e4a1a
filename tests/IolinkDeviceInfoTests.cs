/*
 * Tests that IolinkDeviceInfo fills its identity fields from page frames and ISDU read transfers,
 * that RestartParsing clears them, and that it shows a master-written device id. It also checks
 * that split ids are set only once all of their bytes are read, and that only successful reads
 * fill fields, each capped at its length. Frames are built through the parser with the TestFrames
 * helpers.
 */
using Ellenex.Iolink;
using Xunit;
using static Ellenex.Tests.TestFrames;

namespace Ellenex.Tests
{
    public class IolinkDeviceInfoTests
    {
        [Fact]
        public void ParseFrameAndTransfer_FillTheIdentity_AndRestartClearsIt()
        {
            var parser = new IolinkParser(new IolinkParserSettings());
            var info = new IolinkDeviceInfo();
            // Builds a page read of one address carrying the given byte and passes the parsed
            // frame to the device info.
            void page(int address, byte od) => info.ParseFrame(Type0(parser, READ | PAGE | address, od));

            // The bytes are checked by the asserts below: addresses 7–8 give vendor id 0x1234 =
            // 4660, addresses 9–11 give device id 0x123456 = 1193046, and addresses 12–13 give
            // function id 0x0102.
            page(1, 0x4A);
            page(2, 0x0A);
            page(3, 0x1B);
            page(4, 0x11);
            page(5, 0xC3);
            page(6, 0x08);
            page(7, 0x12);
            page(8, 0x34);
            page(9, 0x12);
            page(10, 0x34);
            page(11, 0x56);
            page(12, 0x01);
            page(13, 0x02);
            // The request's transfer is not given to the device info; the parser only needs to see
            // it so that the response can be paired with it.
            parser.ParseTransferIsdu(SendIsdu(parser, WRITE, ReadIndex16Request)[2]);
            // The paired read of index 16 carries "AB", which becomes the vendor name.
            info.ParseTransfer(parser.ParseTransferIsdu(SendIsdu(parser, READ, ReadResponseAB)[3]));

            // The expected text is built from a float, so its decimal separator follows the
            // current culture just as the code's output does.
            Assert.Equal(10.4f + " ms", info.MasterCycleTime.GetAsciiString());
            Assert.Equal(1f + " ms", info.MinCycleTime.GetAsciiString());
            Assert.Equal("1", info.PreOperateMSequenceCapabilityCode.GetAsciiString());
            Assert.Equal("5", info.OperateMSequenceCapabilityCode.GetAsciiString());
            // Revision byte 0x11 is shown as its hex digits, "11".
            Assert.Equal("11", info.RevisionId.GetAsciiString());
            Assert.Equal("4 bytes", info.PdInDescriptor.GetAsciiString());
            Assert.True(info.PdInDescriptor.GetBoolValue());
            Assert.Equal("8 bits", info.PdOutDescriptor.GetAsciiString());
            Assert.False(info.PdOutDescriptor.GetBoolValue());
            // Eight bits in bit mode give a byte size of 1.
            Assert.Equal(1, PdDescriptor.ParseDescriptorByte(false, 0x08).ByteSize);
            Assert.Equal("4660", info.VendorId.GetAsciiString());
            Assert.Equal("1193046", info.DeviceId.GetAsciiString());
            Assert.True(info.IsFunctionIdSet);
            Assert.Equal(0x0102, info.FunctionId);
            Assert.Equal("AB", info.VendorName.GetAsciiString());

            // After the restart, unset fields print "" and report IsSet or IsFunctionIdSet as
            // false.
            info.RestartParsing();

            Assert.False(info.VendorName.IsSet);
            Assert.Equal("", info.DeviceId.GetAsciiString());
            Assert.Equal("", info.MasterCycleTime.GetAsciiString());
            Assert.False(info.IsFunctionIdSet);
        }

        [Fact]
        public void ParseFrame_ShowsTheMastersDeviceIdBesideTheDevicesOwn()
        {
            var parser = new IolinkParser(new IolinkParserSettings());
            var info = new IolinkDeviceInfo();

            info.ParseFrame(Type0(parser, READ | PAGE | 9, 0x65));
            info.ParseFrame(Type0(parser, READ | PAGE | 10, 0x43));
            info.ParseFrame(Type0(parser, READ | PAGE | 11, 0x21));
            // The device read 0x654321 = 6636321, and the master then writes 0x123456 to the same
            // addresses; the text shows the master's value first and then the device's.
            info.ParseFrame(Type0(parser, WRITE | PAGE | 9, 0x12));
            info.ParseFrame(Type0(parser, WRITE | PAGE | 10, 0x34));
            info.ParseFrame(Type0(parser, WRITE | PAGE | 11, 0x56));

            Assert.True(info.IsDeviceIdOverwritten);
            Assert.Equal(0x123456, info.DeviceIdMaster);
            Assert.Equal("M: 1193046 D: 6636321", info.DeviceId.GetAsciiString());
        }

        [Fact]
        public void ParseFrame_PushesSplitIdsOnlyOnceAllBytesAreRead_AndIgnoresOtherChannels()
        {
            var parser = new IolinkParser(new IolinkParserSettings());
            var info = new IolinkDeviceInfo();

            // The vendor id needs addresses 7 and 8, but only 7 is read; address 11 arrives on the
            // diagnosis channel, so the device id is missing a byte too.
            info.ParseFrame(Type0(parser, READ | PAGE | 7, 0x12));
            info.ParseFrame(Type0(parser, READ | PAGE | 9, 0x12));
            info.ParseFrame(Type0(parser, READ | PAGE | 10, 0x34));
            info.ParseFrame(Type0(parser, READ | DIAGNOSIS | 11, 0x56));

            Assert.False(info.VendorId.IsSet);
            Assert.False(info.DeviceId.IsSet);
        }

        [Fact]
        public void ParseTransfer_TakesOnlySuccessfulReads_CappedPerField()
        {
            var info = new IolinkDeviceInfo();
            // A 20-character payload exceeds the serial number field, so only the first 16
            // characters are kept.
            byte[] payload = System.Text.Encoding.ASCII.GetBytes("0123456789ABCDEFGHIJ");
            IolinkTransfer read(int index, bool success) => new IolinkTransfer
            {
                Index = index, Type = IolinkTransfer.TransferType.READ_INDEX, Success = success,
                Payload = payload, PayloadLength = payload.Length
            };

            info.ParseTransfer(read(21, true));
            // A failed read leaves its field unset, and so does the successful write below.
            info.ParseTransfer(read(18, false));
            info.ParseTransfer(new IolinkTransfer { Index = 17, Type = IolinkTransfer.TransferType.WRITE_INDEX, Success = true, Payload = payload, PayloadLength = 3 });

            Assert.Equal("0123456789ABCDEF", info.SerialNumber.GetAsciiString());
            Assert.False(info.ProductName.IsSet);
            Assert.False(info.VendorText.IsSet);
        }
    }
}
