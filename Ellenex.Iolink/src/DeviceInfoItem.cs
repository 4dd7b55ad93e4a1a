/*
 * Holds one piece of device information and raises PropertyChanged whenever its Status is
 * assigned, so bound views follow where the value came from. Derived items override
 * GetAsciiString, GetBoolValue and Reset; the base versions return an empty string, false, or do
 * nothing. IsSet and IsSetByMaster are computed from Status on each read and raise no notification
 * of their own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ellenex.Iolink
{
    public class DeviceInfoItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private DeviceInfoItemStatus status;

        public DeviceInfoItemStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                NotifyPropertyChanged();
            }
        }

        public virtual string GetAsciiString()
        {
            return "";
        }

        public virtual bool GetBoolValue()
        {
            return false;
        }

        public virtual void Reset()
        {
        }

        public DeviceInfoItem()
        {
            Status = DeviceInfoItemStatus.NOT_SET;
        }

        public bool IsSet { get { return Status != DeviceInfoItemStatus.NOT_SET; } }
        public bool IsSetByMaster { get { return Status == DeviceInfoItemStatus.SET_BY_MASTER; } }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
