using System.Xml.Serialization;

namespace Ellenex.Iolink
{
    /// <summary>
    /// Represents an IO-Link frame time stamp
    /// </summary>
    public class IolinkFrameTimestamp
    {
        /// <summary>
        /// Combined format of Seconds+ microseconds
        /// </summary>
        [XmlAttribute(AttributeName = "S")]
        public long Stamp { get; set; }

        /// <summary>
        /// Basic Constructor
        /// </summary>
        public IolinkFrameTimestamp()
        {
            // Zero is the value a frame gets when no timestamp was decoded, and it is what XML
            // deserialization starts from before reading attribute "S".
            Stamp = 0;
        }

        /// <summary>
        /// Constructor. Sets the values to the inputs
        /// </summary>
        /// <param name="timestampUs">Timestamp in Microseconds</param>
        public IolinkFrameTimestamp( long timestampUs )
        {
            // Stored unchanged, so callers pass microseconds; no seconds part is split out.
            Stamp = timestampUs;
        }
    }
}
