using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MS.ErrorReporting.UI;

namespace MS.ErrorReporting
{
    /// <summary> What a manifest-mode and an exception-mode report have in common </summary>
    public abstract class ErrorReport
    {
        public bool IncludeAssertHistory
        {
            get { return this.includeAssertHistory; }
            set { this.includeAssertHistory = value; }
        }

        public bool IncludeTraceHistory
        {
            get { return this.includeTraceHistory; }
            set { this.includeTraceHistory = value; }
        }

        /// <summary> Files the reporting tool deletes once it has handled the report </summary>
        public List<FileInfo> FilesToDelete
        {
            get { return this.filesToDelete; }
        }

        public ReportingFlags ReportingFlags
        {
            get { return this.reportingFlags; }
            set { this.reportingFlags = value; }
        }

        public MainDialogStrings MainDialogStrings
        {
            get { return this.mainDialogStrings; }
            set { this.mainDialogStrings = value; }
        }

        public DetailsDialogStrings DetailsDialogStrings
        {
            get { return this.detailsDialogStrings; }
            set { this.detailsDialogStrings = value; }
        }

        public ReportContentsDialogStrings ReportContentsDialogStrings
        {
            get { return this.reportContentsDialogStrings; }
            set { this.reportContentsDialogStrings = value; }
        }

        public SecondLevelDialogStrings SecondLevelDialogStrings
        {
            get { return this.secondLevelDialogStrings; }
            set { this.secondLevelDialogStrings = value; }
        }

        public TransferDialogStrings TransferDialogStrings
        {
            get { return this.transferDialogStrings; }
            set { this.transferDialogStrings = value; }
        }

        public FinalDialogStrings FinalDialogStrings
        {
            get { return this.finalDialogStrings; }
            set { this.finalDialogStrings = value; }
        }

        public DenyStandbyDialogStrings DenyStandbyDialogStrings
        {
            get { return this.denyStandbyDialogStrings; }
            set { this.denyStandbyDialogStrings = value; }
        }

        /// <summary>
        /// The manifest handed to the reporting tool: "Key=value" lines ending in CRLF, the
        /// reporting flags as a number, one FilesToDelete line per file, then the dialog texts of
        /// each dialog-strings property that is not null.
        /// </summary>
        public string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder();
            manifest.AppendFormat(CultureInfo.InvariantCulture, "ReportingFlags={0}\r\n", (int)this.reportingFlags);
            foreach (FileInfo file in this.filesToDelete)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "FilesToDelete={0}\r\n", file.FullName);
            }
            manifest.Append(this.mainDialogStrings?.GenerateManifest());
            manifest.Append(this.detailsDialogStrings?.GenerateManifest());
            manifest.Append(this.reportContentsDialogStrings?.GenerateManifest());
            manifest.Append(this.secondLevelDialogStrings?.GenerateManifest());
            manifest.Append(this.transferDialogStrings?.GenerateManifest());
            manifest.Append(this.finalDialogStrings?.GenerateManifest());
            manifest.Append(this.denyStandbyDialogStrings?.GenerateManifest());
            return manifest.ToString();
        }

        private bool includeAssertHistory = false;
        private bool includeTraceHistory = false;
        private List<FileInfo> filesToDelete = new List<FileInfo>();
        private ReportingFlags reportingFlags = ReportingFlags.None;
        private MainDialogStrings mainDialogStrings = new MainDialogStrings();
        private DetailsDialogStrings detailsDialogStrings = new DetailsDialogStrings();
        private ReportContentsDialogStrings reportContentsDialogStrings = new ReportContentsDialogStrings();
        private SecondLevelDialogStrings secondLevelDialogStrings = new SecondLevelDialogStrings();
        private TransferDialogStrings transferDialogStrings = new TransferDialogStrings();
        private FinalDialogStrings finalDialogStrings = new FinalDialogStrings();
        private DenyStandbyDialogStrings denyStandbyDialogStrings = new DenyStandbyDialogStrings();
    }
}
