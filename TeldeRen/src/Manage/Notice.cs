/*
 * Manages notice records in the DS_NOTICE table: it lists them, reads one, and posts, edits or
 * deletes one. Every write first needs the form's VerityId to pass the Current.VerityId check.
 * Post and Edit save an optional uploaded banner under Data\Banner with a newly generated .jpg
 * name. When the new notice is type 2 they reset every existing type-2 notice to type 0, and they
 * fill an empty Last with a date one year ahead. After a successful write, each method adds a
 * DS_LOG entry through AppendLog, and Post and Delete also run stored procedures that set up or
 * clear the notice's DR_POPEM rows under resource type 4.
 */
using System;
using System.Data;
using Chukeh;
using Chukeh.Data;
using Chukeh.Plus;
using Chukeh.IO;

namespace TeldeRen.Manage
{
    public class Notice
    {
        /// <summary>
        /// Maps a stored type code to its display label; any value other than 1, 2 or 3 falls
        /// through to the default label.
        /// </summary>
        public static String TypeName(Object Type)
        {
            switch (Base.ToInt(Type))
            {
                case 1: return "字体醒目";
                case 2: return "弹出窗口";
                case 3: return "首页幻灯";
            }
            return "普通";
        }

        public static CTable Notices()
        {
            // Returns every notice with all columns, ordered by First descending.
            return ShortSql.List("DS_NOTICE", "*", true, new String[] { "First Desc" });
        }
        public static CTable Notices(Int32 Length, Int32 OwnerId, Int32 Type)
        {
            // The three integers go positionally, in this order, into the ET_NOTICE_LIST call
            // text.
            return ShortSql.List("EXEC ET_NOTICE_LIST " + Length + "," + OwnerId + "," + Type);
        }

        public static CTable GetPopems(Int32 NoticeId)
        {
            // A ticket whose Manage value is 2 sees every DR_POPEM row for the notice; any other
            // ticket only sees rows with Lock=0. ResourceType 4 matches the value Post and Delete
            // pass for notices.
            if (Common.GetTicket(true).GetInt("Manage") == 2)
                return ShortSql.List("DR_POPEM", "*", true, "ResourceId" + "=" + NoticeId, "ResourceType=4");
            else
                return ShortSql.List("DR_POPEM", "*", true, "ResourceId" + "=" + NoticeId, "ResourceType=4", "Lock=0");
        }

        public static CHash Detail(Int32 Id)
        {
            // Callers test NoticeId > 0 on the returned record to decide whether the notice
            // exists.
            return ShortSql.Record("DS_NOTICE", "*", true, "NoticeId" + "=" + Id);
        }
        public static CResult Post(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash record = new CHash();
                record["Name"] = Forms.GetString("Name").Trim();
                // A fresh GUID-based name is made for each call, so an upload never overwrites an
                // earlier banner; if saving does not return Result 0, Banner is stored as an empty
                // string.
                String guidName = CFile.GetGuidFileName(".jpg");
                if (Current.SavePostedFile(Current.PhysicalPath + "Data\\Banner\\Banner_" + guidName, true, "Banner").Result == 0)
                {
                    record["Banner"] = "Data\\Banner\\Banner_" + guidName;
                }
                else
                {
                    record["Banner"] = "";
                }
                // Type 2 is kept exclusive: all stored type-2 notices are reset to type 0 before
                // the new one is inserted.
                if (Forms.GetInt("Type") == 2)
                {
                    ShortSql.Update("DS_NOTICE", "Type=0", true, "Type=2");
                }
                record["Remark"] = Forms["Remark"];
                record["Type"] = Forms["Type"];
                record["Last"] = Forms["Last"];
                // An empty Last defaults to the current date plus one year, formatted yyyy-MM-dd.
                if (record.IsNull("Last"))
                {
                    record["Last"] = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd");
                }
                if (ShortSql.Insert("DS_NOTICE", record) > 0)
                {
                    // Insert only returns a row count, so the new id is found by name as the
                    // highest NoticeId with that name; two notices sharing a name resolve to the
                    // higher id.
                    Int32 Id = GetId(record.GetString("Name"));
                    // Creates the permission entries for the new notice, passing the posting
                    // user's id, the notice id and resource type 4.
                    ShortSql.Query("EXEC ET_POPEM_INIT " + Common.GetTicket(true).GetInt("UserId") + "," + Id + ",4,0,0");
                    AppendLog(Id, record.GetString("Name"), "管理员[{0}]发布新公告[{1}]");
                    return new CResult(0, "发布新公告成功");
                }
                else
                {
                    return new CResult(1, "发布新公告失败");
                }
            }
            return new CResult(2, "不安全或非法操作，请重试");
        }
        public static CResult Edit(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The stored record is loaded and overwritten field by field, so columns not
                // assigned below keep their stored values in the update.
                CHash record = Detail(Forms.GetInt("NoticeId"));
                record["Name"] = Forms.GetString("Name").Trim();
                if (record.GetInt("NoticeId") > 0)
                {
                    String guidName = CFile.GetGuidFileName(".jpg");
                    // The old banner file is deleted only once the new upload has saved; without a
                    // new upload the stored Banner path is kept.
                    if (Current.SavePostedFile(Current.PhysicalPath + "Data\\Banner\\Banner_" + guidName, true, "Banner").Result == 0)
                    {
                        CFile.FileDelete(CFile.GetPhysicalPath("~" + record.GetString("Banner")));
                        record["Banner"] = "Data\\Banner\\Banner_" + guidName;
                    }
                    if (Forms.GetInt("Type") == 2)
                    {
                        ShortSql.Update("DS_NOTICE", "Type=0", true, "Type=2");
                    }
                    record["Remark"] = Forms["Remark"];
                    record["Type"] = Forms["Type"];
                    record["Last"] = Forms["Last"];
                    if (record.IsNull("Last"))
                    {
                        record["Last"] = DateTime.Now.AddYears(1).ToString("yyyy-MM-dd");
                    }
                    // The update is matched on the NoticeId of the loaded record; zero affected
                    // rows yields code 1.
                    if (ShortSql.Update("DS_NOTICE", record, true, "NoticeId" + "=" + record.GetInt("NoticeId")) > 0)
                    {
                        AppendLog(Forms.GetInt("NoticeId"), record.GetString("Name"), "管理员[{0}]编辑公告[{1}]内容");
                        return new CResult(0, "编辑公告内容成功");
                    }
                    else
                    {
                        return new CResult(1, "编辑公告内容失败");
                    }
                }
                else
                {
                    return new CResult(2, "您选择的公告已删除或不存在");
                }
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        public static CResult Delete(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash record = Detail(Forms.GetInt("NoticeId"));
                if (record.GetInt("NoticeId") > 0)
                {
                    // The DR_POPEM clear, the banner removal and the log entry run only after a
                    // row was actually deleted.
                    if (ShortSql.Delete("DS_NOTICE", true, "NoticeId" + "=" + Forms.GetInt("NoticeId")) > 0)
                    {
                        ShortSql.Query("EXEC ET_POPEM_CLEAR " + Forms.GetInt("NoticeId") + ",4");
                        // Uses the Banner path from the record read before deletion, since the row
                        // is already gone.
                        CFile.FileDelete(CFile.GetPhysicalPath("~" + record.GetString("Banner")));
                        AppendLog(Forms.GetInt("NoticeId"), record.GetString("Name"), "管理员[{0}]删除公告[{1}]");
                        return new CResult(0, "删除公告成功");
                    }
                    else
                    {
                        return new CResult(1, "删除公告失败");
                    }
                }
                else
                {
                    return new CResult(2, "您选择的公告已删除或不存在");
                }
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        private static Int32 GetId(String Name)
        {
            // Single quotes are doubled so the name stays inside the quoted literal; a null name
            // becomes an empty string.
            return Base.ToInt(ShortSql.Scalar("DS_NOTICE", "Max(NoticeId)", true, "Name" + "=" + "'" + (Name ?? String.Empty).Replace("'", "''") + "'"));
        }
        private static CResult AppendLog(Int32 Id, String Name, String Text)
        {
            // The log owner comes from the current ticket, with Nick used when present and
            // Username otherwise; Text is stored exactly as passed in.
            CHash ticket = Common.GetTicket(true);
            CHash record = new CHash();
            record.Add("OwnerId", ticket.GetInt("UserId"));
            record.Add("OwnerName", ticket.IsNull("Nick") ? ticket.GetString("Username") : ticket.GetString("Nick"));
            record.Add("OwnerIP", ticket.GetString("IP"));
            record.Add("ObjectId", Id);
            record.Add("ObjectName", Name);
            record.Add("ObjectType", (int)Log.ObjectType.Notice);
            record.Add("Text", Text);
            if (ShortSql.Insert("DS_LOG", record) > 0)
            {
                return new CResult(0, "插入新日志成功");
            }
            return new CResult(1, "插入新日志失败");
        }
    }
}
