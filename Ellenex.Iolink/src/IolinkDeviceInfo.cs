/*
 * Builds a picture of one IO-Link device from observed traffic: ParseFrame decodes single-byte
 * PAGE-channel frames into the scalar items, and ParseTransfer decodes successful ISDU reads at
 * indices 16 to 24 into string items. Multi-byte identifiers arrive one byte per frame, so partial
 * values are collected in private fields with per-byte flags, and an item is only set once the
 * bytes it waits for have all been seen. Values read from the device go through SetValueByCom,
 * while values written by the master go through SetValueByMaster and the DeviceIdMaster fields.
 * RestartParsing clears all of this state and also runs from the constructor, which must first
 * create every item it resets.
 */
using System.ComponentModel;
using System;
using System.Runtime.CompilerServices;
using Ellenex.Misc;

namespace Ellenex.Iolink
{
    public class IolinkDeviceInfo : INotifyPropertyChanged
    {
        #region PropertyChanged events definition

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Scalar properties

        public DeviceInfoIntegerItem OperateMSequenceCapabilityCode { get; set; }
        public DeviceInfoIntegerItem PreOperateMSequenceCapabilityCode { get; set; }
        public DeviceInfoCycleTimeItem MasterCycleTime { get; set; }
        public DeviceInfoCycleTimeItem MinCycleTime { get; set; }
        public DeviceInfoIntegerItem RevisionId { get; set; }
        public DeviceInfoPdDescItem PdInDescriptor { get; set; }
        public DeviceInfoPdDescItem PdOutDescriptor { get; set; }
        public DeviceInfoIntegerItem VendorId { get; set; }

        /// <summary>
        /// Collects the vendor ID, bits 15 to 8 from address 7 and bits 7 to 0 from address 8; each
        /// flag records that its byte has arrived since the last RestartParsing.
        /// </summary>
        private int _vendorId;
        private bool _isVendorIdMsbSet = false;
        private bool _isVendorIdLsbSet = false;

        public DeviceInfoIntegerItem DeviceId { get; set; }

        /// <summary>
        /// Collects the device ID as read from the device, bits 23 to 16, 15 to 8 and 7 to 0; flags
        /// 1, 2 and 3 belong to addresses 9, 10 and 11.
        /// </summary>
        private int _deviceId = 0;
        private bool _isDeviceId1Set = false;
        private bool _isDeviceId2Set = false;
        private bool _isDeviceId3Set = false;

        /*
         * Note: Implemented like this to exhibit PropertyChanged event.
         */
        private int deviceIdMaster;

        /// <summary>
        /// Device ID as written by the master, built byte by byte in ParseFrame; the compound
        /// assignments there go through this setter, so each written byte raises PropertyChanged
        /// twice.
        /// </summary>
        public int DeviceIdMaster
        {
            get { return deviceIdMaster; }
            set
            {
                deviceIdMaster = value;
                NotifyPropertyChanged();
            }
        }

        private bool isDeviceIdMaster1Set = false;

        public bool IsDeviceIdMaster1Set
        {
            get { return isDeviceIdMaster1Set; }
            set { isDeviceIdMaster1Set = value; NotifyPropertyChanged(); }
        }

        private bool isDeviceIdMaster2Set = false;

        public bool IsDeviceIdMaster2Set
        {
            get { return isDeviceIdMaster2Set; }
            set { isDeviceIdMaster2Set = value; NotifyPropertyChanged(); }
        }

        private bool isDeviceIdMaster3Set = false;

        public bool IsDeviceIdMaster3Set
        {
            get { return isDeviceIdMaster3Set; }
            set { isDeviceIdMaster3Set = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// True only after all three master bytes have been written since the last reset; computed
        /// on each read, so it raises no notification itself.
        /// </summary>
        public bool IsDeviceIdOverwritten
        {
            get { return IsDeviceIdMaster1Set && IsDeviceIdMaster2Set && IsDeviceIdMaster3Set; }
        }

        /*
         * Note: Implemented like this to exhibit PropertyChanged event.
         */
        private int functionId;

        /// <summary>
        /// Function ID from addresses 12 (bits 15 to 8) and 13 (bits 7 to 0), kept as a plain int
        /// here rather than passed to an item.
        /// </summary>
        public int FunctionId
        {
            get { return functionId; }
            set { functionId = value; NotifyPropertyChanged(); }
        }

        private bool isFunctionId1Set = false;

        public bool IsFunctionId1Set
        {
            get { return isFunctionId1Set; }
            set { isFunctionId1Set = value; NotifyPropertyChanged(); }
        }

        private bool isFunctionId2Set = false;

        public bool IsFunctionId2Set
        {
            get { return isFunctionId2Set; }
            set { isFunctionId2Set = value; NotifyPropertyChanged(); }
        }

        public bool IsFunctionIdSet 
        {
            get { return IsFunctionId1Set && IsFunctionId2Set; }
        }

        #endregion

        #region ISDUs

        public DeviceInfoStringItem VendorName { get; set; }
        public DeviceInfoStringItem VendorText { get; set; }
        public DeviceInfoStringItem ProductName { get; set; }
        public DeviceInfoStringItem ProductId { get; set; }
        public DeviceInfoStringItem ProductText { get; set; }
        public DeviceInfoStringItem SerialNumber { get; set; }
        public DeviceInfoStringItem HardwareRevision { get; set; }
        public DeviceInfoStringItem FirmwareRevision { get; set; }
        public DeviceInfoStringItem ApplicationSpecificTag { get; set; }

        #endregion

        #region C'tors
        public IolinkDeviceInfo()
        {
            OperateMSequenceCapabilityCode = new DeviceInfoIntegerItem();
            PreOperateMSequenceCapabilityCode = new DeviceInfoIntegerItem();

            RevisionId = new DeviceInfoIntegerItem(true);

            PdInDescriptor = new DeviceInfoPdDescItem();
            PdOutDescriptor = new DeviceInfoPdDescItem();

            VendorId = new DeviceInfoIntegerItem();
            DeviceId = new DeviceInfoIntegerItem();

            MinCycleTime = new DeviceInfoCycleTimeItem();
            MasterCycleTime = new DeviceInfoCycleTimeItem();

            VendorName = new DeviceInfoStringItem();
            VendorText = new DeviceInfoStringItem();
            ProductName = new DeviceInfoStringItem();
            ProductId = new DeviceInfoStringItem();
            ProductText = new DeviceInfoStringItem();
            SerialNumber = new DeviceInfoStringItem();
            HardwareRevision = new DeviceInfoStringItem();
            FirmwareRevision = new DeviceInfoStringItem();
            ApplicationSpecificTag = new DeviceInfoStringItem();

            // Must run after every item exists, since RestartParsing calls Reset on each of them
            // and a null item would throw.
            RestartParsing();
        }

        #endregion

        #region Frame parsing

        /// <summary>
        /// Uses only the first byte of OnRequestData as the value. The address picks the field and
        /// the access type says whether the device reported it (read) or the master set it (write);
        /// address and access combinations not listed below change nothing.
        /// </summary>
        public void ParseFrame(Frame frame)
        {
            if (frame.ComChannel != ComChannel.PAGE) return;

            // A write to address 0 ends here; a read to address 0 also matches no branch below, so
            // neither has any effect.
            if (frame.Address == 0 && frame.AccessType == AccessType.ACCESS_WRITE)
            {
                return;
            }

            // MasterCycleTime
            if (frame.Address == 1)
            {
                // The access type is not checked here, so both reads and writes of address 1
                // update MasterCycleTime through SetValueByCom.
                MasterCycleTime.SetValueByCom(new CycleTime(frame.OnRequestData[0]));
            }

            // MinCycleTime read
            else if (frame.Address == 2 && frame.AccessType == AccessType.ACCESS_READ)
            {
                MinCycleTime.SetValueByCom(new CycleTime(frame.OnRequestData[0]));
            }

            // MSequenceCapabilities read
            else if (frame.Address == 3 && frame.AccessType == AccessType.ACCESS_READ)
            {
                // Both codes come from one byte. E.g. 0x2B: 0x2B & 0x30 = 0x20, shifted right 4
                // gives 2 for pre-operate; 0x2B & 0x0E = 0x0A, shifted right 1 gives 5 for
                // operate.
                PreOperateMSequenceCapabilityCode.SetValueByCom((frame.OnRequestData[0] & 0x30) >> 4);
                OperateMSequenceCapabilityCode.SetValueByCom((frame.OnRequestData[0] & 0x0E) >> 1);
            }

            // RevisionId read
            else if (frame.Address == 4 && frame.AccessType == AccessType.ACCESS_READ)
            {
                RevisionId.SetValueByCom(frame.OnRequestData[0]);
            }
            // RevisionId write
            else if (frame.Address == 4 && frame.AccessType == AccessType.ACCESS_WRITE)
            {
                // A master write of the revision is recorded through SetValueByMaster, keeping it
                // apart from the value the device reported at the same address.
                RevisionId.SetValueByMaster(frame.OnRequestData[0]);
            }

            // PdInDescriptor read
            else if (frame.Address == 5 && frame.AccessType == AccessType.ACCESS_READ)
            {
                // The first argument is true for the input descriptor; address 6 passes false for
                // the output one.
                PdDescriptor pdDesc = PdDescriptor.ParseDescriptorByte(true, frame.OnRequestData[0]);
                PdInDescriptor.SetValueByCom(pdDesc);
            }

            // PdOutDescriptor read
            else if (frame.Address == 6 && frame.AccessType == AccessType.ACCESS_READ)
            {
                PdDescriptor pdDesc = PdDescriptor.ParseDescriptorByte(false, frame.OnRequestData[0]);
                PdOutDescriptor.SetValueByCom(pdDesc);
            }

            // VendorId msb read
            else if (frame.Address == 7 && frame.AccessType == AccessType.ACCESS_READ)
            {
                // Clearing the byte before OR-ing lets a repeated read replace it rather than
                // mixing bits with the previous value. E.g. MSB 0x01 then LSB 0x2C gives 0x012C
                // (300).
                _vendorId &= ~0xff00; // Clear
                _vendorId |= frame.OnRequestData[0] << 8;
                _isVendorIdMsbSet = true;
                // VendorId is set by whichever of the two reads arrives second, and again on any
                // later re-read once both flags are true.
                if (_isVendorIdLsbSet && _isVendorIdMsbSet) VendorId.SetValueByCom(_vendorId);
            }
            // VendorId lsb read
            else if (frame.Address == 8 && frame.AccessType == AccessType.ACCESS_READ)
            {
                _vendorId &= ~0x00ff; // Clear
                _vendorId |= frame.OnRequestData[0];
                _isVendorIdLsbSet = true;
                if (_isVendorIdLsbSet && _isVendorIdMsbSet) VendorId.SetValueByCom(_vendorId);
            }

            // DeviceId msb1 read
            else if (frame.Address == 9 && frame.AccessType == AccessType.ACCESS_READ)
            {
                // Only the reads at addresses 10 and 11 test all three flags, so this byte alone
                // never sets DeviceId. E.g. 0x12, 0x34, 0x56 at addresses 9, 10, 11 give 0x123456.
                _deviceId &= ~0xff0000; // Clear
                _deviceId |= frame.OnRequestData[0] << 16;
                _isDeviceId1Set = true;
            }
            // DeviceId msb1 overwrite
            else if (frame.Address == 9 && frame.AccessType == AccessType.ACCESS_WRITE)
            {
                // Master writes go to DeviceIdMaster, not _deviceId, so the ID the device reported
                // and the ID the master wrote are kept apart.
                DeviceIdMaster &= ~0xff0000; // Clear
                DeviceIdMaster |= frame.OnRequestData[0] << 16;
                IsDeviceIdMaster1Set = true;
            }
            // DeviceId msb2 read
            else if (frame.Address == 10 && frame.AccessType == AccessType.ACCESS_READ)
            {
                _deviceId &= ~0x00ff00; // Clear
                _deviceId |= frame.OnRequestData[0] << 8;
                _isDeviceId2Set = true;
                if (_isDeviceId1Set && _isDeviceId2Set && _isDeviceId3Set) DeviceId.SetValueByCom(_deviceId);
            }
            // DeviceId msb2 overwrite
            else if (frame.Address == 10 && frame.AccessType == AccessType.ACCESS_WRITE)
            {
                DeviceIdMaster &= ~0x00ff00; // Clear
                DeviceIdMaster |= frame.OnRequestData[0] << 8;
                IsDeviceIdMaster2Set = true;
            }
            // Device lsb read
            else if (frame.Address == 11 && frame.AccessType == AccessType.ACCESS_READ)
            {
                _deviceId &= ~0x0000ff; // Clear
                _deviceId |= frame.OnRequestData[0];
                _isDeviceId3Set = true;
                if (_isDeviceId1Set && _isDeviceId2Set && _isDeviceId3Set) DeviceId.SetValueByCom(_deviceId);
            }
            // DeviceId lsb overwrite
            else if (frame.Address == 11 && frame.AccessType == AccessType.ACCESS_WRITE)
            {
                DeviceIdMaster &= ~0x0000ff; // Clear
                DeviceIdMaster |= frame.OnRequestData[0];
                IsDeviceIdMaster3Set = true;
                // Only the lsb write passes DeviceIdMaster on to DeviceId as a master value; the
                // writes at addresses 9 and 10 just update DeviceIdMaster and its flags.
                DeviceId.SetValueByMaster(DeviceIdMaster);
            }

            // FunctionId msb read
            else if (frame.Address == 12 && frame.AccessType == AccessType.ACCESS_READ)
            {
                // Only reads are handled for addresses 12 and 13; each step goes through the
                // FunctionId setter and raises PropertyChanged.
                FunctionId &= ~0xff00; // Clear
                FunctionId |= frame.OnRequestData[0] << 8;
                IsFunctionId1Set = true;
            }
            // FunctionId lsb read
            else if (frame.Address == 13 && frame.AccessType == AccessType.ACCESS_READ)
            {
                FunctionId &= ~0x00ff; // Clear
                FunctionId |= frame.OnRequestData[0];
                IsFunctionId2Set = true;
            }
        }

        #endregion

        #region Transfers parsing

        /// <summary>
        /// Each index is tested on its own and only successful reads are used. Every string is
        /// taken from offset 0 of Payload with its length capped per field: 64 bytes for most, 16
        /// for the serial number and 32 for the application-specific tag.
        /// </summary>
        public void ParseTransfer(IolinkTransfer transfer)
        {
            // ISDUs
            if (transfer.Index == 16 &&
                transfer.IsRead && transfer.Success)
            {
                // E.g. an 80-byte payload at index 16 yields a vendor name from its first 64
                // bytes; a 10-byte payload uses all 10.
                VendorName.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 64)));
            }

            if (transfer.Index == 17 &&
                transfer.IsRead && transfer.Success)
            {
                VendorText.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 64)));
            }

            if (transfer.Index == 18 &&
                transfer.IsRead && transfer.Success)
            {
                ProductName.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 64)));
            }

            if (transfer.Index == 19 &&
                transfer.IsRead && transfer.Success)
            {
                ProductId.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 64)));
            }

            if (transfer.Index == 20 &&
                transfer.IsRead && transfer.Success)
            {
                ProductText.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 64)));
            }

            if (transfer.Index == 21 &&
                transfer.IsRead && transfer.Success)
            {
                // The serial number has the smallest cap, so a payload over 16 bytes is cut to its
                // first 16.
                SerialNumber.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 16)));
            }

            if (transfer.Index == 22 &&
                transfer.IsRead && transfer.Success)
            {
                HardwareRevision.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 64)));
            }

            if (transfer.Index == 23 &&
                transfer.IsRead && transfer.Success)
            {
                FirmwareRevision.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 64)));
            }

            if (transfer.Index == 24 &&
                transfer.IsRead && transfer.Success)
            {
                // The application-specific tag is capped at 32 bytes rather than 64.
                ApplicationSpecificTag.SetValueByCom(ByteArrayConverter.ByteArrayToString(transfer.Payload, 0,
                    Math.Min(transfer.PayloadLength, 32)));
            }

        }
        #endregion

        #region Data clearing
        /// <summary>
        /// Returns the parser to its start state so a new session begins without leftover partial
        /// bytes. Resetting only the items would leave the byte flags true, and a single new byte
        /// would then publish an ID that mixes old and new bytes.
        /// </summary>
        public void RestartParsing()
        {
            OperateMSequenceCapabilityCode.Reset();
            PreOperateMSequenceCapabilityCode.Reset();
            MasterCycleTime.Reset();
            MinCycleTime.Reset();
            RevisionId.Reset();
            PdInDescriptor.Reset();
            PdOutDescriptor.Reset();

            _vendorId = 0;
            _isVendorIdLsbSet = false;
            _isVendorIdMsbSet = false;
            VendorId.Reset();

            _deviceId = 0;
            _isDeviceId1Set = false;
            _isDeviceId2Set = false;
            _isDeviceId3Set = false;
            DeviceId.Reset();
            // These go through their setters, so clearing them raises PropertyChanged for
            // DeviceIdMaster and each flag property.
            DeviceIdMaster = 0;
            IsDeviceIdMaster1Set = false;
            IsDeviceIdMaster2Set = false;
            IsDeviceIdMaster3Set = false;

            // The function ID fields are cleared through their properties as well, raising
            // PropertyChanged for each.
            FunctionId = 0;
            IsFunctionId1Set = false;
            IsFunctionId2Set = false;

            VendorName.Reset();
            VendorText.Reset();
            ProductName.Reset();
            ProductId.Reset();
            ProductText.Reset();
            SerialNumber.Reset();
            HardwareRevision.Reset();
            FirmwareRevision.Reset();
            ApplicationSpecificTag.Reset();
        }
        #endregion

        #region Private notification pattern

        /// <summary>
        /// The property name comes from the calling member through CallerMemberName, e.g.
        /// FunctionId when called from that setter; nothing is raised while no handler is attached.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
