using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using MS.ErrorReporting.Log;
using MS.ErrorReporting.MiniDump;
using Xunit;

namespace MS.ErrorReporting.Tests
{
    using ReportMode = MS.ErrorReporting.Log.ReportMode;

    /// <summary>
    /// The jobs that run through the stand-ins of stubs/: the reporting tool (dw20) and its
    /// trigger, kernel32 and dbghelp. TEMP and temp name the same folder (test.runsettings).
    /// </summary>
    public class ReportingToolTests : IDisposable
    {
        private static readonly string Temp = Environment.GetEnvironmentVariable("TEMP");
        private static readonly string Tools = "/tmp/ms-errorreporting-tests/tools/";
        private static readonly string Seen = "/tmp/ms-errorreporting-tests/seen/";
        private static readonly string StandInTool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dw20");

        private readonly ShipAssertBehaviorFlags oldAssertBehavior = Watson.ShipAssertBehavior;
        private readonly int oldTraceHistorySize = Watson.TraceHistorySize;

        public ReportingToolTests()
        {
            foreach (string folder in new[] { Temp, Tools, Seen })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
                Directory.CreateDirectory(folder);
            }
            Register(StandInTool);
        }

        public void Dispose()
        {
            Watson.ShipAssertBehavior = oldAssertBehavior;
            Watson.TraceHistorySize = oldTraceHistorySize;
        }

        private static void Register(string toolPath)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\PCHealth\\ErrorReporting\\DW\\Installed"))
            {
                key.SetValue("DW0201", toolPath);
            }
        }

        /// <summary> A reporting tool of the test's own: a shell script </summary>
        private static string Tool(string name, string body)
        {
            string path = Tools + name;
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        /// <summary> A tool that keeps a copy of the history files and succeeds </summary>
        private static string CopyingTool()
        {
            return Tool("copy", "cp \"$TEMP\"/*.txt " + Seen);
        }

        /// <summary> The lines of the one manifest handed to the tool </summary>
        private static string[] ManifestLines()
        {
            return File.ReadAllText(Assert.Single(Directory.GetFiles(Temp, "*.dw"))).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static List<string> FilesToDelete(string[] manifest)
        {
            return manifest.Where(line => line.StartsWith("FilesToDelete=")).Select(line => line.Substring(14).Replace('\\', '/')).ToList();
        }

        [Fact]
        public void ShipTraceHistoryGoesIntoTheReportKeepingOnlyTheNewest()
        {
            Watson.TraceHistorySize = 2;
            Watson.ShipTrace("opening file");
            Watson.ShipTrace("reading header");
            Watson.ShipTrace("header too short");
            Register(CopyingTool());

            Assert.Equal(WatsonResult.Success, Watson.SendReport(new ManifestModeReport { IncludeTraceHistory = true }));

            string history = File.ReadAllText(Assert.Single(Directory.GetFiles(Seen, "*.trace.txt")));
            Assert.DoesNotContain("opening file", history);
            Assert.Contains("Message: reading header", history);
            Assert.Contains("Message: header too short", history);
        }

        [Fact]
        public void FailedShipAssertSendsAnOfflineReportWithTheAssertHistory()
        {
            Watson.ShipAssertBehavior = ShipAssertBehaviorFlags.Log | ShipAssertBehaviorFlags.SendReport | ShipAssertBehaviorFlags.QueueMiniDump;
            Register(CopyingTool());

            Watson.ShipAssert(true, "count went negative");
            Assert.Empty(Directory.GetFiles(Temp, "*.dw"));

            Watson.ShipAssert(false, "count went negative", new ManifestModeReport { IncludeAssertHistory = true });

            string[] manifest = ManifestLines();
            Assert.Equal("ReportingFlags=" + (int)ReportingFlags.ForceOfflineMode, manifest[0]);
            Assert.EndsWith(".assert.txt", Assert.Single(FilesToDelete(manifest)));
            Assert.Contains("Message: count went negative", File.ReadAllText(Assert.Single(Directory.GetFiles(Seen, "*.assert.txt"))));
        }

        [Fact]
        public void ManifestReportListsItsFilesWhichTheToolDeletesAndExitCodesMapToResults()
        {
            ManifestModeReport report = new ManifestModeReport { IncludeMiniDump = true, IncludeAssertHistory = true, IncludeTraceHistory = true };
            report.MainDialogStrings.Caption = "Import failed";

            Assert.Equal(WatsonResult.Success, Watson.SendReport(report));

            string[] manifest = ManifestLines();
            List<string> files = FilesToDelete(manifest);
            Assert.Equal(new List<string> { ".dmp", ".txt", ".txt" }, files.Select(Path.GetExtension).ToList());
            Assert.EndsWith(".assert.txt", files[1]);
            Assert.EndsWith(".trace.txt", files[2]);
            Assert.All(files, file => Assert.False(File.Exists(file)));
            Assert.Contains("Main_Caption=Import failed", manifest);

            Register(Tool("fail", "exit 1"));
            Assert.Equal(WatsonResult.Fail, Watson.SendReport());
            Register(Tool("odd", "exit 7"));
            Assert.Equal(WatsonResult.Unknown, Watson.SendReport());
        }

        [Fact]
        public void ExceptionModeReportsGoThroughTheSharedBlock()
        {
            ExceptionModeReport report = new ExceptionModeReport { IncludeTraceHistory = true, CrashTimeDialogStates = CrashTimeDialogStates.Quit | CrashTimeDialogStates.Restart };
            Assert.Equal(WatsonResult.Success, Watson.SendReport(report));
            Assert.False(File.Exists(report.FilesToDelete[0].FullName.Replace('\\', '/')));

            InvalidOperationException thrown = new InvalidOperationException("boom");
            Assert.Same(thrown, Assert.Throws<InvalidOperationException>(() => Watson.NoThrowRegion(() => { throw thrown; })));
            Assert.Equal(42, Watson.NoThrowExpression(() => 42));

            List<LogEntry> entries = DebugLog.GetEntries();
            Assert.Equal(new List<ReportMode> { ReportMode.Exception, ReportMode.Exception }, entries.Select(entry => entry.Mode).ToList());
            Assert.Single(entries[0].Actions);
            Assert.Empty(entries[1].Actions);
        }

        [Fact]
        public void ForceReportQueueRunsTheTriggerBesideTheTool()
        {
            Watson.ForceReportQueue(ReportQueue.Regular);

            Register(Tool("lonely", "exit 0"));
            Assert.Throws<InvalidOperationException>(() => Watson.ForceReportQueue(ReportQueue.Regular));
        }

        [Fact]
        public void MiniDumpWriterWritesAMinidump()
        {
            string path = Temp + "crash.dmp";

            Assert.True(MiniDumpWriter.Write(new ManifestModeReport(), false, path));

            byte[] dump = File.ReadAllBytes(path);
            Assert.Equal("MDMP", System.Text.Encoding.ASCII.GetString(dump, 0, 4));
        }

        [Fact]
        public void DebugLogListsTheReportsTheToolHandled()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);

            Watson.SendReport(new ManifestModeReport { IncludeTraceHistory = true });
            Watson.SendReport(new ExceptionModeReport());

            List<LogEntry> entries = DebugLog.GetEntriesSince(before);
            Assert.Equal(new List<ReportMode> { ReportMode.Manifest, ReportMode.Exception }, entries.Select(entry => entry.Mode).ToList());
            Assert.All(entries, entry => Assert.Equal(ReportAction.Reporting, entry.ReportAction));
            Assert.Equal("Deleted file", Assert.Single(entries[0].Actions).Action);
        }
    }
}
