// Stand-in for the maker's Chukeh library (not to be had): one-line queries over a table, carried to
// PostgreSQL through SqlProvider. Conditions and order items come as strings; record values go as parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;

namespace Chukeh.Data
{
    public class CShortcut
    {
        public enum ProviderType { Sql }

        static readonly Dictionary<string, Dictionary<string, string>> ColumnCache = new Dictionary<string, Dictionary<string, string>>();
        static readonly Dictionary<string, string> KeyCache = new Dictionary<string, string>();
        static readonly Dictionary<string, List<string>> IdentityCache = new Dictionary<string, List<string>>();

        /// <summary>The table's columns (lower case) and their types.</summary>
        internal static Dictionary<string, string> Columns(SqlProvider Provider, string Connection, string Table)
        {
            string Key = Connection + "|" + Table.ToLower();
            lock (ColumnCache)
            {
                if (!ColumnCache.ContainsKey(Key))
                {
                    Dictionary<string, string> Columns = new Dictionary<string, string>();
                    List<string> Identities = new List<string>();
                    foreach (CHash Row in Provider.List("Select column_name, data_type, is_identity From information_schema.columns Where table_schema = current_schema() And table_name = @t",
                        new[] { new NpgsqlParameter("t", Table.ToLower()) }))
                    {
                        Columns[Row.GetString("column_name")] = Row.GetString("data_type");
                        if (Row.GetString("is_identity") == "YES") Identities.Add(Row.GetString("column_name"));
                    }
                    ColumnCache[Key] = Columns;
                    IdentityCache[Key] = Identities;
                    KeyCache[Key] = Base.ToString(Provider.Scalar("Select a.attname From pg_index i Join pg_attribute a On a.attrelid = i.indrelid And a.attnum = Any(i.indkey) " +
                        "Where i.indisprimary And i.indrelid = @t::regclass", new[] { new NpgsqlParameter("t", Table.ToLower()) }));
                }
                return ColumnCache[Key];
            }
        }

        static string PrimaryKey(SqlProvider Provider, string Connection, string Table)
        {
            Columns(Provider, Connection, Table);
            lock (ColumnCache) return KeyCache[Connection + "|" + Table.ToLower()];
        }

        /// <summary>Conditions joined by And (or Or), and the items ending in Asc or Desc as the order.</summary>
        static string Clauses(bool IsAnd, string[] ParameterStrings)
        {
            List<string> Conditions = new List<string>();
            List<string> Orders = new List<string>();
            foreach (string Item in ParameterStrings ?? new string[0])
            {
                if (Base.IsNull(Item)) continue;
                if (Regex.IsMatch(Item, @"\s(Asc|Desc)\s*$", RegexOptions.IgnoreCase)) Orders.Add(Item.Trim());
                else Conditions.Add("(" + Item + ")");
            }
            return (Conditions.Count > 0 ? " Where " + string.Join(IsAnd ? " And " : " Or ", Conditions) : string.Empty)
                + (Orders.Count > 0 ? " Order By " + string.Join(", ", Orders) : string.Empty);
        }

        /// <summary>Equality conditions from a record, as parameters.</summary>
        static string Clauses(bool IsAnd, CHash QueryHash, List<NpgsqlParameter> Parameters)
        {
            List<string> Conditions = new List<string>();
            foreach (DictionaryEntry Entry in QueryHash)
            {
                Parameters.Add(new NpgsqlParameter("q" + Parameters.Count, Base.ToString(Entry.Value)));
                Conditions.Add("CAST(" + Quote(Entry.Key.ToString()) + " AS text) = @q" + (Parameters.Count - 1));
            }
            return Conditions.Count > 0 ? " Where " + string.Join(IsAnd ? " And " : " Or ", Conditions) : string.Empty;
        }

        static string Quote(string Column)
        {
            return "\"" + Column.ToLower().Replace("\"", "") + "\"";
        }

        /// <summary>"Top N …" as the field list and a limit of N.</summary>
        static string Fields(string FieldName, out string Limit)
        {
            Match Top = Regex.Match(FieldName, @"^\s*Top\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Limit = Top.Success ? " LIMIT " + Top.Groups[1].Value : string.Empty;
            return Top.Success ? Top.Groups[2].Value : FieldName;
        }

        static string Select(string TableName, string FieldName, string Clauses)
        {
            string Limit;
            string Fields = CShortcut.Fields(FieldName, out Limit);
            return "Select " + Fields + " From " + TableName + Clauses + Limit;
        }

        static string Paged(int PageId, int PageSize)
        {
            return " LIMIT " + Math.Max(1, PageSize) + " OFFSET " + (Math.Max(1, PageId) - 1) * Math.Max(1, PageSize);
        }

        public static object Scalar(string Connection, ProviderType Type, string TableName, string FieldName, bool IsAnd, params string[] ParameterStrings)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
                return Provider.Scalar(Select(TableName, FieldName, Clauses(IsAnd, ParameterStrings)), null);
        }

        public static object Scalar(string Connection, ProviderType Type, string TableName, string FieldName, bool IsAnd, CHash QueryHash)
        {
            List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();
            using (SqlProvider Provider = new SqlProvider(Connection))
                return Provider.Scalar(Select(TableName, FieldName, Clauses(IsAnd, QueryHash, Parameters)), Parameters);
        }

        public static CHash Record(string Connection, ProviderType Type, string TableName, string FieldName, bool IsAnd, params string[] ParameterStrings)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
                return Provider.Record(Select(TableName, FieldName, Clauses(IsAnd, ParameterStrings)), null);
        }

        public static CHash Record(string Connection, ProviderType Type, string TableName, string FieldName, bool IsAnd, CHash QueryHash)
        {
            List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();
            using (SqlProvider Provider = new SqlProvider(Connection))
                return Provider.Record(Select(TableName, FieldName, Clauses(IsAnd, QueryHash, Parameters)), Parameters);
        }

        public static void FillDataSet(string Connection, ProviderType Type, string TableName, out DataSet Data, string FieldName, bool IsAnd, params string[] ParameterStrings)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
                Data = Provider.Fill(Select(TableName, FieldName, Clauses(IsAnd, ParameterStrings)), null);
        }

        public static void List(string Connection, ProviderType Type, string TableName, out CTable Table, string FieldName, bool IsAnd, params string[] ParameterStrings)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
                Table = Provider.List(Select(TableName, FieldName, Clauses(IsAnd, ParameterStrings)), null);
        }

        public static void List(string Connection, ProviderType Type, string TableName, int PageId, int PageSize, out CTable Table, string FieldName, bool IsAnd, params string[] ParameterStrings)
        {
            string Limit;
            string Fields = CShortcut.Fields(FieldName, out Limit);
            using (SqlProvider Provider = new SqlProvider(Connection))
                Table = Provider.List("Select " + Fields + " From " + TableName + Clauses(IsAnd, ParameterStrings) + Paged(PageId, PageSize), null);
        }

        /// <summary>The record's values that fit the table's columns, as parameters: '' is left out for a column that is not text.</summary>
        static List<KeyValuePair<string, NpgsqlParameter>> Values(SqlProvider Provider, string Connection, string TableName, CHash RecordHash, bool IsInsert)
        {
            Dictionary<string, string> Columns = CShortcut.Columns(Provider, Connection, TableName);
            List<string> Skipped;
            if (IsInsert) lock (ColumnCache) Skipped = IdentityCache[Connection + "|" + TableName.ToLower()];
            else Skipped = new List<string> { PrimaryKey(Provider, Connection, TableName) };
            List<KeyValuePair<string, NpgsqlParameter>> Values = new List<KeyValuePair<string, NpgsqlParameter>>();
            foreach (DictionaryEntry Entry in RecordHash)
            {
                string Column = Entry.Key.ToString().ToLower();
                if (!Columns.ContainsKey(Column) || Skipped.Contains(Column)) continue;
                string DataType = Columns[Column];
                bool IsText = DataType.Contains("char") || DataType == "text";
                object Value = Entry.Value;
                if (Value is bool) Value = (bool)Value ? 1 : 0;
                string Text = Value is DateTime ? ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : Base.ToString(Value);
                if (!IsText && Text.Trim() == string.Empty) continue;
                if (!IsText && (Text == "True" || Text == "False")) Text = Text == "True" ? "1" : "0";
                Values.Add(new KeyValuePair<string, NpgsqlParameter>(Column, new NpgsqlParameter("v" + Values.Count, Text)));
            }
            return Values;
        }

        static string Cast(SqlProvider Provider, string Connection, string TableName, KeyValuePair<string, NpgsqlParameter> Value)
        {
            return "CAST(@" + Value.Value.ParameterName + " AS " + CShortcut.Columns(Provider, Connection, TableName)[Value.Key] + ")";
        }

        public static int Insert(string Connection, ProviderType Type, string TableName, string RecordString)
        {
            return Insert(Connection, Type, TableName, new CHash(RecordString));
        }

        public static int Insert(string Connection, ProviderType Type, string TableName, CHash RecordHash)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
            {
                List<KeyValuePair<string, NpgsqlParameter>> Values = CShortcut.Values(Provider, Connection, TableName, RecordHash, true);
                List<string> Names = new List<string>();
                List<string> Casts = new List<string>();
                List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();
                foreach (KeyValuePair<string, NpgsqlParameter> Value in Values)
                {
                    Names.Add(Quote(Value.Key));
                    Casts.Add(Cast(Provider, Connection, TableName, Value));
                    Parameters.Add(Value.Value);
                }
                string Sql = Names.Count > 0 ? "Insert Into " + TableName + " (" + string.Join(",", Names) + ") Values (" + string.Join(",", Casts) + ")"
                    : "Insert Into " + TableName + " Default Values";
                return Provider.RunText(Sql, Parameters);
            }
        }

        public static int Update(string Connection, ProviderType Type, string TableName, CHash RecordHash)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
            {
                string Key = PrimaryKey(Provider, Connection, TableName);
                return Update(Provider, Connection, TableName, RecordHash, Quote(Key) + "=" + Base.ToLong(RecordHash[Key]));
            }
        }

        public static int Update(string Connection, ProviderType Type, string TableName, CHash RecordHash, bool IsAnd, params string[] QueryStrings)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
                return Update(Provider, Connection, TableName, RecordHash, Clauses(IsAnd, QueryStrings).Replace(" Where ", ""));
        }

        static int Update(SqlProvider Provider, string Connection, string TableName, CHash RecordHash, string Condition)
        {
            List<string> Sets = new List<string>();
            List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();
            foreach (KeyValuePair<string, NpgsqlParameter> Value in Values(Provider, Connection, TableName, RecordHash, false))
            {
                Sets.Add(Quote(Value.Key) + "=" + Cast(Provider, Connection, TableName, Value));
                Parameters.Add(Value.Value);
            }
            if (Sets.Count == 0) return 0;
            return Provider.RunText("Update " + TableName + " Set " + string.Join(",", Sets) + (Base.IsNull(Condition) ? string.Empty : " Where " + Condition), Parameters);
        }

        public static int Delete(string Connection, ProviderType Type, string TableName, bool IsAnd, params string[] QueryStrings)
        {
            using (SqlProvider Provider = new SqlProvider(Connection))
                return Provider.RunText("Delete From " + TableName + Clauses(IsAnd, QueryStrings), (IEnumerable<NpgsqlParameter>)null);
        }
    }
}
