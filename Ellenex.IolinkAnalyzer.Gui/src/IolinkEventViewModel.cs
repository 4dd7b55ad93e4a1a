/*
 * Formats one IolinkEvent as strings for the event list. Every getter reads the event anew. For
 * confirmation events the status column shows CONFIRM and every other detail column except the
 * timestamp is empty, so confirmation rows show only time and status.
 */
using Ellenex.Iolink;
using System;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public class IolinkEventViewModel
    {
        private IolinkEvent ev;
        public IolinkEventViewModel(IolinkEvent ev)
        {
            this.ev = ev;
        }
        public string Timestamp { get
            {
                // Uses the timestamp of the event's start frame, scaled and formatted as in the
                // frame list, e.g. a stamp of 2500000 gives "    2.500000".
                double temp = ev.StartFrame.RawFrame.Timestamp.Stamp;
                temp /= 1000000;
                return String.Format("{0,12:0.000000}", temp);
            }
        }
        public string StatusCodeType
        {
            get { 
                // Checked first, so a confirmation never reaches StatusCodeType.
                if (ev.IsConfirmation)
                {
                    return "CONFIRM";
                } 
                return ev.StatusCodeType.ToString(); 
            }
        }
        public string ActivatedEvents
        {
            get {
                if (ev.IsConfirmation)
                {
                    return "";
                }
                // A null ActivatedEvents value also yields an empty string instead of throwing.
                if (ev.ActivatedEvents != null)
                {
                    return ev.ActivatedEvents.ToString();
                }
                return "";
            }
        }
        public string EventCode { get {
                if (ev.IsConfirmation)
                {
                    return "";
                } else
                {
                    // Formatted with the X specifier as uppercase hex without a 0x prefix.
                    return String.Format("{0:X}", ev.EventCode);
                }
            }
        }
        public string Type
        {
            get {
                if (ev.IsConfirmation)
                {
                    return "";
                }
                return ev.Type.ToString();
            }
        }
        public string Mode
        {
            get {
                if (ev.IsConfirmation)
                {
                    return "";
                }
                return ev.Mode.ToString();
            }
        }
        public string Instance
        {
            get
            {
                if (ev.IsConfirmation)
                {
                    return "";
                }
                else
                {
                    return ev.Instance.ToString();
                }
            }
        }
        public string Source
        {
            get
            {
                if (ev.IsConfirmation)
                {
                    return "";
                }
                else
                {
                    return ev.Source.ToString();
                }
            }
        }
        public string IsLegacyType
        {
            get
            {
                if (ev.IsConfirmation)
                {
                    return "";
                }
                else
                {
                    return ev.IsLegacyType.ToString();
                }
            }
        }
    }
}
