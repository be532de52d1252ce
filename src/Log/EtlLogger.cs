namespace MS.ErrorReporting.Log
{
    using System;

    /// <summary>
    /// These are bit flags; a value of 7 combines all three.
    /// </summary>
    [Flags]
    public enum LoggingFlags
    {
        /// <summary>
        /// 0 Flag indicates no flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// If enabled, excludes function parameters from core logging messages.
        /// </summary>
        NoParameterLog = 1,

        /// <summary>
        /// If enabled, excludes internal logging processes around bucketing that under too much
        /// concern will prevent the logging of Report creation.
        /// </summary>
        NoBucketLog = 2,

        ResponseLog = 4,
    }
}
