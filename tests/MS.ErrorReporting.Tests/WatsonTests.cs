/*
 * Tests the static Watson entry points. Exception filters run a callback before the stack unwinds,
 * then swallow or rethrow. ShipTrace is routed to the process-wide CLR trace listeners. Report and
 * dump calls reject bad arguments or missing setup. A ManifestModeReport is written out as
 * manifest text. Shared statics that a test changes are restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using MS.ErrorReporting.MiniDump;
using Xunit;

namespace MS.ErrorReporting.Tests
{
    public class WatsonTests
    {
        /// <summary>
        /// Write is ignored, so Lines holds only what arrives through WriteLine.
        /// </summary>
        private sealed class RecordingListener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { Lines.Add(message); }
        }

        [Fact]
        public void ExceptionFilterRunsTheFilterBeforeUnwindingAndSwallows()
        {
            List<string> order = new List<string>();
            Exception seen = null;
            InvalidOperationException thrown = new InvalidOperationException("boom");

            Watson.ExceptionFilter(() =>
            {
                try { throw thrown; }
                finally { order.Add("finally"); }
            }, ex => { seen = ex; order.Add("filter"); return ExceptionResult.Swallow; });

            Assert.Same(thrown, seen);
            // The filter is logged before the finally block, which shows it runs while the
            // throwing frame is still on the stack; Swallow makes ExceptionFilter return normally.
            Assert.Equal(new[] { "filter", "finally" }, order);
        }

        [Fact]
        public void ExceptionFilterPropagatesTheSameException()
        {
            InvalidOperationException thrown = new InvalidOperationException("boom");

            Exception caught = Assert.Throws<InvalidOperationException>(() =>
                Watson.ExceptionFilter(() => { throw thrown; }, ex => ExceptionResult.Propagate));

            // Propagate rethrows the original instance, not a wrapping exception.
            Assert.Same(thrown, caught);
        }

        [Fact]
        public void ExceptionFilterForExpressionReturnsValueOrExceptionReturn()
        {
            int calls = 0;
            Filter swallow = ex => { calls++; return ExceptionResult.Swallow; };
            FormatException thrown = new FormatException();

            // No exception means the value 5 comes back and the filter is never called, so calls
            // stays 0.
            Assert.Equal(5, Watson.ExceptionFilterForExpression(() => 5, -1, swallow));
            Assert.Equal(0, calls);
            // On a throw that the filter swallows, the given exception return -1 comes back and
            // the filter has run once.
            Assert.Equal(-1, Watson.ExceptionFilterForExpression<int>(() => { throw thrown; }, -1, swallow));
            Assert.Equal(1, calls);
            Assert.Same(thrown, Assert.Throws<FormatException>(() =>
                Watson.ExceptionFilterForExpression<int>(() => { throw thrown; }, -1, ex => ExceptionResult.Propagate)));
        }

        [Fact]
        public void ShipTraceWithClrTraceReachesTheTraceListeners()
        {
            RecordingListener listener = new RecordingListener();
            ShipTraceBehaviorFlags old = Watson.ShipTraceBehavior;
            Trace.Listeners.Add(listener);
            try
            {
                // Trace.Listeners and ShipTraceBehavior are process-wide, so the finally block
                // below removes the listener and restores the old behavior even when an assert
                // fails.
                Watson.ShipTraceBehavior = ShipTraceBehaviorFlags.ClrTrace;
                Watson.ShipTrace("disk almost full");
                Assert.Throws<ArgumentNullException>(() => Watson.ShipTrace(null));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                Watson.ShipTraceBehavior = old;
            }

            Assert.Equal(new[] { "disk almost full" }, listener.Lines);
        }

        [Fact]
        public void CallsAreCheckedBeforeAnythingNativeRuns()
        {
            // Both the native and Wow6432Node PCHealth trees under LocalMachine are removed, and
            // with them gone ForceReportQueue throws InvalidOperationException.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Wow6432Node\\Microsoft\\PCHealth", false);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Microsoft\\PCHealth", false);

            Assert.Throws<InvalidOperationException>(() => Watson.ForceReportQueue(ReportQueue.Admin));
            Assert.Throws<ArgumentNullException>(() => Watson.SendReport((ManifestModeReport)null));
            Assert.Throws<ArgumentNullException>(() => Watson.SendReport((ExceptionModeReport)null));
            // A report with nothing set is refused with InvalidOperationException, unlike the null
            // cases, which are ArgumentNullException.
            Assert.Throws<InvalidOperationException>(() => Watson.SendReport(new ManifestModeReport()));
            Assert.Throws<ArgumentNullException>(() => Watson.ShipAssert(false, null));
            // An empty dump path is ArgumentOutOfRangeException, while a null report with a valid
            // path is ArgumentNullException.
            Assert.Throws<ArgumentOutOfRangeException>(() => MiniDumpWriter.Write(new ManifestModeReport(), false, ""));
            Assert.Throws<ArgumentNullException>(() => MiniDumpWriter.Write(null, false, "x.dmp"));
        }

        [Fact]
        public void ManifestListsFlagsFilesToDeleteAndDialogTexts()
        {
            ManifestModeReport report = new ManifestModeReport();
            report.ReportingFlags = ReportingFlags.ForceOfflineMode | ReportingFlags.DeleteFiles;
            report.FilesToDelete.Add(new FileInfo("/tmp/report.dmp"));
            report.MainDialogStrings.Caption = "Sorry";
            report.FinalDialogStrings = new UI.FinalDialogStrings { Text = "Thanks" };
            // A null DetailsDialogStrings writes no Details lines.
            report.DetailsDialogStrings = null;

            // Each entry is key=value ending in CRLF, in the order flags, files to delete, main,
            // final. The combined flags appear as the decimal 9, and Main strings left unset are
            // left out.
            Assert.Equal("ReportingFlags=9\r\nFilesToDelete=/tmp/report.dmp\r\nMain_Caption=Sorry\r\nFinal_Text=Thanks\r\n",
                report.GenerateManifest());
        }
    }
}
