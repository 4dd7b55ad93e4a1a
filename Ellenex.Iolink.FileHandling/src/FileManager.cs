/*
 * Converts between the application's capture state and the stored capture file. Saving copies the
 * parser settings and device identity into a new header and stamps the creation time. It then
 * wraps every raw frame and writes gzip-compressed XML. Loading keeps the parsed file in a private
 * field. GetSettings and GetRawFrames later rebuild parser settings and raw frames from that
 * field, so LoadCaptureFile must run before either getter.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.IO.Compression;
using Ellenex.Iolink.AnalyzerProtocol;
using Ellenex.Iolink.Protocol;

namespace Ellenex.Iolink.FileHandling
{
    public class FileManager
    {
        /// <summary>
        /// Stays null until LoadCaptureFile succeeds, and both getters dereference it, so calling
        /// them earlier throws NullReferenceException.
        /// </summary>
        private CaptureFileXml inCapFile = null;

        public FileManager()
        {
           
        }

        public void StoreCaptureFile( string filename, IolinkParserSettings settings, DeviceInfo deviceInfo, string softwareVersionString, List<IolinkRawFrame> rawFrames )
        {
            // fill up file header
            CaptureFileXml captureFile = new CaptureFileXml();
           
            captureFile.ParseSettings = new ParseSettingsXml(settings);

            captureFile.Header.DeviceSerialNumber = deviceInfo.SerialNumberString;
            captureFile.Header.FirmwareVersion = deviceInfo.FirmwareVersionString;
            captureFile.Header.FirmwareBuildNr = deviceInfo.UniqueBuildNr.ToString();
            captureFile.Header.SoftwareVersion = softwareVersionString;
            captureFile.Header.Comments = "";
            // DateTime.Now gives local time, so the stored value follows the saving machine's
            // clock and time zone.
            captureFile.Header.DateOfCreation = DateTime.Now;

            // add frames
            foreach (IolinkRawFrame f in rawFrames)
            {
                captureFile.Items.Add(new FrameXml(f));
            }

            // store xml file
            captureFile.WriteXmlZipped(filename);

            

           
        }

        public void LoadCaptureFile( string filename )
        {
            inCapFile = CaptureFileXml.ReadXml(filename);
        }

        public IolinkParserSettings GetSettings()
        {
            IolinkParserSettings settings = new IolinkParserSettings();

            settings.Mode = this.inCapFile.ParseSettings.Mode;
            settings.FrameParserSettings = inCapFile.ParseSettings.FrameParserSettings;

            return settings;
        }

        public List<IolinkRawFrame> GetRawFrames()
        {
            List<IolinkRawFrame> frames = new List<IolinkRawFrame>();

            foreach ( ItemXml xml in this.inCapFile.Items )
            {
                // The exact type comparison keeps only FrameXml items and skips EventXml and plain
                // ItemXml entries. A file of 3 frames and 2 events therefore yields 3 frames in
                // their stored order.
                if ( xml.GetType() == typeof(FrameXml))
                {
                    FrameXml frame = (FrameXml)xml;

                    IolinkRawFrame newFrame = new IolinkRawFrame(frame.Timestamp, frame.RawData, frame.StatusBits);
                    frames.Add(newFrame);
                }
            }

            return frames;
        }
    }

    public class ParseSettingsXml
    {
        public ParserMode Mode { get; set; }
        public IolinkFrameParserSettings FrameParserSettings { get; set; }

        /// <summary>
        /// Used by XmlSerializer when reading. Values that are missing from the XML keep these
        /// defaults.
        /// </summary>
        public ParseSettingsXml()
        {
            Mode = ParserMode.Device;
            FrameParserSettings = new IolinkFrameParserSettings();
        }

        public ParseSettingsXml( IolinkParserSettings settings )
        {
            Mode = settings.Mode;
            FrameParserSettings = settings.FrameParserSettings;
        }
    }
}
