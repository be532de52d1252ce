using System;
using System.Globalization;
using System.Text;

namespace MS.ErrorReporting
{
    /// <summary>
    /// Helper class for ShipAssert.
    /// Stores information about a trace message recorded during the assert
    /// (time, message text and thread ids).
    /// </summary>
    class ShipTraceData
    {
        /// <summary>
        /// Both thread ids are kept because a managed thread id and the native OS thread id are
        /// separate numbers.
        /// </summary>
        private int    managedThreadId;
        private int    nativeThreadId;
        private string message;
        private DateTime time;



        /// <summary>
        /// Constructor
        /// </summary>
        public ShipTraceData(int managedThreadId, int nativeThreadId, string message, DateTime time)
        {
            this.managedThreadId = managedThreadId;
            this.nativeThreadId  = nativeThreadId;
            this.message         = message;
            this.time            = time;
        }


        /// <summary>
        /// Prints the trace data to a string
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // CurrentCulture is used because the text is read by people, so the time comes out in
            // the local format. Each ShipAssertStrings entry is a format string and is assumed to
            // hold a {0} slot.
            sb.Append(string.Format(CultureInfo.CurrentCulture, ShipAssertStrings.Time, time));
            sb.Append(Environment.NewLine);

            sb.Append(string.Format(CultureInfo.CurrentCulture, ShipAssertStrings.Message, message));
            sb.Append(Environment.NewLine);

            sb.Append(string.Format(CultureInfo.CurrentCulture, ShipAssertStrings.ManagedThread, managedThreadId));
            sb.Append(Environment.NewLine);

            sb.Append(string.Format(CultureInfo.CurrentCulture, ShipAssertStrings.NativeThread, nativeThreadId));
            sb.Append(Environment.NewLine);

            // Every field ends with a newline, so the result always ends with one.
            return sb.ToString();
        }
    }
}
