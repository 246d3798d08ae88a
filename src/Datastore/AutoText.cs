/*
 * Defines a typed DataSet with two tables, AUTO_TEXT and AUTO_TEXT_TYPE, each built on TypedTable
 * so that their rows are created as AUTO_TEXTRow and AUTO_TEXT_TYPERow. Both tables have an
 * AUTO_TEXT_TYPE_KEY column, but no relation or primary key joins them, so matching an auto text
 * to its type is left to the caller. Column objects are exposed for NAME and AUTO_TEXT_TYPE_KEY,
 * and only AUTO_TEXT_KEY has a typed row property.
 */
using System.Data;

namespace Velneto.RISr2.Datastore
{
    /// <summary>
    /// Typed DataSet of the auto texts and their types.
    /// </summary>
    public class AutoText : DataSet
    {
        public AutoText()
        {
            DataSetName = "AutoText";
            Tables.Add(new AUTO_TEXTDataTable());
            Tables.Add(new AUTO_TEXT_TYPEDataTable());
        }

        public AUTO_TEXTDataTable AUTO_TEXT
        {
            // The table is looked up by the name given in its constructor; with any other name the
            // indexer returns null and this getter returns null.
            get { return (AUTO_TEXTDataTable)Tables["AUTO_TEXT"]; }
        }

        public AUTO_TEXT_TYPEDataTable AUTO_TEXT_TYPE
        {
            get { return (AUTO_TEXT_TYPEDataTable)Tables["AUTO_TEXT_TYPE"]; }
        }

        public class AUTO_TEXTDataTable : TypedTable<AUTO_TEXTRow>
        {
            public AUTO_TEXTDataTable() : base("AUTO_TEXT", builder => new AUTO_TEXTRow(builder))
            {
                Columns.Add("AUTO_TEXT_KEY", typeof(decimal));
                Columns.Add("NAME", typeof(string));
                Columns.Add("AUTO_TEXT_TYPE_KEY", typeof(decimal));
            }

            public DataColumn NAMEColumn
            {
                get { return Columns["NAME"]; }
            }
        }

        public class AUTO_TEXTRow : DataRow
        {
            internal AUTO_TEXTRow(DataRowBuilder builder) : base(builder)
            {
            }

            public decimal AUTO_TEXT_KEY
            {
                // The cast throws InvalidCastException while the column is DBNull, as it is in a
                // row just made by NewRow.
                get { return (decimal)this["AUTO_TEXT_KEY"]; }
                set { this["AUTO_TEXT_KEY"] = value; }
            }
        }

        public class AUTO_TEXT_TYPEDataTable : TypedTable<AUTO_TEXT_TYPERow>
        {
            public AUTO_TEXT_TYPEDataTable() : base("AUTO_TEXT_TYPE", builder => new AUTO_TEXT_TYPERow(builder))
            {
                Columns.Add("AUTO_TEXT_TYPE_KEY", typeof(decimal));
            }

            public DataColumn AUTO_TEXT_TYPE_KEYColumn
            {
                get { return Columns["AUTO_TEXT_TYPE_KEY"]; }
            }
        }

        public class AUTO_TEXT_TYPERow : DataRow
        {
            internal AUTO_TEXT_TYPERow(DataRowBuilder builder) : base(builder)
            {
            }
        }
    }
}
