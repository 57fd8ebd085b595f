/*
 * One row of the application log: time, severity, the event's message filled with the item's
 * values, and the help link of the event.
 */
using System;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ViewModels
{
    public class AppLogItemViewModel : ViewModelBase
    {
        readonly LogItem _logItem;

        public AppLogItemViewModel(LogItem logItem)
        {
            if (logItem == null)
                throw new ArgumentNullException("logItem");

            _logItem = logItem;
        }

        public DateTime Timestamp
        {
            get { return _logItem.Timestamp; }
        }

        public LogSeverities Severity
        {
            get { return _logItem.Severity; }
        }

        /// <summary>
        /// The text "Errors_{event id}" filled with the values. The failed rename, create and
        /// delete events have their text under the name without "Failed".
        /// </summary>
        public string Message
        {
            get
            {
                string eventName = _logItem.EventID.ToString();
                string format = Strings.ResourceManager.GetString("Errors_" + eventName, Strings.Culture)
                    ?? Strings.ResourceManager.GetString("Errors_" + eventName.Replace("Failed_", "_"), Strings.Culture);
                if (format == null)
                    return String.Join(" ", _logItem.Values);

                try
                {
                    return String.Format(format, _logItem.Values);
                }
                catch (FormatException)
                {
                    return Strings.Errors_StringFormatFailed + ": " + format + " " + String.Join(" ", _logItem.Values);
                }
            }
        }

        public string HelpLink
        {
            get { return Constants.HelpLinkEventBaseURL + (int)_logItem.EventID; }
        }
    }
}
