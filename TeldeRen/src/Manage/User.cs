/*
 * Administrative user management over the DU_USER table: filtered, paged listing and lookups,
 * batch creation, editing, deletion, freezing and restoring, moving between groups, password
 * resets, and per-user extended attributes kept in DU_EXTAND. Create, Modify, Delete, Covert,
 * Move, SetConvert and SetPassword first pass the form's VerityId to Current.VerityId with 60, and
 * return a failure CResult if it is rejected. Queries are assembled as SQL fragments for ShortSql,
 * with quoted user text run through SqlEscape. After successful changes, methods run stored
 * procedures such as ET_USER_MODIFY, ET_USER_DELETE or ET_GRADE_RESTAT, and record the acting
 * administrator through AppendLog. Every method returns code 0 on success.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;

using Chukeh;
using Chukeh.Data;
using Chukeh.Security;

namespace TeldeRen.Manage
{
    /// <summary>
    /// 用户类
    /// </summary>
    public class User
    {
        /// <summary>
        /// 获取状态名称
        /// </summary>
        /// <param name="State">状态</param>
        /// <returns>状态名称</returns>
        public static string StateName(object State)
        {
            // Values 1 and 2 have their own names; any other integer, 0 included, falls to the
            // default 未启用.
            switch (Base.ToInt(State))
            {
                case 1:
                    return "正常";
                case 2:
                    return "冻结";
                default:
                    return "未启用";
            }
        }
        /// <summary>
        /// 取得用户数据集
        /// </summary>
        /// <param name="Keyword">关键字</param>
        /// <param name="State">启用状态，-1 所有 2 非冻结 0 未启用 1 正常 2 冻结</param>
        /// <param name="GradeId">用户分组编号</param>
        /// <param name="JoinIn">几天进驻用户</param>
        /// <param name="SignIn">几天未签到用户</param>
        /// <param name="Order">用户排序</param>
        /// <param name="PageId">指定用户分页号</param>
        /// <param name="PageSize">用户分页容量，默认20</param>
        /// <param name="Querys">查询条件</param>
        /// <returns>数据集</returns>
        public static CTable Users(string Keyword, int State, int GradeId, int JoinIn, int SignIn, string Order, int PageId, int PageSize, out string Querys)
        {
            // List collects WHERE fragments that go to ShortSql.List as a string array, while
            // Querys builds an HTML description of the active filters for the page to display.
            Querys = string.Empty;
            ArrayList List = new ArrayList();

            // The current administrator's own account, read from the ticket, is always left out of
            // the listing.
            List.Add("UserId<>" + Common.GetTicket(true).GetInt("UserId"));
            // Unless the ticket's Manage value is 2, only rows whose Manage column is 0 are
            // listed.
            if (Common.GetTicket(true).GetInt("Manage") != 2)
            {
                List.Add("Manage=0");
            }

            if (!Base.IsNull(Keyword))
            {
                // The keyword is an exact match, not a LIKE pattern, against Username, Nick or
                // Email. The HTML copy in Querys is encoded separately from the SQL copy.
                List.Add("(Username='" + SqlEscape(Keyword) + "' Or Nick='" + SqlEscape(Keyword) + "' Or Email='" + SqlEscape(Keyword) + "')");
                Querys += "关键字[<b>" + HttpUtility.HtmlEncode(Keyword) + "</b>]";
            }
            // -1 turns the state filter off. Any other value becomes an equality test, so 2
            // returns exactly the State=2 rows.
            if (State != -1)
            {
                List.Add("State=" + State);
            }
            if (GradeId > 0)
            {
                CHash Hash = Grade.Detail(GradeId);
                // A group filter also takes in every descendant group. Rows whose GradePath begins
                // with the group's FullName followed by '>' match, so FullName "A>B" also picks up
                // GradePath "A>B>C".
                List.Add("(GradeId=" + GradeId.ToString() + " Or GradePath Like '" + Hash.GetString("FullName") + ">%')");
                Querys += "分组[<b>" + Hash["Name"] + "</b>]";
            }
            if (JoinIn > 0)
            {
                // JoinIn keeps users whose First time is later than now minus that many days. For
                // example, 7 keeps those whose First falls within the past week. The DateTime is
                // turned into text with the current culture's format.
                List.Add("[First]>'" + DateTime.Now.AddDays(-JoinIn) + "'");
            }
            if (SignIn > 0)
            {
                // SignIn keeps users whose Last time is later than now minus that many days.
                List.Add("[Last]>'" + DateTime.Now.AddDays(-SignIn) + "'");
            }
            if (!Base.IsNull(Order))
            {
                // Order is appended after the filters in the same array that goes to
                // ShortSql.List.
                List.Add(Order);
            }

            // Each row gets an extra GradeName column, taken from DS_GRADE by a correlated
            // subquery.
            return ShortSql.List("DU_USER", PageId, PageSize, "*,(Select Name From DS_GRADE Where GradeId=DU_USER.GradeId) As GradeName", true, (string[])List.ToArray(typeof(string)));
        }

        /// <summary>
        /// 取得用户扩展属性
        /// </summary>
        /// <param name="Id">用户编号</param>
        /// <returns>数据集</returns>
        public static CTable GetExtand(int Id)
        {
            // Returns every extended-attribute row stored for the user, one per attribute.
            return ShortSql.List("DU_EXTAND", "*", true, "UserId=" + Id);
        }

        /// <summary>
        /// 取得用户数据行
        /// </summary>
        /// <param name="Id">用户编号</param>
        /// <returns>数据行</returns>
        public static CHash Detail(int Id)
        {
            return ShortSql.Record("DU_USER", "*,(Select Name From DS_GRADE Where GradeId=DU_USER.GradeId) As GradeName", true, "UserId=" + Id);
        }
        /// <summary>
        /// 取得用户数据行
        /// </summary>
        /// <param name="Username">用户名</param>
        /// <returns>数据行</returns>
        public static CHash Detail(string Username)
        {
            // The username is quoted as a string literal, so its single quotes are doubled first.
            return ShortSql.Record("DU_USER", "*,(Select Name From DS_GRADE Where GradeId=DU_USER.GradeId) As GradeName", true, "Username='" + SqlEscape(Username) + "'");
        }
        /// <summary>
        /// 检测指定邮件是否已存在
        /// </summary>
        /// <param name="Id">排除的用户编号</param>
        /// <param name="Email">检测的邮件</param>
        /// <returns>数据行</returns>
        public static CHash Detail(int Id, string Email)
        {
            // With Id of 0 or less, any user holding the email matches. Otherwise that user is
            // excluded, so an edit that keeps its own address does not count as a clash. Callers
            // read a returned UserId above 0 as a conflict.
            return Id <= 0 ? ShortSql.Record("DU_USER", "*,(Select Name From DS_GRADE Where GradeId=DU_USER.GradeId) As GradeName", true, "Email='" + SqlEscape(Email) + "'") : ShortSql.Record("DU_USER", "*,(Select Name From DS_GRADE Where GradeId=DU_USER.GradeId) As GradeName", true, "UserId<>" + Id, "Email='" + SqlEscape(Email) + "'");
        }

        /// <summary>
        /// 创建用户
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult Create(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                int success = 0;
                int GradeId = Forms.GetInt("GradeId");

                // A UserLimit of 0 or less means no cap. UserCount is read once, and success is
                // added as inserts happen. Example: with limit 100 and 98 existing users, the
                // first two names are created and every later name gets the limit message.
                int UserLimit = Common.APP_ACCREDIT.Users;
                int UserCount = Chukeh.Base.ToInt(ShortSql.Scalar("DU_USER", "Count(*)", true, "UserId>0"));

                string message = string.Empty;
                // The password is encrypted once and shared by every name in the batch.
                string Password = DES.Encrypt(Forms.GetString("Password"), null);
                // The Username field may hold several names. Each non-empty one becomes a separate
                // user in the same group with the same password.
                string[] Names = Chukeh.Base.GetStrings(Forms.GetString("Username"));
                CHash Grade = TeldeRen.Manage.Grade.Detail(GradeId);
                for (int i = 0; i < Names.Length; i++)
                {
                    if (!Base.IsNull(Names[i]))
                    {
                        if (UserLimit > 0 && UserCount + success >= UserLimit)
                        {
                            message += "{1}用户已经达到了系统允许的最大上限 [" + UserLimit + "] 个{2}";
                            continue;
                        }

                        // The existence check uses the trimmed name. A name repeated within one
                        // batch is caught too, because the earlier copy has already been inserted.
                        if (GetId(Names[i].Trim()) > 0)
                        {
                            message += "{1}用户名[" + Names[i] + "]已存在{2}";
                            continue;
                        }

                        CHash Forms2 = new CHash();
                        Forms2.Add("Username", Names[i].Trim());
                        Forms2.Add("Password", Password);
                        // Nick keeps the name as entered, while Username stores the trimmed form.
                        Forms2.Add("Nick", Names[i]);
                        Forms2.Add("GradeId", GradeId);
                        // GradePath and Capacity are copied from the group as it is at creation
                        // time. Later group changes reach the user only through Modify or Move.
                        Forms2.Add("GradePath", Grade.GetString("Path"));
                        Forms2.Add("Capacity", Grade.GetLong("Capacity"));
                        if (ShortSql.Insert("DU_USER", Forms2) > 0)
                        {
                            success++;
                            // The new id is fetched again by name, because Insert's return value
                            // is used only as a row count.
                            AppendLog(GetId(Names[i].Trim()), Names[i], "管理员[{0}]创建了新用户[{1}]");
                            message += "{0}创建新用户[" + Names[i] + "]成功{2}";
                        }
                        else
                        {
                            message += "{1}创建新用户[" + Names[i] + "]失败{2}";
                            continue;
                        }
                    }
                }
                if (success > 0)
                {
                    // Group statistics are recalculated once for the whole batch, and only when at
                    // least one user was created.
                    ShortSql.Query("EXEC ET_GRADE_RESTAT");
                    return new CResult(0, success + " 个新用户创建成功" + message);
                }
                return new CResult(1, "{1}没有新用户创建成功{2}");
            }
            return new CResult(1, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 修改用户
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult Modify(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // Info holds the stored row before the update. It supplies the username for
                // messages and logs, and the owner for extended attributes.
                CHash Info = Detail(Forms.GetInt("UserId"));
                CHash Grade = TeldeRen.Manage.Grade.Detail(Forms.GetInt("GradeId"));

                if (Info.GetInt("UserId") > 0)
                {
                    // The email uniqueness check excludes the user being edited, and a clash
                    // returns code 2 before anything is written.
                    if (Detail(Forms.GetInt("UserId"), Forms.GetString("Email")).GetInt("UserId") > 0)
                    {
                        return new CResult(2, "电子邮箱[" + Forms["Email"] + "]已被使用");
                    }

                    // The birthday is assembled from three separate fields. If the text cannot be
                    // parsed, the fallback is tomorrow, which fails the test below, so Birthday is
                    // left out of the update rather than set to a bad value.
                    string FullDate = Forms["BirthdayYear"] + "-" + Forms["BirthdayMonth"] + "-" + Forms["BirthdayDay"];
                    DateTime now = DateTime.Now;
                    DateTime FormDate = Base.ToDateTime(FullDate, now.AddDays(1d));

                    // Only dates earlier than now are stored, so a future birthday is dropped
                    // silently.
                    if (FormDate < DateTime.Now)
                    {
                        Forms.Add("Birthday", FormDate);
                    }
                    // An empty nickname falls back to the stored username.
                    if (Forms.IsNull("Nick"))
                    {
                        Forms["Nick"] = Info.GetString("Username");
                    }
                    // GradePath and Capacity are refreshed from the chosen group on every edit, so
                    // changing GradeId keeps both consistent.
                    Forms.Add("GradePath", Grade.GetString("Path"));
                    Forms.Add("Capacity", Grade["Capacity"]);
                    if (ShortSql.Update("DU_USER", Forms) > 0)
                    {
                        CHash ExtandForms = new CHash();
                        // Extended attributes come from the request's Extand_Item_ entries, not
                        // from Forms. SetExtand reads each key it receives as an ExtandId.
                        Current.Querys.CopyByPrefix("Extand_Item_", ref ExtandForms);
                        SetExtand(Info, ExtandForms);
                        // The per-user procedure runs before the group recalculation. Both run
                        // only after the DU_USER update changed a row.
                        ShortSql.Query("EXEC ET_USER_MODIFY " + Forms.GetInt("UserId"));
                        ShortSql.Query("EXEC ET_GRADE_RESTAT");
                        AppendLog(Forms.GetInt("UserId"), Info.GetString("Username"), "管理员[{0}]编辑用户[{1}]信息");
                        return new CResult(0, "编辑用户[" + Info["Username"] + "]信息成功");
                    }
                    return new CResult(1, "编辑用户[" + Info["Username"] + "]信息失败");
                }
                return new CResult(3, "您选择的用户已删除或不存在");
            }
            return new CResult(4, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult Delete(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                int success = 0;
                string UserList = string.Empty;
                // The User field holds several ids, split by GetStrings.
                string[] Ids = Chukeh.Base.GetStrings(Forms.GetString("User"));
                for (int i = 0; i < Ids.Length; i++)
                {
                    // Each id is looked up first, so the delete and the log use the stored UserId
                    // and Username.
                    CHash Info = Detail(Base.ToInt(Ids[i]));
                    if (ShortSql.Delete("DU_USER", true, "UserId=" + Info.GetInt("UserId")) > 0)
                    {
                        success++;
                        // ET_USER_DELETE runs once per deleted user, while the group recalculation
                        // runs once after the loop.
                        ShortSql.Query("EXEC ET_USER_DELETE " + Info.GetInt("UserId"));
                        // UserList joins the deleted usernames with commas, for a single log entry
                        // and the result message.
                        UserList += string.IsNullOrEmpty(UserList) ? Info.GetString("Username") : "," + Info.GetString("Username");
                    }
                }
                if (success > 0)
                {
                    ShortSql.Query("EXEC ET_GRADE_RESTAT");
                    AppendLog(Forms.GetInt("UserId"), UserList, "管理员[{0}]删除用户[{1}]");
                    return new CResult(0, "删除用户[" + UserList + "]成功");
                }
                return new CResult(1, "删除用户失败");
            }
            return new CResult(2, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 转换用户状态
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult Covert(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash Info = Detail(Forms.GetInt("UserId"));

                if (Info.GetInt("UserId") > 0)
                {
                    // The operation toggles. A frozen user (State 2) goes back to State 1, and any
                    // other state, not yet enabled (0) included, becomes frozen.
                    if (Info.GetInt("State") == 2)
                    {
                        if (ShortSql.Update("DU_USER", "State=1", true, "UserId=" + Forms.GetInt("UserId")) > 0)
                        {
                            AppendLog(Forms.GetInt("UserId"), Info.GetString("Username"), "管理员[{0}]恢复用户[{1}]");
                            return new CResult(0, "用户[" + Info["Username"] + "]恢复成功");
                        }

                        return new CResult(1, "用户[" + Info["Username"] + "]恢复失败");
                    }

                    if (ShortSql.Update("DU_USER", "State=2", true, "UserId=" + Forms.GetInt("UserId")) > 0)
                    {
                        AppendLog(Forms.GetInt("UserId"), Info.GetString("Username"), "管理员[{0}]冻结用户[{1}]");
                        return new CResult(0, "用户[" + Info["Username"] + "]冻结成功");
                    }

                    return new CResult(1, "用户[" + Info["Username"] + "]冻结失败");
                }
                return new CResult(2, "您选择的用户已删除或不存在");
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 移动用户
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult Move(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The target group must exist before any user is touched. Otherwise the method
                // returns code 2 without changes.
                CHash Grade = TeldeRen.Manage.Grade.Detail(Forms.GetInt("TargetGradeId"));

                if (Grade.GetInt("GradeId") > 0)
                {
                    int success = 0;
                    string UserList = string.Empty;
                    string[] Ids = Chukeh.Base.GetStrings(Forms.GetString("User"));
                    for (int i = 0; i < Ids.Length; i++)
                    {
                        CHash Info = Detail(Base.ToInt(Ids[i]));
                        // GradeId, GradePath and Capacity are changed together so the three stay
                        // consistent. Only the path is quoted, so only the path goes through
                        // SqlEscape.
                        if (ShortSql.Update("DU_USER", "GradeId=" + Forms.GetInt("TargetGradeId") + ",GradePath='" + SqlEscape(Grade.GetString("Path")) + "',Capacity=" + Grade["Capacity"], true, "UserId=" + Info.GetInt("UserId")) > 0)
                        {
                            success++;
                            // ET_USER_MODIFY runs for each moved user. ET_GRADE_RESTAT runs once
                            // after the loop, since moves change the counts of both groups.
                            ShortSql.Query("EXEC ET_USER_MODIFY " + Info.GetInt("UserId"));
                            UserList += string.IsNullOrEmpty(UserList) ? Info.GetString("Username") : "," + Info.GetString("Username");
                        }
                    }
                    if (success > 0)
                    {
                        ShortSql.Query("EXEC ET_GRADE_RESTAT");
                        // One log entry records every moved name together with the target group's
                        // name.
                        AppendLog(Forms.GetInt("UserId"), UserList, "管理员[{0}]转移用户[{1}]至目标用户分组[" + Grade.GetString("Name") + "]");
                        return new CResult(0, "移动用户[" + UserList + "]至目标分组成功");
                    }
                    return new CResult(1, "移动用户至目标分组失败");
                }
                return new CResult(2, "您选择的目标用户分组已删除或不存在");
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 冻结长时间未登录用户
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult SetConvert(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The day count is read from Current.Querys, not from Forms.
                int whileday = Current.Querys.GetInt("SignIn");
                if (whileday > 0)
                {
                    // Every user except the current administrator whose Last time is older than
                    // the given number of days is frozen in one statement. The returned count of
                    // affected rows decides the result. Example: 30 freezes anyone whose Last is
                    // before 30 days ago. Rows with a NULL Last fail the comparison and stay as
                    // they are.
                    int SuccessCount = ShortSql.Query("Update DU_USER Set State=2 Where UserId<>" + Common.GetTicket(true).GetInt("UserId") + " And Last<DateAdd(Day,-" + whileday + ",GetDate())");
                    if (SuccessCount > 0)
                    {
                        // No single user is involved, so the log gets ObjectId 0 and a text
                        // description in place of a username.
                        AppendLog(0, whileday + " 天内未登录", "管理员[{0}]冻结长时间未登录用户[{1}]");
                        return new CResult(0, "冻结个" + SuccessCount + "用户成功");
                    }
                    return new CResult(1, "没有符合条件的用户");
                }
                // A day count of 0 or less returns failure without running any update.
                return new CResult(1, "冻结用户失败");
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 设置用户密码
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult SetPassword(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash Info = Detail(Forms.GetInt("UserId"));

                if (Info.GetInt("UserId") > 0)
                {
                    CHash Forms2 = new CHash();
                    // Only the Password column goes into the update, encrypted the same way as in
                    // Create.
                    Forms2.Add("Password", DES.Encrypt(Forms["Password"].ToString(), null));

                    if (ShortSql.Update("DU_USER", Forms2, true, "UserId=" + Forms.GetInt("UserId")) > 0)
                    {
                        AppendLog(Forms.GetInt("UserId"), Info.GetString("Username"), "管理员[{0}]重设用户[{1}]密码");
                        return new CResult(0, "修改用户[" + Info["Username"] + "]密码成功");
                    }

                    return new CResult(1, "修改用户[" + Info["Username"] + "]密码失败");
                }
                return new CResult(2, "您选择的用户已删除或不存在");
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 设置用户扩展属性
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <param name="Extands">扩展属性集</param>
        /// <returns>操作结果</returns>
        public static CResult SetExtand(CHash Forms, CHash Extands)
        {
            // success adds up the rows affected by every delete, update and insert. The result is
            // success if any single attribute changed.
            int success = 0;
            foreach (string Key in Extands.Keys)
            {
                // Each key is converted to an ExtandId and checked against the attribute
                // definitions. Keys with no matching definition are skipped.
                CHash Info = Extand.Detail(Base.ToInt(Key));

                if (Info.GetInt("ExtandId") > 0)
                {
                    // An empty value deletes this user's stored row for the attribute rather than
                    // storing an empty string.
                    if (Base.IsNull(Extands[Key]))
                    {
                        success += ShortSql.Delete("DU_EXTAND", true, "ExtandId=" + Info.GetInt("ExtandId"), "UserId=" + Forms.GetInt("UserId"));
                    }
                    else
                    {
                        int TypeId = 0;
                        string Column = string.Empty;
                        // Definition Type 3 is stored with ExtandType 1 and a DateValue column,
                        // and Type 4 with ExtandType 2 and NumberValue. Every other type keeps
                        // TypeId 0 and only the text in ExtandValue.
                        switch (Info.GetInt("Type"))
                        {
                            case 3:
                                TypeId = 1;
                                Column = "DateValue";
                                break;
                            case 4:
                                TypeId = 2;
                                Column = "NumberValue";
                                break;
                        }

                        //Update
                        if (Base.ToInt(ShortSql.Scalar("DU_EXTAND", "Count(*)", true, "UserId=" + Forms.GetInt("UserId"), "ExtandId=" + Info.GetInt("ExtandId"))) > 0)
                        {
                            CHash Forms2 = new CHash();
                            Forms2.Add("ExtandType", TypeId);
                            Forms2.Add("ExtandValue", Extands.GetString(Key));
                            // The typed column is written only when the text parses, using the
                            // current culture. For a number attribute, "12.5" also sets
                            // NumberValue to 12.5, while "abc" is kept only as text.
                            if (!string.IsNullOrEmpty(Column) && (Column == "NumberValue" ? decimal.TryParse(Extands.GetString(Key), out _) : DateTime.TryParse(Extands.GetString(Key), out _)))
                            {
                                Forms2.Add(Column, Column == "NumberValue" ? (object)decimal.Parse(Extands.GetString(Key)) : DateTime.Parse(Extands.GetString(Key)));
                            }
                            success += ShortSql.Update("DU_EXTAND", Forms2, true, "ExtandId=" + Info.GetInt("ExtandId"), "UserId=" + Forms.GetInt("UserId"));
                        }
                        //Insert
                        else
                        {
                            CHash Forms2 = new CHash();
                            Forms2.Add("UserId", Forms.GetInt("UserId"));
                            // A new row copies the attribute's id and name from the definition, so
                            // the name is stored with the user's value.
                            Forms2.Add("ExtandId", Info.GetInt("ExtandId"));
                            Forms2.Add("ExtandName", Info.GetString("Name"));
                            Forms2.Add("ExtandType", TypeId);
                            Forms2.Add("ExtandValue", Extands.GetString(Key));
                            if (!string.IsNullOrEmpty(Column) && (Column == "NumberValue" ? decimal.TryParse(Extands.GetString(Key), out _) : DateTime.TryParse(Extands.GetString(Key), out _)))
                            {
                                Forms2.Add(Column, Column == "NumberValue" ? (object)decimal.Parse(Extands.GetString(Key)) : DateTime.Parse(Extands.GetString(Key)));
                            }
                            success += ShortSql.Insert("DU_EXTAND", Forms2);
                        }
                    }
                }
            }

            if (success > 0)
            {
                return new CResult(0, success + "成功");
            }

            return new CResult(1, "失败");
        }

        /// <summary>
        /// Callers treat a result above 0 as meaning the username is taken.
        /// </summary>
        private static int GetId(string Username)
        {
            return Chukeh.Base.ToInt(ShortSql.Scalar("DU_USER", "UserId", true, "Username='" + SqlEscape(Username) + "'"));
        }

        /// <summary>
        /// Single quotes are doubled so the text stays inside a SQL string literal. O'Neil becomes
        /// O''Neil. Null or empty text is returned unchanged.
        /// </summary>
        private static string SqlEscape(string Text)
        {
            return string.IsNullOrEmpty(Text) ? Text : Text.Replace("'", "''");
        }
        /// <summary>
        /// 插入日志
        /// </summary>
        /// <param name="Id">用户编号</param>
        /// <param name="Username">用户名</param>
        /// <param name="Text">文本信息</param>
        /// <returns>操作结果</returns>
        public static CResult AppendLog(int Id, string Username, string Text)
        {
            // The log records who acted, taken from the current ticket. The owner name is the
            // nickname, or the username when the nickname is empty.
            CHash Ticket = Common.GetTicket(true);
            CHash LogForms = new CHash();
            LogForms.Add("OwnerId", Ticket.GetInt("UserId"));
            LogForms.Add("OwnerName", Ticket.IsNull("Nick") ? Ticket.GetString("Username") : Ticket.GetString("Nick"));
            LogForms.Add("OwnerIP", Ticket.GetString("IP"));
            LogForms.Add("ObjectId", Id);
            LogForms.Add("ObjectName", Username);
            LogForms.Add("ObjectType", (int)Log.ObjectType.User);
            // Text is stored as passed, with its {0} and {1} markers left in place.
            LogForms.Add("Text", Text);
            if (ShortSql.Insert("DS_LOG", LogForms) > 0)
            {
                return new CResult(0, "插入新日志成功");
            }
            return new CResult(1, "插入新日志失败");
        }
    }
}
