/*
 * Shows the current member's own slice of DS_LOG. Start and End read the date range from the query
 * string, defaulting to three months back and to today. News returns the latest rows, and Logs
 * returns pages of 15 between optional dates. Both use the same filter: rows with ObjectId equal
 * to the member and ObjectType 9, rows of ObjectType 11 or 12 that the member owns, or rows whose
 * object is a VR_RESOURCE the member owns, matched by ResourceType equal to ObjectType minus 9.
 */
using System;
using System.Collections;
using System.Data;
using Chukeh;
using Chukeh.Data;
using Chukeh.Net;
using Chukeh.Security;
using TeldeRen.Manage;

namespace TeldeRen.Personal
{
	public class Log
	{
		#region "ObjectTypeName(object Type)*日志类型->名称"
		/// <summary>
		/// 日志类型->名称
		/// </summary>
		public static string ObjectTypeName(object Type)
		{
			// Delegates unchanged to the management Log class.
			return TeldeRen.Manage.Log.ObjectTypeName(Type);
		}
		#endregion

		#region "Start*开始日期"
		/// <summary>
		/// 开始日期
		/// </summary>
		public static string Start
		{
			get
			{
				// A request without Start yields the date three months before today, formatted
				// yyyy-MM-dd.
				if(Current.Querys.IsNull("Start"))
					return (DateTime.Now.AddMonths(-3)).ToString("yyyy-MM-dd");
				return Current.Querys.GetDateTime("Start").ToString("yyyy-MM-dd");
			}
		}
		#endregion
		#region "End*结束日期"
		/// <summary>
		/// 结束日期
		/// </summary>
		public static string End
		{
			get
			{
				if(Current.Querys.IsNull("End"))
					return DateTime.Now.ToString("yyyy-MM-dd");
				return Current.Querys.GetDateTime("End").ToString("yyyy-MM-dd");
			}
		}
		#endregion

		#region "News(int Length,int OwnerId)*获取最新的会员和资源数据"
		/// <summary>
		/// 获取最新的会员和资源数据
		/// </summary>
		/// <param name="Length">长度，相当于“Top Length”</param>
		/// <param name="OwnerId">会员</param>
		public static CTable News(int Length,int OwnerId)
		{
			// Length is inserted into "Top n" unchanged, and LogId Desc puts the newest rows
			// first.
			return ShortSql.List("DS_LOG","Top "+Length+" *",true,
			"((ObjectId="+OwnerId+" And ObjectType=9) Or (ObjectType in (11,12) And (OwnerId="+OwnerId+")) Or Exists(Select * From VR_RESOURCE Where OwnerId="+OwnerId+" And ResourceId=DS_LOG.ObjectId And ResourceType=DS_LOG.ObjectType-9))",
			"LogId Desc");
		}
		#endregion

		#region "Logs(int OwnerId,string Start,string End,int PageId,out string Querys)*获取分页日志记录"
		/// <summary>
		/// 获取分页日志记录
		/// </summary>
		/// <param name="OwnerId">会员</param>
		/// <param name="Start">日志开始时间（可以为空）</param>
		/// <param name="End">日志结束时间（可以为空）</param>
		/// <param name="PageId">页码数</param>
		/// <param name="Querys">日志的查询条件</param>
		public static CTable Logs(int OwnerId,string Start,string End,int PageId,out string Querys)
		{
			Querys=string.Empty;
			ArrayList ArrayList=new ArrayList();
			// For example, a row with ObjectType 12 and ObjectId 5 matches when VR_RESOURCE has
			// ResourceId 5 with ResourceType 3 owned by this member, since 12 minus 9 is 3.
			ArrayList.Add("((ObjectId="+OwnerId+" And ObjectType=9) Or (ObjectType in (11,12) And (OwnerId="+OwnerId+")) Or Exists(Select * From VR_RESOURCE Where OwnerId="+OwnerId+" And ResourceId=DS_LOG.ObjectId And ResourceType=DS_LOG.ObjectType-9))");
			
			if(Chukeh.Base.IsNull(Start)==false)
			{
				// The parsed start date is embedded as a quoted DateTime string for a lower bound
				// on [Time]. When Start is empty, no lower bound clause is added and only the
				// summary text changes.
				ArrayList.Add("[Time]>='"+Chukeh.Base.ToDateTime(Start)+"'");
				Querys+="从[<b>"+Chukeh.Base.ToDateTime(Start).ToString("yyyy-MM-dd")+"</b>]";
			}
			else
				Querys+="从[<b>三个月前</b>]";

			if(Chukeh.Base.IsNull(End)==false)
			{
				// One day is added so that End D becomes Time <= D+1 at midnight, which includes
				// every entry logged during day D.
				ArrayList.Add("[Time]<='"+Chukeh.Base.ToDateTime(End).AddDays(1)+"'");
				Querys+="到[<b>"+Chukeh.Base.ToDateTime(End).ToString("yyyy-MM-dd")+"</b>]";
			}
			else
				Querys+="到[<b>今天</b>]";

			// The order clause is appended after the filters, as in the other list calls.
			ArrayList.Add("[Time] Desc");

			// Fifteen rows per page.
			return ShortSql.List("DS_LOG",PageId,15,"*",true,(string[])ArrayList.ToArray(System.Type.GetType("System.String")));
		}
		#endregion
	}
}
