using System;
using System.Diagnostics;

namespace MS.ErrorReporting.Log
{
    /// <summary>
    /// Contains an action and some more details about that action.  The Log displays a full LogItem on a single line.
    /// </summary>
    /// <remarks>
    /// HttpRequestLogItem, StatusCodeLogItem, and OpenServerLogItem are subclasses of this for encoding certain frequently occurring
    /// events in this project.  Construction of generic LogItems is strongly discouraged, but not disallowed.
    /// </remarks>
    public class LogItem
    {
        public static LogItem Parse(string logEntry)
        {
            if (logEntry == null)
                throw new ArgumentException(ExceptionStrings.NoLogEntry);

            LogItem result = null;

            int index = logEntry.IndexOf(":");
            if (index != -1)
            {
                // Only the first colon splits the text, so the detail keeps any later colons and
                // the space after the separator. For example, "Sending File: a:b" gives action
                // "Sending File" and detail " a:b".
                result = new LogItem(
                    logEntry.Substring(0, index),
                    logEntry.Substring(index + 1, logEntry.Length - index - 1));
            }
            else
            {
                // Without a colon, the whole line is the action and the detail is empty, so
                // ToString prints just the action.
                result = new LogItem(
                    logEntry,
                    String.Empty);
            }
            return result;
        }

        /// <summary>
        /// Basic constructor for generic encapsulation of action and details.
        /// </summary>
        /// <param name="action">Generic action being taken.  Example, "Sending File"</param>
        /// <param name="detail">Details about the specific action.  Example, "foobar.txt"</param>
        public LogItem(string action, string detail)
        {
            if (action == null)
                throw new ArgumentNullException(ExceptionStrings.NoLogAction);

            if (detail == null)
                throw new ArgumentNullException(ExceptionStrings.NullLogDetail);

            // An empty action is rejected, but an empty detail is allowed.
            if (action == String.Empty)
                throw new ArgumentException(ExceptionStrings.NoLogAction);

            this.action = action;
            this.detail = detail;
        }

        [Conditional("DEBUG")]
        protected void AssertValidState()
        {
            Debug.Assert(action != null, "Invalid State: action is null");
            Debug.Assert(detail != null, "Invalid State: detail is null");
        }

        [CLSCompliant(false)]
        public string Action
        {
            get { return action; }
            protected set
            {
                if (value == null)
                    throw new ArgumentNullException(ExceptionStrings.NoLogAction);

                if (value == "")
                    throw new ArgumentException(ExceptionStrings.NoLogAction);
                
                action = value;
            }
        }

        [CLSCompliant(false)]
        public string Detail
        {
            get { return detail; }
            protected set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                detail = value;
            }
        }

        public override string ToString()
        {
            string value = action;

            // The ": detail" part is left out when the detail is empty. The result ends with a
            // newline, so LogEntry.ToString's AppendLine produces a blank line after each item.
            if (!String.IsNullOrEmpty(detail))
                value += ": " + detail;
            
            value += Environment.NewLine;

            return value;
        }
        
        private string action;
        private string detail;
    }
}
