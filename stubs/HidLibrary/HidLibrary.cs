/*
 * Stand-in for the HidLibrary package and the analyzer device, which are not available here.
 * It holds only the members HidTerminalCore calls. There is one device, with the ids that
 * HidTerminalCore opens by default and a fixed serial number; each report written to the open
 * device comes back unchanged from ReadRawData, so the analyzer's commands return to the program.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace HidLibrary
{
    public delegate void RemovedEventHandler();

    public class HidDeviceAttributes
    {
        public int VendorId { get; private set; }
        public int ProductId { get; private set; }

        public HidDeviceAttributes(int vendorId, int productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }
    }

    public static class HidDevices
    {
        /// <summary>
        /// Yields the one stand-in device when the ids are its own, else nothing.
        /// </summary>
        public static IEnumerable<HidDevice> Enumerate(int vendorId, int productId)
        {
            if (vendorId == HidDevice.VENDOR_ID && productId == HidDevice.PRODUCT_ID)
            {
                yield return new HidDevice();
            }
        }
    }

    public class HidDevice
    {
        public const int VENDOR_ID = 0x483;
        public const int PRODUCT_ID = 0x1803;
        public const string SERIAL_NUMBER = "STANDIN0001";

        private const int REPORT_LENGTH = 64;

        private readonly Queue<byte[]> _reports = new Queue<byte[]>();

        public event RemovedEventHandler Removed;

        public HidDeviceAttributes Attributes { get; private set; }
        public bool IsOpen { get; private set; }
        public bool MonitorDeviceEvents { get; set; }

        public HidDevice()
        {
            Attributes = new HidDeviceAttributes(VENDOR_ID, PRODUCT_ID);
        }

        /// <summary>
        /// The serial number comes as UTF-16 bytes, as a USB string descriptor carries it.
        /// </summary>
        public bool ReadSerialNumber(out byte[] data)
        {
            data = Encoding.Unicode.GetBytes(SERIAL_NUMBER);
            return true;
        }

        public void OpenDevice()
        {
            lock (_reports)
            {
                IsOpen = true;
            }
        }

        /// <summary>
        /// Drops what is queued and wakes a waiting ReadRawData, which then returns 0.
        /// </summary>
        public void CloseDevice()
        {
            lock (_reports)
            {
                IsOpen = false;
                _reports.Clear();
                Monitor.PulseAll(_reports);
            }
        }

        /// <summary>
        /// Queues a copy of the report to be read back; false when the device is closed.
        /// </summary>
        public bool Write(byte[] report)
        {
            lock (_reports)
            {
                if (!IsOpen)
                {
                    return false;
                }
                _reports.Enqueue((byte[])report.Clone());
                Monitor.PulseAll(_reports);
                return true;
            }
        }

        /// <summary>
        /// Waits while nothing is queued, then copies as many whole reports as the buffer holds and
        /// returns their byte count; returns 0 once the device is closed.
        /// </summary>
        public int ReadRawData(byte[] buffer)
        {
            lock (_reports)
            {
                while (IsOpen && _reports.Count == 0)
                {
                    Monitor.Wait(_reports);
                }

                int count = 0;
                while (_reports.Count > 0 && count + REPORT_LENGTH <= buffer.Length)
                {
                    byte[] report = _reports.Dequeue();
                    System.Array.Copy(report, 0, buffer, count, REPORT_LENGTH);
                    count += REPORT_LENGTH;
                }
                return count;
            }
        }
    }
}
