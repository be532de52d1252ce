/*
 * Holds optional text overrides for each page of the error reporting dialogs and turns them into
 * manifest fragments. Each class keeps its strings in private fields that start null and change
 * only through plain property setters. Its internal GenerateManifest walks those fields in a fixed
 * order and writes one Key=value line, ended by CRLF, for each field that is not null, so an unset
 * string leaves no line at all. Every class uses its own key prefix, Standby_, Details_, Final_,
 * Main_, Tech_, SecondLevel_ or Transfer_, so fragments from different pages never share a key.
 */
using System.Text;

namespace MS.ErrorReporting.UI
{
    using System.Globalization;
    using System.Security;

    /// <summary>
    /// This stores all the settings that ErrorReporting will consume from the policy controlling the dialogs.
    /// 
    /// These values will be processed and placed into a manifest string that is shared differently
    /// for the native AKDU and the managed dialogs.
    /// </summary>
    public sealed class DenyStandbyDialogStrings
    {
        /// <summary>
        /// Setting null again drops this line from the manifest, while an empty string still writes
        /// a Standby_Caption= line with nothing after the equals sign.
        /// </summary>
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        /// <summary>
        /// Written under Standby_Body, after the caption line when both are set.
        /// </summary>
        public string Body
        {
            get { return this.body; }
            set { this.body = value; }
        }

        /// <summary>
        /// Builds the standby fragment from caption then body. With Caption set to Error and Body
        /// left null, the result is Standby_Caption=Error followed by CRLF; with both null it is an
        /// empty string. Values are written as they stand, so each value must hold no line break of
        /// its own, or it would split into more manifest lines.
        /// </summary>
        internal string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder();
            if (this.caption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Standby_Caption={0}\r\n", this.caption);
            }
            if (this.body != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Standby_Body={0}\r\n", this.body);
            }
            return manifest.ToString();
        }

        /// <summary>
        /// Both start null, so a new instance adds nothing to the manifest until a property is set.
        /// </summary>
        private string caption = null;
        private string body = null;
    }


    /// <summary>
    /// This stores all the settings that ErrorReporting will consume from the policy controlling the dialogs.
    /// 
    /// These values will be processed and placed into a manifest string that is shared differently
    /// for the native AKDU and the managed dialogs.
    /// </summary>
    public sealed class DetailsDialogStrings
    {
        /// <summary>
        /// Each property maps to one Details_ key whose name differs from the property name, such
        /// as SignatureHeader to Details_Sig_Header and DataCollectionPolicyLink to
        /// Details_DCPLink; renaming a property leaves its key unchanged.
        /// </summary>
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        public string PreHeader
        {
            get { return this.preHeader; }
            set { this.preHeader = value; }
        }

        public string PreBody
        {
            get { return this.preBody; }
            set { this.preBody = value; }
        }

        public string SignatureHeader
        {
            get { return this.signatureHeader; }
            set { this.signatureHeader = value; }
        }

        public string SignatureBody
        {
            get { return this.signatureBody; }
            set { this.signatureBody = value; }
        }

        public string PostHeader
        {
            get { return this.postHeader; }
            set { this.postHeader = value; }
        }


        public string PostBody
        {
            get { return this.postBody; }
            set { this.postBody = value; }
        }

        public string TechnicalLink
        {
            get { return this.technicalLink; }
            set { this.technicalLink = value; }
        }

        public string DataCollectionPolicyLink
        {
            get { return this.dataCollectionPolicyLink; }
            set { this.dataCollectionPolicyLink = value; }
        }

        /// <summary>
        /// Writes up to nine lines in field order: caption, pre header and body, signature header
        /// and body, post header and body, then the two links. Each null field is skipped on its
        /// own, so setting only PostBody to Thanks yields the single line Details_Post_Body=Thanks
        /// with CRLF and no placeholders for the rest.
        /// </summary>
        internal string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder();
            if (this.caption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_Caption={0}\r\n", this.caption);
            }
            if (this.preHeader != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_Pre_Header={0}\r\n", this.preHeader);
            }
            if (this.preBody != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_Pre_Body={0}\r\n", this.preBody);
            }
            if (this.signatureHeader != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_Sig_Header={0}\r\n", this.signatureHeader);
            }
            if (this.signatureBody != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_Sig_Body={0}\r\n", this.signatureBody);
            }
            // The order of these blocks fixes the line order of the fragment; adding a key means
            // adding both a field and a block in this method.
            if (this.postHeader != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_Post_Header={0}\r\n", this.postHeader);
            }
            if (this.postBody != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_Post_Body={0}\r\n", this.postBody);
            }
            if (this.technicalLink != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_TechLink={0}\r\n", this.technicalLink);
            }
            if (this.dataCollectionPolicyLink != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Details_DCPLink={0}\r\n", this.dataCollectionPolicyLink);
            }
            return manifest.ToString();
        }

        /// <summary>
        /// Line order in the fragment follows the method body, not the order of these declarations.
        /// </summary>
        private string caption = null;
        private string preHeader = null;
        private string preBody = null;
        private string signatureHeader = null;
        private string signatureBody = null;
        private string postHeader = null;
        private string postBody = null;
        private string technicalLink = null;
        private string dataCollectionPolicyLink = null;
    }

    /// <summary>
    /// This stores all the settings that ErrorReporting will consume from the policy controlling the dialogs.
    /// 
    /// These values will be processed and placed into a manifest string that is shared differently
    /// for the native AKDU and the managed dialogs.
    /// </summary>
    public sealed class FinalDialogStrings
    {
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// Written under Final_Link; the value goes in unchanged, with no check of its form.
        /// </summary>
        public string Link
        {
            get { return this.link; }
            set { this.link = value; }
        }

        /// <summary>
        /// Emits Final_Caption, Final_Text and Final_Link in that order, one CRLF-ended line for
        /// each non-null value. Text set to Done with the others null gives just Final_Text=Done
        /// and CRLF.
        /// </summary>
        internal string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder();
            if (this.caption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Final_Caption={0}\r\n", this.caption);
            }
            if (this.text != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Final_Text={0}\r\n", this.text);
            }
            if (this.link != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Final_Link={0}\r\n", this.link);
            }
            return manifest.ToString();
        }
        
        private string caption = null;
        private string text = null;
        private string link = null;
    }

    /// <summary>
    /// This stores all the settings that ErrorReporting will consume from the policy controlling the dialogs.
    /// 
    /// These values will be processed and placed into a manifest string that is shared differently
    /// for the native AKDU and the managed dialogs.
    /// </summary>
    public sealed class MainDialogStrings
    {
        /// <summary>
        /// Twelve independent strings, each turned into one Main_ key; a null value omits its key
        /// entirely.
        /// </summary>
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        public string IntroBold
        {
            get { return this.introBold; }
            set { this.introBold = value; }
        }

        public string IntroRegular
        {
            get { return this.introRegular; }
            set { this.introRegular = value; }
        }

        public string CheckBoxCaption
        {
            get { return this.checkBoxCaption; }
            set { this.checkBoxCaption = value; }
        }

        public string PleaBold
        {
            get { return this.pleaBold; }
            set { this.pleaBold = value; }
        }

        public string PleaRegular
        {
            get { return this.pleaRegular; }
            set { this.pleaRegular = value; }
        }

        public string DetailsLink
        {
            get { return this.detailsLink; }
            set { this.detailsLink = value; }
        }

        /// <summary>
        /// Written under Main_QueueText; like every other field, it is emitted whether or not any
        /// queue button caption is set.
        /// </summary>
        public string QueueText
        {
            get { return this.queueText; }
            set { this.queueText = value; }
        }

        public string ReportButtonCaption
        {
            get { return this.reportButtonCaption; }
            set { this.reportButtonCaption = value; }
        }

        public string NoReportButtonCaption
        {
            get { return this.noReportButtonCaption; }
            set { this.noReportButtonCaption = value; }
        }

        public string QueueButtonCaption
        {
            get { return this.queueButtonCaption; }
            set { this.queueButtonCaption = value; }
        }

        public string NoQueueButtonCaption
        {
            get { return this.noQueueButtonCaption; }
            set { this.noQueueButtonCaption = value; }
        }

        /// <summary>
        /// Walks the twelve fields in declaration order. Several keys are shortened from the
        /// property names: IntroRegular is Main_Intro_Reg, PleaRegular is Main_Plea_Reg,
        /// CheckBoxCaption is Main_CheckBox, and the four button captions end in Btn. Setting
        /// ReportButtonCaption to Send and NoReportButtonCaption to Close yields
        /// Main_ReportBtn=Send then Main_NoReportBtn=Close, each ended by CRLF.
        /// </summary>
        internal string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder();
            if (this.caption != null)
            {
                // InvariantCulture keeps the formatting independent of the current thread culture;
                // with a plain string argument the output is the value itself.
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_Caption={0}\r\n", this.caption);
            }
            if (this.introBold != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_Intro_Bold={0}\r\n", this.introBold);
            }
            if (this.introRegular != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_Intro_Reg={0}\r\n", this.introRegular);
            }
            if (this.checkBoxCaption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_CheckBox={0}\r\n", this.checkBoxCaption);
            }
            if (this.pleaBold != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_Plea_Bold={0}\r\n", this.pleaBold);
            }
            if (this.pleaRegular != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_Plea_Reg={0}\r\n", this.pleaRegular);
            }
            if (this.detailsLink != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_DetailsLink={0}\r\n", this.detailsLink);
            }
            if (this.queueText != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_QueueText={0}\r\n", this.queueText);
            }
            if (this.reportButtonCaption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_ReportBtn={0}\r\n", this.reportButtonCaption);
            }
            if (this.noReportButtonCaption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_NoReportBtn={0}\r\n", this.noReportButtonCaption);
            }
            if (this.queueButtonCaption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_QueueBtn={0}\r\n", this.queueButtonCaption);
            }
            if (this.noQueueButtonCaption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Main_NoQueueBtn={0}\r\n", this.noQueueButtonCaption);
            }
            return manifest.ToString();
        }

        /// <summary>
        /// All twelve start null, so an untouched instance returns an empty string.
        /// </summary>
        private string caption = null;

        private string introBold = null;

        private string introRegular = null;

        private string checkBoxCaption = null;

        private string pleaBold = null;

        private string pleaRegular = null;

        private string detailsLink = null;

        private string queueText = null;

        private string reportButtonCaption = null;

        private string noReportButtonCaption = null;

        private string queueButtonCaption = null;

        private string noQueueButtonCaption = null;
    }

    /// <summary>
    /// This stores all the settings that ErrorReporting will consume from the policy controlling the dialogs.
    /// 
    /// These values will be processed and placed into a manifest string that is shared differently
    /// for the native AKDU and the managed dialogs.
    /// </summary>
    public sealed class ReportContentsDialogStrings
    {
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        /// <summary>
        /// Written under Tech_Files_Header rather than a key built from the property name.
        /// </summary>
        public string Header
        {
            get { return this.header; }
            set { this.header = value; }
        }

        /// <summary>
        /// Uses the Tech_ prefix rather than a name drawn from the class: Caption becomes
        /// Tech_Caption and Header becomes Tech_Files_Header. With both null it returns an empty
        /// string.
        /// </summary>
        internal string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder();
            if (this.caption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Tech_Caption={0}\r\n", this.caption);
            }
            if (this.header != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Tech_Files_Header={0}\r\n", this.header);
            }
            return manifest.ToString();
        }

        private string caption = null;
        private string header = null;
    }

    /// <summary>
    /// This stores all the settings that ErrorReporting will consume from the policy controlling the dialogs.
    /// 
    /// These values will be processed and placed into a manifest string that is shared differently
    /// for the native AKDU and the managed dialogs.
    /// </summary>
    public sealed class SecondLevelDialogStrings
    {
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        /// <summary>
        /// Pre and Post go out as SecondLevel_Pre and SecondLevel_Post; any of the three strings
        /// may be set without the others.
        /// </summary>
        public string Pre
        {
            get { return this.pre; }
            set { this.pre = value; }
        }

        public string Post
        {
            get { return this.post; }
            set { this.post = value; }
        }

        /// <summary>
        /// Emits SecondLevel_Caption, SecondLevel_Pre and SecondLevel_Post in that order for
        /// whichever of the three are not null. Pre set to Before with the rest null gives only
        /// SecondLevel_Pre=Before and CRLF.
        /// </summary>
        internal string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder();
            if (this.caption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "SecondLevel_Caption={0}\r\n", this.caption);
            }
            if (this.pre != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "SecondLevel_Pre={0}\r\n", this.pre);
            }
            if (this.post != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "SecondLevel_Post={0}\r\n", this.post);
            }
            return manifest.ToString();
        }

        private string caption = null;

        private string pre = null;

        private string post = null;
    }

    /// <summary>
    /// This stores all the settings that ErrorReporting will consume from the policy controlling the dialogs.
    /// 
    /// These values will be processed and placed into a manifest string that is shared differently
    /// for the native AKDU and the managed dialogs.
    /// </summary>
    public sealed class TransferDialogStrings
    {
        /// <summary>
        /// Seven independent strings; each non-null one becomes a single Transfer_ line.
        /// </summary>
        public string Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        public string FirstCheckmark
        {
            get { return this.firstCheckmark; }
            set { this.firstCheckmark = value; }
        }

        public string SecondCheckmark
        {
            get { return this.secondCheckmark; }
            set { this.secondCheckmark = value; }
        }

        public string ThirdCheckmark
        {
            get { return this.thirdCheckmark; }
            set { this.thirdCheckmark = value; }
        }

        public string InProgressStatus
        {
            get { return this.inProgressStatus; }
            set { this.inProgressStatus = value; }
        }

        public string DoneStatus
        {
            get { return this.doneStatus; }
            set { this.doneStatus = value; }
        }

        /// <summary>
        /// Stored under the key Transfer_Checkbox, not under a name like the property's.
        /// </summary>
        public string CloseWhenDone
        {
            get { return this.closeWhenDone; }
            set { this.closeWhenDone = value; }
        }

        /// <summary>
        /// Starts from an empty builder, like the other classes, and emits up to seven lines. The
        /// three checkmark texts become Transfer_1check, Transfer_2check and Transfer_3check, and
        /// the two status texts become Transfer_Status_InProgress and Transfer_Status_Done. With
        /// FirstCheckmark set to Collecting and DoneStatus set to Sent, the result is
        /// Transfer_1check=Collecting then Transfer_Status_Done=Sent, each ended by CRLF.
        /// </summary>
        internal string GenerateManifest()
        {
            StringBuilder manifest = new StringBuilder("");
            if (this.caption != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Transfer_Caption={0}\r\n", this.caption);
            }
            if (this.firstCheckmark != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Transfer_1check={0}\r\n", this.firstCheckmark);
            }
            if (this.secondCheckmark != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Transfer_2check={0}\r\n", this.secondCheckmark);
            }
            if (this.thirdCheckmark != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Transfer_3check={0}\r\n", this.thirdCheckmark);
            }
            if (this.inProgressStatus != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Transfer_Status_InProgress={0}\r\n", this.inProgressStatus);
            }
            if (this.doneStatus != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Transfer_Status_Done={0}\r\n", this.doneStatus);
            }
            if (this.closeWhenDone != null)
            {
                manifest.AppendFormat(CultureInfo.InvariantCulture, "Transfer_Checkbox={0}\r\n", this.closeWhenDone);
            }

            return manifest.ToString();
        }

        /// <summary>
        /// All fields start null, so an untouched instance yields an empty fragment.
        /// </summary>
        private string caption = null;

        private string firstCheckmark = null;

        private string secondCheckmark = null;

        private string thirdCheckmark = null;

        private string inProgressStatus = null;

        private string doneStatus = null;

        private string closeWhenDone = null;
    }
}
