/*
 * Holds one HTTP request line from the debug log as a typed item, keeping the request type and
 * path in its own fields and as the base action and detail.
 */
using System.Globalization;
using System.Diagnostics;

namespace MS.ErrorReporting.Log
{
    /// <summary> Represents an HTTP request submitted to a server </summary>
    public sealed class HttpRequestLogItem : LogItem
    {
        /// <summary>
        /// The base constructor runs first, so a null or empty requestType or a null path throws
        /// before these fields are set.
        /// </summary>
        public HttpRequestLogItem(string requestType, string path) : base(requestType, path)
        {
            this.requestType = requestType;
            this.path = path;
        }

        [Conditional("DEBUG")]
        private void AssertValidState()
        {
            Debug.Assert(requestType != null, "Invalid State: requestType is null");
            Debug.Assert(path != null, "Invalid State: path is null");
        }

        public string RequestType
        {
            get { return requestType; }
        }

        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// Unlike the base format, this adds an "HTTP: " prefix and always ends in CRLF, even when
        /// the path is empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                    "HTTP: {0}: {1}\r\n",
                                    RequestType,
                                    Path);
        }

        private string requestType;
        private string path;
    }
}
