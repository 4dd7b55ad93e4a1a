/*
 * Holds the parser mode, a keep-all-frames flag and the nested frame parser settings.
 * PropertyChanged is raised with an empty property name when Mode or KeepAllFrames is set, or when
 * the nested settings object reports a change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ellenex.Iolink
{
    public class IolinkParserSettings : INotifyPropertyChanged
    {
        ParserMode _parserMode;
        bool _keepAllFrames;
        IolinkFrameParserSettings _frameParserSettings;

        public IolinkParserSettings()
        {
            // Assigned through the property so the change subscription is attached from the start
            // and the nested settings are never null after construction.
            FrameParserSettings = new IolinkFrameParserSettings();
        }

        private void propertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Nested changes are forwarded without the nested property name.
            NotifyPropertyChanged(string.Empty);
        }

        public ParserMode Mode
        {
            get
            {
                return _parserMode;
            }

            set
            {
                _parserMode = value;
                // Raised on every set, even when the value is unchanged.
                NotifyPropertyChanged(string.Empty);
            }
        }

        public bool KeepAllFrames
        {
            get
            {
                return _keepAllFrames;
            }

            set
            {
                _keepAllFrames = value;
                NotifyPropertyChanged(string.Empty);
            }
        }

        public IolinkFrameParserSettings FrameParserSettings
        {
            get
            {
                return _frameParserSettings;
            }

            set
            {
                // Detaches from the old object before swapping, so a replaced settings object no
                // longer triggers notifications; replacing it does not itself raise
                // PropertyChanged.
                _frameParserSettings?.PropertyChanged -= propertyChangedHandler;
                _frameParserSettings = value;
                _frameParserSettings?.PropertyChanged += propertyChangedHandler;
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
