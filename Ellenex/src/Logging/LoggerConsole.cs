using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ellenex.Misc;

namespace Ellenex.Logging
{
    /// <summary>
    /// Custom implementation for a console logger.
    /// </summary>
    public class LoggerConsole : INotifyPropertyChanged
    {
        // Custom event to trigger notification mechanism if required.
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Entries appear in the collection in add order, while the text log always appends at the
        /// end.
        /// </summary>
        private AsyncObservableCollection<LoggerConsoleItem> _items;
        private String _textLog;

        /// <summary>
        /// List of entered items to the console logger.
        /// </summary>
        public AsyncObservableCollection<LoggerConsoleItem> Items
        {
            get
            {
                return _items;
            }
            private set
            {
                _items = value;
            }
        }
        /// <summary>
        /// Contains the logged items but in a suitable formatted way that could be used
        /// to export it afterwards.
        /// </summary>
        public String TextLog
        {
            get
            {
                
                return _textLog;
            }
            private set
            {
                _textLog = value;
            }
        }

        // -------------------------------------------------------------------------------------------------------------

        public LoggerConsole()
        {
            Items = new AsyncObservableCollection<LoggerConsoleItem>();
            TextLog = "";
        }

        /// <summary>
        /// Adds an item to the logger console and updates the text log. Also the notification
        /// for the changed text log is triggered.
        /// </summary>
        /// <param name="item">Item to be appended to the console.</param>
        public void AddItem(LoggerConsoleItem item)
        {
            // Adds directly, not through AddAsync, so this must run on the thread that owns the
            // collection when it is bound to the UI.
            Items.Add(item);
            // Appending builds a new string each time, so the cost of every add grows with the
            // length of the log.
            TextLog += _buildItemText(item);
            // Only TextLog is announced; the Items collection raises its own change events.
            NotifyPropertyChanged("TextLog");
        }

        // -------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Builds a string from the incoming item including the right formatting to be appended
        /// to the text log.
        /// </summary>
        /// <param name="item">Logger console item to format.</param>
        /// <returns>formatted string including metadata.</returns>
        private static string _buildItemText(LoggerConsoleItem item)
        {
            string output = "";

            // "R" is the RFC 1123 pattern, which labels the time GMT without converting it, so the
            // local time is converted to UTC first.
            output += item.Timestamp.ToUniversalTime().ToString("R");
            output += "\t";
            output += item.Message;
            output += Environment.NewLine;

            return output;
        }

        // -------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Access method to trigger the custom event and notify about any updates.
        /// </summary>
        /// <param name="propertyName">Name of the property to update.</param>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // No handler attached means no event is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // -------------------------------------------------------------------------------------------------------------
    }
}
