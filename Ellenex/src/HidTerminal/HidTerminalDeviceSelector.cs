/*
 * Describes which HID device Open should pick: a vendor and product ID, plus optionally a serial
 * number that must match byte for byte.
 */
using Ellenex.Misc;

namespace Ellenex.HidTerminal
{
    public class HidTerminalDeviceSelector
    {
        public int VendorId { get; private set; }
        public int DeviceId { get; private set; }
        public string SerialNumber { get; private set; }
        public byte[] SerialNumberBytes { get; private set; }
        public bool MatchSerialNumber { get; private set; }

        /// <summary>
        /// Matches any device with these IDs; Open takes the first one.
        /// </summary>
        public HidTerminalDeviceSelector(int vendorId, int deviceId)
        {
            VendorId = vendorId;
            DeviceId = deviceId;
            MatchSerialNumber = false;
            SerialNumberBytes = new byte[]{};
            SerialNumber = "";
        }

        /// <summary>
        /// SerialNumber is the string form, decoded from the bytes, while Open compares
        /// SerialNumberBytes.
        /// </summary>
        public HidTerminalDeviceSelector(int vendorId, int deviceId, byte[] serialNumberBytes)
        {
            VendorId = vendorId;
            DeviceId = deviceId;
            MatchSerialNumber = true;
            SerialNumberBytes = serialNumberBytes;
            SerialNumber = ByteArrayConverter.UnicodeByteArrayToString(serialNumberBytes);
        }
    }
}
