namespace Velneto.RISr2.Datastore
{
    /// <summary>
    /// The DataSets of one report, as the datastore returns them.
    /// </summary>
    public class DataSetContainer
    {
        public ReportDetail reportDetail { get; set; }

        public PPSDetail ppsDetail { get; set; }
    }
}
