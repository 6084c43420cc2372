/*
 * Manages the tag records stored in DR_TAG. It provides paged lists filtered by keyword, state and
 * group subtree, lookup by id or by synonym, and batch add, modify, delete, move and state
 * changes. Every write is gated by Current.VerityId. After a write it runs stored procedures that
 * refresh group statistics, then records a DS_LOG entry through AppendLog. Synonyms live in one
 * column as brace-wrapped entries such as "{a},{b}", so lookups match them with Like '%{name}%'.
 * GetId enforces that names and synonyms stay unique across all tags, and SqlText doubles quotes
 * in every string literal built here.
 */
namespace TeldeRen.Manage {
	#region 引  用
	using System;
	using System.IO;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Web;

	using Chukeh;
	using Chukeh.Data;
	using Chukeh.IO;
	using Chukeh.Net;
	#endregion

	#region 标签管理
	public class Tag {
		/// <summary>
		/// 获取指定标签状态
		/// </summary>
		/// <param name="Vouch">状态[1:正常,2:冻结]</param>
		/// <returns>指定标签状态</returns>
		public static string VouchName(Object Vouch) {
			// Any converted value other than 1 or 2 falls to the default branch and reads as
			// "未启用".
			switch (Base.ToInt(Vouch)) {
				case 1:
					return "正常";
				case 2:
					return "冻结";
				default:
					return "未启用";
			}
		}
		/// <summary>
		/// 获取标签列表
		/// </summary>
		/// <param name="GroupId">标签分组</param>
		/// <param name="Order">排序</param>
		/// <param name="PageId">页码</param>
		/// <param name="PageSize">分页行数</param>
		/// <returns>标签列表</returns>
		public static CTable Tags(Int32 GroupId,String Order,Int32 PageId,Int32 PageSize) {
			// Query mixes filter clauses with the optional order clause, which is appended after
			// them; the whole list goes to ShortSql.List as a string array.
			ArrayList Query = new ArrayList();
			if (GroupId > 0) {
				CHash GroupInfo = Group.Detail(GroupId);
				// Matches tags directly in the group plus tags whose GroupPath starts with the
				// group's FullName followed by ">". For example, FullName "Root>Media" also
				// matches GroupPath "Root>Media>Photo".
				Query.Add("(GroupId="+GroupId+" Or GroupPath Like '"+SqlText(GroupInfo.GetString("FullName"))+">%')"); 
			}
			if (!Base.IsNull(Order)) {
				Query.Add(Order);
			}
			// Selects every column with the caller's page size; unlike the other overload, no
			// GroupName is joined in.
			return ShortSql.List("DR_TAG",PageId,PageSize,"*",true,((String[])Query.ToArray(System.Type.GetType("System.String"))));
		}
		/// <summary>
		/// 获取标签列表
		/// </summary>
		/// <param name="Keyword">关键字</param>
		/// <param name="Vouch">状态[1:正常,2:推荐]</param>
		/// <param name="GroupId">标签分组</param>
		/// <param name="Order">排序</param>
		/// <param name="PageId">页码</param>
		/// <param name="Querys">查询特征</param>
		/// <returns>标签列表</returns>
		public static CTable Tags(String Keyword,Int32 Vouch,Int32 GroupId,String Order,Int32 PageId,out String Querys) {
			ArrayList Query = new ArrayList();
			// Querys is an HTML summary of the active filters for display; it stays empty when no
			// keyword or group is given.
			Querys = String.Empty;
			if (!Base.IsNull(Keyword)) {
				// The keyword matches anywhere inside Name or inside the raw Synonym column, so it
				// can also hit partial synonym text.
				Query.Add("(Name Like '%"+SqlText(Keyword)+"%' Or Synonym Like '%"+SqlText(Keyword)+"%')");
				Querys += "关键字[<b>"+HttpUtility.HtmlEncode(Keyword)+"</b>]";
			}
			// A Vouch of zero or less means no state filter.
			if (Vouch > 0) {
				Query.Add("Vouch="+Vouch);
			}
			if (GroupId > 0) {
				CHash GroupInfo = Group.Detail(GroupId);
				Query.Add("(GroupId="+GroupId+" Or GroupPath Like '"+SqlText(GroupInfo.GetString("FullName"))+">%')");
				Querys += "分组[<b>"+GroupInfo["Name"]+"</b>]";
			}
			if (!Base.IsNull(Order)) {
				Query.Add(Order);
			}
			// The page size here is fixed at 45. GroupName comes from a correlated subquery on
			// DS_GROUP for each row.
			return ShortSql.List("DR_TAG",PageId,45,"*,(Select Name From DS_GROUP Where GroupId=DR_TAG.GroupId) As GroupName",true,((String[])Query.ToArray(System.Type.GetType("System.String"))));
		}
		/// <summary>
		/// 获取标签详细资料
		/// </summary>
		/// <param name="Id">标签标识</param>
		/// <returns>标签资料</returns>
		public static CHash Detail(Int32 Id) {
			// When no row matches, callers detect it by GetInt("TagId") not being positive.
			return ShortSql.Record("DR_TAG","*,(Select Name From DS_GROUP Where GroupId=DR_TAG.GroupId) As GroupName",true,"TagId="+Id);
		}
		/// <summary>
		/// 获取标签详细资料
		/// </summary>
		/// <param name="Synonym">标签别名</param>
		/// <returns>标签资料</returns>
		public static CHash Detail(String Synonym) {
			// Wrapping the synonym in braces matches only a whole entry: "photo" finds "{photo}"
			// but not "{photograph}".
			return ShortSql.Record("DR_TAG","*,(Select Name From DS_GROUP Where GroupId=DR_TAG.GroupId) As GroupName",true,"Synonym Like '%{"+SqlText(Synonym)+"}%'");
		}
		/// <summary>
		/// 新增标签
		/// </summary>
		/// <param name="Forms">标签资料</param>
		/// <returns>处理结果</returns>
		public static CResult Add(CHash Forms) {
			// The whole batch is rejected with code 1 when the verification id fails.
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				Int32 Count = 0;
				Int32 GroupId = Forms.GetInt("GroupId");
				String Query = String.Empty;
				String[] Tags = Chukeh.Base.GetStrings(Forms.GetString("Tags"));
				CHash GroupInfo = Group.Detail(GroupId);
				// Each candidate name is handled on its own; Query collects one message per name,
				// prefixed {0} on success or {1} on failure and closed by {2}.
				for (Int32 i=0;i<Tags.Length;i++) {
					if(!Chukeh.Base.IsNull(Tags[i])) {
						// GetId with 0 checks the trimmed name against every tag's Name and
						// Synonym, so a name that is already another tag's synonym is refused too.
						if (GetId(0,Tags[i].Trim()) > 0) {
							Query += "{1}标签或同义词[" + Tags[i] + "]已存在{2}";
						} else if (Chukeh.Base.Length(Tags[i].Trim()) > 80) {
							Query += "{1}标签[" + Tags[i] + "]字符太多{2}";
						} else {
							CHash Insert = new CHash();
							Insert.Add("Name",Tags[i].Trim());
							Insert.Add("GroupId",GroupId);
							// GroupPath is copied from the group's Path; the subtree filter in
							// Tags matches against this column.
							Insert.Add("GroupPath",GroupInfo.GetString("Path"));
							if (ShortSql.Insert("DR_TAG",Insert) > 0) {
								Count++;
								// Insert returns an affected count rather than the new key, so the
								// new TagId is read back through GetId by name before logging.
								AppendLog(GetId(0,Tags[i].Trim()),Tags[i],"管理员[{0}]添加了新标签[{1}]");
								Query += "{0}添加新标签[" + Tags[i] + "]成功{2}";
							} else {
								Query += "{1}添加新标签[" + Tags[i] + "]失败{2}";
							}
						}
					}
				}
				// Group statistics are refreshed once after the loop, and only when at least one
				// tag was inserted.
				if (Count > 0) {
					ShortSql.Query("EXEC ET_GROUP_RESTAT");
					return new CResult(0,Count+" 个新标签添加成功"+Query);
				} else {
					return new CResult(1,"{1}没有新标签添加成功{2}");
				}
			} else {
				return new CResult(1,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 修改标签
		/// </summary>
		/// <param name="Forms">标签资料</param>
		/// <returns>处理结果</returns>
		public static CResult Modify(CHash Forms) {
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				// The tag and the target group are both loaded up front; a missing group yields an
				// empty Path that is then written into GroupPath.
				CHash Tag = Detail(Forms.GetInt("TagId"));
				CHash GroupInfo = Group.Detail(Forms.GetInt("GroupId"));
				if (Tag.GetInt("TagId") > 0) {
					// The trimmed name is written back into Forms so that both the uniqueness
					// check and the update use the same value.
					Forms["Name"] = Forms.GetString("Name").Trim();
					// Passing the current TagId excludes this tag from the search, so keeping its
					// own name is allowed.
					if (GetId(Tag.GetInt("TagId"),Forms.GetString("Name")) > 0) {
						return new CResult(2,"标签或同义词["+Forms["Name"]+"]已被使用");
					} else {
						String Query = String.Empty;
						// The synonym list is rebuilt. Each non-empty entry is trimmed, dropped if
						// any other tag already uses it as a name or synonym, and re-wrapped in
						// braces. For example, "a" and "b", where "b" belongs elsewhere, become
						// "{a}".
						String[] Synonym = Chukeh.Base.GetStrings(Forms.GetString("Synonym"));
						foreach (String Result in Synonym) {
							if (!Chukeh.Base.IsNull(Result)) {
								if (GetId(Tag.GetInt("TagId"),Result.Trim()) <= 0) {
									// Duplicates inside the submitted list are not merged, because
									// GetId only sees other tags' stored data.
									Query += String.IsNullOrEmpty(Query) ? ("{"+Result.Trim()+"}") : (",{"+Result.Trim()+"}");
								}
							}
						}
						Forms["Synonym"] = Query;
						// Forms, now carrying the trimmed Name, the rebuilt Synonym and GroupPath,
						// is handed to ShortSql.Update as a whole.
						Forms.Add("GroupPath",GroupInfo.GetString("Path"));
						if (ShortSql.Update("DR_TAG",Forms) > 0) {
							// ET_TAG_MODIFY runs for this tag before the group-wide restat.
							ShortSql.Query("EXEC ET_TAG_MODIFY "+Forms.GetInt("TagId"));
							ShortSql.Query("EXEC ET_GROUP_RESTAT");
							// The log uses the name loaded before the edit, so a rename is
							// recorded under the old name.
							AppendLog(Forms.GetInt("TagId"),Tag.GetString("Name"),"管理员[{0}]编辑标签[{1}]信息");
							return new CResult(0,"编辑标签["+Tag["Name"]+"]信息成功");
						} else {
							return new CResult(1,"编辑标签["+Tag["Name"]+"]信息失败");
						}
					}
				} else {
					return new CResult(3,"您选择的标签已删除或不存在");
				}
			} else {
				return new CResult(4,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 删除标签
		/// </summary>
		/// <param name="Forms">标签资料</param>
		/// <returns>处理结果</returns>
		public static CResult Delete(CHash Forms) {
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				Int32 Count = 0;
				String Query = String.Empty;
				// The "Tag" field holds the ids to delete; each is converted with Base.ToInt and
				// loaded before deletion so its name can be reported.
				String[] Tags = Chukeh.Base.GetStrings(Forms.GetString("Tag"));
				for (Int32 i=0;i<Tags.Length;i++) {
					CHash Tag = Detail(Base.ToInt(Tags[i]));
					if (ShortSql.Delete("DR_TAG",true,"TagId="+Tag.GetInt("TagId")) > 0) {
						Count ++;
						// ET_TAG_DELETE runs for each tag that was actually removed.
						ShortSql.Query("EXEC ET_TAG_DELETE "+Tag.GetInt("TagId"));
						Query += String.IsNullOrEmpty(Query) ? (Tag.GetString("Name")) : ("," + Tag.GetString("Name"));
					}
				}
				if (Count > 0) {
					ShortSql.Query("EXEC ET_GROUP_RESTAT");
					// A single log row covers the whole batch, with ObjectId 0 and the
					// comma-joined names.
					AppendLog(0,Query,"管理员[{0}]删除标签[{1}]");
					return new CResult(0,"删除标签["+Query+"]成功");
				} else {
					return new CResult(1,"删除标签失败");
				}
			} else {
				return new CResult(2,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 移动标签
		/// </summary>
		/// <param name="Forms">标签资料</param>
		/// <returns>处理结果</returns>
		public static CResult Move(CHash Forms) {
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				// The target group is checked first, so no tag moves when the group is missing.
				CHash GroupInfo = Group.Detail(Forms.GetInt("TargetGroupId"));
				if (GroupInfo.GetInt("GroupId") > 0) {
					Int32 Count = 0;
					String Query = String.Empty;
					String[] Tags = Chukeh.Base.GetStrings(Forms.GetString("Tag"));
					for (Int32 i=0;i<Tags.Length;i++) {
						CHash Tag = Detail(Base.ToInt(Tags[i]));
						// GroupId and GroupPath are written together so the subtree filter in Tags
						// sees the tag under its new group.
						if (ShortSql.Update("DR_TAG","GroupId="+Forms.GetInt("TargetGroupId")+",GroupPath='"+SqlText(GroupInfo.GetString("Path"))+"'",true,"TagId="+Tag.GetInt("TagId")) > 0) {
							Count ++;
							Query += String.IsNullOrEmpty(Query) ? (Tag.GetString("Name")) : ("," + Tag.GetString("Name"));
						}
					}
					if (Count > 0) {
						ShortSql.Query("EXEC ET_GROUP_RESTAT");
						// The target group's name is concatenated into the log template, while {0}
						// and {1} stay as placeholders.
						AppendLog(0,Query,"管理员[{0}]转移标签[{1}]至目标标签分组["+GroupInfo.GetString("Name")+"]");
						return new CResult(0,"移动标签["+Query+"]至目标分组成功");
					} else {
						return new CResult(1,"移动标签至目标分组失败");
					}
				} else {
					return new CResult(2,"您选择的目标标签分组已删除或不存在");
				}
			} else {
				return new CResult(3,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 推荐标签
		/// </summary>
		/// <param name="Forms">标签资料</param>
		/// <returns>处理结果</returns>
		public static CResult Vouch(CHash Forms) {
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				Int32 Count = 0;
				String Query = String.Empty;
				String[] Tags = Chukeh.Base.GetStrings(Forms.GetString("Tag"));
				for (Int32 i=0;i<Tags.Length;i++) {
					CHash Tag = Detail(Base.ToInt(Tags[i]));
					// TargetVouch is written exactly as submitted, so this batch can set any state
					// value.
					if (ShortSql.Update("DR_TAG","Vouch="+Forms.GetInt("TargetVouch"),true,"TagId="+Tag.GetInt("TagId")) > 0) {
						Count ++;
						Query += String.IsNullOrEmpty(Query) ? (Tag.GetString("Name")) : ("," + Tag.GetString("Name"));
					}
				}
				if (Count > 0) {
					// Group statistics are refreshed after a state change as well.
					ShortSql.Query("EXEC ET_GROUP_RESTAT");
					AppendLog(0,Query,"管理员[{0}]推荐标签[{1}]");
					return new CResult(0,"推荐标签["+Query+"]成功");
				} else {
					return new CResult(1,"推荐标签失败");
				}
			} else {
				return new CResult(3,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 通过指定名称获取标签ID
		/// </summary>
		/// <param name="Id">标签ID</param>
		/// <param name="Name">标签名称</param>
		/// <returns>标签ID</returns>
		private static Int32 GetId(Int32 Id,String Name) {
			// A positive Id excludes that tag from the match. A result that is not positive means
			// no other tag uses the name as a Name or as a brace-wrapped synonym.
			if (Id > 0) {
				return Base.ToInt(ShortSql.Scalar("DR_TAG","TagId",true,"TagId<>"+Id,"(Name='"+SqlText(Name)+"' Or Synonym Like '%{"+SqlText(Name)+"}%')"));
			} else {
				return Base.ToInt(ShortSql.Scalar("DR_TAG","TagId",true,"(Name='"+SqlText(Name)+"' Or Synonym Like '%{"+SqlText(Name)+"}%')"));
			}
		}
		/// <summary>
		/// 转义SQL字符串值
		/// </summary>
		/// <param name="Value">字符串值</param>
		/// <returns>转义后的字符串值</returns>
		private static String SqlText(String Value) {
			// Null becomes an empty string, and each single quote is doubled, so "it's" becomes
			// "it''s" inside a SQL literal.
			return (Value == null) ? (String.Empty) : (Value.Replace("'","''"));
		}
		/// <summary>
		/// 记录标签相关日志
		/// </summary>
		/// <param name="Id">标签ID</param>
		/// <param name="Name">标签名称</param>
		/// <param name="Text">日志内容模板</param>
		/// <returns>处理结果</returns>
		public static CResult AppendLog(Int32 Id,String Name,String Text) {
			// The owner fields come from the current ticket, and the nick is preferred over the
			// username when present. ObjectType is Log.ObjectType.Tag, and Text keeps its {0}/{1}
			// placeholders.
			CHash Ticket = Common.GetTicket(true);
			CHash Forms = new CHash();
			Forms.Add("OwnerId",Ticket.GetInt("UserId"));
			Forms.Add("OwnerName",(Ticket.IsNull("Nick")) ? (Ticket.GetString("Username")) : (Ticket.GetString("Nick")));
			Forms.Add("OwnerIP",Ticket.GetString("IP"));
			Forms.Add("ObjectId",Id);
			Forms.Add("ObjectName",Name);
			Forms.Add("ObjectType",(int)Log.ObjectType.Tag);
			Forms.Add("Text",Text);
			if (ShortSql.Insert("DS_LOG",Forms) > 0) {
				return new CResult(0,"插入新日志成功");
			} else {
				return new CResult(1,"插入新日志失败");
			}
		}
	}
	#endregion
}
