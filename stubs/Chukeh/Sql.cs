// Stand-in for the maker's Chukeh library (not to be had): the SQL Server provider, carried to PostgreSQL
// through Npgsql. The project's SQL Server forms are turned into PostgreSQL's as they are run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace Chukeh.Data
{
    public class SqlProvider : IDisposable
    {
        readonly NpgsqlConnection Connection;

        public SqlProvider(string ConnectionString)
        {
            Connection = new NpgsqlConnection(ToNpgsql(ConnectionString));
            Connection.Open();
        }

        /// <summary>server=…;database=…;uid=…;pwd=… as Npgsql reads it.</summary>
        static string ToNpgsql(string ConnectionString)
        {
            DbConnectionStringBuilder Source = new DbConnectionStringBuilder();
            Source.ConnectionString = ConnectionString;
            NpgsqlConnectionStringBuilder Target = new NpgsqlConnectionStringBuilder();
            foreach (string Key in Source.Keys)
            {
                string Value = Source[Key].ToString();
                switch (Key.ToLower())
                {
                    case "server": case "data source": case "host":
                        string[] Parts = Value.Split(',', ':');
                        Target.Host = Parts[0];
                        if (Parts.Length > 1) Target.Port = Base.ToInt(Parts[1]);
                        break;
                    case "database": case "initial catalog": Target.Database = Value; break;
                    case "uid": case "user id": case "user": case "username": Target.Username = Value; break;
                    case "pwd": case "password": Target.Password = Value; break;
                    case "port": Target.Port = Base.ToInt(Value); break;
                }
            }
            return Target.ConnectionString;
        }

        /// <summary>SQL Server's forms as PostgreSQL's; string literals are left as they are.</summary>
        internal static string Translate(string Sql)
        {
            Match Exec = Regex.Match(Sql, @"^\s*EXEC(UTE)?\s+\[?(\w+)\]?\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (Exec.Success) Sql = "SELECT * FROM " + Exec.Groups[2].Value + "(" + Exec.Groups[3].Value + ")";
            StringBuilder Result = new StringBuilder();
            int Start = 0;
            foreach (Match Literal in Regex.Matches(Sql, "'(?:[^']|'')*'"))
            {
                Result.Append(TranslateCode(Sql.Substring(Start, Literal.Index - Start))).Append(Literal.Value);
                Start = Literal.Index + Literal.Length;
            }
            Result.Append(TranslateCode(Sql.Substring(Start)));
            return Regex.Replace(Result.ToString(), @"^\s*Delete\s+(?!From\b)(\w+)", "Delete From $1", RegexOptions.IgnoreCase);
        }

        static string TranslateCode(string Code)
        {
            Code = Regex.Replace(Code, @"\[(\w+)\]", "$1");
            Code = Regex.Replace(Code, @"\bGetDate\(\)", "LOCALTIMESTAMP", RegexOptions.IgnoreCase);
            return Regex.Replace(Code, @"\bDateAdd\(\s*(Day|Hour)\s*,\s*([^,()]+?)\s*,\s*([^,()]+?)\s*\)",
                m => "(" + m.Groups[3].Value + " + (" + m.Groups[2].Value + ") * interval '1 " + m.Groups[1].Value.ToLower() + "')", RegexOptions.IgnoreCase);
        }

        internal NpgsqlCommand Command(string Sql, IEnumerable<NpgsqlParameter> Parameters)
        {
            NpgsqlCommand Command = new NpgsqlCommand(Translate(Sql), Connection);
            if (Parameters != null) foreach (NpgsqlParameter Parameter in Parameters) Command.Parameters.Add(Parameter);
            return Command;
        }

        static bool IsFunction(string Sql)
        {
            return Regex.IsMatch(Sql, @"^\s*EXEC", RegexOptions.IgnoreCase);
        }

        public void RunText(string Sql)
        {
            int Rows;
            RunText(Sql, out Rows);
        }

        /// <summary>Rows is the count of changed rows; for an ET_ function, the count it returns.</summary>
        public void RunText(string Sql, out int Rows)
        {
            Rows = RunText(Sql, null);
        }

        internal int RunText(string Sql, IEnumerable<NpgsqlParameter> Parameters)
        {
            using (NpgsqlCommand Command = this.Command(Sql, Parameters))
            {
                return IsFunction(Sql) ? Base.ToInt(Command.ExecuteScalar()) : Command.ExecuteNonQuery();
            }
        }

        public void RunText(string Sql, out object Value)
        {
            Value = Scalar(Sql, null);
        }

        internal object Scalar(string Sql, IEnumerable<NpgsqlParameter> Parameters)
        {
            using (NpgsqlCommand Command = this.Command(Sql, Parameters))
            {
                return Command.ExecuteScalar();
            }
        }

        public void RunText(string Sql, out CHash Record)
        {
            Record = this.Record(Sql, null);
        }

        internal CHash Record(string Sql, IEnumerable<NpgsqlParameter> Parameters)
        {
            CTable Table = List(Sql, Parameters);
            return Table.Count > 0 ? Table[0] : new CHash();
        }

        public void RunText(string Sql, out CTable Table)
        {
            Table = List(Sql, null);
        }

        internal CTable List(string Sql, IEnumerable<NpgsqlParameter> Parameters)
        {
            CTable Table = new CTable();
            using (NpgsqlCommand Command = this.Command(Sql, Parameters))
            using (NpgsqlDataReader Reader = Command.ExecuteReader())
            {
                while (Reader.Read())
                {
                    CHash Row = new CHash();
                    for (int i = 0; i < Reader.FieldCount; i++) Row[Reader.GetName(i)] = Reader.GetValue(i);
                    Table.Add(Row);
                }
            }
            return Table;
        }

        internal DataSet Fill(string Sql, IEnumerable<NpgsqlParameter> Parameters)
        {
            DataSet Data = new DataSet();
            using (NpgsqlCommand Command = this.Command(Sql, Parameters))
            using (NpgsqlDataAdapter Adapter = new NpgsqlDataAdapter(Command))
            {
                Adapter.Fill(Data);
            }
            return Data;
        }

        /// <summary>Parameters from Name, Value, Name, Value…</summary>
        public NpgsqlParameter[] CreateParameters(params object[] NameValues)
        {
            List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();
            for (int i = 0; i + 1 < NameValues.Length; i += 2)
                Parameters.Add(new NpgsqlParameter(NameValues[i].ToString(), NameValues[i + 1] ?? DBNull.Value));
            return Parameters.ToArray();
        }

        /// <summary>Runs the function Name with the parameters in their order; the function pages its rows itself.</summary>
        public void RunProc(string Name, NpgsqlParameter[] Parameters, int PageId, int PageSize, out CTable Table)
        {
            List<string> Names = new List<string>();
            for (int i = 0; i < Parameters.Length; i++)
            {
                Parameters[i].ParameterName = "p" + i;
                Names.Add("@p" + i);
            }
            Table = List("SELECT * FROM " + Name + "(" + string.Join(",", Names) + ")", Parameters);
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
