/*
 * Manages the DS_EXTENSION table of file types from the admin side. Add normalizes the submitted
 * extension, refuses media types not covered by the licence flags on Common.APP_ACCREDIT, rejects
 * duplicates through GetId, generates large, small and 96x96 thumbnail icon images under
 * Data\Extension, and inserts the row. Edit replaces the name and icon files of an existing row,
 * and Delete removes the row and then its icon files. Each mutating call first requires the form's
 * VerityId to pass Current.VerityId, and each successful change is written to DS_LOG through
 * AppendLog.
 */
using System;
using System.Data;
using System.Security;
using System.Xml.Xsl;
using System.Text;
using System.Data.SqlClient;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;
using Chukeh.Plus;
using Chukeh.Security;

namespace TeldeRen.Manage
{
    /// <summary>
    /// 文件类型基本类
    /// </summary>
    public class Extension
    {
        #region 获取列表

        /// <summary>
        /// 获取全部文件类型
        /// </summary>
        /// <returns>文件类型列表</returns>
        public static CTable Extensions()
        {
            // Reads every row, sorted by Extension in ascending order.
            return ShortSql.List("DS_EXTENSION", "*", true, "Extension Asc");
        }

        /// <summary>
        /// 详细信息
        /// </summary>
        /// <param name="Id">文件类型编号</param>
        /// <returns>文件类型详细信息</returns>
        public static CHash Detail(int Id)
        {
            // Edit and Delete call this and treat an ExtensionId of 0 or less in the returned
            // record as not found.
            return ShortSql.Record("DS_EXTENSION", "*", true, "ExtensionId=" + Id);
        }

        /// <summary>
        /// 详细信息
        /// </summary>
        /// <param name="Extension">文件类型</param>
        /// <returns>文件类型详细信息</returns>
        public static CHash Detail(string Extension)
        {
            // Null is treated as empty and each single quote is doubled so the value stays inside
            // one SQL string literal, turning O'K into 'O''K'.
            return ShortSql.Record("DS_EXTENSION", "*", true, "Extension=\'" + (Extension ?? string.Empty).Replace("'", "''") + "\'");
        }

        #endregion
        #region 添加编辑删除

        /// <summary>
        /// 添加文件类型
        /// </summary>
        /// <param name="Forms">添加文件类型数组</param>
        /// <returns>操作结果</returns>
        public static CResult Add(CHash Forms)
        {
            // A VerityId failure here returns code 4, while Edit and Delete use code 3 for the
            // same case.
            if (Chukeh.Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // Upper-casing and removing every dot makes .jpg, jpg and JPG all store as JPG,
                // and tar.gz becomes TARGZ. The normalized value is written back into Forms, so
                // the licence checks, the icon file names and the insert all use it.
                Forms["Extension"] = Forms.GetString("Extension").ToUpper().Replace(".", "");
                //授权验证
                if (!Common.APP_ACCREDIT.Image && "{JPEG},{JPG},{GIF},{PNG},{BMP},{TIFF},{TIF},{EMF},{WMF},{PSD},{ICON},{ICO},{CUR},{SWF}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0)
                {
                    return new CResult(3, "您没有图片应用授权，无法添加图片类型 [" + Forms["Extension"] + "]");
                }
                else if (!Common.APP_ACCREDIT.Sound && "{MP3},{WMA}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0)
                {
                    return new CResult(3, "您没有音频应用授权，无法添加音频类型 [" + Forms["Extension"] + "]");
                }
                else if (!Common.APP_ACCREDIT.Video && "{ASX},{ASF},{MPG},{MPEG},{WMV},{3GP},{MP4},{MOV},{AVI},{FLV},{RA},{RM},{RAM},{RMVB}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0)
                {
                    return new CResult(3, "您没有视频应用授权，无法添加视频类型 [" + Forms["Extension"] + "]");
                }
                else if (!Common.APP_ACCREDIT.Document && "{RTF},{TXT},{HTM},{HTML},{MHT},{PDF},{DOC},{DOCX},{XLS},{XLSX},{PPT},{PPTX}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0)
                {
                    return new CResult(3, "您没有文档应用授权，无法添加文档类型 [" + Forms["Extension"] + "]");
                }
                else if (!Common.APP_ACCREDIT.Soft && "{EXE},{DLL},{MSI}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0)
                {
                    return new CResult(3, "您没有软件应用授权，无法添加软件类型 [" + Forms["Extension"] + "]");
                }
                // Id 0 makes GetId search all rows, so any existing row with the same normalized
                // extension yields code 2 before any files are written.
                if (GetId(0, Forms.GetString("Extension")) > 0)
                {
                    return new CResult(2, "文件类型 [" + Forms["Extension"] + "] 已经存在");
                }
                //临时文件名
                string SourceFileName = "xxx." + Forms["Extension"];
                //获取文件类型图标
                CFileInfo.ExtensionIcon(SourceFileName, true, Chukeh.Current.PhysicalPath + "Data\\Extension\\Large_" + Forms["Extension"] + ".jpg");
                // Like the call above, this takes the type's icon from the dummy name xxx.EXT,
                // which exists only to name the type; this variant is written to Small_EXT.jpg.
                CFileInfo.ExtensionIcon(SourceFileName, false, Chukeh.Current.PhysicalPath + "Data\\Extension\\Small_" + Forms["Extension"] + ".jpg");
                //获取缩略图
                CImage.CenterImage(Chukeh.Current.PhysicalPath + "Data\\Extension\\Large_" + Forms["Extension"] + ".jpg", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Alter, Chukeh.Current.PhysicalPath + "Data\\Extension\\Thumb_" + Forms["Extension"] + ".jpg");

                // The stored paths use forward slashes and are relative to the application root,
                // unlike the backslashed physical paths used to write the files. Delete later
                // turns them back into physical paths with a ~ prefix.
                Forms.Add("SmallIcon", "Data/Extension/Small_" + Forms["Extension"] + ".jpg");
                Forms.Add("LargeIcon", "Data/Extension/Large_" + Forms["Extension"] + ".jpg");
                Forms.Add("ThumbIcon", "Data/Extension/Thumb_" + Forms["Extension"] + ".jpg");

                // On success GetId is queried again to learn the new row's ExtensionId for the log
                // entry. Code 1 means the insert reported no affected rows.
                if (ShortSql.Insert("DS_EXTENSION", Forms) > 0)
                {
                    AppendLog(GetId(0, Forms.GetString("Extension")), Forms.GetString("Extension"), "管理员[{0}]添加新文件类型[{1}]");
                    return new CResult(0, "添加新文件类型成功");
                }
                else
                {
                    return new CResult(1, "添加新文件类型失败");
                }
            }
            else
            {
                return new CResult(4, "不安全或非法操作，请重试");
            }
        }

        /// <summary>
        /// 修改文件类型
        /// </summary>
        /// <param name="Forms">修改文件类型数组</param>
        /// <returns>操作结果</returns>
        public static CResult Edit(CHash Forms)
        {
            if (Chukeh.Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash ExtensionRow = Detail(Forms.GetInt("ExtensionId"));
                // Only Name is taken from the form; Extension and ExtensionId come from the stored
                // row, so Edit cannot change the extension itself. Name is assigned before the
                // existence check but is saved only when the row exists.
                ExtensionRow["Name"] = Forms["Name"];
                if (ExtensionRow.GetInt("ExtensionId") > 0)
                {
                    //图标文件
                    Chukeh.Current.SavePostedFile(Chukeh.Current.PhysicalPath + "Data\\Extension\\Large_" + ExtensionRow.GetString("Extension") + ".jpg", true, "LargeIcon");
                    // The path columns are rewritten to the standard names derived from the stored
                    // extension, whatever they held before.
                    ExtensionRow["LargeIcon"] = "Data/Extension/Large_" + ExtensionRow.GetString("Extension") + ".jpg";
                    Chukeh.Current.SavePostedFile(Chukeh.Current.PhysicalPath + "Data\\Extension\\Small_" + ExtensionRow.GetString("Extension") + ".jpg", true, "SmallIcon");
                    ExtensionRow["SmallIcon"] = "Data/Extension/Small_" + ExtensionRow.GetString("Extension") + ".jpg";
                    //获取缩略图
                    CImage.CenterImage(Chukeh.Current.PhysicalPath + "Data\\Extension\\Large_" + ExtensionRow.GetString("Extension") + ".jpg", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Alter, Chukeh.Current.PhysicalPath + "Data\\Extension\\Thumb_" + ExtensionRow["Extension"] + ".jpg");
                    // The thumbnail was just regenerated at 96x96 from whichever large icon is on
                    // disk after the upload step.
                    ExtensionRow["ThumbIcon"] = "Data/Extension/Thumb_" + ExtensionRow.GetString("Extension") + ".jpg";
                    //保存记录
                    if (ShortSql.Update("DS_EXTENSION", ExtensionRow, true, "ExtensionId=" + ExtensionRow.GetInt("ExtensionId")) > 0)
                    {
                        // Logs under the submitted ExtensionId, whose row the update has just
                        // affected.
                        AppendLog(Forms.GetInt("ExtensionId"), ExtensionRow.GetString("Extension"), "管理员[{0}]编辑文件类型[{1}]信息");
                        return new CResult(0, "编辑文件类型信息成功");
                    }
                    else
                    {
                        return new CResult(1, "编辑文件类型信息失败");
                    }
                }
                else
                {
                    return new CResult(2, "您选择的文件类型已删除或不存在");
                }
            }
            else
            {
                return new CResult(3, "不安全或非法操作，请重试");
            }
        }

        /// <summary>
        /// 删除文件类型
        /// </summary>
        /// <param name="Forms">删除文件类型数组</param>
        /// <returns>操作结果</returns>
        public static CResult Delete(CHash Forms)
        {
            if (Chukeh.Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash ExtensionRow = Detail(Forms.GetInt("ExtensionId"));
                if (ExtensionRow.GetInt("ExtensionId") > 0)
                {
                    // The row is deleted first, and the icon files are removed only after that
                    // succeeds. Their paths are read from the row fetched beforehand, because the
                    // record is gone afterwards.
                    if (ShortSql.Delete("DS_EXTENSION", true, "ExtensionId=" + Forms.GetInt("ExtensionId")) > 0)
                    {
                        AppendLog(Forms.GetInt("ExtensionId"), ExtensionRow.GetString("Extension"), "管理员[{0}]删除文件类型[{1}]");
                        CFile.FileDelete(CFile.GetPhysicalPath("~" + ExtensionRow.GetString("LargeIcon")));
                        CFile.FileDelete(CFile.GetPhysicalPath("~" + ExtensionRow.GetString("SmallIcon")));
                        CFile.FileDelete(CFile.GetPhysicalPath("~" + ExtensionRow.GetString("ThumbIcon")));
                        return new CResult(0, "删除文件类型成功");
                    }
                    else
                    {
                        return new CResult(1, "删除文件类型失败");
                    }
                }
                else
                {
                    return new CResult(2, "您选择的文件类型已删除或不存在");
                }
            }
            else
            {
                return new CResult(3, "不安全或非法操作，请重试");
            }
        }

        #endregion

        #region 其它操作

        /// <summary>
        /// 获取文件类型编号
        /// </summary>
        /// <param name="Id">文件类型编号</param>
        /// <param name="Extension">文件类型</param>
        /// <returns>文件类型编号</returns>
        private static int GetId(int Id, string Extension)
        {
            // A positive Id excludes the row with that Id, so only other rows with the same
            // extension are found; with 0 or less every row is searched. Add uses the second form
            // and treats a result above 0 as a duplicate.
            if (Id > 0)
            {
                return Chukeh.Base.ToInt(ShortSql.Scalar("DS_EXTENSION", "ExtensionId", true, "ExtensionId<>" + Id, "Extension=\'" + (Extension ?? string.Empty).Replace("'", "''") + "\'"));
            }
            else
            {
                return Chukeh.Base.ToInt(ShortSql.Scalar("DS_EXTENSION", "ExtensionId", true, "Extension=\'" + (Extension ?? string.Empty).Replace("'", "''") + "\'"));
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Id">操作编号</param>
        /// <param name="Name">操作名称</param>
        /// <param name="Text">操作描述</param>
        /// <returns>操作结果</returns>
        private static CResult AppendLog(int Id, string Name, string Text)
        {
            // ObjectId and ObjectName identify the affected extension, and the Text template keeps
            // its {0} and {1} placeholders as passed.
            CHash Ticket = Common.GetTicket(true);
            CHash Forms = new CHash();
            Forms.Add("OwnerId", Ticket.GetInt("UserId"));
            Forms.Add("OwnerName", (Ticket.IsNull("Nick") ? Ticket.GetString("Username") : Ticket.GetString("Nick")));
            Forms.Add("OwnerIP", Ticket.GetString("IP"));
            Forms.Add("ObjectId", Id);
            Forms.Add("ObjectName", Name);
            Forms.Add("ObjectType", (int)Log.ObjectType.Extension);
            Forms.Add("Text", Text);
            if (ShortSql.Insert("DS_LOG", Forms) > 0)
            {
                return new CResult(0, "插入新日志成功");
            }
            else
            {
                return new CResult(1, "插入新日志失败");
            }
        }
        #endregion
    }
}
