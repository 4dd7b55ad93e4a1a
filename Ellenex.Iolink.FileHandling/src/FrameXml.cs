/*
 * Serializable form of one recorded frame: its timestamp, raw bytes and status bits. Short XML
 * names keep large captures compact: elements T and D and the attribute SF. The frame constructor
 * copies a frame in for saving, and GetRawFrame builds one back after loading.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Ellenex.Iolink.FileHandling
{
    public class FrameXml : ItemXml
    {
        private IolinkFrameTimestamp timestamp  ;
        private byte[] rawData;
        private int statusBits;

        [XmlElement(ElementName = "T")]
        public IolinkFrameTimestamp Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
            }
        }

        /// <summary>
        /// XmlSerializer writes a byte array as base64 text.
        /// </summary>
        [XmlElement(ElementName = "D")]
        public byte[] RawData
        {
            get
            {
                return rawData;
            }
            set
            {
                rawData = value;
            }
        }

        [XmlAttribute(AttributeName = "SF")]
        public int StatusBits
        {
            get
            {
                return statusBits;
            }
            set
            {
                statusBits = value;
            }
        }

        /// <summary>
        /// XmlSerializer creates frames through this constructor before filling them. A frame with
        /// no D element keeps this single zero byte, and a frame with no SF attribute keeps status
        /// 0.
        /// </summary>
        public FrameXml()
        {
            this.Timestamp = new IolinkFrameTimestamp();

            byte[] b = new byte[1];
            this.RawData = b;
            this.StatusBits = 0;
        }


        public FrameXml( IolinkRawFrame frame)
        {
            Timestamp = frame.Timestamp;
            RawData = frame.RawData;
            this.StatusBits = frame.StatusBits;
        }

        public IolinkRawFrame GetRawFrame()
        {
            return new IolinkRawFrame(this.Timestamp, this.RawData, this.StatusBits);
        }

    }
}
