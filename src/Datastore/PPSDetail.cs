/*
 * Defines a typed DataSet named PPSDetail whose one PPS table creates its rows as PPSRow through
 * the TypedTable factory; the table has no columns, so its rows carry no values.
 */
using System.Data;

namespace Velneto.RISr2.Datastore
{
    /// <summary>
    /// Typed DataSet of a report's PPS data.
    /// </summary>
    public class PPSDetail : DataSet
    {
        public PPSDetail()
        {
            DataSetName = "PPSDetail";
            Tables.Add(new TypedTable<PPSRow>("PPS", builder => new PPSRow(builder)));
        }

        public TypedTable<PPSRow> PPS
        {
            get { return (TypedTable<PPSRow>)Tables["PPS"]; }
        }

        public class PPSRow : DataRow
        {
            internal PPSRow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }
}
