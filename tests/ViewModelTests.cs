/*
 * Checks that the GUI view models turn parser results into display text and flags. The frames come
 * from IolinkParser, built with TestFrames. Byte fields are shown as hex pairs, each followed by a
 * space. Most tests build their own parser because ParseIsdu, ParseTransferIsdu and ParseEvent
 * gather one byte per frame across calls. The device info and settings tests also check that
 * PropertyChanged is raised.
 */
using System.Collections.Generic;
using Ellenex.Iolink;
using Ellenex.IolinkAnalyzer.Gui;
using Xunit;
using static Ellenex.Tests.TestFrames;

namespace Ellenex.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// The given checksum byte carries the flags: 0x80 sets the event flag, 0x40 marks PD In
        /// invalid and 0x00 marks it valid.
        /// </summary>
        static Frame ProcessFrame(byte cks)
        {
            var settings = new IolinkParserSettings();
            // With one PD Out byte, 0x7F is read as PD Out, which leaves 0x05 for OD and AB CD for
            // PD In.
            settings.FrameParserSettings.PDOutLenOperate = 1;
            var parser = new IolinkParser(settings);
            // TYPE_2 write with PD Out 0x7F, OD 0x05, PD In 0xAB 0xCD and the given CKS flags.
            return parser.ParseRawFrame(Raw(0x00, 0x80, 0x7F, 0x05, 0xAB, 0xCD, cks));
        }

        [Fact]
        public void FrameViewModel_ShowsTheFrameFieldsAsText()
        {
            var vm = new FrameViewModel(ProcessFrame(0x80));

            Assert.Equal("OPERATE", vm.OperateState);
            Assert.Equal("COM1", vm.ComSpeed);
            Assert.Equal("ACCESS_WRITE", vm.AccessType);
            Assert.Equal("PROCESS", vm.CommChannel);
            Assert.Equal("TYPE_2", vm.FrameType);
            Assert.Equal("7F ", vm.PDOut);
            Assert.Equal("05 ", vm.OD);
            Assert.Equal("AB CD ", vm.PDIn);
            Assert.Equal("SET", vm.EventFlag);
            Assert.Equal("00 80 7F 05 AB CD 80 ", vm.RawData);
        }

        [Fact]
        public void ProcessDataViewModel_LedFollowsPdInAndPdValid()
        {
            var vm = new ProcessDataViewModel();
            Assert.Equal("Gray", vm.SimpleLed.LedColor);

            // Valid PD In turns the LED light green, invalid PD In turns it red (0x40), and a
            // TYPE_0 page frame with no process data turns it gray again.
            vm.Update(ProcessFrame(0x00));
            Assert.Equal("AB CD ", vm.ProcessDataIn);
            Assert.Equal("7F ", vm.ProcessDataOut);
            Assert.True(vm.ProcessDataValid);
            Assert.Equal("LightGreen", vm.SimpleLed.LedColor);

            vm.Update(ProcessFrame(0x40));
            Assert.Equal("Red", vm.SimpleLed.LedColor);

            vm.Update(Type0(new IolinkParser(new IolinkParserSettings()), READ | PAGE, 0));
            Assert.Equal("Gray", vm.SimpleLed.LedColor);
        }

        [Fact]
        public void IsduViewModel_HidesNoServiceAndSplitsErrorCode()
        {
            var parser = new IolinkParser(new IolinkParserSettings());

            // SendIsdu returns one result per frame, so the index picks the frame that carried the
            // last byte. The busy case is a single 0x01 byte, which shows no service.
            var busy = new IsduViewModel(SendIsdu(parser, READ, 0x01)[0]);
            var request = new IsduViewModel(SendIsdu(parser, WRITE, ReadIndex16Request)[2]);
            var negative = new IsduViewModel(SendIsdu(parser, READ, 0xC4, 0x80, 0x11, 0x55)[3]);

            Assert.Equal("", busy.IService);
            // 0x93 is an 8-bit-index read request, so 0x10 shows as index 16 and the subindex
            // stays empty.
            Assert.Equal("READ_REQUEST_INDEX8", request.IService);
            Assert.Equal("16", request.Index);
            Assert.Equal("", request.Subindex);
            Assert.Equal("93 10 83 ", request.RawData);
            // The two bytes after the 0xC4 negative response header form the error code "80-11". A
            // response has no index to show.
            Assert.Equal("80-11", negative.ErrorCode);
            Assert.Equal("", negative.Index);
        }

        [Fact]
        public void TransferViewModel_ShowsSubindexForSubindexTypes_AndFlagsDirectParameterAndState()
        {
            var settings = new IolinkParserSettings();
            // POWERUP mode is what makes the page frame report IsStartup and not IsOperate.
            settings.Mode = ParserMode.POWERUP;
            var parser = new IolinkParser(settings);

            // The low bits of a page read carry the address, so READ | PAGE | 3 shows subindex 3
            // with the OD byte 0x1B as payload.
            var page = new TransferViewModel(parser.ParseTransferFrame(Type0(parser, READ | PAGE | 3, 0x1B)));
            // The index 16 request reaches ParseTransferIsdu before its response, in the order
            // they would appear in the stream. Its own result is not checked.
            parser.ParseTransferIsdu(SendIsdu(parser, WRITE, ReadIndex16Request)[2]);
            var isdu = new TransferViewModel(parser.ParseTransferIsdu(SendIsdu(parser, READ, ReadResponseAB)[3]));

            Assert.Equal("3", page.Subindex);
            Assert.True(page.IsDirectParameter);
            Assert.True(page.IsStartup);
            Assert.False(page.IsOperate);
            Assert.Equal("1B ", page.Payload);
            Assert.Equal("", isdu.Subindex);
            Assert.False(isdu.IsDirectParameter);
            Assert.Equal("41 42 ", isdu.Payload);
        }

        [Fact]
        public void EventViewModels_ShowEventAndConfirmation()
        {
            var parser = new IolinkParser(new IolinkParserSettings());
            IolinkEvent ev = null;
            // The four event bytes go out as diagnosis-channel reads, and ev keeps the result of
            // the last one. The last two bytes give the code 0x1820. A diagnosis-channel write
            // then shows as a confirmation.
            foreach (byte b in new byte[] { 0x81, 0x94, 0x18, 0x20 })
            {
                ev = parser.ParseEvent(Type0(parser, READ | DIAGNOSIS, b));
            }
            IolinkEvent confirmation = parser.ParseEvent(Type0(parser, WRITE | DIAGNOSIS, 0));

            var row = new EventViewModel(ev);
            Assert.Equal("Event Code: 0x1820, EVENT_DISAPPEARS", row.Payload);
            Assert.True(row.IsEvent);
            Assert.True(row.IsOperate);
            Assert.Equal("EVENT CONFIRM", new EventViewModel(confirmation).Type);

            var listed = new IolinkEventViewModel(ev);
            Assert.Equal("1820", listed.EventCode);
            Assert.Equal("TYPE_2", listed.StatusCodeType);
            Assert.Equal("E0 ", listed.ActivatedEvents);
            Assert.Equal("APPLICATION", listed.Instance);
            // The view model shows booleans as their default text, "False".
            Assert.Equal("False", listed.IsLegacyType);
            var listedConfirmation = new IolinkEventViewModel(confirmation);
            Assert.Equal("CONFIRM", listedConfirmation.StatusCodeType);
            // A confirmation has no event code, so the field is empty.
            Assert.Equal("", listedConfirmation.EventCode);
        }

        [Fact]
        public void IolinkDeviceInfoControlViewModel_ShowsAndNotifiesItemChanges()
        {
            var parser = new IolinkParser(new IolinkParserSettings());
            var info = new IolinkDeviceInfo();
            var vm = new IolinkDeviceInfoControlViewModel(info);
            var changed = new List<string>();
            vm.PdInLength.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Pages 7 and 8 hold the vendor ID 0x002A, which is shown in decimal as "42". Page 5
            // with 0xC3 is shown as a PD In length of 4 bytes. The device ID pages are never sent,
            // so DeviceId stays unset.
            info.ParseFrame(Type0(parser, READ | PAGE | 5, 0xC3));
            info.ParseFrame(Type0(parser, READ | PAGE | 7, 0x00));
            info.ParseFrame(Type0(parser, READ | PAGE | 8, 0x2A));

            Assert.Equal("4 bytes", vm.PdInLength.AsciiString);
            Assert.True(vm.PdInLength.BoolValue);
            // An empty property name in PropertyChanged tells listeners that the whole item
            // changed.
            Assert.Contains("", changed);
            Assert.Equal("42", vm.VendorId.AsciiString);
            Assert.True(vm.VendorId.IsSet);
            Assert.False(vm.DeviceId.IsSet);
        }

        [Fact]
        public void IolinkParseSettingsViewModel_SwitchesModeAndEditsLengths()
        {
            var settings = new IolinkParserSettings();
            var vm = new IolinkParseSettingsViewModel(settings);
            var changed = new List<string>();
            vm.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            Assert.True(vm.IsAutoModeEnabled);
            // Length fields can be edited only in manual mode, so turning auto mode off makes them
            // editable and writes MANUAL into the settings.
            Assert.False(vm.IsTextEnabled);

            vm.IsAutoModeEnabled = false;
            vm.ODLenOperate = "8";
            // Text that is not a number is shown as "0", and PropertyChanged is raised so the view
            // picks up the corrected text.
            vm.PDInLen = "abc";

            Assert.Equal(ParserMode.MANUAL, settings.Mode);
            Assert.True(vm.IsTextEnabled);
            Assert.Equal(8, settings.FrameParserSettings.ODLenOperate);
            Assert.Equal("0", vm.PDInLen);
            Assert.Contains("PDInLen", changed);

            vm.IsAutoModeEnabled = true;
            Assert.Equal(ParserMode.AUTO, settings.Mode);
        }
    }
}
