/*
 * Records a server the client opened as a typed log item, whose base action is fixed to "Opening
 * server" and whose detail is the server text.
 */
using System;
using System.Globalization;
using System.Diagnostics;

namespace MS.ErrorReporting.Log
{
    /// <summary> Represents the address of a server opened by the client </summary>
    public sealed class OpenServerLogItem : LogItem
    {
        /// <summary>
        /// The base constructor runs first and throws for a null server. The check below adds only
        /// the rejection of an empty string, which the base allows as a detail.
        /// </summary>
        public OpenServerLogItem(string server) : base("Opening server", server)
        {
            if (string.IsNullOrEmpty(server))
                throw new ArgumentException(ExceptionStrings.NoServer);

            this.server = server;
        }

        [Conditional("DEBUG")]
        private void AssertValidState()
        {
            Debug.Assert(server != null, "Invalid State: server is null");
            Debug.Assert(server != "", "Invalid State: server is empty");
        }

        public string Server
        {
            get { return server; }
        }

        /// <summary>
        /// Gives the fixed "OPENSERVER: " prefix, then the action text and server, ending in CRLF.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                                    "OPENSERVER: Opening server: {0}\r\n",
                                    server);
        }

        private string server;
    }
}
