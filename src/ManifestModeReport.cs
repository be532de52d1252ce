namespace MS.ErrorReporting
{
    /// <summary> A report that Watson.SendReport hands to the reporting tool as a manifest file </summary>
    public sealed class ManifestModeReport : ErrorReport
    {
        public ManifestModeReport()
        {
        }

        public bool IncludeMiniDump
        {
            get { return this.includeMiniDump; }
            set { this.includeMiniDump = value; }
        }

        private bool includeMiniDump = false;
    }
}
