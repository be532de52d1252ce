using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Security.Permissions;
using System.Security;

namespace MS.ErrorReporting.Log
{
    /// <summary> Class to manage and view the local DebugLog </summary>
    public static class DebugLog
    {
        /// <summary> Is debug logging currently enabled </summary>
        public static bool Enabled
        {
            get
            {
                // This reads the merged view across all four locations, so the result may come
                // from a location the setter never writes.
                WatsonSettings settings = WatsonSettings.GetSettings();
                // Only an explicit true enables logging; both null and false give false.
                if (settings.VerboseLog != null &&
                        settings.VerboseLog.HasValue && settings.VerboseLog.Value)
                {
                    return true;
                }

                return false;
            }

            // The setter writes only to the user policy key. That location has the highest
            // precedence, so the value it stores decides Enabled unless that key cannot be
            // written.
            [SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
            set
            {
                // The existing user-policy values are loaded first so that Save writes them back
                // unchanged, along with the new VerboseLog.
                WatsonSettings settings = WatsonSettings.GetSettings(SettingsLocation.CurrentUserPolicy);
                settings.VerboseLog = value;
                settings.Save(SettingsLocation.CurrentUserPolicy);
            }
        }

        /// <summary>
        /// Returns a List of all LogEntries associated with this log.
        /// This is a somewhat expensive operation as it will parse the entire log, so don't
        /// write code that calls this in a tight loop
        /// </summary>
        [CLSCompliant(false)]
        public static List<LogEntry> GetEntries()
        {
            // The log is read from the file dw.log in the directory named by the TEMP environment
            // variable. If that variable is unset, the concatenation yields the relative path
            // "\dw.log".
            string debugLogPath = Environment.GetEnvironmentVariable("temp") + "\\dw.log";
            // A missing log gives an empty list, not an error.
            if (!File.Exists(debugLogPath))
            {
                return new List<LogEntry>();
            }

            using (StreamReader sr = new StreamReader(debugLogPath))
            {
                return PopulateLogEntries(sr);
            }
        }

        /// <summary>
        /// Returns a List of all LogEntries recorded since a given time.
        /// This is a somewhat expensive operation as it will parse the entire log, so don't
        /// write code that calls this in a tight loop
        /// </summary>
        [CLSCompliant(false)]
        public static List<LogEntry> GetEntriesSince(DateTime begin)
        {
            List<LogEntry> entries = GetEntries();
            List<LogEntry> result = new List<LogEntry>();

            foreach (LogEntry entry in entries)
            {
                // The comparison is strict, so an entry stamped exactly at begin is excluded.
                if (entry.Time > begin)
                {
                    result.Add(entry);
                }
            }

            return result;
        }

        /// <summary> Scavenges the reporting mode, the action we took, all the subactions, and the time from the given StreamReader </summary>
        private static List<LogEntry> PopulateLogEntries(StreamReader sr)
        {
            string line = null;
            List<LogEntry> entries = new List<LogEntry>();
            line = sr.ReadLine();
            while (line != null)
            {
                if (line.IndexOf("NEW LOG") != -1)
                {
                    LogEntry newEntry = new LogEntry();
                    line = sr.ReadLine();
                    // The timestamp is read from fixed columns in the form "HH:mm:ss? MM/dd/yyyy".
                    // Hours are at 0, minutes at 3, seconds at 6, month at 10, day at 13 and year
                    // at 16. A shorter or differently laid out line throws.
                    DateTime entryTime = new DateTime(Convert.ToInt32(line.Substring(16, 4), System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(line.Substring(10, 2), System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(line.Substring(13, 2), System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(line.Substring(0, 2), System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(line.Substring(3, 2), System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(line.Substring(6, 2), System.Globalization.CultureInfo.InvariantCulture));
                    newEntry.Time = entryTime;

                    // pick up the report mode
                    sr.ReadLine();
                    // A log that ends here gives an entry with the mode Unknown.
                    line = sr.ReadLine() ?? string.Empty;
                    // These checks are independent ifs, so if a line contains several mode
                    // phrases, the last match wins. A line with none leaves the mode Unknown.
                    if (line.IndexOf("Generic Mode") != -1)
                    {
                        newEntry.Mode = ReportMode.Generic;
                    }

                    if (line.IndexOf("Queued Mode") != -1)
                    {
                        newEntry.Mode = ReportMode.Queued;
                    }

                    if (line.IndexOf("Manifest Mode") != -1)
                    {
                        newEntry.Mode = ReportMode.Manifest;
                    }

                    if (line.IndexOf("Exception mode") != -1)
                    {
                        newEntry.Mode = ReportMode.Exception;
                    }

                    line = sr.ReadLine();
                    while (line != null)
                    {
                        if (line.Length != 0)
                        {
                            // The marker ends the inner loop while line still holds it, so the
                            // outer loop sees "NEW LOG" and starts the next entry without reading
                            // another line.
                            if (line.IndexOf("NEW LOG") == 0)
                            {
                                // At end of previous report.  Start new one next time through.
                                break;
                            }
                            else if (line.IndexOf("Reporting.") == 0)
                            {
                                newEntry.ReportAction = ReportAction.Reporting;
                            }
                            else if (line.IndexOf("Not reporting.") == 0)
                            {
                                newEntry.ReportAction = ReportAction.NotReporting;
                            }
                            else
                            {
                                // And then all the rest of the lines til we come to an empty one will be parsed
                                // back into tasks to be LogItems.  But we do have to check if it's the HTTP line
                                // or the server ES code
                                LogItem item = null;
                                if (line.IndexOf("Opening HTTP") == 0)
                                {
                                    // The text before the first colon becomes the request type and
                                    // the rest becomes the path. The two characters after the
                                    // colon are skipped, on the assumption that a space follows
                                    // it.
                                    item = new HttpRequestLogItem(
                                        line.Substring(0, line.IndexOf(":")),
                                        line.Substring(line.IndexOf(":") + 2, line.Length - line.IndexOf(":") - 2));
                                }
                                else if (line.IndexOf("StatusCode") == 0)
                                {
                                    // This takes everything after the first 12 characters, that is
                                    // after "StatusCode: ". A non-numeric remainder throws, and a
                                    // negative number is rejected by the StatusCodeLogItem
                                    // constructor.
                                    item = new StatusCodeLogItem(Convert.ToInt32(line.Substring(12, line.Length - 12), System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if (line.IndexOf("Opening server: ") == 0)
                                {
                                    // This takes the text after the 16-character prefix "Opening
                                    // server: ". An empty remainder makes the constructor throw.
                                    item = new OpenServerLogItem(line.Substring(16, line.Length - 16));
                                }
                                else
                                {
                                    // Any other non-empty line becomes a generic item that is
                                    // split at its first colon. A line that starts with a colon
                                    // throws, because the action would be empty.
                                    item = LogItem.Parse(line);
                                }

                                newEntry.Actions.Add(item);
                            }
                        }

                        line = sr.ReadLine();
                    }

                    entries.Add(newEntry);
                }
                else
                {
                    // eat the blank line
                    line = sr.ReadLine();
                }
            }

            return entries;
        }
    }
}
