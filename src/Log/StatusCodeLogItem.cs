/*
 * Wraps a server status code as a typed log item with the base action "StatusCode" and the number
 * as its detail text. The debug log parser builds one from each line that begins with
 * "StatusCode".
 */
using System;
using System.Globalization;
using System.Diagnostics;

namespace MS.ErrorReporting.Log
{
    /// <summary> Represents the status code we were returned from a server </summary>
    public sealed class StatusCodeLogItem : LogItem
    {
        /// <summary>
        /// The detail text is formatted with the current UI culture, while ToString uses the
        /// invariant culture. The negative check runs only after the base constructor has stored
        /// the detail.
        /// </summary>
        public StatusCodeLogItem(int statusCode) : base("StatusCode", statusCode.ToString(CultureInfo.CurrentUICulture))
        {
            if (statusCode < 0)
                throw new ArgumentOutOfRangeException("statusCode", statusCode, ExceptionStrings.NegativeStatusCode);

            this.statusCode = statusCode;
        }

        [Conditional("DEBUG")]
        private void AssertValidState()
        {
            Debug.Assert(statusCode >= 0, "Invalid State: statusCode is negative");
        }

        public int StatusCode
        {
            get { return statusCode; }
        }

        /// <summary>
        /// For 404 this gives "SERVERSTATUS: StatusCode: 404" followed by CRLF.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                    "SERVERSTATUS: StatusCode: {0}\r\n",
                                    statusCode);
        }

        private int statusCode;
    }
}
