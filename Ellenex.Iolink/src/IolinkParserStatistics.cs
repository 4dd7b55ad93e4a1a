namespace Ellenex.Iolink
{
    /// <summary>
    /// Counts of frames, ISDUs and events the parser has seen since its last RestartParsing.
    /// </summary>
    public class IolinkParserStatistics
    {
        public int Frames { get; private set; }
        public int Isdus { get; private set; }
        public int Events { get; private set; }

        public IolinkParserStatistics()
        {
        }

        public IolinkParserStatistics(int frames, int isdus, int events)
        {
            Frames = frames;
            Isdus = isdus;
            Events = events;
        }

        public override string ToString()
        {
            return string.Format("Frames: {0}  ISDUs: {1}  Events: {2}", Frames, Isdus, Events);
        }
    }
}
