/*
 * Tests HidTerminalCore against the HidLibrary device, which returns each written report, and also
 * tests the logger console, the byte and string conversions and the folder flush. The terminal
 * tests check the payloads that come back, the byte statistics, opening by ids or by serial
 * number, and Flush.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ellenex.HidTerminal;
using Ellenex.Logging;
using Ellenex.Misc;
using Xunit;

namespace Ellenex.Tests
{
    public class DeviceAndHelperTests
    {
        /// <summary>
        /// Polls until enough bytes have arrived or ten seconds pass, then returns what it has.
        /// This may be fewer bytes, so a failure shows up as a mismatch instead of a hang.
        /// </summary>
        static List<byte> ReadAtLeast(HidTerminalCore terminal, int count)
        {
            var received = new List<byte>();
            var buffer = new byte[256];
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (received.Count < count && DateTime.Now < deadline)
            {
                int n = terminal.Read(buffer, 0, buffer.Length);
                received.AddRange(buffer.Take(n));
                Thread.Sleep(1);
            }
            return received;
        }

        [Fact]
        public void HidTerminal_WritesReportsAndReadsTheirPayloadsBack()
        {
            var terminal = new HidTerminalCore();
            // Exactly one device must match the default ids, and its serial number must come back
            // decoded.
            HidTerminalDeviceSelector selector = Assert.Single(terminal.Enumerate());
            Assert.Equal(HidLibrary.HidDevice.SERIAL_NUMBER, selector.SerialNumber);
            Assert.True(terminal.Open(selector));
            // 130 bytes do not fit in one 64-byte report, so the write spans several reports and
            // the read must join their payloads.
            byte[] data = Enumerable.Range(0, 130).Select(i => (byte)i).ToArray();

            terminal.Write(data);

            Assert.Equal(data, ReadAtLeast(terminal, 130));
            // The counts are payload bytes, 130, not whole reports; the receive queue count falls
            // back to 0 once everything has been read.
            Assert.Equal(130, terminal.Statistics.BytesSent);
            Assert.Equal(130, terminal.Statistics.BytesRead);
            Assert.Equal(0, terminal.Statistics.BytesRxBuffer);
            // Read does not block: with nothing waiting it returns 0.
            Assert.Equal(0, terminal.Read(new byte[8], 0, 8));
            terminal.Close();
        }

        [Fact]
        public void HidTerminal_OpensByIdsOrSerialNumber_AndFlushDropsWhatWasReceived()
        {
            var terminal = new HidTerminalCore();
            // The ids match but the serial number does not, so the open fails and VendorId stays
            // 0.
            var unknown = new HidTerminalDeviceSelector(0x483, 0x1803, Encoding.Unicode.GetBytes("NO SUCH DEVICE"));
            Assert.False(terminal.Open(unknown));
            Assert.Equal(0, terminal.VendorId);
            // A different vendor id enumerates nothing.
            Assert.Empty(new HidTerminalCore(0x1234, 0x1803).Enumerate());

            // Called with no selector, Open uses the default ids, which the next line confirms.
            terminal.Open();
            Assert.Equal(0x483, terminal.VendorId);
            terminal.Write(new byte[] { 1, 2, 3 });
            // Waits until the three echoed bytes are queued; otherwise Flush could run before they
            // arrive and the test would pass without testing anything.
            SpinWait.SpinUntil(() => terminal.Statistics.BytesRxBuffer == 3, 10000);
            terminal.Flush();
            Assert.Equal(0, terminal.Read(new byte[8], 0, 8));
            terminal.Close();
        }

        /// <summary>
        /// Checks that each AddItem keeps the item, appends a UTC-stamped line to TextLog and
        /// raises one change notice.
        /// </summary>
        [Fact]
        public void LoggerConsole_AddItem_KeepsItemAppendsLineAndNotifies()
        {
            // A zone off GMT, so that local time shown as GMT stands out.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // .NET reads TZ for the local zone on Unix; ClearCachedData makes the change take
            // effect, and the finally block restores it.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var console = new LoggerConsole();
                var changed = new List<string>();
                console.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                var item = new LoggerConsoleItem(1, "connected");

                console.AddItem(item);
                console.AddItem(new LoggerConsoleItem(2, "started"));

                Assert.Same(item, console.Items[0]);
                // A log line is the timestamp in UTC as RFC 1123 ("R"), a tab, the message and a
                // newline.
                Assert.StartsWith(item.Timestamp.ToUniversalTime().ToString("R") + "\tconnected" + Environment.NewLine, console.TextLog);
                Assert.EndsWith("\tstarted" + Environment.NewLine, console.TextLog);
                // Each AddItem raises PropertyChanged once, and only for TextLog.
                Assert.Equal(new[] { "TextLog", "TextLog" }, changed);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void ByteArrayConverter_ConvertsBytesAndStrings()
        {
            byte[] bytes = { 0x0A, 0xFF, 0x41 };
            // Each byte is followed by a space; an optional count, or an offset and a count, picks
            // a part, and a count of 0 gives "".
            Assert.Equal("0A FF 41 ", ByteArrayConverter.ByteArrayToHexString(bytes));
            Assert.Equal("0A FF ", bytes.ByteArrayToHexString(2));
            Assert.Equal("FF 41 ", ByteArrayConverter.ByteArrayToHexString(bytes, 1, 2));
            Assert.Equal("", ByteArrayConverter.ByteArrayToHexString(bytes, 0));
            Assert.Equal("BC", ByteArrayConverter.ByteArrayToString(Encoding.ASCII.GetBytes("ABCD"), 1, 2));
            // A null array gives an empty string rather than an exception.
            Assert.Equal("", ByteArrayConverter.ByteArrayToString(null));
            Assert.Equal("SN1", ByteArrayConverter.UnicodeByteArrayToString(Encoding.Unicode.GetBytes("SN1")));
            // The string is encoded as UTF-8: "ä" becomes the two bytes C3 A4.
            Assert.Equal(new byte[] { 0x41, 0xC3, 0xA4 }, ByteArrayConverter.StringToByteArray("A\u00e4"));
        }

        [Fact]
        public void FlushFolder_EmptiesTheFolderButKeepsIt()
        {
            string folder = Directory.CreateTempSubdirectory("flush").FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(folder, "sub", "deeper"));

            // Both the file and the nested folders must go, while the folder itself stays.
            FileUtilities.FlushFolder(folder);

            Assert.True(Directory.Exists(folder));
            Assert.Empty(Directory.EnumerateFileSystemEntries(folder));
            // A non-recursive delete works only because the flush left the folder empty.
            Directory.Delete(folder);
        }
    }
}
