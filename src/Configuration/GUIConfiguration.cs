namespace Velneto.RISr2.Configuration
{
    /// <summary>
    /// The configuration; getInstance gives the one object, a SystemConfiguration.
    /// </summary>
    public class GUIConfiguration
    {
        private static readonly GUIConfiguration instance = new SystemConfiguration();

        protected GUIConfiguration()
        {
        }

        public static GUIConfiguration getInstance()
        {
            return instance;
        }
    }

    /// <summary>
    /// The system settings that reporting reads. The caller sets them.
    /// </summary>
    public class SystemConfiguration : GUIConfiguration
    {
        /// <summary>
        /// Keep an RTF copy of the finalized document in the document map.
        /// </summary>
        public bool ReportingSaveRTFInDocumentMap { get; set; }

        /// <summary>
        /// "LatestLast" appends each approved addendum after the earlier ones; any other value puts it first, under a title.
        /// </summary>
        public string SubsequentAddendumOrder { get; set; } = "LatestLast";

        /// <summary>
        /// The auto text type key of document content.
        /// </summary>
        public decimal DocumentContentSystemValue { get; set; }

        /// <summary>
        /// The name of the auto text that heads the approved addenda.
        /// </summary>
        public string AddendumApprovedTitle { get; set; } = string.Empty;

        /// <summary>
        /// Show the approved status's name in the Report-Status field instead of clearing it.
        /// </summary>
        public bool DisplayApprovedStatusForReportStatusInternalField { get; set; }

        /// <summary>
        /// The key of the approved status.
        /// </summary>
        public int ApprovedStatusKey { get; set; }
    }
}
