using System;
using System.IO;
using Microsoft.Win32;
using MS.ErrorReporting.Log;

namespace MS.ErrorReporting.Example
{
    /// <summary>
    /// Calls each of the library's jobs once and prints what comes back. The reporting tool is the
    /// stand-in from stubs/, copied beside this program.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // What installing the reporting tool would do: register its path.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\PCHealth\\ErrorReporting\\DW\\Installed"))
            {
                key.SetValue("DW0201", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dw20"));
            }

            Console.WriteLine("ShipTrace, then a failed ShipAssert that sends a report:");
            Watson.ShipTrace("starting import");
            Watson.ShipAssertBehavior = ShipAssertBehaviorFlags.Log | ShipAssertBehaviorFlags.SendReport;
            Watson.ShipAssert(false, "count went negative");

            ManifestModeReport report = new ManifestModeReport { IncludeTraceHistory = true, IncludeAssertHistory = true, IncludeMiniDump = true };
            report.MainDialogStrings.Caption = "Import failed";
            Console.WriteLine("Manifest report: " + Watson.SendReport(report));

            try
            {
                Watson.NoThrowRegion(() => { throw new InvalidOperationException("import crashed"); });
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine("NoThrowRegion reported and let through: " + ex.Message);
            }

            int parsed = Watson.ExceptionFilterForExpression(() => int.Parse("twelve"), -1, ex => ExceptionResult.Swallow);
            Console.WriteLine("ExceptionFilterForExpression swallowed and returned: " + parsed);

            Watson.ForceReportQueue(ReportQueue.Regular);
            Console.WriteLine("Forced the Regular queue");

            WatsonSettings settings = new WatsonSettings { ReporteeName = "Example user" };
            settings.Save(SettingsLocation.CurrentUserRegistry);
            Console.WriteLine("Merged settings, ReporteeName: " + WatsonSettings.GetSettings().ReporteeName);

            DebugLog.Enabled = true;
            Console.WriteLine("DebugLog.Enabled after turning it on: " + DebugLog.Enabled);
            DebugLog.Enabled = false;
            Console.WriteLine("DebugLog.Enabled after turning it off: " + DebugLog.Enabled);

            foreach (LogEntry entry in DebugLog.GetEntries())
            {
                Console.Write("dw.log entry:\n" + entry);
            }
        }
    }
}
