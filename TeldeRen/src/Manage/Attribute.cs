/*
 * Manages resource extension attributes stored in the DS_ATTRIBUTE table: listing, lookup by id or
 * code, and add, edit and delete for administrators. Add and Edit check a verification token and
 * reject a trimmed name already used by another row through GetId. For types 1 to 8 they then
 * build an HTML form-control snippet from Type, Required, Default and Values and store it with the
 * row in the Html field. Each successful write is followed by AppendLog, which records the acting
 * user from the current ticket in DS_LOG. Type 9 marks system-reserved attributes:
 * Attributes(false) hides them, Edit forces them when no type is given, and Delete refuses them.
 */
using System;
using System.Web;
using Chukeh;
using Chukeh.Data;

namespace TeldeRen.Manage {
	/// <summary>
	/// ┾ 资源扩展属性类
	/// </summary>
	public class Attribute {
		#region 静态方法
		/// <summary>
		/// Maps a stored Type value to its display label; 1 to 8 are the editable control kinds,
		/// and any other result of Base.ToInt, including 9, reads as 系统保留 (system reserved).
		/// </summary>
		public static string TypeName(object Type) {
			switch(Base.ToInt(Type)){
				case 1:return "普通输入框";
				case 2:return "标签输入框";
				case 3:return "日期输入框";
				case 4:return "数字输入框";
				case 5:return "下拉框";
				case 6:return "单选框";
				case 7:return "多选框";
				case 8:return "备注输入框";
				default:return "系统保留";
			}
		}

		/// <summary>
		/// 获取扩展属性列表
		/// </summary>
		/// <returns>CTable</returns>
		public static CTable Attributes(bool hasSystem) {
			// With hasSystem false, the Type<9 filter hides the system-reserved rows; both
			// branches sort by Name ascending.
			if(hasSystem)
				return ShortSql.List("DS_ATTRIBUTE", "*", true, "Name Asc");
			return ShortSql.List("DS_ATTRIBUTE", "*", true, "Type<9", "Name Asc");
		}

		/// <summary>
		/// 获取指定扩展属性信息
		/// </summary>
		/// <param name="Id">扩展属性Id</param>
		/// <returns>CHash</returns>
		public static CHash Detail(Int32 Id) {
			// Returns the DS_ATTRIBUTE row with this id; callers treat a result whose AttributeId
			// is not positive as no such row.
			return ShortSql.Record("DS_ATTRIBUTE", "*", true, "AttributeId=" + Id);
		}

		/// <summary>
		/// 获取指定扩展属性信息
		/// </summary>
		/// <param name="Code">扩展属性代码</param>
		/// <returns>CHash</returns>
		public static CHash Detail(string Code) {
			// The code goes through SqlText before being placed inside the quoted filter, so a
			// code such as a'b appears as a''b in the literal.
			return ShortSql.Record("DS_ATTRIBUTE", "*", true, "Code='" + SqlText(Code) + "'");
		}

		/// <summary>
		/// 添加扩展属性
		/// </summary>
		/// <param name="Forms">扩展属性表单[Name,Type,[Required,Default,Values]]</param>
		/// <returns>CResult</returns>
		public static CResult Add(CHash Forms) {
			// The VerityId submitted with the form must pass Current.VerityId, called with 60,
			// before anything is read or written; failure returns code 3 here.
			if(!Current.VerityId(Forms.GetString("VerityId"),60))
				return new CResult(3, "不安全或非法操作，请重试");
			// The trimmed name is written back into Forms, so the duplicate check and the inserted
			// row both use it; GetId(0, ...) searches every row, so any match means code 2.
			Forms["Name"]	= Forms.GetString("Name").Trim();
			if(GetId(0,Forms.GetString("Name"))>0)
				return new CResult(2, "资源扩展属性["+ Forms["Name"] +"]已经存在");
			// Values is passed through Base.GetStrings and rejoined with commas; the cases below
			// split on the same comma, so each piece becomes one option, radio button or checkbox.
			Forms["Values"] = string.Join(",", Base.GetStrings(Forms.GetString("Values")));
			// Each case builds markup whose id and name keep a literal {0} placeholder, which this
			// class never fills. Required==1 adds the required class and a 'cannot be empty'
			// title, and Name and Default pass through HtmlText. A type without a case leaves Html
			// unset.
			switch(Forms.GetInt("Type")){
				case 1:
					Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
						+"\" size=\"48\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空":HtmlText(Forms.GetString("Name"))) +"\"  value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
					break;
				// Type 2 produces the same markup as type 1.
				case 2:
					Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
						+"\" size=\"48\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空":HtmlText(Forms.GetString("Name"))) +"\"  value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
					break;
				// Types 3 and 4 add the dateISO or number class and use size 18. The title always
				// states the required format, with the 'cannot be empty' warning in front when
				// Required is 1.
				case 3:
					Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
						+" dateISO\" size=\"18\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空，且必须为日期格式":HtmlText(Forms.GetString("Name"))+"必须为日期格式") +"\" value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
					break;
				case 4:
					Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
						+" number\" size=\"18\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空，且必须为数值格式":HtmlText(Forms.GetString("Name"))+"必须为数值格式") +"\" value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
					break;
				// The select starts with an empty-value option showing the name, then has one
				// option per item. An item that exactly equals Default (ordinal, case-sensitive)
				// is marked selected. Example: Values A,B with Default B yields the blank option,
				// then A, then B selected.
				case 5:
					string	_Select = "<select id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\""+ (Forms.GetInt("Required")==1?"required":"") +"\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"必须选择":HtmlText(Forms.GetString("Name"))) +"\"   ><option value=\"\">- "+ HtmlText(Forms.GetString("Name")) +" -</option>";
					string[]	_Items	= Forms.GetString("Values").Split(Convert.ToChar(","));
					for(int _Size=0;_Size<_Items.Length;_Size++) 
						_Select		+= (_Items[_Size] == Forms.GetString("Default"))
							?"<option value=\""+HtmlText(_Items[_Size])+"\" selected>"+HtmlText(_Items[_Size])+"</option>"
							:"<option value=\""+HtmlText(_Items[_Size])+"\">"+HtmlText(_Items[_Size])+"</option>";
					Forms["Html"] = _Select+"</select>";
					break;
				// Radio buttons share the name Attribute_Item_{0} and get ids suffixed by their
				// index, so Values A,B produce Attribute_Item_{0}_0 and Attribute_Item_{0}_1, each
				// with a matching label.
				case 6:
					string	_Radio = "";
					_Items		= Forms.GetString("Values").Split(Convert.ToChar(","));
					for(int _Size=0;_Size<_Items.Length;_Size++) 
						_Radio		+= (_Items[_Size] == Forms.GetString("Default"))
							?"<input type=\"radio\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" checked /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>"
							:"<input type=\"radio\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>";
					Forms["Html"] = _Radio;
					break;
				// Checkboxes follow the radio layout; only items equal to the single Default value
				// are checked.
				case 7:
					string	_CheckBox = "";
					_Items		= Forms.GetString("Values").Split(Convert.ToChar(","));
					for(int _Size=0;_Size<_Items.Length;_Size++) 
						_CheckBox		+= (_Items[_Size] == Forms.GetString("Default"))
							?"<input type=\"checkbox\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" checked /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>"
							:"<input type=\"checkbox\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>";
					Forms["Html"] = _CheckBox;				
					break;
				// The textarea puts the encoded Default between its tags rather than in a value
				// attribute.
				case 8:
					Forms["Html"] = "<textarea id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
						+"\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空":HtmlText(Forms.GetString("Name"))) +"\" rows=\"5\" cols=\"48\" >"+ HtmlText(Forms.GetString("Default")) +"</textarea>";
					break;
			}
			// The result of Insert is only tested for being positive, so the new AttributeId is
			// looked up again by name for the log entry.
			if(ShortSql.Insert("DS_ATTRIBUTE", Forms)>0){
				AppendLog(GetId(0,Forms.GetString("Name")),Forms.GetString("Name"),"管理员[{0}]添加新资源扩展属性[{1}]");
				return new CResult(0, "添加新资源扩展属性成功");
			}
			return new CResult(1, "添加新资源扩展属性失败");
		}

		/// <summary>
		/// 编辑扩展属性
		/// </summary>
		/// <param name="Forms">扩展属性表单[AttributeId,Name,Type[,Required,Default,Values]]</param>
		/// <returns>CResult</returns>
		public static CResult Edit(CHash Forms) {
			if(!Current.VerityId(Forms.GetString("VerityId"),60))
				return new CResult(4, "不安全或非法操作，请重试");

			// Loading the existing row first lets a missing id return code 3 before any name
			// check.
			CHash _Attribute = Detail(Forms.GetInt("AttributeId"));
			if(_Attribute.GetInt("AttributeId")<=0)
				return new CResult(3, "您选择的资源扩展属性已删除或不存在");

			Forms["Name"]	= Forms.GetString("Name").Trim();
			// Passing the current AttributeId makes GetId skip this row, so keeping an unchanged
			// name is not a conflict. Example: editing id 5, named Color, fails only if some other
			// row is also named Color.
			if(GetId(Forms.GetInt("AttributeId"),Forms.GetString("Name"))>0)
				return new CResult(2, "资源扩展属性["+ Forms["Name"] +"]已存在");

			// A missing Type or Type 9 keeps the attribute system-reserved. Required, Default and
			// Values are removed so they are not in the hash handed to Update, and no Html is
			// built.
			if(Forms.IsNull("Type") || Forms.GetInt("Type")==9){
				Forms["Type"]	= 9;
				Forms.Remove("Required");
				Forms.Remove("Default");
				Forms.Remove("Values");
			}else{
				// From here the Html is rebuilt exactly as in Add, so a change to the markup must
				// be made in both methods.
				Forms["Values"] = string.Join(",", Base.GetStrings(Forms.GetString("Values")));
				switch(Forms.GetInt("Type")){
					case 1:
						Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
							+"\" size=\"48\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空":HtmlText(Forms.GetString("Name"))) +"\"  value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
						break;
					case 2:
						Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
							+"\" size=\"48\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空":HtmlText(Forms.GetString("Name"))) +"\"  value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
						break;
					case 3:
						Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
							+" dateISO\" size=\"18\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空，且必须为日期格式":HtmlText(Forms.GetString("Name"))+"必须为日期格式") +"\" value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
						break;
					case 4:
						Forms["Html"] = "<input id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
							+" number\" size=\"18\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空，且必须为数值格式":HtmlText(Forms.GetString("Name"))+"必须为数值格式") +"\" value=\""+ HtmlText(Forms.GetString("Default")) +"\" />";
						break;
					case 5:
						string	_Select = "<select id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\""+ (Forms.GetInt("Required")==1?"required":"") +"\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"必须选择":HtmlText(Forms.GetString("Name"))) +"\"   ><option value=\"\">- "+ HtmlText(Forms.GetString("Name")) +" -</option>";
						string[]	_Items	= Forms.GetString("Values").Split(Convert.ToChar(","));
						for(int _Size=0;_Size<_Items.Length;_Size++) 
							_Select		+= (_Items[_Size] == Forms.GetString("Default"))
								?"<option value=\""+HtmlText(_Items[_Size])+"\" selected>"+HtmlText(_Items[_Size])+"</option>"
								:"<option value=\""+HtmlText(_Items[_Size])+"\">"+HtmlText(_Items[_Size])+"</option>";
						Forms["Html"] = _Select+"</select>";
						break;
					case 6:
						string	_Radio = "";
						_Items	= Forms.GetString("Values").Split(Convert.ToChar(","));
						for(int _Size=0;_Size<_Items.Length;_Size++) 
							_Radio		+= (_Items[_Size] == Forms.GetString("Default"))
								?"<input type=\"radio\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" checked /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>"
								:"<input type=\"radio\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>";
						Forms["Html"] = _Radio;
						break;
					case 7:
						string	_CheckBox = "";
						_Items	= Forms.GetString("Values").Split(Convert.ToChar(","));
						for(int _Size=0;_Size<_Items.Length;_Size++) 
							_CheckBox		+= (_Items[_Size] == Forms.GetString("Default"))
								?"<input type=\"checkbox\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" checked /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>"
								:"<input type=\"checkbox\" id=\"Attribute_Item_{0}_"+ _Size +"\" name=\"Attribute_Item_{0}\" value=\""+HtmlText(_Items[_Size])+"\" /><label class=\"label\" for=\"Attribute_Item_{0}_"+ _Size +"\">"+HtmlText(_Items[_Size])+"</label>";
						Forms["Html"] = _CheckBox;				
						break;
					case 8:
						Forms["Html"] = "<textarea id=\"Attribute_Item_{0}\" name=\"Attribute_Item_{0}\" class=\"text"+ (Forms.GetInt("Required")==1?" required":"")
							+"\" title=\""+ (Forms.GetInt("Required")==1?HtmlText(Forms.GetString("Name"))+"不能为空":HtmlText(Forms.GetString("Name"))) +"\"  rows=\"5\" cols=\"48\" >"+ HtmlText(Forms.GetString("Default")) +"</textarea>";
						break;
				}
			}
			// Forms, including AttributeId, goes straight to ShortSql.Update; only a positive
			// result is logged and reported as code 0.
			if(ShortSql.Update("DS_ATTRIBUTE", Forms)>0){
				AppendLog(Forms.GetInt("AttributeId"),Forms.GetString("Name"),"管理员[{0}]编辑资源扩展属性[{1}]信息");
				return new CResult(0, "编辑资源扩展属性信息成功");
			}
			return new CResult(1, "编辑资源扩展属性信息失败");
		}

		/// <summary>
		/// 删除扩展属性
		/// </summary>
		/// <param name="Forms">扩展属性表单[AttributeId]</param>
		/// <returns>CResult</returns>
		public static CResult Delete(CHash Forms) {
			// Delete checks the token, then existence, then reserved status, returning 4, 3 and 2
			// respectively.
			if(!Current.VerityId(Forms.GetString("VerityId"),60))
				return new CResult(4, "不安全或非法操作，请重试");
			CHash _Attribute = Detail(Forms.GetInt("AttributeId"));
			if(_Attribute.GetInt("AttributeId")<=0)
				return new CResult(3, "您选择的资源扩展属性已删除或不存在");
			if(_Attribute.GetInt("Type")==9)
				return new CResult(2, "不能删除系统保留扩展属性");
			// The name for the log comes from the row loaded before the delete, since it cannot be
			// read afterwards.
			if(ShortSql.Delete("DS_ATTRIBUTE", true, "AttributeId="+ Forms.GetInt("AttributeId"))>0){
				AppendLog(Forms.GetInt("AttributeId"),_Attribute.GetString("Name"),"管理员[{0}]删除资源扩展属性[{1}]");
				return new CResult(0, "删除资源扩展属性成功");
			}
			return new CResult(1, "删除资源扩展属性失败");
		}
		#endregion

		#region 私有方法
		/// <summary>
		/// Returns the AttributeId of a row with this name, as converted by Base.ToInt. When Id is
		/// greater than zero that row is excluded, so Add passes 0 and Edit passes its own id.
		/// </summary>
		private static int GetId(int Id, string Name) {
			if (Id > 0)
				return Base.ToInt(ShortSql.Scalar("DS_ATTRIBUTE", "AttributeId", true, "AttributeId<>" + Id, "Name='"+ SqlText(Name) +"'"));
			return Base.ToInt(ShortSql.Scalar("DS_ATTRIBUTE", "AttributeId", true, "Name='"+ SqlText(Name) +"'"));
		}

		private static string SqlText(string Value) {
			// Doubles single quotes so the value stays inside a quoted SQL literal, and turns null
			// into an empty string; for example, O'Neil becomes O''Neil.
			return (Value ?? "").Replace("'", "''");
		}

		private static string HtmlText(string Value) {
			// Null becomes an empty string before encoding, so markup built from missing form
			// fields renders empty text.
			return HttpUtility.HtmlEncode(Value ?? "");
		}
		#endregion
		#region 日志操作
		/// <summary>
		/// 添加日志
		/// </summary>
		/// <param name="Id">日志目标对象ID</param>
		/// <param name="Name">日志目标对象名称</param>
		/// <param name="Text">日志内容</param>
		private static CResult AppendLog(int Id,string Name,string Text) {
			// The acting user comes from the ticket returned by Common.GetTicket(true).
			CHash _Ticket	= Common.GetTicket(true);
			CHash _Log		= new CHash();
			_Log.Add("OwnerId",_Ticket.GetInt("UserId"));
			// The nickname is preferred; when Nick is null, the username is logged instead.
			_Log.Add("OwnerName",_Ticket.IsNull("Nick") ? _Ticket.GetString("Username") : _Ticket.GetString("Nick"));
			_Log.Add("OwnerIP",_Ticket.GetString("IP"));
			_Log.Add("ObjectId",Id);
			_Log.Add("ObjectName",Name);
			_Log.Add("ObjectType",(int)Log.ObjectType.Attribute);
			// Text keeps its {0} and {1} placeholders as given; nothing here formats them.
			_Log.Add("Text",Text);
			// Returns code 0 when the DS_LOG row was inserted and 1 otherwise.
			if(ShortSql.Insert("DS_LOG", _Log) > 0)
				return new CResult(0, "插入新日志成功");
			return new CResult(1, "插入新日志失败");
		}
		#endregion
	}
}
