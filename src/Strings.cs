namespace MS.ErrorReporting
{
    /// <summary> Messages of the exceptions the library throws </summary>
    internal static class ExceptionStrings
    {
        internal const string NullManifest = "The report details must not be null.";
        internal const string NoWatson = "The error reporting tool is not installed.";
        internal const string BadForceQueue = "Only the Regular, Signoff and Headless queues can be forced.";
        internal const string NoWatsonTrigger = "The report queue trigger tool was not found beside the error reporting tool.";
        internal const string BadLocation = "Unknown settings location.";
        internal const string CouldNotAccessRegistry = "The error reporting settings key could not be opened for writing.";
        internal const string InvalidReportMode = "Unknown report mode.";
        internal const string InvalidReportAction = "Unknown report action.";
        internal const string NoLogEntry = "The log entry must not be null.";
        internal const string NoLogAction = "A log item needs an action.";
        internal const string NullLogDetail = "The detail of a log item must not be null.";
        internal const string NoServer = "The server name must not be empty.";
        internal const string NegativeStatusCode = "A status code must not be negative.";
        internal const string EmptyMiniDumpPath = "The minidump path must not be empty.";
    }

    /// <summary> Formats of the lines that ShipTraceData writes for each assert or trace </summary>
    internal static class ShipAssertStrings
    {
        internal const string Time = "Time: {0}";
        internal const string Message = "Message: {0}";
        internal const string ManagedThread = "Managed thread: {0}";
        internal const string NativeThread = "Native thread: {0}";
    }
}
