using Ellenex.Iolink;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public class IolinkParseSettingsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /* iolink settings for reference*/
        private IolinkParserSettings _settings;

        /* public properties of view */
        /* -> this is used to show how to implement radio buttons -> you need both get and set, so it can act
         * als bidirectionally */
        public Boolean IsAutoModeEnabled
        {
            get
            {
                return _settings.Mode == ParserMode.AUTO;
            }
            set
            {
                // Setting false always selects MANUAL, so the second radio button maps to MANUAL.
                if (value)
                {
                    _settings.Mode = ParserMode.AUTO;
                }
                else
                {
                    _settings.Mode = ParserMode.MANUAL;
                }
                // An empty name refreshes every binding, including IsTextEnabled, which follows
                // the same mode.
                NotifyPropertyChanged(String.Empty);
            }
        }
        /* simple readonly property */
        public Boolean IsTextEnabled {
            // The length text fields are editable only outside AUTO mode.
            get { return _settings.Mode != ParserMode.AUTO; }
            private set {
               return;
            }
        }

        /* editable properties */
        public String PDInLen
        {
            get { return _settings.FrameParserSettings.PDInLenOperate.ToString(); }
            set {
                try
                {
                    // Text that is not a number stores zero rather than keeping the old value; the
                    // notification afterwards makes the box show the stored value, e.g. "abc"
                    // reads back as "0".
                    _settings.FrameParserSettings.PDInLenOperate = Int32.Parse(value);
                }
                catch (FormatException)
                {
                    _settings.FrameParserSettings.PDInLenOperate = 0;
                }
                
                /* Not in edit mode anymore*/
                NotifyPropertyChanged("PDInLen");
            }
        }

        public String PDOutLen
        {
            get { return _settings.FrameParserSettings.PDOutLenOperate.ToString(); }
            set
            {
                _settings.FrameParserSettings.PDOutLenOperate = Int32.Parse(value);
                /* Not in edit mode anymore*/
                NotifyPropertyChanged("PDOutLen");
            }
        }

        public String ODLenOperate
        {
            get { return _settings.FrameParserSettings.ODLenOperate.ToString(); }
            set
            {
                _settings.FrameParserSettings.ODLenOperate = Int32.Parse(value);
                /* Not in edit mode anymore*/
                NotifyPropertyChanged("ODLenOperate");
            }
        }

        public String ODLenPreOperate
        {
            get { return _settings.FrameParserSettings.ODLenPreOperate.ToString(); }
            set
            {
                _settings.FrameParserSettings.ODLenPreOperate = Int32.Parse(value);
                /* Not in edit mode anymore*/
                NotifyPropertyChanged("ODLenPreOperate");
            }
        }


        /* Constructor */
        public IolinkParseSettingsViewModel(IolinkParserSettings settings)
        {
            // Settings are shared by reference, so edits here change the parser settings object
            // directly.
            _settings = settings;
            /* Register the settings property changed handler to notify all fields that updated*/
            _settings.PropertyChanged += propertyChangedHandler;
        }

        /// <summary>
        /// Any change raised by the settings object refreshes every bound field, so edits made
        /// elsewhere show up here too.
        /// </summary>
        private void propertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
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
