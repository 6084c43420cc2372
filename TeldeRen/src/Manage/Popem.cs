/*
 * Reads and changes permission entries in DR_POPEM. Each entry links an owner, identified by id
 * and owner type, to a resource, identified by id and resource type, and carries create, write,
 * edit, read and download flags. Set and Remove both need the form's VerityId to pass. They then
 * call a stored procedure with integers taken from the form and, on success, write a DS_LOG entry.
 * The log's object type and text depend on ResourceType: 1 is a storage device, 2 a folder, and
 * any other value a file. Result code 0 means success, and codes 1 to 3 mark how far the request
 * got before failing.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Chukeh;
using Chukeh.Data;
using Chukeh.Plus;
using Chukeh.IO;

namespace TeldeRen.Manage
{
    public class Popem
    {
        public static CTable Owners(Int32 GradeId)
        {
            // Lists owners for the given grade by passing GradeId into the ET_OWNER_LIST call.
            return ShortSql.List("EXEC ET_OWNER_LIST " + GradeId);
        }
        public static CHash Detail(int OwnerId, int OwnerType, int ResourceId, int ResourceType)
        {
            // Exact lookup on all four key columns; Remove uses it to confirm the entry exists and
            // to read OwnerName for the log.
            return ShortSql.Record("DR_POPEM", "*", true, "OwnerId" + "=" + OwnerId, "OwnerType" + "=" + OwnerType, "ResourceId" + "=" + ResourceId, "ResourceType" + "=" + ResourceType);
        }
        public static CHash Detail(int OwnerId, int ResourceId, int ResourceType)
        {
            // Unlike the four-argument overload, no owner type is sent; only owner id, resource id
            // and resource type reach ET_POPEM_GET.
            return ShortSql.Record("EXEC ET_POPEM_GET " + OwnerId + "," + ResourceId + "," + ResourceType);
        }
        public static CResult Set(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // Only OwnerType, ResourceId and ResourceType must be positive, otherwise code 2
                // is returned; OwnerId is passed as given, so 0 still reaches the procedure.
                if (Forms.GetInt("OwnerType") > 0 && Forms.GetInt("ResourceId") > 0 && Forms.GetInt("ResourceType") > 0)
                {
                    // The nine integers go in this order: owner id, owner type, resource id,
                    // resource type, then the create, write, edit, read and download flags.
                    // Success means more than zero affected rows.
                    if (ShortSql.Query("EXEC ET_POPEM_SET " + Forms.GetInt("OwnerId") + "," + Forms.GetInt("OwnerType") + "," + Forms.GetInt("ResourceId") + "," + Forms.GetInt("ResourceType") + "," + Forms.GetInt("PopemCreate") + "," + Forms.GetInt("PopemWrite") + "," + Forms.GetInt("PopemEdit") + "," + Forms.GetInt("PopemRead") + "," + Forms.GetInt("PopemDownload")) > 0)
                    {
                        switch (Forms.GetInt("ResourceType"))
                        {
                            case 1:
                                // For storage devices the device's Name is looked up and
                                // concatenated into the log text, leaving the {0} and {1}
                                // placeholders as they are.
                                AppendLog(Forms.GetInt("ResourceId"), Forms.GetString("OwnerName"), Log.ObjectType.Storage, "管理员[{0}]设置存储设备[" + Storage.Detail(Forms.GetInt("ResourceId")).GetString("Name") + "]权限项目[{1}]");
                                return new CResult(0, "设置存储设备权限项目成功");
                            case 2:
                                AppendLog(Forms.GetInt("ResourceId"), Forms.GetString("OwnerName"), Log.ObjectType.Folder, "管理员[{0}]设置文件夹权限项目[{1}]");
                                return new CResult(0, "设置文件夹权限项目成功");
                            // Any ResourceType other than 1 or 2, for example 4, is logged as a
                            // file.
                            default:
                                AppendLog(Forms.GetInt("ResourceId"), Forms.GetString("OwnerName"), Log.ObjectType.File, "管理员[{0}]设置文件权限项目[{1}]");
                                return new CResult(0, "设置文件权限项目成功");
                        }
                    }
                    else
                    {
                        return new CResult(1, "设置权限项目失败");
                    }
                }
                else
                {
                    return new CResult(2, "您设置的权限项目信息不完整");
                }
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        public static CResult Remove(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash record = Detail(Forms.GetInt("OwnerId"), Forms.GetInt("OwnerType"), Forms.GetInt("ResourceId"), Forms.GetInt("ResourceType"));
                // An entry counts as present when its OwnerId column is not null. The record is
                // read before removal so OwnerName is still available for the log.
                if (!record.IsNull("OwnerId"))
                {
                    if (ShortSql.Query("EXEC ET_POPEM_REMOVE " + Forms.GetInt("OwnerId") + "," + Forms.GetInt("OwnerType") + "," + Forms.GetInt("ResourceId") + "," + Forms.GetInt("ResourceType")) > 0)
                    {
                        switch (Forms.GetInt("ResourceType"))
                        {
                            case 1:
                                // Remove logs the OwnerName stored on the entry, whereas Set logs
                                // the OwnerName sent in the form.
                                AppendLog(Forms.GetInt("ResourceId"), record.GetString("OwnerName"), Log.ObjectType.Storage, "管理员[{0}]删除存储设备[" + Storage.Detail(Forms.GetInt("ResourceId")).GetString("Name") + "]权限项目[{1}]");
                                return new CResult(0, "删除存储设备权限项目成功");
                            case 2:
                                AppendLog(Forms.GetInt("ResourceId"), record.GetString("OwnerName"), Log.ObjectType.Folder, "管理员[{0}]删除文件夹权限项目[{1}]");
                                return new CResult(0, "删除文件夹权限项目成功");
                            default:
                                AppendLog(Forms.GetInt("ResourceId"), record.GetString("OwnerName"), Log.ObjectType.File, "管理员[{0}]删除文件权限项目[{1}]");
                                return new CResult(0, "删除文件权限项目成功");
                        }
                    }
                    else
                    {
                        return new CResult(1, "删除权限项目失败");
                    }
                }
                else
                {
                    return new CResult(2, "您选择的权限项目已删除或不存在");
                }
            }
            return new CResult(3, "不安全或非法操作，请重试");
        }
        private static CResult AppendLog(int Id, String Name, Log.ObjectType Type, String Text)
        {
            // Builds a DS_LOG row like Notice.AppendLog, except the object type comes from the
            // caller, so one helper covers storage, folder and file entries.
            CHash ticket = Common.GetTicket(true);
            CHash record = new CHash();
            record.Add("OwnerId", ticket.GetInt("UserId"));
            record.Add("OwnerName", ticket.IsNull("Nick") ? ticket.GetString("Username") : ticket.GetString("Nick"));
            record.Add("OwnerIP", ticket.GetString("IP"));
            record.Add("ObjectId", Id);
            record.Add("ObjectName", Name);
            record.Add("ObjectType", (Int32)Type);
            record.Add("Text", Text);
            if (ShortSql.Insert("DS_LOG", record) > 0)
            {
                return new CResult(0, "插入新日志成功");
            }
            return new CResult(1, "插入新日志失败");
        }
    }
}
