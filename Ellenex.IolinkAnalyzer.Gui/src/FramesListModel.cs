/*
 * View models that turn parsed IO-Link frames into display strings and colours for a frame list.
 * FrameViewModel keeps a reference to one Frame and computes every column in its getter, so values
 * are read from the frame each time the view asks and are not cached. Only IsSelected is stored
 * locally and announces its changes; frame fields raise no notification here, so a changed frame
 * is shown anew only when the view re-reads it.
 */
using System;
using Ellenex.Misc;
using Ellenex.Iolink;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public class FramesListViewModel
    {

        public FramesListViewModel()
        {

        }

    }

    public class FrameViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Public and assignable; every column getter dereferences it, so a null frame makes each
        /// getter throw NullReferenceException.
        /// </summary>
        public Frame Frame = null;
        private Boolean _isSelected = false;
        public FrameViewModel(Frame frame)
        {
            Frame = frame;
        }
        public Boolean IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raises the event on every set, even when the value does not change.
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public string Timestamp
        {
            get
            {
                // Scales the raw stamp down by one million and prints six decimals right-aligned
                // in a 12-character field, e.g. a stamp of 1234567 becomes "    1.234567".
                double temp = Frame.RawFrame.Timestamp.Stamp;
                temp /= 1000000;
                return String.Format("{0,12:0.000000}", temp);
            }
        }
        public string OperateState {get { return Frame.OperateState.ToString(); } }
        public string ComSpeed { get { return Frame.RawFrame.Speed.ToString(); } }
        public string AccessType { get { return Frame.AccessType.ToString(); } }
        public string CommChannel { get { return Frame.ComChannel.ToString(); } }
        public string Address { get { return Frame.Address.ToString(); } }
        public string FrameType { get { return Frame.MSequenceType.ToString(); } }
        public string MasterChecksum { get { return Frame.MasterChecksum.ToString(); } }
        public Color MasterChecksumBgColor
        {
            get
            {
                // Pale green for a correct master checksum, pale violet-red otherwise.
                if (Frame.IsMasterChecksumCorrect)
                {
                    return Colors.PaleGreen;
                }
                else
                {
                    return Colors.PaleVioletRed;
                }
            }
        }
        /// <summary>
        /// The stored length, cast to int, limits how many bytes of the buffer are turned into hex.
        /// </summary>
        public string PDOut { get { return  ByteArrayConverter.ByteArrayToHexString(Frame.ProcessDataOut, (int)Frame.ProcessDataOutLen); } }
        public string PDIn { get { return ByteArrayConverter.ByteArrayToHexString(Frame.ProcessDataIn, (int)Frame.ProcessDataInLen); } }
        public string OD { get { return ByteArrayConverter.ByteArrayToHexString(Frame.OnRequestData, (int)Frame.OnRequestDataLen); } }
        public string PDValid { get { return Frame.PDValid.ToString(); } }
        public string EventFlag { get { return Frame.EventFlag.ToString(); } }
        public string DeviceChecksum { get { return Frame.DeviceChecksum.ToString(); } }

        public Color DeviceChecksumBgColor
        {
            get
            {
                // Unlike the master colour, a parsing error also turns the device checksum red
                // even when the checksum itself matches.
                if (Frame.IsDeviceChecksumCorrect && !Frame.ParsingError)
                {
                    return Colors.PaleGreen;
                } else
                {
                    return Colors.PaleVioletRed;
                }
            }
        }
        public string DeviceChecksumCalculated { get { return Frame.DeviceChecksumCalculated.ToString(); } }
        public string RawData { get { return ByteArrayConverter.ByteArrayToHexString(Frame.RawBytes, (int)Frame.RawDataLen); } }

        /// <summary>
        /// Reports only the checksum flag, without the parsing error check used by
        /// DeviceChecksumBgColor.
        /// </summary>
        public Boolean IsDeviceChecksumCorrect
        {
            get {
                return Frame.IsDeviceChecksumCorrect;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}
