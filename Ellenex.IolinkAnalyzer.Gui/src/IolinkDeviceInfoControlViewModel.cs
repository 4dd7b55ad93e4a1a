/*
 * Wraps an IolinkDeviceInfo for the device info panel by giving each of its sixteen items its own
 * IolinkDeviceInfoItemViewModel. The item view models are created once in the constructor and
 * returned by getter-only properties, so the instances never change; what they display refreshes
 * through each item's own change events. The wrapper also listens to the device info object and
 * re-raises any change as a notification with an empty name, which WPF treats as a change of every
 * property, so bindings re-read all item properties.
 */
using Ellenex.Iolink;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public class IolinkDeviceInfoControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Read only during construction, where its items are wrapped and its change event is
        /// subscribed.
        /// </summary>
        IolinkDeviceInfo _deviceInfo;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        IolinkDeviceInfoItemViewModel _vendorId;
        IolinkDeviceInfoItemViewModel _deviceId;
        IolinkDeviceInfoItemViewModel _minCycleTime;
        IolinkDeviceInfoItemViewModel _masterCycleTime;
        IolinkDeviceInfoItemViewModel _pdInLength;
        IolinkDeviceInfoItemViewModel _pdOutLength;
        IolinkDeviceInfoItemViewModel _vendorName;
        IolinkDeviceInfoItemViewModel _vendorText;
        IolinkDeviceInfoItemViewModel _productName;
        IolinkDeviceInfoItemViewModel _productId;
        IolinkDeviceInfoItemViewModel _productText;
        IolinkDeviceInfoItemViewModel _serialNumber;
        IolinkDeviceInfoItemViewModel _hardwareRevision;
        IolinkDeviceInfoItemViewModel _firmwareRevision;
        IolinkDeviceInfoItemViewModel _applicationSpecificTag;
        IolinkDeviceInfoItemViewModel _revisionid;

        public IolinkDeviceInfoItemViewModel VendorId { get { return _vendorId; } }
        public IolinkDeviceInfoItemViewModel DeviceId { get { return _deviceId; } }

        public IolinkDeviceInfoItemViewModel MinCycleTime { get { return _minCycleTime; } }
        public IolinkDeviceInfoItemViewModel MasterCycleTime { get { return _masterCycleTime; } }
        public IolinkDeviceInfoItemViewModel PdInLength { get { return _pdInLength; } }
        public IolinkDeviceInfoItemViewModel PdOutLength { get { return _pdOutLength; } }
        public IolinkDeviceInfoItemViewModel VendorName { get { return _vendorName;  } }
        public IolinkDeviceInfoItemViewModel VendorText { get { return _vendorText; } }
        public IolinkDeviceInfoItemViewModel ProductName { get { return _productName; } }
        public IolinkDeviceInfoItemViewModel ProductId { get { return _productId; } }
        public IolinkDeviceInfoItemViewModel ProductText { get { return _productText; } }
        public IolinkDeviceInfoItemViewModel SerialNumber { get { return _serialNumber; } }
        public IolinkDeviceInfoItemViewModel HardwareRevision { get { return _hardwareRevision; } }
        public IolinkDeviceInfoItemViewModel FirmwareRevision { get { return _firmwareRevision; } }
        public IolinkDeviceInfoItemViewModel ApplicationSpecificTag { get { return _applicationSpecificTag; } }
        public IolinkDeviceInfoItemViewModel RevisionId { get { return _revisionid; } }


        public IolinkDeviceInfoControlViewModel(IolinkDeviceInfo deviceInfo)
        {
            // deviceInfo must not be null: the first item access below would throw
            // NullReferenceException.
            _deviceInfo = deviceInfo;
            /* Create submodels */
            _vendorId = new IolinkDeviceInfoItemViewModel(_deviceInfo.VendorId);
            _deviceId = new IolinkDeviceInfoItemViewModel(_deviceInfo.DeviceId);
            _masterCycleTime = new IolinkDeviceInfoItemViewModel(_deviceInfo.MasterCycleTime);
            _minCycleTime = new IolinkDeviceInfoItemViewModel(_deviceInfo.MinCycleTime);
            // The two PD length items are built from the in and out descriptors of the device
            // info.
            _pdInLength = new IolinkDeviceInfoItemViewModel(_deviceInfo.PdInDescriptor);
            _pdOutLength = new IolinkDeviceInfoItemViewModel(_deviceInfo.PdOutDescriptor);
            _vendorName = new IolinkDeviceInfoItemViewModel(_deviceInfo.VendorName);
            _vendorText = new IolinkDeviceInfoItemViewModel(_deviceInfo.VendorText);
            _productName = new IolinkDeviceInfoItemViewModel(_deviceInfo.ProductName);
            _productId = new IolinkDeviceInfoItemViewModel(_deviceInfo.ProductId);
            _productText = new IolinkDeviceInfoItemViewModel(_deviceInfo.ProductText);
            _serialNumber = new IolinkDeviceInfoItemViewModel(_deviceInfo.SerialNumber);
            _hardwareRevision = new IolinkDeviceInfoItemViewModel(_deviceInfo.HardwareRevision);
            _firmwareRevision = new IolinkDeviceInfoItemViewModel(_deviceInfo.FirmwareRevision);
            _applicationSpecificTag = new IolinkDeviceInfoItemViewModel(_deviceInfo.ApplicationSpecificTag);
            _revisionid = new IolinkDeviceInfoItemViewModel(_deviceInfo.RevisionId);
            // The device info's event now holds a reference to this view model, so the view model
            // stays reachable as long as the device info does.
            deviceInfo.PropertyChanged += propertyChangedHandler;
        }

        private void propertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // The name of the incoming change is dropped; an empty name tells bindings that all
            // properties may have changed.
            NotifyPropertyChanged(String.Empty);
        }

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
