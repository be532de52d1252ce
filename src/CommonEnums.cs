namespace MS.ErrorReporting
{
    using System;

    public delegate void CodeBlock();

    [Flags]
    public enum CrashTimeDialogStates
    {
        /// <summary>
        /// No buttons appear on the crash-time dialog.
        /// </summary>
        None = 0,

        /// <summary>
        /// Only the Quit button appears on the dialog.
        /// </summary>
        Quit = 1,

        /// <summary>
        /// Only the Restart program button appears on the dialog.
        /// </summary>
        Restart = 2,

        /// <summary>
        /// Only the Recover button appears on the dialog.
        /// </summary>
        Recover = 4,

        /// <summary>
        /// There are now only three options for instructing ErrorReporting as to what buttons are
        /// enabled on the dialog.
        /// </summary>
        Unused = 8,

        /// <summary>
        /// Only the Debug button appears on the dialog.
        /// </summary>
        Debug = 16,
        /// <summary>
        /// All also includes Unused, so its value is 31, not 23.
        /// </summary>
        All = Quit | Restart | Recover | Unused | Debug
    }

    [Flags]
    public enum ExceptionModeFlags : int
    {
        /// <summary>
        /// 0 Flag indicates no flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// Check the signature of the report.
        /// </summary>
        CheckSignature = 1,

        /// <summary>
        /// Tag the command line.
        /// </summary>
        TagCommandLine = 2,

        /// <summary>
        /// This flag has value 4; the combination CheckSignature | TagCommandLine | DefaultQuit
        /// gives 7.
        /// </summary>
        DefaultQuit = 4,

        /// <summary>
        /// Keep a mini-dump.
        /// </summary>
        KeepMiniDump = 8
    }

    /// <summary>
    /// Tells a Filter whether a caught exception should be swallowed or thrown again.
    /// </summary>
    public enum ExceptionResult
    {
        Swallow,
        Propagate
    }

    [CLSCompliant(false)]
    public delegate T ExpressionBlock<T>();
    public delegate ExceptionResult Filter(Exception ex);

    /// <summary>
    /// ReportMode indicates the type of report.  An Exception Report is a program crash.
    /// A Manifest is generated when user's call ErrorReporting::GenerateReport().  A Generic
    /// report is generated manually as a client through the interop API csGenerateGenericReport.
    /// 
    /// Finally, a user can also opt to write the report for upload at a later time.  For this reason
    /// there is a QueuedReport mode.
    /// </summary>
    public enum ReportMode
    {
        /// <summary>
        /// An unknown report type, eg. coming from some upgrade scenario
        /// </summary>
        Unknown,

        /// <summary>
        /// Report typically generated as a result from a program crash.
        /// </summary>
        Exception,

        /// <summary>
        /// A manifest is typically generated as a result of programmatic generation of reports
        /// against selected state mapped to as manifest.
        /// eg: ErrorReporting::GenerateReport();
        /// </summary>
        Manifest,

        /// <summary>
        /// As client invoked API to generate a report upon EndCallback execution
        /// </summary>
        Generic,
        
        /// <summary>
        /// Any report which has been written to the queue for reporting at some time later, and
        /// which should be sent automatically by a daemon process.
        /// </summary>
        Queued
    }

    /// <summary>
    /// These values are powers of two but the enum is not marked Flags, so combining them gives
    /// values with no named member.
    /// </summary>
    public enum ReportQueue
    {
        // "Report" folder:  sometimes called the "_volatile"or “Regular” queue.  Anything we scan
        // should be in here by default unless otherwise specified.
        Regular = 1,

        // Special “System” queue on some machines only (usually under Vista).
        Signoff = 2,

        // Not in service and not sure how to handle this.  Only creates a folder policy for it.  We
        // don’t even report the location in the registry as of yet.
        Headless = 4,

        // Called 'BugCheck' in the ShipAssert case, admin queue for the device driver folder.  We
        // defined a queue so we could put them in the $sys$ when scanning instead of %temp%.
        Admin = 8
    }

    /// <summary>
    /// Each bit is independent; for example, DeleteFiles | IgnoreHkcu equals 3. ForceOfflineMode
    /// and DenyOfflineMode are separate bits, and the code shown gives no rule for when both are
    /// set.
    /// </summary>
    [Flags]
    public enum ReportingFlags
    {
        /// <summary>
        /// Empty flag represents nothing.
        /// </summary>
        None = 0,

        /// <summary>
        /// DELETE_FILES_NOW
        /// </summary>
        DeleteFiles = 1,

        /// <summary>
        /// The IGNORE_HKCU flag causes all reads and writes to policy and settings to take place
        /// strictly in HKLM even in situations where usually we would read from HKCU.
        /// </summary>
        IgnoreHkcu = 2,

        /// <summary>
        /// New to Compat2, allows any caller to write path data to the admin queue by setting a 
        /// new ER_QUEUE reporting flag in the reporting policy.  In addition to reporting policy 
        /// to the queue, this also enables strong naming and embedded signing to the AppFolder 
        /// which is required by Admin Queue policy.
        /// </summary>
        ForceToAdminQueue = 4,

        /// <summary>
        /// Represents whether to generate an offline report without respect to GetOfflineModePolicy.
        /// </summary>
        ForceOfflineMode = 8,

        /// <summary>
        /// Represents whether to deny generating an offline report without respect to GetOfflineModePolicy.
        /// </summary>
        DenyOfflineMode = 16,

        /// <summary>
        /// Represents whether to explicitly exclude HEAP pages from the cab
        /// </summary>
        NoHeapCollection = 32,
        
        /// <summary>
        /// Represents whether to explicitly exclude Second level data from the cab.
        /// This flags primarily used for various non-external upload scenarios
        /// </summary>
        NoSecondLevelCollection = 64,

        /// <summary>
        /// Explicit block from HKLM\SOFTWARE\Microsoft\PCHealth\ErrorReporting^\UploadMode
        /// </summary>
        NeverUpload = 128,

        /// <summary>
        /// If the user can not create the WatsonUri, say due to lack of permissions, then do not
        /// provide UI to the user, silently terminate the data collection.
        /// </summary>
        DontPromptIfCantReport = 256,
        /// <summary>
        /// Disables default .cab content limits to allow for large uploads.
        /// </summary>
        NoDefaultCabLimit = 512,
    }

    /// <summary>
    /// The values 0 to 3 are explicit, so existing numeric uses keep their meaning if members are
    /// reordered.
    /// </summary>
    public enum SettingsLocation
    {
        CurrentUserPolicy = 0,
        LocalMachinePolicy = 1,
        CurrentUserRegistry = 2,
        LocalMachineRegistry = 3
    }

    [Flags]
    public enum ShipAssertBehaviorFlags
    {
        /// <summary>
        /// 0x00 Specifies that the default behavior should be used.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// 0x01 Causes a call to Trace.Log when the shipping assert fires.
        /// </summary>
        Log = 1,

        /// <summary>
        /// 0x02 Displays the assert dialog.
        /// </summary>
        ShowAssert = 2,

        /// <summary>
        /// 0x04 Causes the report to be sent.
        /// </summary>
        SendReport = 4,

        /// <summary>
        /// 0x08 Causes the minidump to be queued.
        /// </summary>
        QueueMiniDump = 8,

        /// <summary>
        /// 0x10 Ends program execution.
        /// </summary>
        EndProgramExecution = 16
    }

    [Flags]
    public enum ShipTraceBehaviorFlags
    {
        /// <summary>
        /// 0x00 Specifies that the default behavior should be used, i.e., the trace is 
        /// redirected to the clr.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// 0x01 Causes a call to Trace.Log when the trace fires.
        /// </summary>
        Log = 1,

        /// <summary>
        /// 0x02 Directs the trace to the .Net Clr Trace.
        /// </summary>
        ClrTrace = 2,

        /// <summary>
        /// 0x04 Directs the trace to the OutputDebugString native trace.
        /// </summary>
        OutputDebugString = 4,
    }

    /// <summary>
    /// Debug is 0x10, the same value as CrashTimeDialogStates.Debug; Unknown is -1, so it can be
    /// kept apart from the zero value Success.
    /// </summary>
    public enum WatsonResult
    {
        Unknown = -1,
        Success = 0,
        Fail = 1,
        Debug = 0x00000010
    }
}
