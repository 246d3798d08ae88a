using System;
using System.Data;

namespace Velneto.RISr2.Datastore
{
    /// <summary>
    /// Base of the hand-written typed tables: its rows, and the arrays Select returns, are of TRow.
    /// </summary>
    public class TypedTable<TRow> : DataTable where TRow : DataRow
    {
        private readonly Func<DataRowBuilder, TRow> newRow;

        public TypedTable(string tableName, Func<DataRowBuilder, TRow> newRow) : base(tableName)
        {
            this.newRow = newRow;
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public TRow this[int index]
        {
            get { return (TRow)Rows[index]; }
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return newRow(builder);
        }
    }
}
