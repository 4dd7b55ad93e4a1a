/*
 * Exposes one DeviceInfoItem to the view as an ASCII string, a boolean value and a set flag, each
 * read from the item on every get. Any change of the item is re-raised with an empty property
 * name, so all three bindings refresh together.
 */
using Ellenex.Iolink;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public class IolinkDeviceInfoItemViewModel : INotifyPropertyChanged
    {
        private DeviceInfoItem _item;
        public IolinkDeviceInfoItemViewModel(DeviceInfoItem item)
        {
            _item = item;
            // Subscribes at construction, so item must not be null.
            _item.PropertyChanged += _item_PropertyChanged;
        }

        /* READ ONLY PROPERTIES */
        public string AsciiString { get { return _item.GetAsciiString(); } }
        public bool BoolValue { get { return _item.GetBoolValue(); }}
        public bool IsSet { get { return _item.IsSet; }}


        private void _item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(String.Empty);
        }

        /* INotifyPropertyChanged implementations */
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
