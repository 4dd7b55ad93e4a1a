/*
 * Decodes a device info payload into a DeviceInfo record and formats parts of it as display
 * strings. The byte[] constructor walks the payload with one position counter, reading
 * little-endian fields through the base class parsers in a fixed order, where the label, serial
 * number and product code each follow a length byte. The other constructors wrap a given record or
 * create a default one whose strings read "unknown".
 */
using System;
using Ellenex.Misc;

/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to display the information of the detector
 */
namespace Ellenex.Iolink.AnalyzerProtocol
{
	public class DeviceInfo
	{
		public int DeviceInfoVersion { get; set; }
		public Int64 Features { get; set; }
		public int ProtocolVersion { get; set; }
		public int FirmwareMajor { get; set; }
		public int FirmwareMinor { get; set; }
		public int FirmwareBuild { get; set; }
		public Int64 UniqueBuildNr { get; set; }
		public string FirmwareLabel { get; set; }
		public int HardwareVersion { get; set; }
		public int ProductionSite { get; set; }
		public Int64 PostResult { get; set; }
		public UInt64 SerialNumber { get; set; }
		public string SummaryString
		{
			get
			{
				return FirmwareLabel
					+ " " + FirmwareMajor
					+ "-" + FirmwareMinor
					+ "-" + FirmwareBuild
					+ ":" + String.Format("{0:X}", UniqueBuildNr)
					+ " " + SerialNumberString;
			}
		}

		public string SerialNumberString
		{
			get
			{
				// Only the low 48 bits are shown, as three 4-digit hex groups with the highest
				// first; e.g. 0x000100020003 gives "0001-0002-0003".
				string sn = String.Format("{0:X04}-{1:X04}-{2:X04}", 
								(SerialNumber & 0xFFFF00000000) >> 32,
								(SerialNumber & 0xFFFF0000) >> 16,
								SerialNumber & 0xFFFF);
				return sn;
			}
			// The setter discards its value, so the "unknown" assigned in the constructor has no
			// effect and the getter always derives the text from SerialNumber.
			private set
			{ }
		}

		public string PCode { get; set; }

		public string FirmwareVersionString
		{
			get
			{
				string firmwareVersion = String.Format("{0}-{1}-{2}",
							FirmwareMajor,
							FirmwareMinor,
							FirmwareBuild);
				return firmwareVersion;
			}
		}

		public bool CanDownloadFirmware
		{
			// Bit 0 of Features decides this, so Features = 0x3 gives true and 0x2 gives false.
			get { return (Features & 0x0001) != 0;}
		}
		
		public DeviceInfo()
		{
			DeviceInfoVersion = 0;
			ProtocolVersion = 0;
			FirmwareMajor = 0;
			FirmwareMinor = 0;
			FirmwareBuild = 0;
			UniqueBuildNr = 0;
			FirmwareLabel = "unknown";
			HardwareVersion = 0;
			ProductionSite = 0;
			PostResult = 0;
			SerialNumber = 0;
			SerialNumberString = "unknown";
			PCode = "unknown";
		}

	
	}

	/// <summary>
	/// Device info message that contains all fields reported by the device
	/// </summary>
	public class DeviceInfoMessage : AnalyzerProtocolMessage
	{
		public DeviceInfo DeviceInfo;


		public DeviceInfoMessage(DeviceInfo info)
		{
			DeviceInfo = info;
		}
	
		/// <summary>
		/// Generate the object for reception
		/// </summary>
		public DeviceInfoMessage()
		{
			DeviceInfo = new DeviceInfo();
		}

		public DeviceInfoMessage(byte[] payload)
		{
			int pos = 0;

			DeviceInfo = new DeviceInfo();
			MsgId = MsgId.DEVICE_INFO;

			/* MsgId Type */
			pos++;
			// Byte 0 holds the message id and is skipped, so the version sits at index 1 and
			// Features at indices 2 to 5.
			DeviceInfo.DeviceInfoVersion = ParseUint8(payload, pos++);
			
			DeviceInfo.Features = ParseUint32(payload, pos);
			pos += 4;
			DeviceInfo.ProtocolVersion = ParseUint8(payload, pos++);
			DeviceInfo.FirmwareMajor = ParseUint8(payload, pos++);
			DeviceInfo.FirmwareMinor = ParseUint8(payload, pos++);
			DeviceInfo.FirmwareBuild = ParseUint8(payload, pos++);
			DeviceInfo.UniqueBuildNr = ParseUint32(payload, pos);
			pos += 4;

			int labelLength = ParseUint8(payload, pos++);
			if (labelLength > 0)
			{
				// labelLength - 1 is passed as the count while pos advances by the full
				// labelLength; a zero length keeps the default "unknown".
				DeviceInfo.FirmwareLabel = 
					ByteArrayConverter.ByteArrayToString(payload, pos, labelLength - 1);
			}
			pos += labelLength;

			DeviceInfo.HardwareVersion = ParseUint8(payload, pos++);
			DeviceInfo.ProductionSite = ParseUint8(payload, pos++);
			DeviceInfo.PostResult = ParseUint32(payload, pos);
			pos += 4;

			int snLength = ParseUint8(payload, pos++);
			// Eight bytes are always read from pos, whatever value snLength holds.
			DeviceInfo.SerialNumber = ParseUint64(payload, pos);
			// The position moves past the serial number by its length byte.
			pos += snLength;

			int pCodeLength = ParseUint8(payload, pos++);
			// This is read even when pCodeLength is 0; the final pos is not used afterwards.
			DeviceInfo.PCode = ByteArrayConverter.ByteArrayToString(payload, pos, pCodeLength);
			pos += pCodeLength;

		}
	}
}
