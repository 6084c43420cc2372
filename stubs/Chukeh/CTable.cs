// Stand-in for the maker's Chukeh library (not to be had): the rows of a query.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Chukeh.Data
{
    public class CTable : IEnumerable
    {
        readonly List<CHash> Rows = new List<CHash>();
        readonly List<string> Columns = new List<string>();

        public int Count { get { return Rows.Count; } }

        public CHash this[int Index] { get { return Rows[Index]; } }

        public void Add(CHash Row)
        {
            foreach (object Key in Row.Keys)
                if (!Columns.Exists(c => string.Equals(c, Key.ToString(), StringComparison.OrdinalIgnoreCase))) Columns.Add(Key.ToString());
            Rows.Add(Row);
        }

        public IEnumerator GetEnumerator() { return Rows.GetEnumerator(); }

        public DataTable ToDataTable(string Name)
        {
            DataTable Table = new DataTable(Name);
            Table.CaseSensitive = false;
            foreach (string Column in Columns) Table.Columns.Add(Column, typeof(object));
            foreach (CHash Row in Rows)
            {
                DataRow Data = Table.NewRow();
                foreach (string Column in Columns) Data[Column] = Row[Column] ?? DBNull.Value;
                Table.Rows.Add(Data);
            }
            return Table;
        }
    }
}
