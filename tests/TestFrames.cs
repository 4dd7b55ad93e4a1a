using System.Collections.Generic;
using Ellenex.Iolink;

namespace Ellenex.Tests
{
    /// <summary>
    /// Builds raw IO-Link frames as the analyzer reports them and feeds them through the parser.
    /// </summary>
    static class TestFrames
    {
        public const byte READ = 0x80;
        public const byte WRITE = 0x00;
        public const byte PAGE = 0x20;
        public const byte DIAGNOSIS = 0x40;
        public const byte ISDU = 0x60;

        /// <summary>A COM1 frame at time 0.</summary>
        public static IolinkRawFrame Raw(params byte[] data)
        {
            return new IolinkRawFrame(new IolinkFrameTimestamp(0), data, 0x01);
        }

        /// <summary>
        /// A TYPE_0 frame with one OD byte; its checksums are left 0, as only the frame's fields
        /// matter here.
        /// </summary>
        public static Frame Type0(IolinkParser parser, int fc, byte od)
        {
            return parser.ParseRawFrame(Raw((byte)fc, 0x00, od, 0x00));
        }

        /// <summary>
        /// Sends each ISDU byte in its own ISDU-channel frame (flow control 0x10, then 1, 2, ...)
        /// and returns what ParseIsdu gave for each frame.
        /// </summary>
        public static List<Isdu> SendIsdu(IolinkParser parser, byte access, params byte[] isdu)
        {
            var results = new List<Isdu>();
            for (int i = 0; i < isdu.Length; i++)
            {
                int flowControl = (i == 0) ? 0x10 : i;
                results.Add(parser.ParseIsdu(Type0(parser, access | ISDU | flowControl, isdu[i])));
            }
            return results;
        }

        /// <summary>Read request for index 16, answered by "AB".</summary>
        public static readonly byte[] ReadIndex16Request = { 0x93, 0x10, 0x83 };
        public static readonly byte[] ReadResponseAB = { 0xD4, 0x41, 0x42, 0xD7 };
    }
}
