/*
 * Code-behind for a WPF control that shows the process data of one frame. Its view model holds the
 * input and output process data as hex strings, a validity flag and an LED state. Update fills all
 * of these from a frame, and Clear blanks the strings and turns the LED gray. Both finish by
 * raising PropertyChanged for every property at once. The control creates its own view model and
 * binds its layout to itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Ellenex.Iolink;
using Ellenex.Misc;
using Ellenex.Wpf;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public class ProcessDataViewModel : INotifyPropertyChanged
    {
        public string ProcessDataIn { get; private set; }

        public string ProcessDataOut { get; private set; }

        public bool ProcessDataValid { get; private set; }

        public bool ProcessDataInAvailable { get; private set; }

        public bool ProcessDataOutAvailable { get; private set; }

        public SimpleLed SimpleLed { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public ProcessDataViewModel()
        {
            SimpleLed = new SimpleLed();
            // Clear does not touch the availability flags, so they get their starting values here
            // and afterwards change only in Update.
            ProcessDataInAvailable = false;
            ProcessDataOutAvailable = false;
            Clear();
        }

        public void Update(Frame frame)
        {
            // The lengths from the frame limit the hex strings to the bytes that were actually
            // transferred.
            ProcessDataIn = frame.ProcessDataIn.ByteArrayToHexString((int) frame.ProcessDataInLen);
            ProcessDataOut = frame.ProcessDataOut.ByteArrayToHexString((int) frame.ProcessDataOutLen);
            ProcessDataValid = (frame.PDValid == PDValid.VALID);

            if (frame.ProcessDataInLen != 0)
            {
                ProcessDataInAvailable = true;
            }
            else
            {
                ProcessDataInAvailable = false;
            }

            if (frame.ProcessDataOutLen != 0)
            {
                ProcessDataOutAvailable = true;
            }
            else
            {
                ProcessDataOutAvailable = false;
            }

            // Gray means the frame carries no input data, whatever its valid flag says. With input
            // data the LED is green for VALID and red for any other PDValid value.
            if (!ProcessDataInAvailable)
            {
                SimpleLed.SetState(SimpleLedState.GRAY);
            }
            else
            {
                if (frame.PDValid == PDValid.VALID)
                {
                    SimpleLed.SetState(SimpleLedState.GREEN);
                }
                else
                {
                    SimpleLed.SetState(SimpleLedState.RED);
                }
            }
            // An empty property name tells WPF that all properties changed, so one event refreshes
            // every binding.
            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Leaves ProcessDataInAvailable and ProcessDataOutAvailable as they were after the last
        /// Update.
        /// </summary>
        public void Clear()
        {
            ProcessDataIn = "";
            ProcessDataOut = "";
            ProcessDataValid = false;
            SimpleLed.SetState(SimpleLedState.GRAY);
            NotifyPropertyChanged(string.Empty);
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The check skips raising the event when no handler is subscribed, which avoids a null
            // reference.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public partial class ProcessDataViewControl
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                "ViewModel",
                typeof (ProcessDataViewModel),
                typeof (ProcessDataViewControl),
                new PropertyMetadata());

        public ProcessDataViewControl()
        {
            ViewModel = new ProcessDataViewModel();
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        public ProcessDataViewModel ViewModel
        {
            get => (ProcessDataViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
    }
}
