using System;
using System.Collections.Generic;
using System.IO;
using MS.ErrorReporting.Log;
using Xunit;

namespace MS.ErrorReporting.Tests
{
    using ReportMode = MS.ErrorReporting.Log.ReportMode;

    public class DebugLogTests : IDisposable
    {
        private const string Log =
            "NEW LOG\r\n" +
            "09:15:30, 03/04/2025\r\n" +
            "Watson 2\r\n" +
            "Running in Manifest Mode\r\n" +
            "Reporting.\r\n" +
            "Opening HTTP GET: /upload/report\r\n" +
            "StatusCode: 200\r\n" +
            "Opening server: reports.invalid\r\n" +
            "Sending File: a:b.txt\r\n" +
            "\r\n" +
            "NEW LOG\r\n" +
            "10:00:00, 03/04/2025\r\n" +
            "Watson 2\r\n" +
            "Running in Exception mode\r\n" +
            "Not reporting.\r\n" +
            "NEW LOG\r\n" +
            "11:00:00, 03/04/2025\r\n" +
            "Watson 2\r\n" +
            "Generic Mode\r\n" +
            "NEW LOG\r\n" +
            "12:00:00, 03/04/2025\r\n" +
            "Watson 2\r\n" +
            "Queued Mode\r\n" +
            "NEW LOG\r\n" +
            "13:00:00, 03/04/2025\r\n" +
            "Watson 2\r\n" +
            "Some other mode\r\n";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "dwlog" + Guid.NewGuid().ToString("N"));
        private readonly string oldTemp = Environment.GetEnvironmentVariable("temp");

        public DebugLogTests()
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("temp", folder + "/");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("temp", oldTemp);
            Directory.Delete(folder, true);
        }

        private void WriteLog(string text)
        {
            File.WriteAllText(folder + "/\\dw.log", text);
        }

        [Fact]
        public void GetEntriesParsesEveryReportOfTheLog()
        {
            WriteLog(Log);

            List<LogEntry> entries = DebugLog.GetEntries();

            Assert.Equal(new List<ReportMode> { ReportMode.Manifest, ReportMode.Exception, ReportMode.Generic, ReportMode.Queued, ReportMode.Unknown },
                entries.ConvertAll(e => e.Mode));
            LogEntry first = entries[0];
            Assert.Equal(new DateTime(2025, 3, 4, 9, 15, 30), first.Time);
            Assert.Equal(ReportAction.Reporting, first.ReportAction);
            Assert.Equal(ReportAction.NotReporting, entries[1].ReportAction);
            Assert.Equal(4, first.Actions.Count);
            HttpRequestLogItem http = Assert.IsType<HttpRequestLogItem>(first.Actions[0]);
            Assert.Equal("Opening HTTP GET", http.RequestType);
            Assert.Equal("/upload/report", http.Path);
            Assert.Equal(200, Assert.IsType<StatusCodeLogItem>(first.Actions[1]).StatusCode);
            Assert.Equal("reports.invalid", Assert.IsType<OpenServerLogItem>(first.Actions[2]).Server);
            LogItem plain = first.Actions[3];
            Assert.Equal(typeof(LogItem), plain.GetType());
            Assert.Equal("Sending File", plain.Action);
            Assert.Equal(" a:b.txt", plain.Detail);
            Assert.Empty(entries[1].Actions);
        }

        [Fact]
        public void GetEntriesSinceKeepsOnlyLaterEntries()
        {
            WriteLog(Log);

            List<LogEntry> since = DebugLog.GetEntriesSince(new DateTime(2025, 3, 4, 11, 0, 0));

            Assert.Equal(new List<ReportMode> { ReportMode.Queued, ReportMode.Unknown }, since.ConvertAll(e => e.Mode));
        }

        [Fact]
        public void NoLogFileGivesNoEntries()
        {
            Assert.Empty(DebugLog.GetEntries());
            Assert.Empty(DebugLog.GetEntriesSince(DateTime.MinValue));
        }

        [Fact]
        public void MalformedItemsAreRejected()
        {
            WriteLog("NEW LOG\r\n09:15:30, 03/04/2025\r\nWatson 2\r\nManifest Mode\r\nStatusCode: -4\r\n");
            Assert.Throws<ArgumentOutOfRangeException>(() => DebugLog.GetEntries());

            Assert.Throws<ArgumentException>(() => LogItem.Parse(null));
            Assert.Throws<ArgumentException>(() => LogItem.Parse(": no action"));
            Assert.Throws<ArgumentException>(() => new OpenServerLogItem(""));
            LogItem bare = LogItem.Parse("Done");
            Assert.Equal("Done", bare.Action);
            Assert.Equal("", bare.Detail);
        }

        [Fact]
        public void LogEntryRejectsUndefinedModesAndActions()
        {
            LogEntry entry = new LogEntry();
            entry.Mode = ReportMode.Exception;
            entry.Mode = ReportMode.Manifest;
            Assert.Equal(ReportMode.Manifest, entry.Mode);
            Assert.ThrowsAny<ArgumentException>(() => entry.Mode = (ReportMode)42);
            Assert.Throws<ArgumentOutOfRangeException>(() => entry.ReportAction = (ReportAction)2);
            Assert.Equal(ReportMode.Manifest, entry.Mode);
        }
    }
}
