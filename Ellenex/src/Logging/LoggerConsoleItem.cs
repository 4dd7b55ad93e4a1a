using System;

namespace Ellenex.Logging
{
    /// <summary>
    /// One log entry: the time it was made, a source Id and a message.
    /// </summary>
    public class LoggerConsoleItem
    {
        private DateTime _timestamp;
        private int _id;
        private string _message;
        
        /// <summary>
        /// Timestamp of the time instance the console item has been created.
        /// </summary>
        public DateTime Timestamp
        {
            get { return _timestamp; }
            private set { _timestamp = value; }
        }

        /// <summary>
        /// Specifies a freely choosable Id to determine the source of the message.
        /// A valid range could be between 1 and Byte.MaxValue.
        /// </summary>
        public int Id
        {
            // No range is enforced; any int is stored as given.
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Message to be shown in the console.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        // -------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="id">Specifies a freely choosable Id to determine the source of the message.</param>
        public LoggerConsoleItem(int id, string message = "")
        {
            // Local time at construction; it is fixed afterwards because the setter is private.
            Timestamp = DateTime.Now;
            Id = id;
            Message = message;
        }
    }
}
