// Stand-in for the application server's data service behind the datastore, which can't be had
// here: an in-memory store that answers only from what was put in.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Velneto.RISr2.Datastore.WebReference;

namespace Velneto.RISr2.Datastore
{
    /// <summary>
    /// The datastore's data service, kept in memory.
    /// </summary>
    public class RISDataStore
    {
        private static readonly RISDataStore instance = new RISDataStore();
        private readonly Dictionary<string, DataSet> lookups = new Dictionary<string, DataSet>();
        private readonly Dictionary<decimal, AutoTextDetails> autoTexts = new Dictionary<decimal, AutoTextDetails>();

        private RISDataStore()
        {
        }

        public static RISDataStore getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Puts in a lookup, under its DataSetName.
        /// </summary>
        public void addLookupTable(DataSet lookup)
        {
            lookups[lookup.DataSetName] = lookup;
        }

        /// <summary>
        /// Puts in the details of an auto text, under its key.
        /// </summary>
        public void addAutoTextDetails(decimal autoTextKey, AutoTextDetails details)
        {
            autoTexts[autoTextKey] = details;
        }

        /// <summary>
        /// The stored lookup of that name, or null.
        /// </summary>
        public DataSet getLookupTable(string dataSetName)
        {
            DataSet lookup;
            lookups.TryGetValue(dataSetName, out lookup);
            return lookup;
        }

        /// <summary>
        /// Fills dataSet from the stored lookup of its DataSetName with the rows whose column (by name)
        /// equals value, in every table that has that column.
        /// </summary>
        public void getLookupTable(DataSet dataSet, DataTable table, DataColumn column, object value)
        {
            DataSet lookup = getLookupTable(dataSet.DataSetName);
            if (lookup == null)
            {
                return;
            }
            foreach (DataTable lookupTable in lookup.Tables)
            {
                if (lookupTable.Columns.Contains(column.ColumnName))
                {
                    foreach (DataRow row in lookupTable.Rows)
                    {
                        if (row[column.ColumnName].Equals(value))
                        {
                            dataSet.Tables[lookupTable.TableName].ImportRow(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The stored details of those auto texts, in the order of the keys.
        /// </summary>
        public AutoTextDetails[] getAutoTextByAutoTextKeys(decimal[] autoTextKeys)
        {
            return autoTextKeys.Select(key => autoTexts[key]).ToArray();
        }
    }
}
