/*
 * Code-behind for a WPF list of ISDUs, with a row view model that turns each Isdu into display
 * strings and a checksum colour. The view owns an ObservableCollection of these rows in a
 * dependency property and makes itself the data context of its layout root. Rows added to IsduList
 * then appear through the XAML bindings without extra code here. Each row holds only the Isdu it
 * wraps, and every property is computed again on each read.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Ellenex.Iolink;
using Ellenex.Misc;

namespace Ellenex.IolinkAnalyzer.Gui
{
    /// <summary>
    /// Wraps one Isdu as display strings for one ListView row. Zero lengths, NO_SERVICE and an
    /// absent index, subindex or error code show as empty cells.
    /// </summary>
    public class IsduViewModel
    {
        public Isdu Isdu { get; private set; }

        public string Timestamp
        {
            get
            {
                double t = Isdu.StartFrame.RawFrame.Timestamp.Stamp;
                t /= 1e6; // convert from ns to ms
                // Example: a stamp of 1,500,000 ns becomes 1.5 and is shown as "    1.500000",
                // right-aligned in 12 characters with six decimals.
                return string.Format("{0,12:0.000000}", t);
            }
        }

        public string Type
        {
            get { return Isdu.Type.ToString(); }
        }

        public string IService
        {
            get { return Isdu.IService == Isdu.Iservice.NO_SERVICE ? "" : Isdu.IService.ToString(); }
        }

        public string IsduLength
        {
            get { return Isdu.IsduLength == 0 ? "" : Isdu.IsduLength.ToString(); }
        }

        public string Index
        {
            get { return Isdu.HasIndex ? Isdu.Index.ToString() : ""; }
        }

        public string Subindex
        {
            get { return Isdu.HasSubIndex ? Isdu.Subindex.ToString() : ""; }
        }

        public string ErrorCode
        {
            get
            {
                if (Isdu.HasErrorCode)
                {
                    // The high byte holds the class code and the low byte the additional code, so
                    // 0x8011 is shown as "80-11".
                    int class7Code = (Isdu.ErrorCode & 0xFF00) >> 8;
                    int additionalCode = (Isdu.ErrorCode & 0x00FF);
                    return string.Format("{0:X2}-{1:X2}", class7Code, additionalCode);
                }

                return "";
            }
        }

        public string PayloadLength
        {
            get { return Isdu.PayloadLength == 0 ? "" : Isdu.PayloadLength.ToString(); }
        }

        public string PayloadData
        {
            // PayloadLength is passed as the byte count, so bytes past the payload length are not
            // shown.
            get { return Isdu.PayloadData.ByteArrayToHexString(Isdu.PayloadLength); }
        }

        public string Chkpdu
        {
            get { return Isdu.Chkpdu.ToString(); }
        }

        public Color ChckpduBackgroundColor
        {
            get
            {
                // Green when the received checksum matches the one the parser computed, red
                // otherwise, so corrupted ISDUs stand out in the list.
                if (Isdu.Chkpdu == Isdu.ChkpduCalculated)
                {
                    return Colors.PaleGreen;
                }

                return Colors.PaleVioletRed;
            }
        }

        public string RawData
        {
            // Uses IsduLength, so the whole ISDU is shown, unlike PayloadData, which covers only
            // the payload.
            get { return Isdu.RawData.ByteArrayToHexString(Isdu.IsduLength); }
        }

        public IsduViewModel(Isdu isdu)
        {
            Isdu = isdu;
        }
    }

    public partial class IsduListView
    {
        public static readonly DependencyProperty IsduListProperty =
            DependencyProperty.Register(
                "IsduList",
                typeof (ObservableCollection<IsduViewModel>),
                typeof (IsduListView),
                new PropertyMetadata());

        public IsduListView()
        {
            // The collection is created here, so IsduList is never null unless a caller replaces
            // it with null.
            IsduList = new ObservableCollection<IsduViewModel>();
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        public ObservableCollection<IsduViewModel> IsduList
        {
            get => (ObservableCollection<IsduViewModel>) GetValue(IsduListProperty);
            set => SetValue(IsduListProperty, value);
        }
    }
}
