/*
 * Manages a tree of tag groups in DS_GROUP with the same Path scheme: a row's Path is its
 * ancestors' names joined by '>', and FullName is Path + Name. Reads list children, list one group
 * with its descendants, fetch a row and build a root-first breadcrumb. Writes pass
 * Current.VerityId first, then change DS_GROUP, call ET_GROUP_* procedures or move DR_TAG rows,
 * and log through AppendLog. There is no default row, capacity or row cap, and user-typed values
 * are quoted through Escape and EscapeLike.
 */
namespace TeldeRen.Manage
{
    using Chukeh;
    using Chukeh.Data;
    using Chukeh.Plus;
    using System;

    public class Group
    {
        public static CTable Groups(int ParentId)
        {
            // Childs is the number of direct children of each row, computed by a correlated
            // subquery.
            string fieldList = "*,(Select Count(*) From DS_GROUP G Where G.ParentId=DS_GROUP.GroupId) As Childs";
            string[] condition = new string[] { "ParentId=" + ParentId, "Name Asc" };
            return ShortSql.List("DS_GROUP", fieldList, true, condition);
        }

        //调用 选择(列表)
        public static CTable GroupSelect(int ParentId)
        {
            CHash hash;
            string fieldList = "*, (Path + Name) As FullName";

            // A ParentId with no matching group, such as 0, lists every group ordered by FullName.
            if ((hash = Detail(ParentId)).GetInt("GroupId") > 0)
            {
                // Matches the group and its descendants: for group "X" with Path "", rows with
                // Path "X>" or "X>Y>" qualify, but a sibling "XZ" does not.
                return ShortSql.List("DS_GROUP", fieldList, false, new string[] { "GroupId=" + ParentId, "Path Like '" + EscapeLike(hash.GetString("FullName")) + ">%' Escape '\\'", "FullName Asc" });
            }

            return ShortSql.List("DS_GROUP", fieldList, true, new string[] { "GroupId>0", "FullName Asc" });
        }

        //调用 父路径
        public static string ParentPath(int Id, string Href)
        {
            string tmp = string.Empty;
            // Climbs ParentId links until Detail returns no positive GroupId.
            for (CHash record = Detail(Id); record.GetInt("GroupId") > 0; record = Detail(record.GetInt("ParentId")))
            {
                // Each ancestor's link is put in front of what was built so far, so the root
                // appears first and Id itself appears last.
                tmp = string.Format(Href, record.GetInt("GroupId"), record.GetString("Name")) + tmp;
            }
            return tmp;
        }

        //调用 记录(单条)
        public static CHash Detail(int Id)
        {
            string fieldList = "*,(Path + Name) As FullName";
            string[] condition = new string[] { "GroupId=" + Id };
            return ShortSql.Record("DS_GROUP", fieldList, true, condition);
        }

        //操作 基本
        public static CResult Add(CHash Forms)
        {
            // If the check fails, the method returns code 4 before reading anything else.
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The trimmed name replaces the submitted one in Forms, so the duplicate check,
                // the insert and the log use the same text.
                Forms["Name"] = Forms.GetString("Name").Trim();
                if (GetId(0, Forms.GetInt("ParentId"), Forms.GetString("Name")) > 0)
                {
                    return new CResult(2, "标签分组[" + Forms["Name"] + "]已经存在");
                }
                // Path is copied from the caller's ParentPath. Descendant queries expect this to
                // be the parent's FullName followed by '>'.
                Forms["Path"] = Forms.GetString("ParentPath");
                if (ShortSql.Insert("DS_GROUP", Forms) > 0)
                {
                    // The new id is fetched again by parent and name, because the insert only
                    // reports a row count.
                    AppendLog(GetId(0, Forms.GetInt("ParentId"), Forms.GetString("Name")), Forms.GetString("Name"), "管理员[{0}]添加新标签分组[{1}]");
                    return new CResult(0, "添加新标签分组成功");
                }
                return new CResult(1, "添加新标签分组失败");
            }
            return new CResult(4, "不安全或非法操作，请重试");
        }

        public static CResult Delete(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash hash;
                if ((hash = Detail(Forms.GetInt("GroupId"))).GetInt("GroupId") > 0)
                {
                    // A single delete removes the group and every row whose Path starts with its
                    // FullName + '>'.
                    if (ShortSql.Delete("DS_GROUP", false, new string[] { "GroupId=" + hash.GetInt("GroupId"), "Path Like '" + EscapeLike(hash["FullName"]) + ">%' Escape '\\'" }) > 0)
                    {
                        // This runs only when the delete removed rows; the log then uses the
                        // record read before deletion.
                        ShortSql.Query("EXEC ET_GROUP_DELETE " + hash.GetInt("GroupId"));
                        AppendLog(hash.GetInt("GroupId"), hash.GetString("Name"), "管理员[{0}]删除标签分组[{1}]");
                        return new CResult(0, "删除标签分组成功");
                    }
                    return new CResult(1, "删除标签分组失败");
                }
                return new CResult(2, "您选择的标签分组已删除或不存在");
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }

        public static CResult Edit(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash hash;
                if ((hash = Detail(Forms.GetInt("GroupId"))).GetInt("GroupId") > 0)
                {
                    Forms["Name"] = Forms.GetString("Name").Trim();
                    // Excludes this group's own id and compares against siblings under its stored
                    // ParentId, so keeping the same name is allowed.
                    if (GetId(Forms.GetInt("GroupId"), hash.GetInt("ParentId"), Forms.GetString("Name")) > 0)
                    {
                        return new CResult(2, "标签分组[" + Forms["Name"] + "]已存在");
                    }
                    if (ShortSql.Update("DS_GROUP", Forms) > 0)
                    {
                        // Arguments are the new name, the old descendant prefix (old FullName +
                        // '>') and the new prefix (Path + new Name + '>'), with quotes escaped.
                        ShortSql.Query("EXEC ET_GROUP_MODIFY '" + Escape(Forms["Name"]) + "','" + Escape(hash["FullName"]) + ">','" + Escape(hash["Path"]) + Escape(Forms.GetString("Name")) + ">'");

                        AppendLog(Forms.GetInt("GroupId"), Forms.GetString("Name"), "管理员[{0}]编辑标签分组[{1}]信息");
                        return new CResult(0, "编辑标签分组信息成功");
                    }
                    return new CResult(1, "编辑标签分组信息失败");
                }
                return new CResult(3, "您选择的标签分组已删除或不存在");
            }
            return new CResult(4, "不安全或非法操作，请重试");
        }

        public static CResult Move(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash hash;
                CHash hash2;
                if ((hash = Detail(Forms.GetInt("SelectGroupId"))).GetInt("GroupId") > 0)
                {
                    if ((hash2 = Detail(Forms.GetInt("TargetGroupId"))).GetInt("GroupId") > 0)
                    {
                        // Moves tags in the selected group and its descendants to the target
                        // group, setting each moved tag's GroupPath to the target's Path.
                        // rowsAffected is the number of tags moved.
                        int rowsAffected = ShortSql.Update("DR_TAG", "GroupId=" + Forms.GetInt("TargetGroupId") + ",GroupPath='" + Escape(hash2["Path"]) + "'", false, new string[] { "GroupId=" + Forms.GetInt("SelectGroupId"), "GroupPath Like '" + EscapeLike(hash.GetString("Path") + hash.GetString("Name")) + ">%' Escape '\\'" });
                        if (rowsAffected > 0)
                        {
                            // Runs only when at least one tag moved, so a failed move leaves the
                            // stored statistics alone.
                            ShortSql.Query("EXEC ET_GROUP_RESTAT");
                            AppendLog(hash.GetInt("GroupId"), hash.GetString("Name"), "管理员[{0}]转移分组[{1}]下全部标签至[" + hash2.GetString("Name") + "]");
                            return new CResult(0, "转移分组标签成功，" + rowsAffected + " 标签被转移至目标分组");
                        }
                        return new CResult(1, "转移分组标签失败");
                    }
                    return new CResult(2, "目标标签分组已删除或不存在");
                }
                return new CResult(3, "您选择的标签分组已删除或不存在");
            }
            return new CResult(4, "不安全或非法操作，请重试");
        }

        private static int GetId(int Id, int ParentId, string Name)
        {
            // A positive Id is the row being edited and is excluded from the match. A non-zero
            // result means the name is already taken under that parent.
            if (Id > 0)
            {
                return Base.ToInt(ShortSql.Scalar("DS_GROUP", "GroupId", true, new string[] { "GroupId<>" + Id, "ParentId=" + ParentId, "Name='" + Escape(Name) + "'" }));
            }
            return Base.ToInt(ShortSql.Scalar("DS_GROUP", "GroupId", true, new string[] { "ParentId=" + ParentId, "Name='" + Escape(Name) + "'" }));
        }

        //扩展 日志 添加
        public static CResult AppendLog(int Id, string Name, string Text)
        {
            // The owner fields come from the current administrator's ticket, falling back to
            // Username when Nick is null.
            CHash hash = Common.GetTicket(true);
            CHash forms = new CHash();
            forms.Add("OwnerId", hash.GetInt("UserId"));
            forms.Add("OwnerName", hash.IsNull("Nick") ? hash.GetString("Username") : hash.GetString("Nick"));
            forms.Add("OwnerIP", hash.GetString("IP"));
            forms.Add("ObjectId", Id);
            forms.Add("ObjectName", Name);
            // ObjectType marks these entries as group actions within the shared DS_LOG table.
            forms.Add("ObjectType", (int)Log.ObjectType.Group);
            forms.Add("Text", Text);

            if (ShortSql.Insert("DS_LOG", forms) > 0)
            {
                return new CResult(0, "插入新日志成功");
            }
            return new CResult(1, "插入新日志失败");
        }

        private static string Escape(object value)
        {
            // A value such as it's becomes it''s, so it stays inside its quoted SQL literal.
            return Convert.ToString(value).Replace("'", "''");
        }

        private static string EscapeLike(object value)
        {
            // Escapes quotes, then backslash, then the Like wildcards %, _ and [. Backslash must
            // come before the wildcards so their added prefixes are not doubled.
            return Escape(value).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_").Replace("[", "\\[");
        }
    }
}
