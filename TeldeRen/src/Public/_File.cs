/*
 * Handles file resources in DR_FILE. Upload checks the verification id, licence quota, licensed
 * and registered extension, name uniqueness and space, then SaveFile stores the upload and adds
 * Type, FileName, Preview, Thumb, Length and Attribute_Item_ metadata to the same Forms hash.
 * Upload then inserts the row, writes its tags and attributes, runs permission and resource-count
 * procedures, and logs. PreviewUrl and ThumbUrl render HTML from those stored fields, gated by
 * Common.APP_ACCREDIT flags. Visit and Download throttle their counters by searching recent DS_LOG
 * rows. Type codes 1 to 5 mean image, sound, video, document and program.
 */
using System;
using System.IO;
using System.Web;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;

namespace TeldeRen.Public
{
    public class _File
    {
        #region ThumbUrl 文件代表图标
        /// <summary>
        /// 文件代表图标
        /// </summary>
        /// <param name="Thumb">缩略图路径</param>
        /// <param name="Extension">文件扩展名</param>
        /// <param name="ResourceType">资源类型</param>
        /// <returns>缩略图Url</returns>
        public static string ThumbUrl(Object Thumb, Object Extension, Object ResourceType)
        {
            // ResourceType 3 is the value Rename and the batch methods treat as a file; anything
            // else gets the folder icon.
            if (Base.ToInt(ResourceType) == 3)
            {
                // An empty thumbnail falls back to a per-extension image, so Extension "PDF" gives
                // "Data/Extension/Thumb_PDF.jpg".
                if (Thumb == null || Thumb.ToString().Trim() == "")
                    return "Data/Extension/Thumb_" + Extension + ".jpg";
                else
                    return Thumb.ToString();
            }
            else
            {
                return "Main/Images/list_folder_thumb.gif";
            }
        }
        #endregion

        #region PreviewUrl 文件预览
        /// <summary>
        /// 文件预览
        /// </summary>
        /// <param name="FileInfo">文件信息</param>
        /// <returns>预览Html</returns>
        public static string PreviewUrl(CHash FileInfo)
        {
            // Documents (Type 4) always take this branch, even when Preview is set, because they
            // are previewed from their Summary text rather than from a preview file.
            if (FileInfo.IsNull("Preview") || FileInfo.GetInt("Type") == 4)
            {   //类型错误或文件预览为空
                if (FileInfo.GetInt("Type") == 4)
                {   //文档
                    if (Common.APP_ACCREDIT.Document)
                    {   //有文档预览权限
                        // A missing summary shows a fixed message; otherwise the summary is
                        // converted with Base.ToHTML and wrapped in a paragraph.
                        if (Base.IsNull(FileInfo.GetString("Summary")))
                            return "<p class='summary'>没有获得此文档的摘要内容</p>";
                        else
                            return "<p class='summary'>" + Base.ToHTML(FileInfo.GetString("Summary")) + "</p>";
                    }
                    else
                    {   //无文档预览权限
                        return "<img src=\"" + Current.Virtual + "Main/Images/preview_unabled.jpg\">";
                    }
                }
                else
                {
                    // Any other type with no preview, including icons and programs that SaveFile
                    // gives no Preview key, shows the empty-preview image.
                    return "<img src=\"" + Current.Virtual + "Main/Images/preview_null.jpg\">";
                }
            }
            else
            {
                switch (FileInfo.GetInt("Type"))
                {
                    case 1: //图像
                        // Image previews are served through Preview.ashx by FileId, not from the
                        // stored Preview path.
                        if (Common.APP_ACCREDIT.Image)
                            return "<img src=\"" + Current.Virtual + "Main/Broswer/Preview.ashx?FileId=" + FileInfo.GetInt("FileId") + "\">";
                        return "<img src=\"" + Current.Virtual + "Main/Images/preview_unabled.jpg\">";
                    case 2: //声音
                        // Audio plays in the bundled SWF player, with vcastr_file pointing at
                        // Preview.ashx and the URL-encoded file name as the title.
                        if (Common.APP_ACCREDIT.Sound)
                            return @"<embed width=""480"" height=""120"" src=""" + Current.Virtual + @"Attach/SWFPlayer/SWFPlayer.swf"" wmode=""opaque"" FlashVars=""vcastr_file=" + Current.Virtual + @"Main/Broswer/Preview.ashx?FileId=" + FileInfo.GetInt("FileId") + @"&vcastr_title=" + HttpUtility.UrlEncode(FileInfo.GetString("Name")) + @""" menu=""false"" quality=""high"" type=""application/x-shockwave-flash"" pluginspage=""http://www.macromedia.com/go/getflashplayer""></embed>";
                        return "<img src=\"" + Current.Virtual + "Main/Images/preview_unabled.jpg\">";
                    case 3: //视频
                        if (Common.APP_ACCREDIT.Video)
                            if (FileInfo.GetString("Preview").EndsWith(".flv"))
                                return @"<embed width=""480"" height=""360"" src=""" + Current.Virtual + @"Attach/SWFPlayer/SWFPlayer.swf"" wmode=""opaque"" FlashVars=""vcastr_file=" + Current.Virtual + @"Main/Broswer/Preview.ashx?FileId=" + FileInfo.GetInt("FileId") + @"&vcastr_title=" + HttpUtility.UrlEncode(FileInfo.GetString("Name")) + @""" menu=""false"" quality=""high"" type=""application/x-shockwave-flash"" pluginspage=""http://www.macromedia.com/go/getflashplayer""></embed>";
                            else
                                return "<img src=\"" + Current.Virtual + "Main/Broswer/Preview.ashx?FileId=" + FileInfo.GetInt("FileId") + "\">";
                        return "<img src=\"" + Current.Virtual + "Main/Images/preview_unabled.jpg\">";
                    // Programs have no real preview, so a licensed program still shows the
                    // empty-preview image.
                    case 5: //程序
                        if (Common.APP_ACCREDIT.Soft)
                            return "<img src=\"" + Current.Virtual + "Main/Images/preview_null.jpg\">";
                        return "<img src=\"" + Current.Virtual + "Main/Images/preview_unabled.jpg\">";
                    // Unknown types, including a Type that SaveFile never set, show the unabled
                    // image.
                    default:
                        return "<img src=\"" + Current.Virtual + "Main/Images/preview_unabled.jpg\">";
                }
            }
        }
        #endregion

        #region ParentPath 获取父路径
        /// <summary>
        /// 获取父路径
        /// </summary>
        /// <param name="StorageId">文件的StorageId</param>
        /// <param name="FolderId">本文件夹的Id</param>
        /// <param name="RootHref">存储设备样式</param>
        /// <param name="PathHref">文件夹样式</param>
        /// <returns>父路径</returns>
        public static string ParentPath(Int32 StorageId, Int32 FolderId, String RootHref, String PathHref)
        {
            // Builds a breadcrumb from the folder up to the storage root. Each format string
            // receives {0} StorageId, {1} FolderId and {2} Name; the root entry gets FolderId 0.
            String sReturn = String.Empty;
            CHash cDic;
            //文件夹
            cDic = Folder.Detail(FolderId);
            // Walks up through ParentId, prepending each level so the result reads root first. The
            // walk stops when Folder.Detail returns a row with no positive FolderId, for example
            // for ParentId 0. Folders B(9, parent 4) and A(4, parent 0) give RootHref, then A,
            // then B.
            while (cDic.GetInt("FolderId") > 0)
            {
                sReturn = String.Format(PathHref, cDic.GetInt("StorageId"), cDic.GetInt("FolderId"), cDic.GetString("Name")) + sReturn;
                cDic = Folder.Detail(cDic.GetInt("ParentId"));
            }
            //存储设备
            cDic = Storage.Detail(StorageId);
            sReturn = String.Format(RootHref, cDic.GetInt("StorageId"), 0, cDic.GetString("Name")) + sReturn;
            return sReturn;
        }
        #endregion

        #region Tags 获取标签
        /// <summary>
        /// 获取标签
        /// </summary>
        /// <param name="Id">文件ID</param>
        /// <returns>标签</returns>
        public static String Tags(Int32 Id)
        {
            String sReturn = String.Empty;

            // Reads only the tag names linked to this file.
            CTable cList = ShortSql.List("DR_FILE_TAG", "TagName", true, "FileId=" + Id);
            for (int i = 0; i < cList.Count; i++)
                sReturn += (String.IsNullOrEmpty(sReturn) ? cList[i]["TagName"] : "," + cList[i]["TagName"]);
            return sReturn;
        }
        #endregion

        #region GetAttributes 获取扩展属性
        /// <summary>
        /// 获取扩展属性
        /// </summary>
        /// <param name="Id">文件ID</param>
        /// <returns>扩展属性</returns>
        public static CTable GetAttributes(Int32 Id)
        {
            // Attribute rows for the file, sorted by attribute name.
            return ShortSql.List("DR_FILE_ATTRIBUTE", "*", true, "FileId=" + Id, "AttributeName Asc");
        }
        #endregion

        #region Detail 获取详细
        /// <summary>
        /// 获取详细
        /// </summary>
        /// <param name="Id">文件ID</param>
        /// <returns>文件详细</returns>
        public static CHash Detail(Int32 Id)
        {
            return ShortSql.Record("DR_FILE", "*", true, "FileId=" + Id);
        }
        #endregion

        #region Upload 上传
        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="Forms">文件信息</param>
        /// <param name="PostedFile">UPLOAD控件Id</param>
        /// <returns></returns>
        public static CResult Upload(CHash Forms, String PostedFile)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // A licence limit of zero or less means unlimited. The count covers all DR_FILE
                // rows, not just this user's, so a limit of 500 with 500 rows already stored
                // returns code 10.
                Int32 MaxFiles = Common.APP_ACCREDIT.Files;
                Int32 TFiles = Base.ToInt(ShortSql.Scalar("DR_FILE", "Count(*)", true, "FileId>0"));
                if (MaxFiles > 0 && TFiles >= MaxFiles)
                    return new CResult(10, "资源已经达到了系统允许的最大上限 [" + MaxFiles + "] 个，请联系管理员");
                //文件信息
                String[] KeyList = new String[Forms.Keys.Count];
                // The keys are copied into an array first, so values are reassigned without
                // enumerating Forms.Keys while Forms changes. Every field is then URL-decoded.
                Forms.Keys.CopyTo(KeyList, 0);
                foreach (String Key in KeyList)
                    Forms[Key] = System.Web.HttpContext.Current.Server.UrlDecode(Forms.GetString(Key));
                Forms["Name"] = Forms.GetString("Name").Trim();
                // The extension is taken from the trimmed name without its dot and upper-cased:
                // "trip.jpeg" gives "JPEG", and a name without an extension gives an empty string.
                Forms.Add("Extension", Path.GetExtension(Forms.GetString("Name")).Replace(".", "").ToUpper());
                // When a licence flag is off, the extensions in its list are refused with code 8,
                // except one per family that still passes: JPEG/JPG, MP3, RMVB, DOC and MSI. With
                // images unlicensed, "PNG" fails and "JPG" continues.
                if (!Common.APP_ACCREDIT.Image && "{JPEG},{JPG},{GIF},{PNG},{BMP},{TIFF},{TIF},{EMF},{WMF},{PSD},{ICON},{ICO},{CUR},{SWF}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0 && (Forms.GetString("Extension").ToUpper() != "JPEG" && Forms.GetString("Extension").ToUpper() != "JPG"))
                    return new CResult(8, "无此类型授权");
                if (!Common.APP_ACCREDIT.Sound && "{MP3},{WMA}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0 && Forms.GetString("Extension").ToUpper() != "MP3")
                    return new CResult(8, "无此类型授权");
                if (!Common.APP_ACCREDIT.Video && "{ASX},{ASF},{MPG},{MPEG},{WMV},{3GP},{MP4},{MOV},{AVI},{FLV},{RA},{RM},{RAM},{RMVB}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0 && Forms.GetString("Extension").ToUpper() != "RMVB")
                    return new CResult(8, "无此类型授权");
                if (!Common.APP_ACCREDIT.Document && "{RTF},{TXT},{HTM},{HTML},{MHT},{PDF},{DOC},{DOCX},{XLS},{XLSX},{PPT},{PPTX}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0 && Forms.GetString("Extension").ToUpper() != "DOC")
                    return new CResult(8, "无此类型授权");
                if (!Common.APP_ACCREDIT.Soft && "{EXE},{DLL},{MSI}".IndexOf("{" + Forms.GetString("Extension") + "}") >= 0 && Forms.GetString("Extension").ToUpper() != "MSI")
                    return new CResult(8, "无此类型授权");
                // The extension must also be registered in DS_EXTENSION; otherwise the result is
                // code 9 naming the extension.
                if (HasExtension(Forms.GetString("Extension")))
                {   //有此类型
                    //系统检测
                    Int32 NameId = GetId(Forms.GetInt("StorageId"), Forms.GetInt("ParentId"), 0, Forms.GetString("Name"));
                    // GetId returns -1 when its query throws, which is reported as an illegal
                    // name. A positive id means the name already exists in the same storage and
                    // folder.
                    if (NameId == -1)
                        return new CResult(7, "文件名有非法字符");
                    if (NameId > 0)
                        return new CResult(6, "文件已存在");
                    // A missing upload field, a missing stream or a zero-length stream returns
                    // code 5 before any quota is read.
                    if (HttpContext.Current.Request.Files[PostedFile] == null || HttpContext.Current.Request.Files[PostedFile].InputStream == null || HttpContext.Current.Request.Files[PostedFile].InputStream.Length <= 0)
                        return new CResult(5, "文件为空");
                    //检查仓库空间
                    Int64 PersonalCapacity;
                    CHash Ticket = Personal.Base.Ticket;
                    CHash Storage = TeldeRen.Public.Storage.Detail(Forms.GetInt("StorageId"));
                    // A signed-in user whose Manage value is not 2 is limited by their own
                    // Capacity. Otherwise, including anonymous uploads, the storage's Capacity is
                    // used as the personal limit.
                    if (Ticket.GetInt("Manage") != 2 && Ticket.GetInt("UserId") > 0)
                        PersonalCapacity = Ticket.GetLong("Capacity");
                    else
                        PersonalCapacity = Storage.GetLong("Capacity");
                    // The used amount always comes from the ticket row, even when the limit came
                    // from the storage.
                    Int64 PersonalUsed = Ticket.GetLong("Used");

                    Int64 StorageCapacity = Storage.GetLong("Capacity");
                    Int64 StorageUsed = Storage.GetLong("Used");

                    Int64 PostedFileLength = HttpContext.Current.Request.Files[PostedFile].InputStream.Length;
                    // The storage check comes first. Capacity 1000 with 900 used and a 150-byte
                    // upload gives 1050, which returns code 4 before the personal check.
                    if (StorageUsed + PostedFileLength > StorageCapacity)
                        return new CResult(4, "存储设备已满");
                    if (PersonalUsed + PostedFileLength > PersonalCapacity)
                        return new CResult(3, "个人空间已满");
                    //开始上传
                    if (SaveFile(PostedFile, ref Forms))
                    {
                        Forms.Add("OwnerId", Ticket.GetInt("UserId"));
                        if (Ticket.GetInt("UserId") > 0)
                        {
                            Forms.Add("OwnerName", Ticket.IsNull("Nick") ? Ticket.GetString("Username") : Ticket.GetString("Nick"));
                            // OwnerPath is GradePath plus GradeName plus ">" when a grade name
                            // exists, so "A>" and "B" give "A>B>".
                            Forms.Add("OwnerPath", Ticket.GetString("GradePath") + Ticket.GetString("GradeName") + (Ticket.IsNull("GradeName") ? "" : ">"));
                        }
                        else
                        {
                            Forms.Add("OwnerName", "匿名访客");
                            Forms.Add("OwnerPath", "");
                        }
                        Forms.Add("OwnerIP", Ticket.GetString("IP"));
                        if (Forms.GetInt("ParentId") > 0)
                        {   //父目录路径
                            CHash ParentFolder = Folder.Detail(Forms.GetInt("ParentId"));
                            // A folder's path is the parent's Path plus its Name and "/"; at the
                            // storage root, the path is the storage name plus ">".
                            Forms.Add("Path", ParentFolder["Path"] + "" + ParentFolder["Name"] + "/");
                        }
                        else
                        {   //根路径
                            Forms.Add("Path", Storage["Name"] + ">");
                        }
                        if (ShortSql.Insert("DR_FILE", Forms) > 0)
                        {
                            // The insert returns only a count, so the new FileId is read back by
                            // storage, folder and name.
                            Int32 id = GetId(Forms.GetInt("StorageId"), Forms.GetInt("ParentId"), 0, Forms.GetString("Name"));
                            if (id > 0)
                            {   //子项插入
                                // This overload clears the file's tags and then adds every name in
                                // the Tags field.
                                SetTags(id, Forms.GetString("Tags"));
                                CHash Attributes = new CHash();
                                // Keys that SaveFile derived from file metadata follow the same
                                // attribute path as values typed into the form.
                                Forms.CopyByPrefix("Attribute_Item_", ref Attributes);
                                SetAttribute(id, Attributes);
                            }
                            // Runs with whatever id the lookup returned, with 3 as the
                            // resource-type argument; the second call refreshes the folder and
                            // owner totals.
                            ShortSql.Query("EXEC ET_POPEM_INIT " + Ticket.GetInt("UserId") + "," + id + ",3," + Forms.GetInt("StorageId") + "," + Forms.GetInt("ParentId"));
                            ShortSql.Query("EXEC ET_RESOURCE_UPDATE " + Forms.GetInt("StorageId") + "," + Forms.GetInt("ParentId") + "," + Ticket.GetInt("UserId"));
                            AppendLog(id, Forms.GetString("Name"), "用户[{0}]上传新文件[{1}]");
                            return new CResult(0, "上传成功");
                        }
                        else
                        {   //插入失败
                            return new CResult(1, "上传失败");
                        }
                    }
                    else
                    {   //出现异常
                        return new CResult(2, "文件读取失败");
                    }

                }
                else
                {   //无此类型
                    return new CResult(9, "无[" + Forms.GetString("Extension") + "]类型");
                }
            }
            else
            {
                return new CResult(11, "不安全操作");
            }
        }
        #endregion

        #region Visit 记录浏览
        /// <summary>
        /// 记录浏览
        /// </summary>
        /// <param name="Forms">FileId浏览的文件,VerityId安全校验码</param>
        /// <returns>操作结果</returns>
        public static CResult Visit(CHash Forms)
        {
            // No verification id is checked here. The ticket supplies both UserId and IP for the
            // repeat test.
            Int32 UserId = Common.GetTicket(true).GetInt("UserId");
            String UserIP = Common.GetTicket(true).GetString("IP");
            //判断是否重复浏览
            CHash File = Detail(Forms.GetInt("FileId"));
            // Counts this user's or this IP's visit logs for the file in the last day, matching
            // the exact visit template text and ObjectType 12.
            Int32 RepeatVisitLog = Base.ToInt(ShortSql.Scalar("DS_LOG", "Count(*)", true, "(OwnerId=" + UserId + " Or OwnerIP='" + UserIP + "')", "ObjectId=" + Forms.GetInt("FileId"), "ObjectType=12", "Text='用户[{0}]浏览文件[{1}]'", "Time>DateAdd(Day,-1,GetDate())"));
            // A repeat within a day returns code 1 without touching RCount or writing a log, so
            // each user or IP is counted at most once per day.
            if (RepeatVisitLog > 0)
                return new CResult(1, String.Empty);
            //更新浏览数
            ShortSql.Query("Update DR_FILE Set RCount=RCount+1 Where FileId=" + Forms.GetInt("FileId"));
            AppendLog(Forms.GetInt("FileId"), File.GetString("Name"), "用户[{0}]浏览文件[{1}]");
            return new CResult(0, String.Empty);
        }
        #endregion

        #region Download 开始下载
        /// <summary>
        /// 开始下载
        /// </summary>
        /// <param name="Forms">FileId下载的文件,VerityId安全校验码</param>
        /// <returns>操作结果</returns>
        public static CResult Download(CHash Forms)
        {
            Int32 UserId = Common.GetTicket(true).GetInt("UserId");
            String UserIP = Common.GetTicket(true).GetString("IP");
            CHash File = Detail(Forms.GetInt("FileId"));
            // Download permission comes from Popem.Detail for this user, file and resource type 3;
            // PopemDownload must be positive.
            CHash PopemInfo = TeldeRen.Manage.Popem.Detail(UserId, Forms.GetInt("FileId"), 3);
            if (PopemInfo.GetInt("PopemDownload") > 0)
            {
                //判断是否重复下载
                Int32 RepeatDownloadLog = Base.ToInt(ShortSql.Scalar("DS_LOG", "Count(*)", true, "(OwnerId=" + UserId + " Or OwnerIP='" + UserIP + "')", "ObjectId=" + Forms.GetInt("FileId"), "ObjectType=12", "Text='用户[{0}]下载文件[{1}]'", "Time>DateAdd(Hour,-1,GetDate())"));
                //是否超出一个小时所允许的下载数量
                if (RepeatDownloadLog > 10)
                    return new CResult(1, "您的下载请求太过频繁，请稍候再试");
                //更新下载数
                if (RepeatDownloadLog <= 0)
                    ShortSql.Query("Update DR_FILE Set DCount=DCount+1 Where FileId=" + Forms.GetInt("FileId"));
                AppendLog(Forms.GetInt("FileId"), File.GetString("Name"), "用户[{0}]下载文件[{1}]");
                return new CResult(0, "可以开始下载");
            }
            else
            {
                return new CResult(2, "您没有此文件的下载权限");
            }
        }
        #endregion

        #region Edit 编辑文件
        /// <summary>
        /// 编辑文件
        /// </summary>
        /// <param name="Forms">要编辑的文件信息，VerityId安全校验码</param>
        /// <returns>操作结果</returns>
        public static CResult Edit(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash FileInfo = Detail(Forms.GetInt("FileId"));
                if (FileInfo.GetInt("FileId") > 0)
                {   //判断文件是否存在
                    // The name is trimmed before the duplicate check and the update, so both use
                    // the same value.
                    Forms["Name"] = Forms.GetString("Name").Trim();
                    // The check is scoped to the file's stored storage and parent and excludes the
                    // file itself; a -1 from a failed lookup does not block the edit.
                    if (GetId(FileInfo.GetInt("StorageId"), FileInfo.GetInt("ParentId"), Forms.GetInt("FileId"), Forms.GetString("Name")) > 0)
                        return new CResult(2, "文件[" + Forms["Name"] + "]在此路径中已经存在");
                    // The whole Forms hash goes to ShortSql.Update.
                    if (ShortSql.Update("DR_FILE", Forms) > 0)
                    {
                        // This overload replaces all tags, so an empty Tags field removes every
                        // tag from the file.
                        SetTags(FileInfo.GetInt("FileId"), Forms.GetString("Tags"));
                        CHash Attributes = new CHash();
                        Forms.CopyByPrefix("Attribute_Item_", ref Attributes);
                        SetAttribute(FileInfo.GetInt("FileId"), Attributes);
                        AppendLog(Forms.GetInt("FileId"), Forms.GetString("Name"), "用户[{0}]编辑文件[{1}]信息");
                        return new CResult(0, "编辑文件[" + Forms["Name"] + "]信息成功");
                    }
                    else
                    {
                        return new CResult(1, "编辑文件[" + Forms["Name"] + "]信息失败");
                    }
                }
                else
                {
                    return new CResult(3, "文件不存在或已删除");
                }
            }
            else
            {   //不安全的方式
                return new CResult(4, "不安全或非法操作，请重试");
            }
        }
        #endregion

        #region Rename 批量改名
        /// <summary>
        /// 批量改名
        /// </summary>
        /// <param name="Forms">批量改名相关信息</param>
        /// <returns>操作结果</returns>
        public static CResult Rename(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // Numeric is the starting counter; each renamed file gets Name followed by the
                // counter in parentheses.
                Int32 Numeric = Forms.GetInt("Numeric");
                String Name = Forms.GetString("Name");
                String[] Resources = Base.GetStrings(Forms.GetString("Resources"));
                if (Resources.Length > 0)
                {
                    for (Int32 i = 0; i < Resources.Length; i++)
                    {
                        // Each entry is split on "_" into an id and a type. Entries without
                        // exactly two parts are skipped, and only type "3" (file) is renamed.
                        String[] OneResource = Resources[i].Split(Convert.ToChar("_"));
                        if (OneResource.Length == 2)
                        {
                            if (OneResource[1] == "3")
                            {   //文件
                                CHash Record = new CHash();
                                Record.Add("Name", Name + "(" + Numeric + ")");
                                ShortSql.Update("DR_FILE", Record, true, "FileId=" + Base.ToInt(OneResource[0]));
                                // The counter advances only for renamed files: "Trip" from 1 over
                                // three files gives Trip(1), Trip(2) and Trip(3).
                                Numeric++;
                            }
                        }
                    }
                    // The result is success whenever the list is non-empty, regardless of the
                    // individual update results.
                    return new CResult(0, "批量改名成功");
                }
                else
                {
                    return new CResult(1, "批量改名失败，没有选择文件");
                }
            }
            else
            {
                return new CResult(2, "不安全操作");
            }
        }
        #endregion

        #region SetAttribute 编辑扩展属性
        /// <summary>
        /// 批量编辑扩展属性
        /// </summary>
        /// <param name="Forms">批量编辑扩展属性信息</param>
        /// <returns>操作结果</returns>
        public static CResult SetAttribute(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash Attributes = new CHash();
                // The same attribute set, collected once, is applied to every selected file.
                Forms.CopyByPrefix("Attribute_Item_", ref Attributes);
                String[] Resources = Base.GetStrings(Forms.GetString("Resources"));
                if (Resources.Length > 0)
                {
                    for (Int32 i = 0; i < Resources.Length; i++)
                    {
                        String[] OneResource = Resources[i].Split(Convert.ToChar("_"));
                        if (OneResource.Length == 2)
                        {
                            if (OneResource[1] == "3")
                            {   //文件
                                // Uses the per-file SetAttribute, which updates or inserts each
                                // attribute and deletes it when the value is empty.
                                SetAttribute(Base.ToInt(OneResource[0]), Attributes);
                            }
                        }
                    }
                    return new CResult(0, "编辑扩展属性信息成功");
                }
                else
                {
                    return new CResult(1, "编辑扩展属性信息失败，没有选择文件");
                }
            }
            else
            {
                return new CResult(2, "不安全操作");
            }
        }
        #endregion
        
        #region SetTags 编辑标签
        /// <summary>
        /// 批量编辑标签
        /// </summary>
        /// <param name="Forms">批量编辑标签信息</param>
        /// <returns>操作结果</returns>
        public static CResult SetTags(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                String AddTags = Forms.GetString("AddTags");
                String CancelTags = Forms.GetString("CancelTags");
                String[] Resources = Base.GetStrings(Forms.GetString("Resources"));
                if (Resources.Length > 0)
                {
                    for (Int32 i = 0; i < Resources.Length; i++)
                    {
                        String[] OneResource = Resources[i].Split(Convert.ToChar("_"));
                        if (OneResource.Length == 2)
                        {
                            if (OneResource[1] == "3")
                            {   //文件
                                // Uses the add/cancel overload, so tags that are not mentioned
                                // stay on the file.
                                SetTags(Base.ToInt(OneResource[0]), AddTags, CancelTags);
                            }
                        }
                    }
                    return new CResult(0, "编辑标签成功");
                }
                else
                {
                    return new CResult(1, "编辑标签失败，没有选择文件");
                }
            }
            else
            {
                return new CResult(2, "不安全操作");
            }
        }
        #endregion
 
        #region GetId 查找重复项
        /// <summary>
        /// 查找重复项
        /// </summary>
        /// <param name="StorageId">存储设备Id</param>
        /// <param name="FolderId">文件夹Id</param>
        /// <param name="Id">文件Id</param>
        /// <param name="Name">文件名称</param>
        /// <returns></returns>
        private static Int32 GetId(Int32 StorageId, Int32 FolderId, Int32 Id, String Name)
        {
            try
            {
                // A positive Id excludes that file from the match, which lets an edit keep its own
                // name. The search is limited to one storage and one parent folder, and a null
                // name is searched as an empty string.
                if (Id > 0)
                    return Base.ToInt(ShortSql.Scalar("DR_FILE", "FileId", true, "FileId<>" + Id, "StorageId=" + StorageId, "ParentId=" + FolderId, "Name='" + (Name ?? "").Replace("'", "''") + "'"));
                else
                    return Base.ToInt(ShortSql.Scalar("DR_FILE", "FileId", true, "StorageId=" + StorageId, "ParentId=" + FolderId, "Name='" + (Name ?? "").Replace("'", "''") + "'"));
            }
            catch
            {
                // Any exception becomes -1, which Upload reports as an illegal name and other
                // callers treat as not found.
                return -1;
            }
        }
        #endregion
        
        #region HasExtension 判断扩展名是否存在
        /// <summary>
        /// 判断扩展名是否存在
        /// </summary>
        /// <param name="Extension">扩展名</param>
        /// <returns></returns>
        private static Boolean HasExtension(String Extension)
        {
            // True only when DS_EXTENSION holds a row for this exact extension text.
            return Base.ToInt(ShortSql.Scalar("DS_EXTENSION", "ExtensionId", true, "Extension='" + (Extension ?? "").Replace("'", "''") + "'")) > 0;
        }
        #endregion
        
        #region SaveFile 保存文件
        /// <summary>
        /// 保存文件
        /// </summary>
        /// <param name="PostedFile">上传框中的文件名称</param>
        /// <param name="Record">文件信息</param>
        /// <returns>操作结果</returns>
        private static Boolean SaveFile(String PostedFile, ref CHash Record)
        {
            //1.文件名处理
            String GuidFileName = CFile.GetGuidFileName(".");
            //2.文件存储路径
            String FilePath = Storage.Detail(Record.GetInt("StorageId")).GetString("Path") + Record.GetString("Extension") + @"\";
            //3.文件全名
            String FileName = FilePath + GuidFileName + Record.GetString("Extension").ToLower();
            //4.保存文件
            if (Current.SavePostedFile(FileName, true, PostedFile).Result == 0)
            {
                // The stored FileName is relative to the storage path: the extension folder, a
                // backslash, GuidFileName and the lower-cased extension, for example "PNG\" +
                // GuidFileName + "png".
                Record.Remove("Filename");
                Record["FileName"] = Record.GetString("Extension") + @"\" + GuidFileName + Record.GetString("Extension").ToLower();
                // Length is read from this object at the end, after the preview work.
                System.IO.FileInfo fInfo = new System.IO.FileInfo(FileName);
                //5.初始化文件信息
                CFileInfo.FilePropertiesInfo FileInfo = new CFileInfo.FilePropertiesInfo();
                //6.预览/缩略图生成
                try
                {
                    // The whole switch runs inside one try with an empty catch. A failure stops
                    // adding fields at that point but still returns true, and extensions not
                    // listed here get no Type.
                    switch (Record.GetString("Extension"))
                    {
                        // Raster images get a preview scaled with 560 into a ".pre" temp file,
                        // which is watermarked into the final "pre_…jpg". The ".pre" file is also
                        // the thumbnail source and is deleted afterwards.
                        case "JPEG": case "JPG": case "GIF": case "PNG": case "BMP": case "TIFF": case "TIF": case "EMF": case "WMF":
                            //1.图像文件
                            Record.Add("Type", 1);
                            //生成预览图像
                            CImage.ZoomImage(FileName, 560, false, FilePath + "pre_" + GuidFileName + "jpg.pre");
                            //加盖水印
                            if (Common.APP_WATERMARKMODE)
                            {
                                // Watermark failures are swallowed, and the Preview key is still
                                // recorded even if the final file was not written.
                                try
                                {   //基于图像
                                    CImage.ImageWatermark(FilePath + "pre_" + GuidFileName + "jpg.pre", Common.APP_WATERMARKIMAGE, 5, Common.APP_WATERMARKPOSITION, FilePath + "pre_" + GuidFileName + "jpg");
                                }
                                catch
                                { }
                            }
                            else
                            {
                                try
                                {   //基于文字
                                    CImage.TextWatermark(FilePath + "pre_" + GuidFileName + "jpg.pre", Common.APP_WATERMARKIMAGE, "黑体", 24, "#FFFFFF", "#000000", 5, Common.APP_WATERMARKPOSITION, FilePath + "pre_" + GuidFileName + "jpg");
                                }
                                catch
                                { }
                            }
                            Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "jpg");
                            //生成缩略图
                            if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.pre"))
                            {
                                CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.pre");
                            }
                            //8.扩展属性-1
                            CImageExif FileProperties = new CImageExif(FileName);
                            Record.Add("Attribute_Item_Width", FileProperties.Width);
                            Record.Add("Attribute_Item_Height", FileProperties.Height);
                            Record.Add("Attribute_Item_Dimensions", FileProperties.Width + " x " + FileProperties.Height + " px");
                            Record.Add("Attribute_Item_Resolution", FileProperties.ResolutionX + " x " + FileProperties.ResolutionY + " dpi");
                            Record.Add("Attribute_Item_Orientation", Enum.GetName(typeof(CImageExif.Orientations), FileProperties.Orientation));
                            Record.Add("Attribute_Item_Maker", FileProperties.EquipmentMaker);
                            Record.Add("Attribute_Item_Model", FileProperties.EquipmentModel);
                            Record.Add("Attribute_Item_Original", FileProperties.DateTimeOriginal.ToString());
                            Record.Add("Attribute_Item_Exposure Time", FileProperties.ExposureTime.ToString("N4") + " s");
                            Record.Add("Attribute_Item_Exposure Program", Enum.GetName(typeof(CImageExif.ExposurePrograms), FileProperties.ExposureProgram));
                            Record.Add("Attribute_Item_Exposure Mode", Enum.GetName(typeof(CImageExif.ExposureMeteringModes), FileProperties.ExposureMeteringMode));
                            Record.Add("Attribute_Item_Aperture", "F" + FileProperties.Aperture.ToString("N4"));
                            Record.Add("Attribute_Item_Subject Distance", FileProperties.SubjectDistance.ToString("N2") + " m");
                            Record.Add("Attribute_Item_Focal Length", FileProperties.FocalLength);
                            Record.Add("Attribute_Item_Flash", Enum.GetName(typeof(CImageExif.FlashModes), FileProperties.FlashMode));
                            Record.Add("Attribute_Item_Light Source (WB)", Enum.GetName(typeof(CImageExif.LightSources), FileProperties.LightSource));
                            Record.Add("Attribute_Item_ISO Sensitivity", FileProperties.ISO);
                            // The EXIF reader is disposed only when every line above succeeded.
                            FileProperties.Dispose();
                            break;
                        // PSD files are first flattened to a ".tmp" image. Preview is set only
                        // when that flattening produced a file, and the ".tmp" file is removed
                        // after watermarking.
                        case "PSD":
                            //1.图像文件
                            Record.Add("Type", 1);
                            //生成预览图像
                            CFileInfo.PhotoShopImage(FileName, FilePath + "pre_" + GuidFileName + "jpg.tmp");
                            if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.tmp"))
                            {
                                CImage.ZoomImage(FilePath + "pre_" + GuidFileName + "jpg.tmp", 560, false, FilePath + "pre_" + GuidFileName + "jpg.pre");
                                //加盖水印
                                if (Common.APP_WATERMARKMODE)
                                {
                                    try
                                    {   //基于图像
                                        CImage.ImageWatermark(FilePath + "pre_" + GuidFileName + "jpg.pre", Common.APP_WATERMARKIMAGE, 5, Common.APP_WATERMARKPOSITION, FilePath + "pre_" + GuidFileName + "jpg");
                                    }
                                    catch
                                    { }
                                }
                                else
                                {
                                    try
                                    {   //基于文字
                                        CImage.TextWatermark(FilePath + "pre_" + GuidFileName + "jpg.pre", Common.APP_WATERMARKIMAGE, "黑体", 24, "#FFFFFF", "#000000", 5, Common.APP_WATERMARKPOSITION, FilePath + "pre_" + GuidFileName + "jpg");
                                    }
                                    catch
                                    { }
                                }
                                Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "jpg");
                                CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.tmp");
                            }
                            //生成缩略图
                            if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.pre"))
                            {
                                CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.pre");
                            }
                            //8.扩展属性-1
                            CFileInfo.PhotoShopProperties(FileName, ref FileInfo);
                            Record.Add("Attribute_Item_Width", FileInfo.Width);
                            Record.Add("Attribute_Item_Height", FileInfo.Height);
                            Record.Add("Attribute_Item_Maker", FileInfo.Camera);
                            break;
                        // Icons and cursors get a thumbnail but no Preview key, so PreviewUrl
                        // shows the empty-preview image for them.
                        case "ICON": case "ICO": case "CUR":
                            //1.图像文件
                            Record.Add("Type", 1);
                            //生成预览图像
                            CFileInfo.IconThumb(FileName, FilePath + "pre_" + GuidFileName + "jpg.pre");
                            //生成缩略图
                            if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.pre"))
                            {
                                CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.pre");
                            }
                            //8.扩展属性-1
                            CFileInfo.IconProperties(FileName, ref FileInfo);
                            Record.Add("Attribute_Item_Width", FileInfo.Width);
                            Record.Add("Attribute_Item_Height", FileInfo.Height);
                            break;
                        // Flash files follow the raster-image steps, using a rendered frame as the
                        // preview source.
                        case "SWF":
                            //1.图像文件
                            Record.Add("Type", 1);
                            //生成预览图像
                            CFileInfo.FlashImage(FileName, FilePath + "pre_" + GuidFileName + "jpg.pre");
                            //加盖水印
                            if (Common.APP_WATERMARKMODE)
                            {
                                try
                                {   //基于图像
                                    CImage.ImageWatermark(FilePath + "pre_" + GuidFileName + "jpg.pre", Common.APP_WATERMARKIMAGE, 5, Common.APP_WATERMARKPOSITION, FilePath + "pre_" + GuidFileName + "jpg");
                                }
                                catch
                                { }
                            }
                            else
                            {
                                try
                                {   //基于文字
                                    CImage.TextWatermark(FilePath + "pre_" + GuidFileName + "jpg.pre", Common.APP_WATERMARKIMAGE, "黑体", 24, "#FFFFFF", "#000000", 5, Common.APP_WATERMARKPOSITION, FilePath + "pre_" + GuidFileName + "jpg");
                                }
                                catch
                                { }
                            }
                            Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "jpg");
                            //生成缩略图
                            if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.pre"))
                            {
                                CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.pre");
                            }
                            //8.扩展属性-1
                            CFileInfo.FlashProperties(FileName, ref FileInfo);
                            Record.Add("Attribute_Item_Width", FileInfo.Width);
                            Record.Add("Attribute_Item_Height", FileInfo.Height);
                            Record.Add("Attribute_Item_Maker", FileInfo.Camera);
                            break;
                        // Audio is Type 2. An FLV preview is rendered with the bundled ffmpeg, and
                        // Preview is recorded whether or not that file appeared.
                        case "MP3": case "WMA":
                            //1.声音文件
                            Record.Add("Type", 2);
                            //生成预览FLV
                            CFileInfo.FFMpegFlv(FileName, Current.PhysicalPath + @"Attach\FFMpeg\ffmpeg.exe", 1, 30, 256, null, FilePath + "pre_" + GuidFileName + "flv");
                            Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "flv");
                            //8.扩展属性-2
                            String ffmpegInfo;
                            // FFMpegProperties and GetProperties fill the same FileInfo, and the
                            // tag fields below are read after both have run.
                            CFileInfo.FFMpegProperties(FileName, Current.PhysicalPath + @"Attach\FFMpeg\ffmpeg.exe", ref FileInfo, out ffmpegInfo);
                            CFileInfo.GetProperties(FileName, ref FileInfo);
                            Record.Add("Attribute_Item_Album", FileInfo.Album);
                            Record.Add("Attribute_Item_Artist", FileInfo.Artist);
                            Record.Add("Attribute_Item_Author", FileInfo.Author);
                            Record.Add("Attribute_Item_Category", FileInfo.Category);
                            Record.Add("Attribute_Item_Comments", FileInfo.Comments);
                            Record.Add("Attribute_Item_Description", FileInfo.Description);
                            Record.Add("Attribute_Item_Duration", FileInfo.Duration);
                            Record.Add("Attribute_Item_Number", FileInfo.Number);
                            Record.Add("Attribute_Item_SoundTrack", FileInfo.SoundTrack);
                            Record.Add("Attribute_Item_Subject", FileInfo.Subject);
                            Record.Add("Attribute_Item_Title", FileInfo.Title);
                            Record.Add("Attribute_Item_Year", FileInfo.Year);
                            break;
                        // Video is Type 3. Its duration from ffmpeg drives where frames or clips
                        // are taken.
                        case "ASX": case "ASF": case "MPG": case "MPEG": case "WMV": case "3GP": case "MP4": case "MOV": case "AVI": case "FLV":
                            //1.视频文件
                            Record.Add("Type", 3);
                            //8.扩展属性-2
                            String videoInfo;
                            CFileInfo.FFMpegProperties(FileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", ref FileInfo, out videoInfo);
                            Record.Add("Attribute_Item_Width", FileInfo.Width);
                            Record.Add("Attribute_Item_Height", FileInfo.Height);
                            Record.Add("Attribute_Item_Duration", FileInfo.Duration);
                            TimeSpan videoDuration = new TimeSpan(0);
                            Int32 videoPosition = 0;
                            try
                            {
                                // A duration that cannot be parsed leaves the position at 0.
                                // Otherwise it is half the length in seconds: "00:02:00" gives 60.
                                videoDuration = TimeSpan.Parse(FileInfo.Duration);
                                videoPosition = Convert.ToInt32(videoDuration.TotalSeconds / 2);
                            }
                            catch
                            { }
                            // With the FLV video mode on, a short clip starting at the midpoint
                            // becomes the preview, and frame 0 of that clip becomes the thumbnail.
                            if (Common.APP_VIDEOMODE)
                            {   //生成预览FLV
                                CFileInfo.FFMpegFlv(FileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", videoPosition, 15, 256, null, FilePath + "pre_" + GuidFileName + "flv");
                                Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "flv");
                                if (File.Exists(FilePath + "pre_" + GuidFileName + "flv"))
                                {
                                    //生成预览图片
                                    CFileInfo.FFMpegImage(FilePath + "pre_" + GuidFileName + "flv", Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", 0, FilePath + "pre_" + GuidFileName + "jpg.tmp", out ffmpegInfo);
                                    CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.tmp", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                    Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                    CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.tmp");
                                }
                            }
                            else
                            {   //生成预览图片
                                // Without a parsed duration, no preview or thumbnail is made in
                                // this mode.
                                if (videoPosition > 0)
                                {
                                    String[] Thumbs = new String[4];
                                    for (Int32 i = 1; i < 5; i++)
                                    {
                                        // Position times i times 2 over 5 falls at 20, 40, 60 and
                                        // 80 percent of the length: with 60 the frames are taken
                                        // at 24, 48, 72 and 96 seconds.
                                        CFileInfo.FFMpegImage(FileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", videoPosition * i * 2 / 5, FilePath + "pre_" + GuidFileName + "jpg." + i, out ffmpegInfo);
                                        Thumbs[i - 1] = FilePath + "pre_" + GuidFileName + "jpg." + i;
                                    }
                                    // The four frames are combined into one preview image. The
                                    // first frame also becomes the thumbnail, and then all four
                                    // temporary frames are deleted.
                                    CImage.MontageImage(Thumbs, 280, 280, 2, 3, "#FFFFFF", "#FFFFFF",FilePath + "pre_" + GuidFileName + "jpg");
                                    Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "jpg");
                                    if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.1"))
                                    {
                                        CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.1", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                        Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                    }
                                    foreach (String _temp in Thumbs)
                                        CFile.FileDelete(_temp);
                                }
                            }
                            break;
                        case "RA": case "RM": case "RAM": case "RMVB":
                            //1.视频文件
                            Record.Add("Type", 3);
                            //8.扩展属性-2
                            String mencoderInfo;
                            CFileInfo.FFMpegProperties(FileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", ref FileInfo, out mencoderInfo);
                            Record.Add("Attribute_Item_Width", FileInfo.Width);
                            Record.Add("Attribute_Item_Height", FileInfo.Height);
                            Record.Add("Attribute_Item_Duration", FileInfo.Duration);
                            TimeSpan mencoderDuration = new TimeSpan(0);
                            Int32 mencoderPosition = 0;
                            try
                            {
                                mencoderDuration = TimeSpan.Parse(FileInfo.Duration);
                                // Here the position is one fifth of the length, so multiplying by
                                // i = 1..4 again gives 20 to 80 percent: 120 seconds gives 24, 48,
                                // 72 and 96.
                                mencoderPosition = Convert.ToInt32(mencoderDuration.TotalSeconds / 5);
                            }
                            catch
                            { }
                            if (Common.APP_VIDEOMODE)
                            {   //生成预览FLV
                                // These formats are transcoded with Mencoder, while frame
                                // extraction still uses ffmpeg.
                                CFileInfo.MencoderFlv(FileName, Current.PhysicalPath + @"Attach\Mencoder\Mencoder.exe", mencoderPosition, 15, 256, null, FilePath + "pre_" + GuidFileName + "flv");
                                Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "flv");
                                if (File.Exists(FilePath + "pre_" + GuidFileName + "flv"))
                                {
                                    //生成预览图片
                                    CFileInfo.FFMpegImage(FilePath + "pre_" + GuidFileName + "flv", Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", 0, FilePath + "pre_" + GuidFileName + "jpg.tmp", out ffmpegInfo);
                                    CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.tmp", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                    Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                    CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.tmp");
                                }
                            }
                            else
                            {   //生成预览图片
                                if (mencoderPosition > 0)
                                {
                                    String[] Thumbs = new String[4];
                                    for (Int32 i = 1; i < 5; i++)
                                    {
                                        // Each step cuts a short AVI segment, grabs one frame from
                                        // it and deletes the segment before the next one.
                                        CFileInfo.MencoderAvi(FileName, Current.PhysicalPath + @"Attach\Mencoder\Mencoder.exe", mencoderPosition * i, 1, null, FilePath + "pre_" + GuidFileName + "avi." + i);
                                        CFileInfo.FFMpegImage(FilePath + "pre_" + GuidFileName + "avi." + i, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", 1, FilePath + "pre_" + GuidFileName + "jpg." + i, out ffmpegInfo);
                                        CFile.FileDelete(FilePath + "pre_" + GuidFileName + "avi." + i);
                                        Thumbs[i - 1] = FilePath + "pre_" + GuidFileName + "jpg." + i;
                                    }
                                    CImage.MontageImage(Thumbs, 280, 280, 2, 3, "#FFFFFF", "#FFFFFF",FilePath + "pre_" + GuidFileName + "jpg");
                                    Record.Add("Preview", Record.GetString("Extension") + @"\" + "pre_" + GuidFileName + "jpg");
                                    if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.1"))
                                    {
                                        CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.1", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                        Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                    }
                                    foreach (String _temp in Thumbs)
                                        CFile.FileDelete(_temp);
                                }
                            }
                            break;
                        case "RTF": case "TXT": case "HTM": case "HTML": case "MHT": case "PDF": case "DOC": case "DOCX": case "XLS": case "XLSX": case "PPT": case "PPTX":
                            //1.文档文件
                            Record.Add("Type", 4);
                            String Summary = CFileInfo.DocumentSummary(FileName);
                            // The summary is kept whole up to a Base.Length of 2000 and is
                            // otherwise shortened with Base.SubString to 2000.
                            Record.Add("Summary", Base.Length(Summary) <= 2000 ? Summary : Base.SubString(Summary, 2000));
                            break;
                        // Programs are Type 5. An icon is extracted for the thumbnail and version
                        // fields become attributes; no Preview key is set.
                        case "EXE": case "DLL": case "MSI":
                            //1.程序文件
                            Record.Add("Type", 5);
                            //生成预览图像
                            CFileInfo.ApplicationIcon(FileName, FilePath + "pre_" + GuidFileName + "jpg.pre");
                            //生成缩略图
                            if (File.Exists(FilePath + "pre_" + GuidFileName + "jpg.pre"))
                            {
                                CImage.CenterImage(FilePath + "pre_" + GuidFileName + "jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + GuidFileName + "jpg");
                                Record.Add("Thumb", "Data/Thumb/th_" + GuidFileName + "jpg");
                                CFile.FileDelete(FilePath + "pre_" + GuidFileName + "jpg.pre");
                            }
                            //8.扩展属性-1
                            CFileInfo.ApplicationProperties(FileName, ref FileInfo);
                            Record.Add("Attribute_Item_Title", FileInfo.Title);
                            Record.Add("Attribute_Item_Company", FileInfo.Company);
                            Record.Add("Attribute_Item_Trademarks", FileInfo.Trademarks);
                            Record.Add("Attribute_Item_Copyright", FileInfo.Copyright);
                            Record.Add("Attribute_Item_Description", FileInfo.Description);
                            Record.Add("Attribute_Item_Comments", FileInfo.Comments);
                            break;
                    }
                }
                catch
                { }
                // Length is added after the try, so it is present even when the preview or
                // metadata steps failed.
                Record.Add("Length", fInfo.Length);
                return true;
            }
            else
            {
                // A non-zero result from SavePostedFile means nothing was stored, and Upload then
                // answers with code 2.
                return false;
            }
        }
        #endregion
        
        #region SetTags 一个文件打一次标签
        /// <summary>
        /// 一个文件打标签
        /// </summary>
        /// <param name="FileId">文件Id</param>
        /// <param name="AddTags">添加标签</param>
        /// <param name="CancelTags">撤消标签</param>
        /// <returns>是否成功</returns>
        private static Boolean SetTags(Int32 FileId, String AddTags, String CancelTags)
        {
            // Only names with a Base.Length under 81 are added, matching the 80 limit in Manage
            // Tag.Add; removal names have no length limit.
            String[] Tags = Base.GetStrings(AddTags);
            foreach (String _temp in Tags)
                if (!Base.IsNull(_temp) && Base.Length(_temp) < 81)
                    ShortSql.Query("EXEC ET_FILE_TAG_ADD " + FileId + ",'" + _temp.Trim().Replace("'", "''") + "'");
            Tags = Base.GetStrings(CancelTags);
            foreach (String _temp in Tags)
                if (!Base.IsNull(_temp))
                    ShortSql.Query("EXEC ET_FILE_TAG_REMOVE " + FileId + ",'" + _temp.Trim().Replace("'", "''") + "'");
            // Tag statistics for the file are recomputed after every call, even when both lists
            // were empty.
            ShortSql.Query("EXEC ET_FILE_TAG_STAT " + FileId);
            return true;
        }
        #endregion
        
        #region SetTags 一个文件一次性打所有标签
        /// <summary>
        /// 一个文件一次性打所有标签
        /// </summary>
        /// <param name="FileId">文件Id</param>
        /// <param name="Tags">标签</param>
        /// <returns>是否成功</returns>
        private static Boolean SetTags(Int32 FileId, String Tags)
        {
            String[] _Tags = Base.GetStrings(Tags);
            // Clearing first makes the file's final tag set equal to the given list; an empty list
            // leaves the file without tags.
            ShortSql.Query("EXEC ET_FILE_TAG_CLEAR " + FileId);
            foreach (String _temp in _Tags)
                if (!Base.IsNull(_temp) && Base.Length(_temp) < 81)
                    ShortSql.Query("EXEC ET_FILE_TAG_ADD " + FileId + ",'" + _temp.Trim().Replace("'", "''") + "'");
            ShortSql.Query("EXEC ET_FILE_TAG_STAT " + FileId);
            return true;
        }
        #endregion

        #region SetAttribute 一个文件设置扩展属性
        /// <summary>
        /// 一个文件设置扩展属性
        /// </summary>
        /// <param name="FileId">文件Id</param>
        /// <param name="Attributes">扩展属性</param>
        /// <returns>是否成功</returns>
        private static Boolean SetAttribute(Int32 FileId, CHash Attributes)
        {
            // Saved turns false only when an update or insert throws. Keys that match no attribute
            // are skipped silently and the loop continues.
            Boolean Saved = true;
            foreach (String key in Attributes.Keys)
            {
                CHash Attribute;
                // A numeric key is looked up as an AttributeId, and any other key as an attribute
                // name.
                if (Base.IsInt(key))
                    Attribute = TeldeRen.Manage.Attribute.Detail(Base.ToInt(key));
                else
                    Attribute = TeldeRen.Manage.Attribute.Detail(key);
                if (Attribute.GetInt("AttributeId") > 0)
                {
                    // An empty value deletes this attribute's row for the file instead of storing
                    // a blank.
                    if (Base.IsNull(Attributes[key]))
                    {   //删除
                        ShortSql.Delete("DR_FILE_ATTRIBUTE", true, "FileId=" + FileId, "AttributeId=" + Attribute.GetInt("AttributeId"));
                    }
                    else
                    {   //更新
                        Int32 EditType = 0;
                        String EditName = String.Empty;
                        // Types 3 and 10 also fill DateValue (EditType 1), and types 4 and 11 also
                        // fill NumberValue (EditType 2). Other types keep EditType 0 and store
                        // only the text AttributeValue.
                        switch (Attribute.GetInt("Type"))
                        {
                            case 3://日期型
                                EditType = 1;
                                EditName = "DateValue";
                                break;
                            case 4://数值型
                                EditType = 2;
                                EditName = "NumberValue";
                                break;
                            case 10://日期(多选)
                                EditType = 1;
                                EditName = "DateValue";
                                break;
                            case 11://数值(多选)
                                EditType = 2;
                                EditName = "NumberValue";
                                break;
                        }
                        // An existing row for the file and attribute is updated; otherwise a new
                        // row is inserted carrying the attribute's name.
                        if (Base.ToInt(ShortSql.Scalar("DR_FILE_ATTRIBUTE", "Count(*)", true, "FileId=" + FileId, "AttributeId=" + Attribute.GetInt("AttributeId"))) > 0)
                        {
                            CHash Forms = new CHash();
                            Forms.Add("AttributeType", EditType);
                            Forms.Add("AttributeValue", Attributes.GetString(key));
                            if (!String.IsNullOrEmpty(EditName))
                                Forms.Add(EditName, Attributes[key]);
                            try
                            {
                                ShortSql.Update("DR_FILE_ATTRIBUTE", Forms, true, "AttributeId=" + Attribute.GetInt("AttributeId"), "FileId=" + FileId);
                            }
                            catch
                            { Saved = false; }
                        }
                        else
                        {   //添加
                            CHash Forms = new CHash();
                            Forms.Add("FileId", FileId);
                            Forms.Add("AttributeId", Attribute.GetInt("AttributeId"));
                            Forms.Add("AttributeName", Attribute.GetString("Name"));
                            Forms.Add("AttributeType", EditType);
                            Forms.Add("AttributeValue", Attributes.GetString(key));
                            if (!String.IsNullOrEmpty(EditName))
                                Forms.Add(EditName, Attributes[key]);
                            try
                            {
                                ShortSql.Insert("DR_FILE_ATTRIBUTE", Forms);
                            }
                            catch
                            { Saved = false; }
                        }
                    }
                }
            }
            return Saved;
        }
        #endregion
        
        #region AppendLog 记录日志
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Id">对象Id</param>
        /// <param name="Name">对象名称</param>
        /// <param name="Text">对象事件</param>
        /// <returns></returns>
        private static CResult AppendLog(Int32 Id, String Name, String Text)
        {
            // Same layout as the other AppendLog methods, but typed as Log.ObjectType.File. Visit
            // and Download search these rows by their template text.
            CHash Ticket = Common.GetTicket(true);
            CHash Forms = new CHash();
            Forms.Add("OwnerId", Ticket.GetInt("UserId"));
            Forms.Add("OwnerName", Ticket.IsNull("Nick") ? Ticket.GetString("Username") : Ticket.GetString("Nick"));
            Forms.Add("OwnerIP", Ticket.GetString("IP"));
            Forms.Add("ObjectId", Id);
            Forms.Add("ObjectName", Name);
            Forms.Add("ObjectType", (int)TeldeRen.Manage.Log.ObjectType.File);
            Forms.Add("Text", Text);
            if (ShortSql.Insert("DS_LOG", Forms) > 0)
                return new CResult(0, "插入新日志成功");
            return new CResult(1, "插入新日志失败");
        }
        #endregion
    }
}
