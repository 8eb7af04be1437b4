// Stand-in for the absent vendor framework: a processor that fills one property of new objects from one column of data rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace AstraSW.Data.DataSets
{
    public class PropertyDataSetProcessor<T> where T : new()
    {
        public string ColumnName { get; set; }
        public string PropertyName { get; set; }

        protected virtual object ReadData(DataRow row)
        {
            if (!row.Table.Columns.Contains(ColumnName)) return null;
            var value = row[ColumnName];
            return value is DBNull ? null : value;
        }

        public virtual void Process(DataRow row, T item)
        {
            var property = typeof(T).GetProperty(PropertyName ?? ColumnName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite) property.SetValue(item, ReadData(row));
        }

        public IList<T> Process(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(row =>
            {
                var item = new T();
                Process(row, item);
                return item;
            }).ToList();
        }
    }
}
