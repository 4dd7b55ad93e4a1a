/*
 * Code-behind for a WPF list that mixes IO-Link transfers and events in one
 * AsyncObservableCollection. TransferListItemViewModel is the common row shape: each row gives
 * text columns, a success flag, category flags and the operate state its item was seen in.
 * EventViewModel fills these from an IolinkEvent, using fixed blank or false values for the
 * columns events lack. TransferViewModel fills them from an IolinkTransfer and adds an IsSelected
 * flag. The view does not create a view model, so the list shows nothing until a caller assigns
 * ViewModel.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Ellenex.Iolink;
using Ellenex.Misc;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public class TransferListViewModel : INotifyPropertyChanged
    {
        private AsyncObservableCollection<TransferListItemViewModel> _transferList;

        public AsyncObservableCollection<TransferListItemViewModel> TransferList
        {
            get { return _transferList; }
            // Raises a change notification so bindings follow when the whole collection is
            // replaced, not only when items are added.
            set
            {
                _transferList = value;
                NotifyPropertyChanged("TransferList");
            }
        }

        public TransferListViewModel(
            AsyncObservableCollection<TransferListItemViewModel> transferList)
        {
            TransferList = transferList;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// The category flags let one list hold events and transfers and still tell each kind and
    /// operate state apart per row.
    /// </summary>
    public abstract class TransferListItemViewModel : INotifyPropertyChanged
    {
        public abstract event PropertyChangedEventHandler PropertyChanged;
        public abstract string Type { get; }
        public abstract string ErrorCode { get; }
        public abstract string Index { get; }
        public abstract string Subindex { get; }
        public abstract string Payload { get; }
        public abstract bool Success { get; }
        public abstract bool IsDirectParameter { get; }
        public abstract bool IsCommand { get; }
        public abstract bool IsEvent { get; }
        public abstract bool IsEventConfirm { get; }
        public abstract bool IsDataStorage { get; }
        public abstract bool IsStartup { get; }
        public abstract bool IsPreoperate { get; }
        public abstract bool IsOperate { get; }
        public abstract bool IsWakeup { get; }
        public abstract bool IsFallback { get; }
        public abstract OperateState OperateState { get; }
        public abstract string Timestamp { get; }
    }

    /// <summary>
    /// Row for one event or event confirmation. Most columns are fixed, because events have no
    /// index, subindex or error code.
    /// </summary>
    public class EventViewModel : TransferListItemViewModel, INotifyPropertyChanged
    {
        private readonly IolinkEvent _event;

        public EventViewModel(IolinkEvent ev)
        {
            _event = ev;
        }

        public override bool IsFallback
        {
            get { return false; }
        }

        public override bool IsWakeup
        {
            get { return false; }
        }

        /// <summary>
        /// Confirmations show a fixed label instead of the event type.
        /// </summary>
        public override string Type
        {
            get
            {
                if (_event.IsConfirmation)
                {
                    return "EVENT CONFIRM";
                }

                return _event.Type.ToString();
            }
        }

        public override string ErrorCode
        {
            get { return ""; }
        }

        public override string Index
        {
            get { return ""; }
        }

        public override string Subindex
        {
            get { return ""; }
        }

        /// <summary>
        /// Confirmations have an empty payload. Otherwise the code is shown in hex with the mode,
        /// e.g. code 0x1800 gives "Event Code: 0x1800, " followed by the mode name.
        /// </summary>
        public override string Payload
        {
            get
            {
                string payload = "";

                if (!_event.IsConfirmation)
                {
                    payload += string.Format("Event Code: 0x{0:X}, {1}",
                        _event.EventCode,
                        _event.Mode.ToString());
                }

                return payload;
            }
        }

        /// <summary>
        /// Events are always reported as successful, so they never get failure styling from this
        /// flag.
        /// </summary>
        public override bool Success
        {
            get { return true; }
        }

        public override bool IsDirectParameter
        {
            get { return false; }
        }

        public override bool IsCommand
        {
            get { return false; }
        }

        /// <summary>
        /// IsEvent and IsEventConfirm are exact opposites, so each event row sets exactly one of
        /// them.
        /// </summary>
        public override bool IsEvent
        {
            get { return !_event.IsConfirmation; }
        }

        public override bool IsEventConfirm
        {
            get { return _event.IsConfirmation; }
        }

        public override bool IsDataStorage
        {
            get { return false; }
        }

        /// <summary>
        /// The three state flags follow the single OperateState value, so at most one of them is
        /// true for a row.
        /// </summary>
        public override bool IsStartup
        {
            get { return _event.OperateState == OperateState.STARTUP; }
        }

        public override bool IsPreoperate
        {
            get { return _event.OperateState == OperateState.PRE_OPERATE; }
        }

        public override bool IsOperate
        {
            get { return _event.OperateState == OperateState.OPERATE; }
        }

        public override OperateState OperateState
        {
            get { return _event.OperateState; }
        }

        public override string Timestamp
        {
            get
            {
                double t = _event.StartFrame.RawFrame.Timestamp.Stamp;
                t /= 1e6; // convert from ns to ms
                return string.Format("{0,12:0.000000}", t);
            }
        }


        public override event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Row for one transfer on the parameter channel. Values are read from the transfer on every
    /// access, and only the selection flag is stored in the row.
    /// </summary>
    public class TransferViewModel : TransferListItemViewModel, INotifyPropertyChanged
    {
        private readonly IolinkTransfer _transfer;

        private bool _isSelected = false;

        public TransferViewModel(IolinkTransfer transfer)
        {
            _transfer = transfer;
        }

        public override bool IsFallback
        {
            get { return _transfer.IsFallback; }
        }

        public override bool IsWakeup
        {
            get { return _transfer.IsWakeupAttempt; }
        }

        public override string Type
        {
            get { return _transfer.Type.ToString(); }
        }

        /// <summary>
        /// The high byte holds the class code and the low byte the additional code, so 0x8023 is
        /// shown as "80-23".
        /// </summary>
        public override string ErrorCode
        {
            get
            {
                if (_transfer.HasErrorCode)
                {
                    int class7Code = (_transfer.ErrorCode & 0xFF00) >> 8;
                    int additionalCode = (_transfer.ErrorCode & 0x00FF);
                    return string.Format("{0:X2}-{1:X2}", class7Code, additionalCode);
                }

                return "";
            }
        }

        /// <summary>
        /// The index is shown for every transfer type. The subindex below is blank unless the
        /// transfer type addresses a subindex.
        /// </summary>
        public override string Index
        {
            get { return _transfer.Index.ToString(); }
        }

        public override string Subindex
        {
            get
            {
                if (_transfer.Type == IolinkTransfer.TransferType.WRITE_SUBINDEX ||
                    _transfer.Type == IolinkTransfer.TransferType.READ_SUBINDEX)
                {
                    return _transfer.Subindex.ToString();
                }

                return "";
            }
        }

        public override string Payload
        {
            // PayloadLength limits the hex string to the bytes the transfer carried.
            get { return _transfer.Payload.ByteArrayToHexString(_transfer.PayloadLength); }
        }

        public override bool Success
        {
            get { return _transfer.Success; }
        }

        /// <summary>
        /// Transfers on any other channel report false here.
        /// </summary>
        public override bool IsDirectParameter
        {
            get { return _transfer.Channel == IolinkTransfer.ChannelType.DIRECT_PARAMETER; }
        }

        public override bool IsCommand
        {
            get { return _transfer.IsCommand; }
        }

        public override bool IsEvent
        {
            get { return false; }
        }

        public override bool IsEventConfirm
        {
            get { return false; }
        }

        public override bool IsDataStorage
        {
            get { return _transfer.IsDataStorage; }
        }

        public override bool IsStartup
        {
            get { return _transfer.OperateState == OperateState.STARTUP; }
        }

        public override bool IsPreoperate
        {
            get { return _transfer.OperateState == OperateState.PRE_OPERATE; }
        }

        public override bool IsOperate
        {
            get { return _transfer.OperateState == OperateState.OPERATE; }
        }

        public override OperateState OperateState
        {
            get { return _transfer.OperateState; }
        }

        /// <summary>
        /// The only value this row stores itself. The setter notifies even when the value is
        /// unchanged.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public override string Timestamp
        {
            get
            {
                // Example: a stamp of 2,000,000 ns becomes 2.0 and is shown as "    2.000000".
                double t = _transfer.StartFrame.RawFrame.Timestamp.Stamp;
                t /= 1e6; // convert from ns to ms
                return string.Format("{0,12:0.000000}", t);
            }
        }

        public override event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public partial class TransferListView
    {
        /// <summary>
        /// Registered without a default value, so ViewModel is null until a caller assigns one.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof (TransferListViewModel),
                typeof (TransferListView),
                new PropertyMetadata());

        public TransferListView()
        {
            InitializeComponent();
            // The view binds to itself, so the XAML reaches the rows through
            // ViewModel.TransferList.
            LayoutRoot.DataContext = this;
        }

        public TransferListViewModel ViewModel
        {
            get => (TransferListViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
