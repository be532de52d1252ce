/*
 * Launches an external error-reporting program, found through the registry, in one of two ways.
 * Manifest mode writes a UTF-16 manifest file and passes its path. Exception mode builds a shared
 * memory block and passes the mapping handle to a child that inherits handles. Two static ring
 * buffers collect failed-assertion and trace records according to the behavior flags. Each report
 * can dump those buffers to side files that share one temp-path base with the manifest and are
 * added to the report's FilesToDelete list. The NoThrow helpers wrap a delegate in an exception
 * filter that sends an exception-mode report and lets the exception propagate.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using MS.ErrorReporting.Native;
using MS.ErrorReporting.MiniDump;
namespace MS.ErrorReporting
{
	public static class Watson
	{
		/// <summary>
		/// Keeps the most recent failed-assertion records, 150 by default, and is shared by every
		/// thread that calls ShipAssert; its ToString text becomes the .assert.txt side file.
		/// </summary>
		private static RingBuffer<ShipTraceData> shipAssertBuffer = new RingBuffer<ShipTraceData>(150);
		/// <summary>
		/// By default a failed assertion is only recorded in the buffer: no listener Fail, no
		/// report and no termination.
		/// </summary>
		private static ShipAssertBehaviorFlags shipAssertBehavior = ShipAssertBehaviorFlags.Log;
		private static RingBuffer<ShipTraceData> shipTraceBuffer = new RingBuffer<ShipTraceData>(150);
		/// <summary>
		/// By default traces go to the buffer and to OutputDebugString, but not to the Trace
		/// listeners.
		/// </summary>
		private static ShipTraceBehaviorFlags shipTraceBehavior = ShipTraceBehaviorFlags.Log | ShipTraceBehaviorFlags.OutputDebugString;
		/// <summary>
		/// Forwards directly to the buffer's Size, so RingBuffer decides what happens to existing
		/// records when the size changes.
		/// </summary>
		public static int AssertHistorySize {
			get {
				return Watson.shipAssertBuffer.Size;
			}
			set {
				Watson.shipAssertBuffer.Size = value;
			}
		}
		public static int TraceHistorySize {
			get {
				return Watson.shipTraceBuffer.Size;
			}
			set {
				Watson.shipTraceBuffer.Size = value;
			}
		}
		public static ShipAssertBehaviorFlags ShipAssertBehavior {
			get {
				return Watson.shipAssertBehavior;
			}
			set {
				Watson.shipAssertBehavior = value;
			}
		}
		public static ShipTraceBehaviorFlags ShipTraceBehavior {
			get {
				return Watson.shipTraceBehavior;
			}
			set {
				Watson.shipTraceBehavior = value;
			}
		}
		public static WatsonResult SendReport()
		{
			return Watson.SendReport(new ManifestModeReport());
		}
		/// <summary>
		/// Every file shares the base from GenerateManifestFileBase: base C:\Temp\1234.5.638000
		/// gives C:\Temp\1234.5.638000.dw for the manifest, .dmp for the dump, and .assert.txt and
		/// .trace.txt for the histories.
		/// </summary>
		public static WatsonResult SendReport(ManifestModeReport details)
		{
			if (details == null) {
				throw new ArgumentNullException("details", ExceptionStrings.NullManifest);
			}
			// Checked before any file is created, so a missing reporter throws without leaving
			// files in the temp folder.
			string watsonPath = Watson.GetWatsonPath();
			if (watsonPath == null) {
				throw new InvalidOperationException(ExceptionStrings.NoWatson);
			}
			string manifestFileBase = Watson.GenerateManifestFileBase();
			string manifestPath = manifestFileBase + ".dw";
			string miniDumpPath = manifestFileBase + ".dmp";
			// The dump is registered for deletion only when Write returns true, so a failed dump
			// adds no entry.
			if (details.IncludeMiniDump && MiniDumpWriter.Write(details, false, miniDumpPath)) {
				details.FilesToDelete.Add(new FileInfo(miniDumpPath));
			}
			if (details.IncludeAssertHistory) {
				string assertHistoryPath = manifestFileBase + ".assert.txt";
				// FileMode.CreateNew throws IOException if the file exists, so a second report
				// with the same process, thread and tick value fails instead of overwriting.
				using (FileStream fileStream = new FileStream(assertHistoryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
					using (StreamWriter streamWriter = new StreamWriter(fileStream)) {
						streamWriter.Write(Watson.shipAssertBuffer.ToString());
					}
				}
				details.FilesToDelete.Add(new FileInfo(assertHistoryPath));
			}
			if (details.IncludeTraceHistory) {
				string traceHistoryPath = manifestFileBase + ".trace.txt";
				using (FileStream fileStream = new FileStream(traceHistoryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
					using (StreamWriter streamWriter = new StreamWriter(fileStream)) {
						streamWriter.Write(Watson.shipTraceBuffer.ToString());
					}
				}
				details.FilesToDelete.Add(new FileInfo(traceHistoryPath));
			}
			// Generated only after the side-file steps have added their FilesToDelete entries;
			// moving it earlier would build the manifest before those entries exist.
			string manifest = details.GenerateManifest();
			// Encoding.Unicode writes the manifest as UTF-16 little-endian, while the history
			// files use StreamWriter's default UTF-8.
			using (StreamWriter streamWriter = new StreamWriter(new FileStream(manifestPath, FileMode.CreateNew, FileAccess.Write, FileShare.None), Encoding.Unicode)) {
				streamWriter.Write(manifest);
			}
			// Blocks the calling thread until the reporter exits, because the result comes from
			// its exit code.
			using (Process process = Process.Start(new ProcessStartInfo(Watson.GetWatsonPath(), string.Format(CultureInfo.InvariantCulture, "-d {0}", manifestPath)) {
				CreateNoWindow = true
			})) {
				process.WaitForExit();
				// When the exit code equals WatsonResult.Debug, a debugger is launched for this
				// process before the result is returned.
				if (process.ExitCode == (int)WatsonResult.Debug) {
					Watson.ProcessLaunchDebuggerRequest();
				}
				// Exit codes that are not WatsonResult members collapse to Unknown rather than being
				// cast into an undefined enum value.
				if (Enum.IsDefined(typeof(WatsonResult), process.ExitCode)) {
					return (WatsonResult)process.ExitCode;
				}
				return WatsonResult.Unknown;
			}
		}
		/// <summary>
		/// Exception mode writes no manifest or minidump; the report data travels in the shared
		/// memory block built below, while the history side files are written as in manifest mode.
		/// </summary>
		public static WatsonResult SendReport(ExceptionModeReport details)
		{
			if (details == null) {
				throw new ArgumentNullException("details");
			}
			StartupInfo startupInfo = default(StartupInfo);
			// CreateProcess requires cb to hold the structure's size; the other STARTUPINFO fields
			// stay zeroed.
			startupInfo.cb = (uint)Marshal.SizeOf(startupInfo);
			ProcessInformation processInformation = default(ProcessInformation);
			string manifestFileBase = Watson.GenerateManifestFileBase();
			if (details.IncludeAssertHistory) {
				string assertHistoryPath = manifestFileBase + ".assert.txt";
				using (FileStream fileStream = new FileStream(assertHistoryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
					using (StreamWriter streamWriter = new StreamWriter(fileStream)) {
						streamWriter.Write(Watson.shipAssertBuffer.ToString());
					}
				}
				details.FilesToDelete.Add(new FileInfo(assertHistoryPath));
			}
			if (details.IncludeTraceHistory) {
				string traceHistoryPath = manifestFileBase + ".trace.txt";
				using (FileStream fileStream = new FileStream(traceHistoryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
					using (StreamWriter streamWriter = new StreamWriter(fileStream)) {
						streamWriter.Write(Watson.shipTraceBuffer.ToString());
					}
				}
				details.FilesToDelete.Add(new FileInfo(traceHistoryPath));
			}
			using (ExceptionModeResources exceptionModeResources = details.BuildSharedMemoryBlock()) {
				// The mapping handle value goes on the command line, and bInheritHandles is true
				// so the child process can use that same handle value.
				if (!NativeMethods.CreateProcess(Watson.GetWatsonPath(), string.Format(CultureInfo.InvariantCulture, " -x -s {0}", exceptionModeResources.FileMapping.InteropReadyHandle), IntPtr.Zero, IntPtr.Zero, true, ProcessCreationFlags.NormalPriorityClass | ProcessCreationFlags.CreateDefaultErrorMode, IntPtr.Zero, IntPtr.Zero, ref startupInfo, out processInformation)) {
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				// Must run before the exit-code query below, which reads the process handle
				// through exceptionModeResources.WatsonProcess.
				exceptionModeResources.SetProcessInformation(processInformation);
				Process watsonProcess = Process.GetProcessById(processInformation.dwProcessId);
				// The wait uses the managed Process object, but the exit code is read through the
				// native handle from CreateProcess.
				watsonProcess.WaitForExit();
				int exitCode = 0;
				if (!NativeMethods.GetExitCodeProcess(exceptionModeResources.WatsonProcess, out exitCode)) {
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				// The debug request is read from the shared block's dialog state, not from the
				// exit code as in manifest mode.
				if (ExceptionModeReport.GetDialogStateFromWatson(exceptionModeResources) == CrashTimeDialogStates.Debug) {
					Watson.ProcessLaunchDebuggerRequest();
				}
				if (Enum.IsDefined(typeof(WatsonResult), exitCode)) {
					return (WatsonResult)exitCode;
				}
				return WatsonResult.Unknown;
			}
		}
		public static void ShipAssert(bool condition, string message)
		{
			Watson.ShipAssert(condition, message, null);
		}
		/// <summary>
		/// A true condition returns before the null check, so a null message throws only when the
		/// assertion fails. The enabled actions run in a fixed order: log, listener Fail, report,
		/// kill. Termination therefore comes after the report has been sent.
		/// </summary>
		public static void ShipAssert(bool condition, string message, ManifestModeReport details)
		{
			if (condition) {
				return;
			}
			if (message == null) {
				throw new ArgumentNullException("message");
			}
			if ((Watson.ShipAssertBehavior & ShipAssertBehaviorFlags.Log) == ShipAssertBehaviorFlags.Log) {
				// Each record stores both the managed and the native thread id with local time, so
				// entries can be matched to native threads in a dump.
				ShipTraceData data = new ShipTraceData(Thread.CurrentThread.ManagedThreadId, NativeMethods.GetCurrentThreadId(), message, DateTime.Now);
				Watson.shipAssertBuffer.AddData(data);
			}
			if ((Watson.ShipAssertBehavior & ShipAssertBehaviorFlags.ShowAssert) == ShipAssertBehaviorFlags.ShowAssert) {
				foreach (TraceListener traceListener in Trace.Listeners) {
					traceListener.Fail(message);
					if (Trace.AutoFlush) {
						traceListener.Flush();
					}
				}
			}
			if ((Watson.shipAssertBehavior & ShipAssertBehaviorFlags.SendReport) != 0) {
				// The two-argument overload passes null here, so it reports with default manifest
				// settings.
				if (details == null) {
					details = new ManifestModeReport();
				}
				if ((Watson.ShipAssertBehavior & ShipAssertBehaviorFlags.QueueMiniDump) == ShipAssertBehaviorFlags.QueueMiniDump) {
					// Sets the flag on the caller's details object, so a reused report object
					// keeps ForceOfflineMode on later sends.
					details.ReportingFlags |= ReportingFlags.ForceOfflineMode;
				}
				Watson.SendReport(details);
			}
			if ((Watson.ShipAssertBehavior & ShipAssertBehaviorFlags.EndProgramExecution) == ShipAssertBehaviorFlags.EndProgramExecution) {
				// Kill ends the process at once, with no finally blocks or finalizers; SendReport
				// has already waited for the reporter to exit.
				Process.GetCurrentProcess().Kill();
			}
		}
		public static void ShipTrace(string message)
		{
			// Unlike ShipAssert, the null check runs before any flag is examined, so a null
			// message always throws.
			if (message == null) {
				throw new ArgumentNullException("message");
			}
			if ((Watson.ShipTraceBehavior & ShipTraceBehaviorFlags.ClrTrace) == ShipTraceBehaviorFlags.ClrTrace) {
				foreach (TraceListener traceListener in Trace.Listeners) {
					traceListener.WriteLine(message);
					if (Trace.AutoFlush) {
						traceListener.Flush();
					}
				}
			}
			if ((Watson.ShipTraceBehavior & ShipTraceBehaviorFlags.Log) == ShipTraceBehaviorFlags.Log) {
				ShipTraceData data = new ShipTraceData(Thread.CurrentThread.ManagedThreadId, NativeMethods.GetCurrentThreadId(), message, DateTime.Now);
				Watson.shipTraceBuffer.AddData(data);
			}
			if ((Watson.ShipTraceBehavior & ShipTraceBehaviorFlags.OutputDebugString) == ShipTraceBehaviorFlags.OutputDebugString) {
				NativeMethods.OutputDebugString(message);
			}
		}
		public static void ForceReportQueue(ReportQueue queue)
		{
			// Only these three queues are accepted; the enum's integer value is passed to the
			// trigger program, for example "-f 1" if Signoff is 1.
			if (queue != ReportQueue.Regular && queue != ReportQueue.Signoff && queue != ReportQueue.Headless) {
				throw new InvalidOperationException(ExceptionStrings.BadForceQueue);
			}
			// The trigger program is looked for in the same directory as the reporter executable.
			string triggerPath = string.Format(CultureInfo.InvariantCulture, "{0}\\DWTrig20.exe", Path.GetDirectoryName(Watson.GetWatsonPath()));
			if (!File.Exists(triggerPath)) {
				throw new InvalidOperationException(ExceptionStrings.NoWatsonTrigger);
			}
			using (Process process = Process.Start(new ProcessStartInfo(triggerPath, string.Format(CultureInfo.InvariantCulture, "-f {0}", (int)queue)) {
				CreateNoWindow = true
			})) {
				process.WaitForExit();
			}
		}
		public static void ExceptionFilter(CodeBlock codeBlock, Filter filter)
		{
			if (codeBlock == null) {
				throw new ArgumentNullException("codeBlock");
			}
			if (filter == null) {
				throw new ArgumentNullException("filter");
			}
			FirstChanceHandler.ExceptionFilter(codeBlock, filter);
		}
		[CLSCompliant(false)]
		public static T ExceptionFilterForExpression<T>(ExpressionBlock<T> expression, T exceptionReturn, Filter filter)
		{
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}
			if (filter == null) {
				throw new ArgumentNullException("filter");
			}
			return FirstChanceHandler.ExceptionFilterForExpression<T>(expression, exceptionReturn, filter);
		}
		public static void NoThrowRegion(ExceptionModeReport report, CodeBlock codeBlock)
		{
			if (report == null)
			{
				throw new ArgumentNullException("report");
			}
			if (codeBlock == null)
			{
				throw new ArgumentNullException("codeBlock");
			}
			// The filter sends the exception-mode report and returns Propagate, so the exception
			// continues after reporting; the same report object serves every exception that
			// reaches this filter.
			Watson.ExceptionFilter(codeBlock, excep => 
			{
				Watson.SendReport(report);
				return ExceptionResult.Propagate;
			});
		}
		public static void NoThrowRegion(CodeBlock codeBlock)
		{
			Watson.NoThrowRegion(new ExceptionModeReport(), codeBlock);
		}
		[CLSCompliant(false)]
		public static T NoThrowExpression<T>(ExceptionModeReport report, ExpressionBlock<T> expression, T exceptionReturn)
		{
			if (report == null)
			{
				throw new ArgumentNullException("report");
			}
			if (expression == null)
			{
				throw new ArgumentNullException("expression");
			}
			return Watson.ExceptionFilterForExpression<T>(expression, exceptionReturn, excep => 
			{
				Watson.SendReport(report);
				return ExceptionResult.Propagate;
			});
		}
		[CLSCompliant(false)]
		public static T NoThrowExpression<T>(ExpressionBlock<T> expression, T exceptionReturn)
		{
			return Watson.NoThrowExpression<T>(new ExceptionModeReport(), expression, exceptionReturn);
		}
		[CLSCompliant(false)]
		public static T NoThrowExpression<T>(ExpressionBlock<T> expression)
		{
			// Uses default(T) as exceptionReturn, for example 0 for int or null for reference
			// types.
			return Watson.NoThrowExpression<T>(expression, default(T));
		}
		private static string GetWatsonPath()
		{
			// A 4-byte IntPtr means a 32-bit process, which reads the key under its own registry
			// view; otherwise the key is read under the Wow6432Node view with a different value
			// name. A missing key or a non-string value gives null.
			if (Marshal.SizeOf(typeof(IntPtr)) == 4) {
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\PCHealth\\ErrorReporting\\DW\\Installed", false)) {
					if (registryKey == null) {
						return null;
					}
					return registryKey.GetValue("DW0200") as string;
				}
			}
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\PCHealth\\ErrorReporting\\DW\\Installed", false)) {
				if (registryKey == null) {
					return null;
				}
				return registryKey.GetValue("DW0201") as string;
			}
		}
		private static string GenerateManifestFileBase()
		{
			// Tries TEMP, then TMP, then USERPROFILE. If all three are empty, string.Format
			// renders the null as an empty string and the base begins with a backslash.
			string tempFolder = Environment.GetEnvironmentVariable("TEMP");
			if (string.IsNullOrEmpty(tempFolder)) {
				tempFolder = Environment.GetEnvironmentVariable("TMP");
			}
			if (string.IsNullOrEmpty(tempFolder)) {
				tempFolder = Environment.GetEnvironmentVariable("USERPROFILE");
			}
			long ticks = DateTime.Now.Ticks;
			int id = Process.GetCurrentProcess().Id;
			int managedThreadId = Thread.CurrentThread.ManagedThreadId;
			// Process id, managed thread id and tick count make the base distinct per thread and
			// moment, for example TEMP C:\Temp, pid 1234, thread 5, ticks 638000 give
			// C:\Temp\1234.5.638000.
			return string.Format(CultureInfo.InvariantCulture, "{0}\\{1}.{2}.{3}", tempFolder, id, managedThreadId, ticks);
		}
		private static void ProcessLaunchDebuggerRequest()
		{
			Debugger.Launch();
		}
	}
}
