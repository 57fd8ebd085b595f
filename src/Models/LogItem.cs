/*
 * One entry of the application log: when it happened, how severe it is, which event it is and the
 * values that fill the event's message.
 */
using System;

namespace SetACL_Studio.Models
{
    public class LogItem
    {
        public LogItem(LogSeverities severity, EventIDs eventID, params string[] values)
        {
            Timestamp = DateTime.Now;
            Severity = severity;
            EventID = eventID;
            Values = values ?? new string[0];
        }

        public DateTime Timestamp { get; private set; }

        public LogSeverities Severity { get; private set; }

        public EventIDs EventID { get; private set; }

        /// <summary>
        /// Fill the placeholders {0}, {1} ... of the event's message.
        /// </summary>
        public string[] Values { get; private set; }
    }
}
