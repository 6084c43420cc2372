/*
 * Manages a tree of user grades stored in DS_GRADE, where each row's Path holds its ancestors'
 * names joined by '>' and FullName is computed as Path + Name. The read methods list children,
 * list a grade together with its descendants, fetch one row or the default row, and build a
 * breadcrumb by walking ParentId upward through Detail. Each write method first passes
 * Current.VerityId, then changes DS_GRADE, runs a stored procedure or updates DU_USER, and finally
 * records the action through AppendLog. GetId rejects duplicate sibling names, and Escape and
 * EscapeLike quote values that are spliced into SQL text.
 */
namespace TeldeRen.Manage
{
    using Chukeh;
    using Chukeh.Data;
    using Chukeh.Plus;
    using System;

    public class Grade
    {
        //调用 列表
        public static CTable Grades(int ParentId)
        {
            // Childs counts each row's direct children with a correlated subquery, so a list can
            // show which grades have children of their own.
            string fieldList = "*,(Select Count(*) From DS_GRADE G Where G.ParentId=DS_GRADE.GradeId) As Childs";
            // The second entry is an ordering clause rather than a filter, so children come back
            // sorted by name.
            string[] condition = new string[] { "ParentId=" + ParentId, "Name Asc" };
            return ShortSql.List("DS_GRADE", fieldList, true, condition);
        }

        //调用 选择(列表)
        public static CTable GradeSelect(int ParentId)
        {
            CHash hash;
            string fieldList = "*, (Path + Name) As FullName";

            // A ParentId that resolves to no grade, such as 0, falls through to listing every
            // grade.
            if ((hash = Detail(ParentId)).GetInt("GradeId") > 0)
            {
                // The conditions target the grade itself and every descendant. For grade "A>B"
                // (Path "A>", Name "B"), rows with Path "A>B>" or "A>B>C>" match, but a sibling
                // named "BC" does not, because of the trailing '>'.
                return ShortSql.List("DS_GRADE", fieldList, false, new string[] { "GradeId=" + ParentId, "Path Like '" + EscapeLike(hash.GetString("FullName")) + ">%' Escape '\\'", "FullName Asc" });
            }

            return ShortSql.List("DS_GRADE", fieldList, true, new string[] { "GradeId>0", "FullName Asc" });
        }

        //调用 父路径
        public static string ParentPath(int Id, string Href)
        {
            string tmp = string.Empty;
            // Each pass loads the parent of the previous record, and the loop stops once Detail
            // yields no positive GradeId, for example at ParentId 0.
            for (CHash record = Detail(Id); record.GetInt("GradeId") > 0; record = Detail(record.GetInt("ParentId")))
            {
                // Prepending keeps the output root-first: for C under B under A the result is
                // Href(A)+Href(B)+Href(C). Href receives the id as {0} and the name as {1}.
                tmp = string.Format(Href, record.GetInt("GradeId"), record.GetString("Name")) + tmp;
            }
            return tmp;
        }

        //调用 记录(单条)
        public static CHash Detail(int Id)
        {
            string fieldList = "*,(Path + Name) As FullName";
            string[] condition = new string[] { "GradeId=" + Id };
            return ShortSql.Record("DS_GRADE", fieldList, true, condition);
        }

        //调用 默认(单条)
        public static CHash Default()
        {
            string fieldList = "*,(Path + Name) As FullName";
            string[] condition = new string[] { "IsDefault=1" };
            return ShortSql.Record("DS_GRADE", fieldList, true, condition);
        }

        //操作 基本
        public static CResult Add(CHash Forms)
        {
            // Every write method starts with this check and returns its highest-numbered error
            // code when the check fails.
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // A count above 99 means 100 grades already exist, so the table is capped at 100
                // rows with GradeId > 0.
                if (Base.ToInt(ShortSql.Scalar("DS_GRADE", "Count(*)", true, new string[] { "GradeId>0" })) > 99)
                {
                    return new CResult(3, "系统支持最大用户分组数量不能超过 100 个");
                }
                // The trimmed name is written back into Forms, so the duplicate check, the insert
                // and the log all see the same value.
                Forms["Name"] = Forms.GetString("Name").Trim();
                if (GetId(0, Forms.GetInt("ParentId"), Forms.GetString("Name")) > 0)
                {
                    return new CResult(2, "用户分组[" + Forms["Name"] + "]已经存在");
                }
                // Descendant lookups match Path against the parent's FullName plus '>'. The
                // caller-supplied value must therefore take that form, for example "A>" under
                // grade "A".
                Forms["Path"] = Forms.GetString("ParentPath");
                // The submitted value is multiplied by 1024×1024 before storage, so 5 becomes
                // 5242880.
                Forms["Capacity"] = Forms.GetLong("Capacity") * 1024L * 1024L;
                if (Forms.GetInt("IsDefault") > 0)
                {
                    // Clearing IsDefault on every row before the insert leaves the new grade as
                    // the only default.
                    ShortSql.Update("DS_GRADE", "IsDefault=0", true, new string[] { "GradeId>0" });
                }
                if (ShortSql.Insert("DS_GRADE", Forms) > 0)
                {
                    // The insert returns a row count, not an id, so the new row is looked up again
                    // by parent and name for the log entry.
                    AppendLog(GetId(0, Forms.GetInt("ParentId"), Forms.GetString("Name")), Forms.GetString("Name"), "管理员[{0}]添加新用户分组[{1}]");
                    return new CResult(0, "添加新用户分组成功");
                }
                return new CResult(1, "添加新用户分组失败");
            }
            return new CResult(4, "不安全或非法操作，请重试");
        }

        public static CResult Delete(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash hash;
                if ((hash = Detail(Forms.GetInt("GradeId"))).GetInt("GradeId") > 0)
                {
                    // Removes the grade and all of its descendants in one statement, matched the
                    // same way as in GradeSelect.
                    if (ShortSql.Delete("DS_GRADE", false, new string[] { "GradeId=" + hash.GetInt("GradeId"), "Path Like '" + EscapeLike(hash["FullName"]) + ">%' Escape '\\'" }) > 0)
                    {
                        // This runs only after rows were removed. The log uses the record loaded
                        // before the delete, because that row no longer exists.
                        ShortSql.Query("EXEC ET_GRADE_DELETE " + hash.GetInt("GradeId"));
                        AppendLog(hash.GetInt("GradeId"), hash.GetString("Name"), "管理员[{0}]删除用户分组[{1}]");
                        return new CResult(0, "删除用户分组成功");
                    }
                    return new CResult(1, "删除用户分组失败");
                }
                return new CResult(2, "您选择的用户分组已删除或不存在");
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }

        public static CResult Edit(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash hash;
                if ((hash = Detail(Forms.GetInt("GradeId"))).GetInt("GradeId") > 0)
                {
                    Forms["Name"] = Forms.GetString("Name").Trim();
                    // Passing the grade's own id excludes it, so saving without renaming is not
                    // reported as a duplicate. The parent is taken from the stored row, not from
                    // the form.
                    if (GetId(Forms.GetInt("GradeId"), hash.GetInt("ParentId"), Forms.GetString("Name")) > 0)
                    {
                        return new CResult(2, "用户分组[" + Forms["Name"] + "]已存在");
                    }
                    if (Forms.GetInt("IsDefault") > 0)
                    {
                        // Clears the flag on every other grade; the edited row receives its
                        // IsDefault value from Forms in the update below.
                        ShortSql.Update("DS_GRADE", "IsDefault=0", true, new string[] { "GradeId<>" + Forms.GetInt("GradeId") });
                    }
                    // Scaled only after the checks pass, so a rejected edit leaves Capacity in
                    // Forms as submitted.
                    Forms["Capacity"] = Forms.GetLong("Capacity") * 1024L * 1024L;
                    if (ShortSql.Update("DS_GRADE", Forms) > 0)
                    {
                        // Copies the new capacity to every user assigned to this grade.
                        ShortSql.Update("DU_USER", "Capacity=" + Forms.GetLong("Capacity"), true, new string[] { "GradeId=" + Forms.GetInt("GradeId") });

                        // Passes the new name, the old prefix of descendant paths (old FullName +
                        // '>') and the new prefix (Path + new Name + '>'), each with its quotes
                        // escaped.
                        ShortSql.Query("EXEC ET_GRADE_MODIFY '" + Escape(Forms["Name"]) + "','" + Escape(hash["FullName"]) + ">','" + Escape(hash["Path"]) + Escape(Forms.GetString("Name")) + ">'");

                        AppendLog(Forms.GetInt("GradeId"), Forms.GetString("Name"), "管理员[{0}]编辑用户分组[{1}]信息");
                        return new CResult(0, "编辑用户分组信息成功");
                    }
                    return new CResult(1, "编辑用户分组信息失败");
                }
                return new CResult(3, "您选择的用户分组已删除或不存在");
            }
            return new CResult(4, "不安全或非法操作，请重试");
        }

        public static CResult Move(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash hash;
                CHash hash2;
                if ((hash = Detail(Forms.GetInt("SelectGradeId"))).GetInt("GradeId") > 0)
                {
                    if ((hash2 = Detail(Forms.GetInt("TargetGradeId"))).GetInt("GradeId") > 0)
                    {
                        // Selects users in the chosen grade or any of its descendants (GradePath
                        // starting with its FullName + '>'), moves them to the target and sets
                        // their GradePath to the target's Path.
                        int rowsAffected = ShortSql.Update("DU_USER", "GradeId=" + Forms.GetInt("TargetGradeId") + ",GradePath='" + Escape(hash2["Path"]) + "'", false, new string[] { "GradeId=" + Forms.GetInt("SelectGradeId"), "GradePath Like '" + EscapeLike(hash.GetString("Path") + hash.GetString("Name")) + ">%' Escape '\\'" });
                        if (rowsAffected > 0)
                        {
                            // Runs only when at least one user was moved.
                            ShortSql.Query("EXEC ET_GRADE_RESTAT");
                            AppendLog(hash.GetInt("GradeId"), hash.GetString("Name"), "管理员[{0}]转移分组[{1}]下全部用户至[" + hash2.GetString("Name") + "]");
                            return new CResult(0, "转移分组用户成功，" + rowsAffected + " 用户被转移至目标分组");
                        }
                        return new CResult(1, "转移分组用户失败");
                    }
                    return new CResult(2, "目标用户分组已删除或不存在");
                }
                return new CResult(3, "您选择的用户分组已删除或不存在");
            }
            return new CResult(4, "不安全或非法操作，请重试");
        }

        private static int GetId(int Id, int ParentId, string Name)
        {
            // With Id > 0 the edited row itself is ignored; with Id 0 every sibling is checked. A
            // positive result means a sibling under the same parent already has this name.
            if (Id > 0)
            {
                return Base.ToInt(ShortSql.Scalar("DS_GRADE", "GradeId", true, new string[] { "GradeId<>" + Id, "ParentId=" + ParentId, "Name='" + Escape(Name) + "'" }));
            }
            return Base.ToInt(ShortSql.Scalar("DS_GRADE", "GradeId", true, new string[] { "ParentId=" + ParentId, "Name='" + Escape(Name) + "'" }));
        }


        //扩展 日志 添加
        public static CResult AppendLog(int Id, string Name, string Text)
        {
            // The signed-in administrator's ticket supplies the owner id, the display name (Nick,
            // or Username when Nick is null) and the IP.
            CHash hash = Common.GetTicket(true);
            CHash forms = new CHash();
            forms.Add("OwnerId", hash.GetInt("UserId"));
            forms.Add("OwnerName", hash.IsNull("Nick") ? hash.GetString("Username") : hash.GetString("Nick"));
            forms.Add("OwnerIP", hash.GetString("IP"));
            forms.Add("ObjectId", Id);
            forms.Add("ObjectName", Name);
            forms.Add("ObjectType", (int)Log.ObjectType.Grade);
            // Text is stored as given, with its {0} and {1} placeholders still in place.
            forms.Add("Text", Text);

            if (ShortSql.Insert("DS_LOG", forms) > 0)
            {
                return new CResult(0, "插入新日志成功");
            }
            return new CResult(1, "插入新日志失败");
        }

        private static string Escape(object value)
        {
            // Doubles each single quote so the value fits inside a SQL string literal: O'Neil
            // becomes O''Neil.
            return Convert.ToString(value).Replace("'", "''");
        }

        private static string EscapeLike(object value)
        {
            // Quotes are escaped first, then backslashes are doubled, and only then do %, _ and [
            // get a backslash prefix. Doubling backslashes last would also double the prefixes
            // just added. The result pairs with Escape '\' in the Like clauses, so "a_b" becomes
            // "a\_b" and the underscore matches literally.
            return Escape(value).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
        }
    }
}
