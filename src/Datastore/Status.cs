/*
 * Defines a typed DataSet of statuses whose STATUS table has STATUS_KEY as its primary key, which
 * is what lets FindBySTATUS_KEY look a row up through Rows.Find.
 */
using System.Data;

namespace Velneto.RISr2.Datastore
{
    /// <summary>
    /// Typed DataSet of the report statuses.
    /// </summary>
    public class Status : DataSet
    {
        public Status()
        {
            DataSetName = "Status";
            Tables.Add(new STATUSDataTable());
        }

        public STATUSDataTable STATUS
        {
            get { return (STATUSDataTable)Tables["STATUS"]; }
        }

        public class STATUSDataTable : TypedTable<STATUSRow>
        {
            public STATUSDataTable() : base("STATUS", builder => new STATUSRow(builder))
            {
                // Columns.Add returns the column it creates, and that column becomes the primary
                // key; adding two rows with the same key throws ConstraintException.
                PrimaryKey = new DataColumn[] { Columns.Add("STATUS_KEY", typeof(decimal)) };
                Columns.Add("NAME", typeof(string));
            }

            public STATUSRow FindBySTATUS_KEY(decimal statusKey)
            {
                // Rows.Find gives null when no row has the key, so the caller gets a null
                // STATUSRow.
                return (STATUSRow)Rows.Find(statusKey);
            }
        }

        public class STATUSRow : DataRow
        {
            internal STATUSRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string NAME
            {
                get { return (string)this["NAME"]; }
                set { this["NAME"] = value; }
            }
        }
    }
}
