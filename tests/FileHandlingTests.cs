/*
 * Tests capture files: a round trip through FileManager to a gzipped file, the plain XML layout
 * that CaptureFileXml writes, and loading a file that has no settings. Each test works in its own
 * temporary folder, which Dispose deletes with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Ellenex.Iolink;
using Ellenex.Iolink.AnalyzerProtocol;
using Ellenex.Iolink.FileHandling;
using Xunit;

namespace Ellenex.Tests
{
    public class FileHandlingTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        readonly string _folder = Directory.CreateTempSubdirectory("capture").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Two frames with different timestamps and status bits 0x42 and 0x41, so the tests can
        /// tell them apart after a round trip.
        /// </summary>
        static List<IolinkRawFrame> Frames()
        {
            return new List<IolinkRawFrame>
            {
                new IolinkRawFrame(new IolinkFrameTimestamp(2500000), new byte[] { 0xA3, 0x11, 0x1B, 0x2B }, 0x42),
                new IolinkRawFrame(new IolinkFrameTimestamp(2600000), new byte[] { 0x20, 0x36, 0x9A, 0x2D }, 0x41),
            };
        }

        [Fact]
        public void StoreCaptureFile_ThenLoad_GivesSettingsFramesAndHeaderBack()
        {
            string path = Path.Combine(_folder, "capture.xml.gz");
            var settings = new IolinkParserSettings();
            settings.Mode = ParserMode.MANUAL;
            settings.FrameParserSettings.PDInLenOperate = 4;
            settings.FrameParserSettings.ODLenPreOperate = 8;
            // The header writes the 48-bit serial number as three groups of four hex digits,
            // 0x123456789ABC → "1234-5678-9ABC", and the firmware as "1-2-3".
            var deviceInfo = new DeviceInfo { SerialNumber = 0x123456789ABC, FirmwareMajor = 1, FirmwareMinor = 2, FirmwareBuild = 3 };

            // One manager stores and a separate one loads, so nothing can carry over in memory.
            new FileManager().StoreCaptureFile(path, settings, deviceInfo, "Version 4-5-6", Frames());

            var fileManager = new FileManager();
            fileManager.LoadCaptureFile(path);
            IolinkParserSettings loaded = fileManager.GetSettings();
            Assert.Equal(ParserMode.MANUAL, loaded.Mode);
            Assert.Equal(4, loaded.FrameParserSettings.PDInLenOperate);
            Assert.Equal(8, loaded.FrameParserSettings.ODLenPreOperate);

            List<IolinkRawFrame> frames = fileManager.GetRawFrames();
            Assert.Equal(2, frames.Count);
            Assert.Equal(2600000, frames[1].Timestamp.Stamp);
            Assert.Equal(0x41, frames[1].StatusBits);
            Assert.Equal(new byte[] { 0x20, 0x36, 0x9A, 0x2D }, frames[1].RawData);

            // ReadXml reads the header straight from the zipped file.
            CaptureFileHeaderXml header = CaptureFileXml.ReadXml(path).Header;
            Assert.Equal("1234-5678-9ABC", header.DeviceSerialNumber);
            Assert.Equal("1-2-3", header.FirmwareVersion);
            Assert.Equal("Version 4-5-6", header.SoftwareVersion);
        }

        [Fact]
        public void WriteXml_WritesPlainXml_WithFramesAndEventsOfTheirOwnElements()
        {
            string path = Path.Combine(_folder, "capture.xml");
            var capture = new CaptureFileXml(Frames());
            capture.Items.Add(new EventXml());

            capture.WriteXml(path);

            string text = File.ReadAllText(path);
            Assert.StartsWith("<?xml", text);
            // Frames are written as F elements with the status bits as decimal SF: 0x42 → "66".
            Assert.Contains("<F SF=\"66\">", text);
            Assert.Contains("<E>", text);
            using (var stream = File.OpenRead(path))
            {
                var read = (CaptureFileXml)new XmlSerializer(typeof(CaptureFileXml)).Deserialize(stream);
                // Two frames plus the one added event make 3 items after the XML is read back.
                Assert.Equal(3, read.Items.Count);
            }
        }

        [Fact]
        public void LoadedFileWithoutSettings_GivesDeviceMode()
        {
            string path = Path.Combine(_folder, "nosettings.xml.gz");
            var capture = new CaptureFileXml(Frames());
            // With no settings in the file, the loaded mode falls back to ParserMode.Device while
            // the frames still load.
            capture.ParseSettings = null;
            capture.WriteXmlZipped(path);

            var fileManager = new FileManager();
            fileManager.LoadCaptureFile(path);

            Assert.Equal(ParserMode.Device, fileManager.GetSettings().Mode);
            Assert.Equal(2, fileManager.GetRawFrames().Count);
        }
    }
}
