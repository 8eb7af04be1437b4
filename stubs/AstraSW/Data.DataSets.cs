// Stand-in for the absent vendor framework: a processor that reads one column of data rows.
using System;
using System.Data;

namespace AstraSW.Data.DataSets
{
    public class PropertyDataSetProcessor<T> where T : new()
    {
        public string ColumnName { get; set; }

        protected virtual object ReadData(DataRow row)
        {
            if (!row.Table.Columns.Contains(ColumnName)) return null;
            var value = row[ColumnName];
            return value is DBNull ? null : value;
        }
    }
}
