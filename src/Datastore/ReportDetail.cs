/*
 * Defines a typed DataSet named ReportDetail with a single REPORT table, whose rows are created as
 * REPORTRow through the factory passed to TypedTable. Each typed property casts the row's stored
 * object, so reading a column that still holds DBNull throws InvalidCastException. The IsNull
 * helpers let a caller check the two columns that are read that way before touching them.
 */
using System.Data;

namespace Velneto.RISr2.Datastore
{
    /// <summary>
    /// Typed DataSet of a report: its REPORT row with the document and its map.
    /// </summary>
    public class ReportDetail : DataSet
    {
        public ReportDetail()
        {
            DataSetName = "ReportDetail";
            Tables.Add(new REPORTDataTable());
        }

        public REPORTDataTable REPORT
        {
            get { return (REPORTDataTable)Tables["REPORT"]; }
        }

        public class REPORTDataTable : TypedTable<REPORTRow>
        {
            /// <summary>
            /// The factory lets NewRow build REPORTRow objects, which is why a caller can cast the
            /// result of NewRow to REPORTRow.
            /// </summary>
            public REPORTDataTable() : base("REPORT", builder => new REPORTRow(builder))
            {
                Columns.Add("REPORT_KEY", typeof(decimal));
                Columns.Add("VERSION", typeof(decimal));
                Columns.Add("FORMAT", typeof(string));
                // This column has no typed property; only IsAPPROVED_BY_RESOURCE_ID_KEYNull reads
                // it.
                Columns.Add("APPROVED_BY_RESOURCE_ID_KEY", typeof(decimal));
                Columns.Add("FINALIZATION_STATE", typeof(decimal));
                // DOCUMENT holds raw bytes and MAP the map as text; in a row made by NewRow both
                // stay DBNull until they are set.
                Columns.Add("DOCUMENT", typeof(byte[]));
                Columns.Add("MAP", typeof(string));
            }
        }

        public class REPORTRow : DataRow
        {
            internal REPORTRow(DataRowBuilder builder) : base(builder)
            {
            }

            public decimal REPORT_KEY
            {
                get { return (decimal)this["REPORT_KEY"]; }
                set { this["REPORT_KEY"] = value; }
            }

            public decimal VERSION
            {
                get { return (decimal)this["VERSION"]; }
                set { this["VERSION"] = value; }
            }

            public string FORMAT
            {
                get { return (string)this["FORMAT"]; }
                set { this["FORMAT"] = value; }
            }

            public decimal FINALIZATION_STATE
            {
                // Throws InvalidCastException while the column is DBNull, so call
                // IsFINALIZATION_STATENull first on a row whose state may not be set.
                get { return (decimal)this["FINALIZATION_STATE"]; }
                set { this["FINALIZATION_STATE"] = value; }
            }

            /// <summary>
            /// The report document's bytes.
            /// </summary>
            public byte[] DOCUMENT
            {
                get { return (byte[])this["DOCUMENT"]; }
                set { this["DOCUMENT"] = value; }
            }

            /// <summary>
            /// The serialized document map.
            /// </summary>
            public string MAP
            {
                get { return (string)this["MAP"]; }
                set { this["MAP"] = value; }
            }

            public bool IsAPPROVED_BY_RESOURCE_ID_KEYNull()
            {
                return IsNull("APPROVED_BY_RESOURCE_ID_KEY");
            }

            public bool IsFINALIZATION_STATENull()
            {
                return IsNull("FINALIZATION_STATE");
            }
        }
    }
}
