/*
 * Grants, changes and revokes administrator rights on existing DU_USER rows; no user row is ever
 * created or deleted. Add and Edit write the permission fields from Forms to the row named by
 * Username, forcing SetBase to 0 when Manage is at most 1. Delete zeroes Manage and all Set*
 * flags. Each write checks Current.VerityId first and logs through AppendLog, and Managers lists
 * the other administrators.
 */
namespace TeldeRen.Manage
{
    using Chukeh;
    using Chukeh.Data;
    using Chukeh.Plus;
    using System;

    public class Manager
    {
        //调用 记录(单条)
        public static CHash Detail(int Id)
        {
            // Adds the name of the user's grade through a subquery on DS_GRADE.
            string fieldList = "*,(Select Name From DS_GRADE Where GradeId=DU_USER.GradeId) As GradeName";
            string[] condition = new string[] { "UserId=" + Id };
            return ShortSql.Record("DU_USER", fieldList, true, condition);
        }

        //调用 记录(列表)
        public static CTable Managers()
        {
            // Lists every user with Manage > 0 except the signed-in one, most recent Last first;
            // the last entry is an ordering clause.
            string[] condition = new string[] { "Manage>0", "UserId<>" + Common.GetTicket(true).GetInt("UserId"), "[Last] Desc" };
            return ShortSql.List("DU_USER", "*", true, condition);
        }

        //操作 基本
        public static CResult Add(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                string username = Forms.GetString("Username");
                int userId = User.Detail(username).GetInt("UserId");
                if (userId > 0)
                {
                    // SetBase stays on only for Manage levels above 1, so levels 0 and 1 always
                    // store 0.
                    if (Forms.GetInt("Manage") <= 1)
                    {
                        Forms["SetBase"] = 0;
                    }
                    // Username is removed so that it appears only in the where clause, not among
                    // the written fields.
                    Forms.Remove("Username");
                    // Manage<=0 limits Add to users who are not yet administrators. Naming an
                    // existing administrator changes no rows and returns code 1.
                    if (ShortSql.Update("DU_USER", Forms, true, new string[] { "Username='" + Escape(username) + "'", "Manage<=0" }) > 0)
                    {
                        AppendLog(GetId(username), username, "管理员[{0}]添加新管理员[{1}]");
                        return new CResult(0, "添加新管理员成功");
                    }
                    return new CResult(1, "添加新管理员失败");
                }
                return new CResult(2, "添加新管理员失败，用户[" + username + "]不存在");
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }

        public static CResult Delete(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // Resets Manage and every permission flag in one update; the user row itself is
                // kept.
                if (ShortSql.Update("DU_USER", "Manage=0,SetNotice=0,SetTags=0,SetFiles=0,SetUsers=0,SetBase=0", true, new string[] { "UserId=" + Forms.GetInt("ManagerId") }) > 0)
                {
                    // The username is read after the reset, which works because the row still
                    // exists.
                    AppendLog(Forms.GetInt("ManagerId"), Detail(Forms.GetInt("ManagerId")).GetString("Username"), "管理员[{0}]删除管理员[{1}]");
                    return new CResult(0, "删除管理员成功");
                }
                return new CResult(1, "删除管理员失败");
            }
            return new CResult(2, "不安全或非法操作，请重试");
        }

        public static CResult Edit(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                string username = Forms.GetString("Username");
                if (Forms.GetInt("Manage") <= 1)
                {
                    Forms["SetBase"] = 0;
                }
                Forms.Remove("Username");
                // Unlike Add, there is no Manage filter here, so Edit also applies to users who
                // are not yet administrators.
                if (ShortSql.Update("DU_USER", Forms, true, new string[] { "Username='" + Escape(username) + "'" }) > 0)
                {
                    AppendLog(GetId(username), username, "管理员[{0}]重设管理员[{1}]权限");
                    return new CResult(0, "设置管理员权限成功");
                }
                return new CResult(1, "设置管理员权限失败");
            }
            return new CResult(2, "不安全或非法操作，请重试");
        }


        public static int GetId(string Username)
        {
            // Finds the id for an exact username match, with quotes escaped; the log entry uses
            // this id.
            return Base.ToInt(ShortSql.Scalar("DU_USER", "UserId", true, new string[] { "Username='" + Escape(Username) + "'" }));
        }

        public static CResult AppendLog(int Id, string Name, string Text)
        {
            // The current ticket supplies the owner's id, IP and display name, using Nick or
            // Username when Nick is null.
            CHash hash = Common.GetTicket(true);
            CHash forms = new CHash();
            forms.Add("OwnerId", hash.GetInt("UserId"));
            forms.Add("OwnerName", hash.IsNull("Nick") ? hash.GetString("Username") : hash.GetString("Nick"));
            forms.Add("OwnerIP", hash.GetString("IP"));
            forms.Add("ObjectId", Id);
            forms.Add("ObjectName", Name);
            forms.Add("ObjectType", (int)Log.ObjectType.Manager);
            forms.Add("Text", Text);

            if (ShortSql.Insert("DS_LOG", forms) > 0)
            {
                return new CResult(0, "插入新日志成功");
            }
            return new CResult(1, "插入新日志失败");
        }

        private static string Escape(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
