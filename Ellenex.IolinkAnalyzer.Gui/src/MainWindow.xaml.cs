/*
 * Runs the analyzer's whole capture path on the UI thread. A 50 ms timer reads bytes from the HID
 * terminal and feeds them one at a time to the protocol parser. Each finished message is sorted by
 * its first payload byte, and IO-Link frames are kept in the capture list and passed through
 * processRawFrame. That method hands each parsed frame to the IO-Link parser, the device info and
 * every view. Opening a file puts its settings into the shared settings object, clears everything
 * and replays the file's frames through the same method. Saving writes the capture list together
 * with those settings and the analyzer's device info.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Ellenex.HidTerminal;
using Ellenex.Iolink;
using Ellenex.Iolink.AnalyzerProtocol;
using Ellenex.Iolink.FileHandling;
using Ellenex.Iolink.Protocol;
using Ellenex.Logging;
using Ellenex.Misc;

namespace Ellenex.IolinkAnalyzer.Gui
{
    /// <summary>
    /// Creates the analyzer's classes and joins them: bytes read from the HID terminal go through
    /// the protocol parser, and each IO-Link frame, received or opened from a file, goes through the
    /// IO-Link parser into every view.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tags every log item this window adds.
        /// </summary>
        private const int LOG_ID = 1;
        /// <summary>
        /// Open and Save both use this filter, so a capture saved here shows up in the open dialog
        /// by default.
        /// </summary>
        private const string FILE_FILTER = "Capture files (*.xml.gz)|*.xml.gz|All files (*.*)|*.*";

        private readonly string _versionString;
        /// <summary>
        /// One settings object is shared by the parser, the parse settings view and the keep-all
        /// checkbox, so edits made in the views reach the parser without being copied.
        /// </summary>
        private readonly IolinkParserSettings _settings = new IolinkParserSettings();
        private readonly IolinkParser _parser;
        private readonly IolinkDeviceInfo _deviceInfo = new IolinkDeviceInfo();
        private readonly HidTerminalCore _terminal = new HidTerminalCore();
        private readonly Protocol _protocol = new Protocol();
        private readonly FileManager _fileManager = new FileManager();
        private readonly LoggerConsole _logger = new LoggerConsole();
        private readonly AsyncObservableCollection<TransferListItemViewModel> _transferList = new AsyncObservableCollection<TransferListItemViewModel>();
        private readonly DispatcherTimer _receiveTimer = new DispatcherTimer();
        /// <summary>
        /// Each tick takes at most this many bytes from the terminal.
        /// </summary>
        private readonly byte[] _receiveBuffer = new byte[65536];

        /// <summary>
        /// The capture's raw frames, which Save writes.
        /// </summary>
        private List<IolinkRawFrame> _rawFrames = new List<IolinkRawFrame>();
        /// <summary>
        /// Stays null until the analyzer answers the device info request; Save writes an empty
        /// DeviceInfo in its place.
        /// </summary>
        private DeviceInfo _analyzerDeviceInfo = null;

        /// <summary>
        /// The version string is only stored here, and Save writes it into the capture file.
        /// </summary>
        public MainWindow(string versionString)
        {
            _versionString = versionString;
            // The parser holds _settings itself, so later changes to the settings apply at its
            // next RestartParsing.
            _parser = new IolinkParser(_settings);

            InitializeComponent();
            // Each view gets a view model over the same objects that processRawFrame fills, so
            // updates need no copying.
            parseSettingsControl.ViewModel = new IolinkParseSettingsViewModel(_settings);
            keepAllFramesCheckBox.DataContext = _settings;
            deviceInfoControl.ViewModel = new IolinkDeviceInfoControlViewModel(_deviceInfo);
            transferListView.ViewModel = new TransferListViewModel(_transferList);
            logTextBox.DataContext = _logger;

            // Reading on the UI thread keeps every collection there.
            _receiveTimer.Interval = TimeSpan.FromMilliseconds(50);
            // Ticks run on the UI thread, so the handler can touch the views and collections
            // directly.
            _receiveTimer.Tick += receiveTimer_Tick;
            _terminal.DeviceRemoved += terminal_DeviceRemoved;
        }

        private void log(string message)
        {
            _logger.AddItem(new LoggerConsoleItem(LOG_ID, message));
        }

        private void connectButton_Click(object sender, RoutedEventArgs e)
        {
            // A running timer means the terminal is already open; returning here keeps it from
            // being opened twice.
            if (_receiveTimer.IsEnabled)
            {
                return;
            }
            // On failure the timer stays off, so pressing connect again retries the open.
            if (_terminal.Open(null))
            {
                _receiveTimer.Start();
                // The answer comes back later as a DEVICE_INFO message, and handleMessage stores
                // it for Save.
                _terminal.Write(new DeviceInfoRequestMessage().CompileMessage());
                log("Connected to the analyzer");
            }
            else
            {
                log("No analyzer found");
            }
        }

        private void disconnectButton_Click(object sender, RoutedEventArgs e)
        {
            disconnect();
            log("Disconnected");
        }

        private void window_Closed(object sender, EventArgs e)
        {
            disconnect();
        }

        /// <summary>
        /// The timer is stopped before the terminal is closed, so no later tick reads from a closed
        /// terminal.
        /// </summary>
        private void disconnect()
        {
            _receiveTimer.Stop();
            _terminal.Close();
        }

        /// <summary>
        /// Raised on the terminal's own thread, so it is handed to the dispatcher.
        /// </summary>
        private void terminal_DeviceRemoved(object sender, EventArgs e)
        {
            // BeginInvoke queues the work on the UI thread, which owns the logger and the timer.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                log("Analyzer removed");
                disconnect();
            }));
        }

        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first means the views and the saved capture hold only frames from this run.
            clear();
            _terminal.Write(new SetModeMessage(SetMode.AUTO).CompileMessage());
            log("Capture started");
        }

        private void stopButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the analyzer's mode changes; the terminal stays open, and any frames still
            // arriving are processed.
            _terminal.Write(new SetModeMessage(SetMode.SILENT).CompileMessage());
            log("Capture stopped");
        }

        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            clear();
        }

        /// <summary>
        /// Restarts the parser and the device info, and empties the views and the capture.
        /// </summary>
        private void clear()
        {
            _parser.RestartParsing();
            _deviceInfo.RestartParsing();
            framesListView.FramesList.Clear();
            isduListView.IsduList.Clear();
            _transferList.Clear();
            eventListView.EventList.Clear();
            processDataView.ViewModel.Clear();
            statisticsView.Statistics = _parser.Statistics;
            // A new list is assigned rather than the old one emptied, so a list taken from an
            // opened file is left as it was.
            _rawFrames = new List<IolinkRawFrame>();
        }

        private void receiveTimer_Tick(object sender, EventArgs e)
        {
            // Returns how many bytes were copied, or 0 when none are waiting.
            int count = _terminal.Read(_receiveBuffer, 0, _receiveBuffer.Length);
            for (int i = 0; i < count; i++)
            {
                // Returns a message only for the byte that completes it and null for every other
                // byte, so a message split across ticks still arrives whole.
                ProtocolRawMessage message = _protocol.ParseByte(_receiveBuffer[i]);
                if (message != null)
                {
                    handleMessage(message);
                }
            }
        }

        private void handleMessage(ProtocolRawMessage message)
        {
            // The first payload byte is the message id.
            switch ((MsgId)message.Payload[0])
            {
                case MsgId.IO_LINK_FRAME:
                    IolinkRawFrame rawFrame = new IolinkRawFrame(message.Payload, message.PayloadLen);
                    // The raw frame is stored before parsing, so Save also writes frames that the
                    // parser later rejects.
                    _rawFrames.Add(rawFrame);
                    processRawFrame(rawFrame);
                    break;
                case MsgId.DEVICE_INFO:
                    _analyzerDeviceInfo = new DeviceInfoMessage(message.Payload).DeviceInfo;
                    log("Analyzer: " + _analyzerDeviceInfo.SummaryString);
                    break;
                case MsgId.STATE_REPORT:
                    StateReportMessage report = new StateReportMessage(message.Payload);
                    log(string.Format("State: {0}, speed: {1}", report.State, report.Speed));
                    break;
                default:
                    // Other message ids are only logged.
                    log("Message received: " + (MsgId)message.Payload[0]);
                    break;
            }
        }

        /// <summary>
        /// The same for live frames and for frames of an opened file.
        /// </summary>
        private void processRawFrame(IolinkRawFrame rawFrame)
        {
            // A null result ends the work for this frame; the statistics view is not refreshed for
            // it.
            Frame frame = _parser.ParseRawFrame(rawFrame);
            if (frame == null)
            {
                return;
            }

            // Only the frames list is filtered; every parsed frame still reaches the other steps
            // below.
            if (_settings.KeepAllFrames || frame.IsInterestingFrame)
            {
                // Frames are appended, while the ISDU, transfer and event lists insert at index 0,
                // which puts their newest entry on top.
                framesListView.FramesList.AddAsync(new FrameViewModel(frame));
            }

            _deviceInfo.ParseFrame(frame);

            // The process data view is updated only when the frame carries PD in or PD out bytes.
            if (frame.ProcessDataInLen != 0 || frame.ProcessDataOutLen != 0)
            {
                processDataView.ViewModel.Update(frame);
            }

            // Returns an ISDU only on the frame that completes one; all earlier frames of that
            // ISDU give null.
            Isdu isdu = _parser.ParseIsdu(frame);
            if (isdu != null)
            {
                isduListView.IsduList.Insert(0, new IsduViewModel(isdu));
                // A request returns null and is held by the parser; the matching response returns
                // one transfer for the pair.
                IolinkTransfer isduTransfer = _parser.ParseTransferIsdu(isdu);
                if (isduTransfer != null)
                {
                    _transferList.Insert(0, new TransferViewModel(isduTransfer));
                    // Only ISDU transfers reach the device info; page transfers from
                    // ParseTransferFrame are shown but not passed to it.
                    _deviceInfo.ParseTransfer(isduTransfer);
                }
            }

            // Gives a direct parameter transfer for page channel frames and null for other
            // channels.
            IolinkTransfer frameTransfer = _parser.ParseTransferFrame(frame);
            if (frameTransfer != null)
            {
                _transferList.Insert(0, new TransferViewModel(frameTransfer));
            }

            IolinkEvent iolinkEvent = _parser.ParseEvent(frame);
            if (iolinkEvent != null)
            {
                eventListView.EventList.Insert(0, new IolinkEventViewModel(iolinkEvent));
                // Each event is listed twice: in the event list and, as a transfer entry, in the
                // transfer list.
                _transferList.Insert(0, new EventViewModel(iolinkEvent));
            }

            statisticsView.Statistics = _parser.Statistics;
        }

        private void openButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = FILE_FILTER;
            // ShowDialog returns a nullable bool, so the check also treats a null result as
            // cancel.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                _fileManager.LoadCaptureFile(dialog.FileName);
                IolinkParserSettings fileSettings = _fileManager.GetSettings();
                // The file's values are copied into the shared object instead of replacing it,
                // which keeps the parser and the views bound to it. This must happen before
                // clear(), because RestartParsing reads Mode to choose the starting state.
                _settings.Mode = fileSettings.Mode;
                _settings.FrameParserSettings.PDInLenOperate = fileSettings.FrameParserSettings.PDInLenOperate;
                _settings.FrameParserSettings.PDOutLenOperate = fileSettings.FrameParserSettings.PDOutLenOperate;
                _settings.FrameParserSettings.ODLenOperate = fileSettings.FrameParserSettings.ODLenOperate;
                _settings.FrameParserSettings.ODLenPreOperate = fileSettings.FrameParserSettings.ODLenPreOperate;

                clear();
                // The file's frames become the capture, so saving right after opening writes them
                // out again.
                _rawFrames = _fileManager.GetRawFrames();
                foreach (IolinkRawFrame rawFrame in _rawFrames)
                {
                    // processRawFrame does not add to _rawFrames, so replayed frames are not
                    // stored twice.
                    processRawFrame(rawFrame);
                }
                log("Opened " + dialog.FileName);
            }
            catch (Exception ex)
            {
                // An error from loading or replaying is logged here and is not passed on.
                log("Cannot open " + dialog.FileName + ": " + ex.Message);
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = FILE_FILTER;
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // If no device info has arrived, an empty DeviceInfo is written instead.
                _fileManager.StoreCaptureFile(dialog.FileName, _settings, _analyzerDeviceInfo ?? new DeviceInfo(), _versionString, _rawFrames);
                log("Saved " + dialog.FileName);
            }
            catch (Exception ex)
            {
                log("Cannot save " + dialog.FileName + ": " + ex.Message);
            }
        }
    }
}
