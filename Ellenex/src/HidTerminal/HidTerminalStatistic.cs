namespace Ellenex.HidTerminal
{
    /// <summary>
    /// Byte counts of a HidTerminalCore since it was last opened: read by the caller, sent to the
    /// device and waiting in the receive queue.
    /// </summary>
    public class HidTerminalStatistic
    {
        public long BytesRead { get; private set; }
        public long BytesSent { get; private set; }
        public long BytesRxBuffer { get; private set; }

        public void Reset()
        {
            BytesRead = 0;
            BytesSent = 0;
            BytesRxBuffer = 0;
        }

        public void AddRead(int count)
        {
            BytesRead += count;
        }

        public void AddSent(int count)
        {
            BytesSent += count;
        }

        public void AddBytesRxBuffer(int count)
        {
            BytesRxBuffer += count;
        }

        public void RemoveBytesRxBuffer(int count)
        {
            BytesRxBuffer -= count;
        }
    }
}
