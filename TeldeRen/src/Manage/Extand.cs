/*
 * Manages the definitions of user extension attributes kept in the DS_EXTAND table: it lists and
 * reads them, and it adds, edits and deletes them. Add and Edit follow the same sequence. They run
 * a VerityId check, trim the name and reject a duplicate, normalise the comma-separated values,
 * build an HTML form fragment for the chosen type into the Html column, write the row, and log the
 * change. Edit also copies a new name into DU_EXTAND rows, and Delete removes the DU_EXTAND rows
 * for the attribute. Each successful write records an entry in DS_LOG through AppendLog.
 */
using System;
using System.Web;
using System.Collections.Generic;

using Chukeh;
using Chukeh.Data;
using Chukeh.Plus;

namespace TeldeRen.Manage
{
    /// <summary>
    /// 用户扩展属性管理
    /// </summary>
    public class Extand
    {
        /// <summary>
        /// 用户扩展属性名称
        /// </summary>
        /// <param name="Type">类型ID</param>
        /// <returns>用户扩展属性名称</returns>
        public static string TypeName(object Type)
        {
            // Codes 1 to 8 map to the labels of the eight input kinds that Add and Edit render.
            // Any other result of Base.ToInt falls through to the empty string below.
            switch (Base.ToInt(Type))
            {
                case 1: return "普通输入框";
                case 2: return "电子邮箱输入框";
                case 3: return "日期输入框";
                case 4: return "数字输入框";
                case 5: return "下拉框";
                case 6: return "单选框";
                case 7: return "多选框";
                case 8: return "备注输入框";
            }
            return "";
        }

        /// <summary>
        /// 用户扩展属性列表
        /// </summary>
        /// <returns></returns>
        public static CTable Extands()
        {
            // Returns every attribute row, ordered by Name ascending.
            return ShortSql.List("DS_EXTAND", "*", true, "Name Asc");
        }

        /// <summary>
        /// 用户扩展属性详细信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static CHash Detail(int Id)
        {
            // Id is an int, so the filter is always a numeric comparison. Callers treat a returned
            // ExtandId that is not above 0 as meaning no such row exists.
            return ShortSql.Record("DS_EXTAND", "*", true, "ExtandId=" + Id);
        }

        /// <summary>
        /// 添加用户扩展属性
        /// </summary>
        /// <param name="Forms"></param>
        /// <returns></returns>
        public static CResult Add(CHash Forms)
        {
            // Nothing is validated or written unless this check passes. Add's result codes are 0
            // for success, 1 for a failed insert, 2 for a duplicate name and 3 for a failed check.
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The name is trimmed before the uniqueness test, so " Age" and "Age" collide, and
                // the trimmed form is also what gets stored.
                Forms["Name"] = Forms.GetString("Name").Trim();
                // With Id 0, GetId searches every row, so any existing row with this name blocks
                // the insert.
                if (GetId(0, Forms.GetString("Name")) > 0)
                    return new CResult(2, "用户扩展属性[" + Forms["Name"] + "]已经存在");

                // The values are rejoined with commas, and the option-building cases below split
                // on that same comma, so an option text can never contain a comma.
                Forms["Values"] = String.Join(",", Base.GetStrings(Forms.GetString("Values")));
                // The name and default are HTML-encoded once here for attribute and text use.
                // Option texts are encoded one by one inside the loops.
                string HtmlName = HttpUtility.HtmlEncode(Forms.GetString("Name"));
                string HtmlDefault = HttpUtility.HtmlEncode(Forms.GetString("Default"));
                // Each fragment keeps a literal {0} in its id and name, so the stored Html is a
                // template, not final markup. A type outside 1 to 8 sets no Html here.
                switch (Forms.GetInt("Type"))
                {
                    case 1:
                        // Required equal to 1 adds the "required" class and changes the title. For
                        // example, name "Age" with Required 1 gives class "text required" and
                        // title "Age不能为空"; with Required 0 it gives class "text" and title "Age".
                        Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + "\" size=\"48\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空" : HtmlName) + "\" value=\"" + HtmlDefault + "\" />";
                        break;

                    case 2:
                        // Same as case 1, but with the extra class token "email" and a title that
                        // mentions the e-mail format.
                        Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + " email\" size=\"48\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空，且必须为电子信箱格式" : HtmlName + "必须为电子信箱格式") + "\" value=\"" + HtmlDefault + "\" />";
                        break;

                    case 3:
                        // Date variant: the class token is "dateISO" and the size is 18.
                        Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + " dateISO\" size=\"18\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空，且必须为日期格式" : HtmlName + "必须为日期格式") + "\" value=\"" + HtmlDefault + "\" />";
                        break;

                    case 4:
                        // Numeric variant: the class token is "number" and the size is 18.
                        Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + " number\" size=\"18\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空，且必须为数值格式" : HtmlName + "必须为数值格式") + "\" value=\"" + HtmlDefault + "\" />";
                        break;

                    case 5:
                        // The first option has an empty value and shows "- Name -", so an
                        // untouched select submits an empty string.
                        string SelectHtml = "<select id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"" + (Forms.GetInt("Required") == 1 ? "required" : "") + "\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "必须选择" : HtmlName) + "\" ><option value=\"\">- " + HtmlName + " -</option>";
                        string[] SelectValues = Forms.GetString("Values").Split(Convert.ToChar(","));
                        for (int i = 0; i < SelectValues.Length; i++)
                        {
                            string Option = HttpUtility.HtmlEncode(SelectValues[i]);
                            // The raw value is compared with the raw Default, so encoding does not
                            // affect the match. With Values "A,B,C" and Default "B", only the
                            // second option is marked selected. Repeated values would each be
                            // marked.
                            if (SelectValues[i] == Forms.GetString("Default")) SelectHtml += "<option value=\"" + Option + "\" selected>" + Option + "</option>";
                            else SelectHtml += "<option value=\"" + Option + "\">" + Option + "</option>";
                        }
                        SelectHtml += "</select>";
                        Forms["Html"] = SelectHtml;
                        break;

                    case 6:
                        string RadioHtml = String.Empty;
                        string[] RadioValues = Forms.GetString("Values").Split(Convert.ToChar(","));
                        for (int i = 0; i < RadioValues.Length; i++)
                        {
                            string Option = HttpUtility.HtmlEncode(RadioValues[i]);
                            // Each radio gets id Extand_Item_{0}_i with index i, and its label's
                            // for attribute points at that id. All radios share one name, so they
                            // form one group. Only an option equal to the whole Default string is
                            // checked.
                            if (RadioValues[i] == Forms.GetString("Default")) RadioHtml += "<input type=\"radio\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" checked /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                            else RadioHtml += "<input type=\"radio\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                        }
                        Forms["Html"] = RadioHtml;
                        break;

                    case 7:
                        string CheckBoxHtml = String.Empty;
                        string[] CheckBoxValues = Forms.GetString("Values").Split(Convert.ToChar(","));
                        for (int i = 0; i < CheckBoxValues.Length; i++)
                        {
                            string Option = HttpUtility.HtmlEncode(CheckBoxValues[i]);
                            // The checkboxes are built like the radios. Because Default is one
                            // string compared whole, at most the options equal to it start
                            // checked, never a set of different values.
                            if (CheckBoxValues[i] == Forms.GetString("Default")) CheckBoxHtml += "<input type=\"checkbox\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" checked /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                            else CheckBoxHtml += "<input type=\"checkbox\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                        }
                        Forms["Html"] = CheckBoxHtml;
                        break;

                    case 8:
                        // The encoded default becomes the textarea's inner text rather than a
                        // value attribute.
                        Forms["Html"] = "<textarea id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + "\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空" : HtmlName) + "\"  rows=\"5\" cols=\"48\" >" + HtmlDefault + "</textarea>";
                        break;
                }
                // A count above 0 is taken as success.
                if (ShortSql.Insert("DS_EXTAND", Forms) > 0)
                {
                    // The new row's id is not taken from Insert. It is looked up again by the
                    // stored name, which is unique because of the earlier check.
                    AppendLog(GetId(0, Forms.GetString("Name")), Forms.GetString("Name"), "管理员[{0}]添加新用户扩展属性[{1}]");
                    return new CResult(0, "添加新用户扩展属性成功");
                }
                else return new CResult(1, "添加新用户扩展属性失败");
            }
            else return new CResult(3, "不安全或非法操作，请重试");
        }

        /// <summary>
        /// 编辑用户扩展属性
        /// </summary>
        /// <param name="Forms"></param>
        /// <returns></returns>
        public static CResult Edit(CHash Forms)
        {
            // Edit's codes differ from Add's: 0 for success, 1 for a failed update, 2 for a
            // duplicate name, 3 for a missing row and 4 for a failed check.
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The existing row is loaded only to confirm that it exists. Every field written
                // comes from Forms.
                CHash Extand = Detail(Forms.GetInt("ExtandId"));
                if (Extand.GetInt("ExtandId") > 0)
                {
                    Forms["Name"] = Forms.GetString("Name").Trim();
                    // Passing the row's own id excludes it, so saving an attribute under its
                    // current name is not a duplicate.
                    if (GetId(Forms.GetInt("ExtandId"), Forms.GetString("Name")) > 0)
                        return new CResult(2, "用户扩展属性[" + Forms["Name"] + "]已存在");

                    Forms["Values"] = String.Join(",", Base.GetStrings(Forms.GetString("Values")));
                    string HtmlName = HttpUtility.HtmlEncode(Forms.GetString("Name"));
                    string HtmlDefault = HttpUtility.HtmlEncode(Forms.GetString("Default"));
                    // The markup is rebuilt exactly as in Add from the submitted Type, Required,
                    // Values and Default. Any change to one switch has to be made in the other, or
                    // edited and new attributes will render differently.
                    switch (Forms.GetInt("Type"))
                    {
                        case 1:
                            Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + "\" size=\"48\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空" : HtmlName) + "\" value=\"" + HtmlDefault + "\" />";
                            break;

                        case 2:
                            Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + " email\" size=\"48\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空，且必须为电子信箱格式" : HtmlName + "必须为电子信箱格式") + "\" value=\"" + HtmlDefault + "\" />";
                            break;

                        case 3:
                            Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + " dateISO\" size=\"18\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空，且必须为日期格式" : HtmlName + "必须为日期格式") + "\" value=\"" + HtmlDefault + "\" />";
                            break;

                        case 4:
                            Forms["Html"] = "<input id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + " number\" size=\"18\"\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空，且必须为数值格式" : HtmlName + "必须为数值格式") + "\" value=\"" + HtmlDefault + "\" />";
                            break;

                        case 5:
                            string SelectHtml = "<select id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"" + (Forms.GetInt("Required") == 1 ? "required" : "") + "\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "必须选择" : HtmlName) + "\" ><option value=\"\">- " + HtmlName + " -</option>";
                            string[] SelectValues = Forms.GetString("Values").Split(Convert.ToChar(","));
                            for (int i = 0; i < SelectValues.Length; i++)
                            {
                                string Option = HttpUtility.HtmlEncode(SelectValues[i]);
                                if (SelectValues[i] == Forms.GetString("Default")) SelectHtml += "<option value=\"" + Option + "\" selected>" + Option + "</option>";
                                else SelectHtml += "<option value=\"" + Option + "\">" + Option + "</option>";
                            }
                            SelectHtml += "</select>";
                            Forms["Html"] = SelectHtml;
                            break;

                        case 6:
                            string RadioHtml = String.Empty;
                            string[] RadioValues = Forms.GetString("Values").Split(Convert.ToChar(","));
                            for (int i = 0; i < RadioValues.Length; i++)
                            {
                                string Option = HttpUtility.HtmlEncode(RadioValues[i]);
                                if (RadioValues[i] == Forms.GetString("Default")) RadioHtml += "<input type=\"radio\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" checked /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                                else RadioHtml += "<input type=\"radio\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                            }
                            Forms["Html"] = RadioHtml;
                            break;

                        case 7:
                            string CheckBoxHtml = String.Empty;
                            string[] CheckBoxValues = Forms.GetString("Values").Split(Convert.ToChar(","));
                            for (int i = 0; i < CheckBoxValues.Length; i++)
                            {
                                string Option = HttpUtility.HtmlEncode(CheckBoxValues[i]);
                                if (CheckBoxValues[i] == Forms.GetString("Default")) CheckBoxHtml += "<input type=\"checkbox\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" checked /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                                else CheckBoxHtml += "<input type=\"checkbox\" id=\"Extand_Item_{0}_" + i + "\" name=\"Extand_Item_{0}\" value=\"" + Option + "\" /><label class=\"label\" for=\"Extand_Item_{0}_" + i + "\">" + Option + "</label>";
                            }
                            Forms["Html"] = CheckBoxHtml;
                            break;

                        case 8:
                            Forms["Html"] = "<textarea id=\"Extand_Item_{0}\" name=\"Extand_Item_{0}\" class=\"text" + (Forms.GetInt("Required") == 1 ? " required" : "") + "\" title=\"" + (Forms.GetInt("Required") == 1 ? HtmlName + "不能为空" : HtmlName) + "\" rows=\"5\" cols=\"48\" >" + HtmlDefault + "</textarea>";
                            break;
                    }
                    // The DU_EXTAND rename and the log run only after DS_EXTAND reports at least
                    // one updated row.
                    if (ShortSql.Update("DS_EXTAND", Forms) > 0)
                    {
                        // DU_EXTAND rows carry their own copy of the attribute name, so they are
                        // renamed to match. Quotes are doubled for the SQL literal. The result of
                        // this query is not checked.
                        ShortSql.Query("Update DU_EXTAND Set ExtandName='" + Forms.GetString("Name").Replace("'", "''") + "' Where ExtandId=" + Forms.GetInt("ExtandId"));

                        // The log records the new name, not the old one.
                        AppendLog(Forms.GetInt("ExtandId"), Forms.GetString("Name"), "管理员[{0}]编辑用户扩展属性[{1}]信息");
                        return new CResult(0, "编辑用户扩展属性信息成功");
                    }
                    else return new CResult(1, "编辑用户扩展属性信息失败");
                }
                else return new CResult(3, "您选择的用户扩展属性已删除或不存在");
            }
            else return new CResult(4, "不安全或非法操作，请重试");
        }

        /// <summary>
        /// 删除用户扩展属性
        /// </summary>
        /// <param name="Forms"></param>
        /// <returns></returns>
        public static CResult Delete(CHash Forms)
        {
            // Delete's codes are 0 for success, 1 for a failed delete, 2 for a missing row and 3
            // for a failed check.
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The row is read before the delete so that its name is still available for the
                // log entry afterwards.
                CHash Extand = Detail(Forms.GetInt("ExtandId"));
                if (Extand.GetInt("ExtandId") > 0)
                {
                    if (ShortSql.Delete("DS_EXTAND", true, "ExtandId=" + Forms.GetInt("ExtandId")) > 0)
                    {
                        // The dependent DU_EXTAND rows for this id are removed only after the
                        // definition row is gone. Their delete count is ignored.
                        ShortSql.Delete("DU_EXTAND", true, "ExtandId=" + Forms.GetInt("ExtandId"));

                        // The name comes from the row read earlier, since Forms may not carry it.
                        AppendLog(Forms.GetInt("ExtandId"), Extand.GetString("Name"), "管理员[{0}]删除用户扩展属性[{1}]");
                        return new CResult(0, "删除用户扩展属性成功");
                    }
                    else return new CResult(1, "删除用户扩展属性失败");
                }
                else return new CResult(2, "您选择的用户扩展属性已删除或不存在");
            }
            else return new CResult(3, "不安全或非法操作，请重试");
        }

        /// <summary>
        /// 用户扩展属性ID
        /// </summary>
        /// <param name="Id">用户扩展属性ID</param>
        /// <param name="Name">用户扩展属性名称</param>
        /// <returns></returns>
        private static int GetId(int Id, string Name)
        {
            // A null name is treated as empty, and single quotes are doubled for the SQL literal.
            // For example, O'Neil becomes 'O''Neil'.
            string SafeName = (Name ?? "").Replace("'", "''");
            // When Id is above 0, that row is excluded, so only another row with the same name is
            // found. Callers treat any result above 0 as a name clash.
            if (Id > 0) return Base.ToInt(ShortSql.Scalar("DS_EXTAND", "ExtandId", true, new string[] { "ExtandId<>" + Id, "Name='" + SafeName + "'" }));
            // With no id to exclude, this checks the whole table, as Add's duplicate test and its
            // post-insert id lookup need.
            return Base.ToInt(ShortSql.Scalar("DS_EXTAND", "ExtandId", true, "Name='" + SafeName + "'"));
        }

        /// <summary>
        /// 添加操作记录
        /// </summary>
        /// <param name="Id">用户扩展属性ID</param>
        /// <param name="Name">用户扩展属性名称</param>
        /// <param name="Text">操作类型</param>
        /// <returns></returns>
        public static CResult AppendLog(int Id, string Name, string Text)
        {
            // The current user's ticket supplies the owner fields of the log entry.
            CHash User = Common.GetTicket(true);
            CHash Forms = new CHash();
            Forms.Add("OwnerId", User.GetInt("UserId"));
            // The nickname is preferred as the owner's name, and the username is used when Nick is
            // null.
            Forms.Add("OwnerName", User.IsNull("Nick") ? User.GetString("Username") : User.GetString("Nick"));
            Forms.Add("OwnerIP", User.GetString("IP"));
            Forms.Add("ObjectId", Id);
            Forms.Add("ObjectName", Name);
            // The entry is tagged as concerning an extension attribute, so ObjectId refers to
            // ExtandId.
            Forms.Add("ObjectType", (int)Log.ObjectType.Extand);
            // Text is stored unformatted, with its {0} and {1} placeholders intact.
            Forms.Add("Text", Text);
            // Add, Edit and Delete ignore this result, so a failed log insert does not change
            // their outcome.
            if (ShortSql.Insert("DS_LOG", Forms) > 0) return new CResult(0, "插入新日志成功");
            else return new CResult(1, "插入新日志失败");
        }
    }
}
