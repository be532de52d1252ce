using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace MS.ErrorReporting.Log
{
    /// <summary> Public-known strings indicating whether or not a report will be sent </summary>
    public enum ReportAction
    {
        NotReporting = 0,
        Reporting
    }

    /// <summary> Public-known strings indicating the mode that wersvc is running in </summary>
    public enum ReportMode
    {
        Unknown = 0,
        Generic,
        Queued,
        Manifest,
        LocalQueued,
        Exception
    }

    /// <summary> Represents one LOG ENTRY in the debug log </summary>
    public sealed class LogEntry
    {
        [Conditional("DEBUG")]
        private void AssertValidState()
        {
            Debug.Assert((actions != null), "Invalid State: actions is null");
        }

        /// <summary> Get/set the time that the log entry was written </summary>
        public DateTime Time
        {
            get
            {
                return time;
            }

            set
            {
                time = value;
            }
        }

        /// <summary> Get the Watson version taking this action </summary>
        public int Version
        {
            get
            {
                // This returns a constant 0x20000, that is 131072, whatever the log contents.
                return 2 << 16;
            }
        }

        /// <summary> Get/set the mode this client is operating in </summary>
        public ReportMode Mode
        {
            get
            {
                return mode;
            }
            
            set
            {
                //Arguably this is better done inside the Save method, so that you can
                //set this thing to anything you want while the object is in a garbage state.
                //We're doing it this way to make sure we can't behave like rabble
                if (value >= ReportMode.Unknown && value <= ReportMode.Exception)
                    this.mode = value;
                else
                    throw new ArgumentNullException("value", ExceptionStrings.InvalidReportMode);
            }
        }

        /// <summary> Get/set whether or not we are reporting as a result of this action </summary>
        public ReportAction ReportAction
        {
            get
            {
                return reportAction;
            }

            set
            {
                //Arguably this is better done inside the Save method, so that you can
                //set this thing to anything you want while the object is in a garbage state.
                //We're doing it this way to make sure we can't behave like rabble
                if (value >= ReportAction.NotReporting && value <= ReportAction.Reporting)
                    reportAction = value;
                else
                    throw new ArgumentOutOfRangeException("value", value, ExceptionStrings.InvalidReportAction);
            }
        }

        /// <summary> Get all the actions taken while at this detected problem </summary>
        [CLSCompliant(false)]
        public List<LogItem> Actions
        {
            get { return actions; }
        }

        /// <summary>
        /// Time is formatted in the current culture, so the output varies by machine and is not in
        /// the log's own timestamp format.
        /// </summary>
        public override string ToString()
        {
            StringBuilder value = new StringBuilder();

            value.AppendLine(Time.ToString());
            value.AppendLine(Mode.ToString());
            value.AppendLine(ReportAction.ToString());
            foreach (LogItem item in Actions)
                value.AppendLine(item.ToString());

            return value.ToString();
        }
        
        private DateTime time = new DateTime();
        private ReportMode mode = ReportMode.Unknown;
        private ReportAction reportAction = ReportAction.NotReporting;
        /// <summary>
        /// The actions list is created once and exposed directly, so callers add to it in place and
        /// it is never null.
        /// </summary>
        private List<LogItem> actions = new List<LogItem>();
    }
}
