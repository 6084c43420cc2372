/*
 * Wraps database access for the application; every method works against
 * Common.APP_CONNECTIONSTRING through the SQL provider. The overloads that take raw query text
 * create a SqlProvider, run the text (or, for the paged List, a procedure) and dispose the
 * provider in a finally block. The remaining overloads pass the table name, field list and
 * condition strings on to CShortcut. The Manage classes route their reads and writes through here,
 * for example List with "*" and conditions, Insert with a CHash of columns, and Query for EXEC
 * calls.
 */
using System;
using System.Data;
using M = TeldeRen.Manage;
using System.Collections.Generic;
using System.Management;
using Chukeh;
using Chukeh.Data;
using Chukeh.Plus;
using Chukeh.IO;

namespace TeldeRen
{
	public class ShortSql
	{
        public static Int32 Query(String QueryString)
        {
            // Rows starts at 0 and the affected count from RunText is returned. If RunText throws,
            // the provider is still disposed and the exception propagates.
            Int32 Rows = 0;
            SqlProvider Provider = new SqlProvider(Common.APP_CONNECTIONSTRING);
            try
            {
                Provider.RunText(QueryString, out Rows);
            }
            finally
            {
                Provider.Dispose();
            }
            return Rows;
        }
        public static Object Scalar(String TableName, String FieldName, Boolean IsAnd, params String[] ParameterStrings)
        {
            // Returns the raw Object from CShortcut; Notice.GetId, for example, converts the
            // Max(NoticeId) result with Base.ToInt.
            return CShortcut.Scalar(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, FieldName, IsAnd, ParameterStrings);
        }
        public static Object Scalar(String TableName, String FieldName, Boolean IsAnd, CHash QueryHash)
        {
            return CShortcut.Scalar(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, FieldName, IsAnd, QueryHash);
        }
		public static CHash Record(String QueryString)
		{
			CHash Record = new CHash();
			SqlProvider Provider = new SqlProvider(Common.APP_CONNECTIONSTRING);
			try
			{
				// Runs the text and hands back the resulting CHash; Popem.Detail uses this path
				// for its EXEC call.
				Provider.RunText(QueryString, out Record);
			}
			finally
			{
				Provider.Dispose();
			}
			return Record;
		}
		public static CHash Record(String TableName, String FieldName, Boolean IsAnd, params String[] ParameterStrings)
		{
			return CShortcut.Record(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, FieldName, IsAnd, ParameterStrings);
		}
        public static CHash Record(String TableName, String FieldName, Boolean IsAnd, CHash QueryHash)
        {
            return CShortcut.Record(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, FieldName, IsAnd, QueryHash);
        }
        public static DataSet Fill(String TableName, String FieldName, Boolean IsAnd, params String[] ParameterStrings)
        {
            DataSet DataSet = new DataSet();
            CShortcut.FillDataSet(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, out DataSet, FieldName, IsAnd, ParameterStrings);
            return DataSet;
        }
		public static CTable List(String QueryString)
		{
			CTable Table = new CTable();
			SqlProvider Provider = new SqlProvider(Common.APP_CONNECTIONSTRING);
			try
			{
				// Used for EXEC calls such as ET_NOTICE_LIST and ET_OWNER_LIST, whose result rows
				// come back as a CTable.
				Provider.RunText(QueryString, out Table);
			}
			finally
			{
				Provider.Dispose();
			}
			return Table;
		}
		public static CTable List(String TableName, String FieldName, Boolean IsAnd, params String[] ParameterStrings)
		{
			CTable Table = new CTable();
			CShortcut.List(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, out Table, FieldName, IsAnd, ParameterStrings);
			return Table;
		}
		public static CTable List(String QueryString, Int32 PageId, Int32 PageSize, params Object[] Parameters)
		{
			CTable Table = new CTable();
			SqlProvider Provider = new SqlProvider(Common.APP_CONNECTIONSTRING);
			try
			{
				// The Parameters values are turned into provider parameters, and the query string
				// runs as a procedure, paged by PageId and PageSize.
				Provider.RunProc(QueryString, Provider.CreateParameters(Parameters), PageId, PageSize, out Table);
			}
			finally
			{
				Provider.Dispose();
			}
			return Table;
		}
		public static CTable List(String TableName, Int32 PageId, Int32 PageSize, String FieldName, Boolean IsAnd, params String[] ParameterStrings)
		{
			CTable Table = new CTable();
			CShortcut.List(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, PageId, PageSize, out Table, FieldName, IsAnd, ParameterStrings);
			return Table;
		}

		public static Int32 Insert(String TableName, String RecordString)
		{
			return CShortcut.Insert(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, RecordString);
		}
		public static Int32 Insert(String TableName, CHash RecordHash)
		{
			return CShortcut.Insert(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, RecordHash);
		}

		public static Int32 Update(String TableName, String RecordString, Boolean IsAnd, params String[] QueryStrings)
		{
            // The RecordString, such as Type=0 from Notice, is wrapped in a CHash before being
            // passed to CShortcut, so callers can give the new values as text.
            return CShortcut.Update(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, new CHash(RecordString), IsAnd, QueryStrings);
        }
		public static Int32 Update(String TableName, CHash RecordHash)
		{
			// This overload passes no condition strings; the rows it targets are decided by
			// CShortcut from the hash alone.
			return CShortcut.Update(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, RecordHash);
		}
		public static Int32 Update(String TableName, CHash RecordHash, Boolean IsAnd, params String[] QueryStrings)
		{
			return CShortcut.Update(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, RecordHash, IsAnd, QueryStrings);
		}

		public static Int32 Delete(String TableName, Boolean IsAnd, params String[] QueryStrings)
		{
			// Returns the deleted-row count; Notice.Delete treats 0 as failure and skips its
			// follow-up cleanup.
			return CShortcut.Delete(Common.APP_CONNECTIONSTRING, CShortcut.ProviderType.Sql, TableName, IsAnd, QueryStrings);
		}
	}
}
