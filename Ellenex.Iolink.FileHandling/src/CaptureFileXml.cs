/*
 * Defines the serializable shape of a capture file and writes and reads it with XmlSerializer. The
 * file holds a header with the creation date, format version and software, firmware and device
 * identifiers, then the parser settings, then one list of recorded items. Frames and events share
 * the ItemXml base, so a single list keeps them in recording order. WriteXmlZipped and ReadXml
 * form a matched pair over gzip, while WriteXml emits the same XML uncompressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using System.Xml.Serialization;

namespace Ellenex.Iolink.FileHandling
{
    public class CaptureFileHeaderXml
    {
        public DateTime DateOfCreation = new DateTime();
        /// <summary>
        /// Stays 1 unless a loaded file supplies another value.
        /// </summary>
        public int FileFormatVersion = 1;
        public string Comments = "";
        public string SoftwareVersion = "";
        public string FirmwareVersion = "";
        public string FirmwareBuildNr = "";
        public string DeviceSerialNumber = "";

       
    }

    public class CaptureFileXml
    {
        public CaptureFileHeaderXml Header = new CaptureFileHeaderXml();
        public ParseSettingsXml ParseSettings = new ParseSettingsXml();

        /// <summary>
        /// The element name picks the type on reading: "F" rebuilds a FrameXml, "E" rebuilds an
        /// EventXml, and a plain ItemXml uses the serializer's default name.
        /// </summary>
        [XmlArrayItem(typeof(FrameXml), ElementName = "F")]
        [XmlArrayItem(typeof(EventXml), ElementName = "E")]
        [XmlArrayItem(typeof(ItemXml))]
        public List<ItemXml> Items = new List<ItemXml>();

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it fills
        /// the fields from XML.
        /// </summary>
        public CaptureFileXml()
        {

        }

        /// <summary>
        /// Wraps each frame in list order; the header and parse settings keep their defaults.
        /// </summary>
        public CaptureFileXml( List<IolinkRawFrame> frames )
        {
            foreach (IolinkRawFrame f in frames)
            {
                Items.Add( new FrameXml(f) );
            }
        }

        public void WriteXml(string filename)
        {
            FileStream stream = new FileStream(filename, FileMode.Create);
            XmlSerializer xSer = new XmlSerializer(typeof(CaptureFileXml));
            xSer.Serialize(stream, this);
            stream.Close();
        }

        public void WriteXmlZipped(string filename)
        {
            FileStream stream = new FileStream(filename, FileMode.Create);
            GZipStream gzStream = new GZipStream(stream, CompressionLevel.Optimal);
            XmlSerializer xSer = new XmlSerializer(typeof( CaptureFileXml));
            xSer.Serialize(gzStream, this);
            // Closing the gzip stream flushes the compressed trailer and also closes the file
            // stream beneath it, so the file is complete only after this call.
            gzStream.Close();
        }

        /// <summary>
        /// Expects gzip-compressed XML as produced by WriteXmlZipped. The file is closed even if
        /// deserialization throws.
        /// </summary>
        public static CaptureFileXml ReadXml(string filename)
        {
            CaptureFileXml cap = null;
            XmlSerializer xSer = new XmlSerializer(typeof(CaptureFileXml));
            using FileStream stream = new FileStream(filename, FileMode.Open, System.IO.FileAccess.Read);
            GZipStream gzStream = new GZipStream(stream, CompressionMode.Decompress);
            StreamReader reader = new StreamReader(gzStream);
            cap = (CaptureFileXml)xSer.Deserialize(reader);
            reader.Close();
            return cap;
        }

    }

    public class ItemXml
    {
        public ItemXml()
        {
        }
    }

    public class EventXml : ItemXml
    {
        public string Name = "Event";

        public EventXml() { }
    }


}
