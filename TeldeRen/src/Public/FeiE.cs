/*
 * Serves a line-oriented text protocol to a client program over HTTP. Each public static handler
 * reads its inputs from Current.Querys (and, for uploads, the posted FileData file), works through
 * ShortSql and the Manage helpers, and writes either a short numeric result code or
 * newline-separated "K=value" records to HttpContext.Current.Response. Upload receives a file in
 * blocks appended to a .tmp file. When SavePostedFile reports completion, SaveFile moves the file
 * into the storage folder and fills one shared CHash record with type, preview, thumbnail, length
 * and Attribute_Item_ metadata. That record is inserted into DR_FILE, and SetAttribute stores the
 * attribute entries. The UploadQuery, UploadCreate and UploadCancel handlers support folder
 * picking, folder creation and dropping a partial upload, while Download serves byte ranges.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Collections.Generic;
using System.Data;
using Chukeh;
using Chukeh.IO;
using Chukeh.Data;
using TeldeRen.Manage;

namespace TeldeRen.Public
{
    /// <summary>
    /// Declares no fields, so handlers can run in any order and share state only through the
    /// database tables and the storage folders on disk; each handler writes its entire answer to
    /// the current response.
    /// </summary>
    public class FeiE
	{
        /// <summary>
        /// Replies "-1" when no user matches Username, "-2" when the password differs, and
        /// otherwise "UserId,Header" (for example "17,face.png") so the client can show the avatar
        /// without a second request.
        /// </summary>
        public static void SignIn()
        {
            string username = Current.Querys.GetString("Username");
            string password = Current.Querys.GetString("Password");
            CHash User = TeldeRen.Manage.User.Detail(username);
            // Detail yields a record whose UserId is 0 or less when nothing matched, and every
            // handler in this class uses that test to mean a missing user.
            if (User.GetInt("UserId") > 0)
            {
                // The stored value is decrypted and compared with the plain query value using
                // ordinary case-sensitive string equality, so "Secret" and "secret" are different
                // passwords.
                if (Chukeh.Security.DES.Decrypt(User.GetString("Password"), null) == password)
                {
                    HttpContext.Current.Response.Write(User.GetInt("UserId") + "," + User.GetString("Header"));
                }
                else
                {
                    HttpContext.Current.Response.Write("-2");
                }
            }
            else
            {
                HttpContext.Current.Response.Write("-1");
            }
        }

        /// <summary>
        /// Sets DU_USER.State for the given user and echoes the new state on success; a missing
        /// user and an update that touched no row both produce "0".
        /// </summary>
        public static void State()
        {
            int userid = Current.Querys.GetInt("UserId");
            int state = Current.Querys.GetInt("State");
            // The user is looked up first so that the UPDATE only runs for an id that exists in
            // the user records.
            CHash User = TeldeRen.Manage.User.Detail(userid);
            if (User.GetInt("UserId") > 0)
            {
                // Query returns the affected row count, so a value above zero means the row was
                // found; with State=2 the reply is "2".
                if (ShortSql.Query("Update DU_USER Set [State]=" + state + " Where UserId=" + User.GetInt("UserId")) > 0)
                {
                    HttpContext.Current.Response.Write(state.ToString());
                }
                else
                {
                    HttpContext.Current.Response.Write("0");
                }
            }
            else
            {
                HttpContext.Current.Response.Write("0");
            }
        }

        /// <summary>
        /// Lists every user except the caller, one line per user in the form
        /// "I=id,N=name,S=sex,G=grade".
        /// </summary>
        public static void Contacts()
        {
            int userid = Current.Querys.GetInt("UserId");
            // Receives the total count through the out parameter of Users; the handler writes only
            // the rows, not the total.
            string totalrecord = string.Empty; 
            // Asks for page 1 with a page size of 10000 ordered by "Last Desc", so only the first
            // 10000 users of that ordering can ever be listed.
            CTable Users = TeldeRen.Manage.User.Users("", 1, 0, 0, 0, "Last Desc", 1, 10000, out totalrecord);
            for (int i = 0; i < Users.Count; i++)
            {
                // Skips the caller's own row, so a UserId of 0 or an unknown id returns the full
                // list.
                if (userid != Users[i].GetInt("UserId"))
                {
                    HttpContext.Current.Response.Write("I=" + Users[i].GetString("UserId") + ",N=" + Users[i].GetString("Username") + ",S=" + Users[i].GetString("Sex") + ",G=" + Users[i].GetString("GradeName") + "\n");
                }
            }
            // Writing an empty string adds no bytes, so an empty result set leaves the response
            // body empty.
            HttpContext.Current.Response.Write("");
        }

        /// <summary>
        /// Lists the caller's messages as "I=,T=,P=,U=,D=,A=" lines, where A is an attachment count
        /// taken from the Resources column.
        /// </summary>
        public static void Messages()
        {
            int userid = Current.Querys.GetInt("UserId");
            // The filters keep rows with State=0 addressed to the caller, newest First value first
            // and ties broken by the higher MessageId.
            CTable Messages = ShortSql.List("DU_MESSAGE", "*", true,
                "State=0", "RecvId=" + userid, "First Desc", "MessageId Desc");
            for (int i = 0; i < Messages.Count; i++)
            {
                // Resources is split on commas with empty pieces dropped; only the first piece is
                // used and its "|"-separated parts are counted, so "a|b|c,x" gives A=3 and an
                // empty Resources gives A=0.
                string[] files = Messages[i].GetString("Resources").Split(new char[] { Convert.ToChar(",") }, StringSplitOptions.RemoveEmptyEntries);
                HttpContext.Current.Response.Write("I=" + Messages[i].GetString("MessageId") + ",T=" + Messages[i].GetString("Name") + ",P=" + Messages[i].GetString("SendId") + ",U=" + Messages[i].GetString("SendName") + ",D=" + Messages[i].GetString("First") + ",A=" + (files.Length > 0 ? files[0].Split(Convert.ToChar("|")).Length : 0) + "\n");
            }

            HttpContext.Current.Response.Write("");
        }

        /// <summary>
        /// Writes one "I=NoticeId,T=Name,D=First" line per notice that Notice.Notices returns for
        /// this user.
        /// </summary>
        public static void Borads()
        {
            int userid = Current.Querys.GetInt("UserId");
            CTable Borads = TeldeRen.Manage.Notice.Notices(0, userid, 0);
            for (int i = 0; i < Borads.Count; i++)
            {
                HttpContext.Current.Response.Write("I=" + Borads[i].GetString("NoticeId") + ",T=" + Borads[i].GetString("Name") + ",D=" + Borads[i].GetString("First") + "\n");
            }

            HttpContext.Current.Response.Write("");
        }

        /// <summary>
        /// Returns at most eight of the caller's messages as one line
        /// "MessageIds=12|9,MessageNames=Hello|Report", with ids and names in matching order.
        /// </summary>
        public static void Refrish()
        {
            int userid = Current.Querys.GetInt("UserId");
            string MessageIds = string.Empty;
            string MessageNames = string.Empty;
            // "Top 8 *" caps the rows at eight and uses the same filters and ordering as Messages,
            // so this reply is a prefix of that list.
            CTable Messages = ShortSql.List("DU_MESSAGE", "Top 8 *", true,
                "State=0", "RecvId=" + userid, "First Desc", "MessageId Desc");
            for (int i = 0; i < Messages.Count; i++)
            {
                // The first value goes in without a separator and later ones get a leading "|";
                // with no rows both lists stay empty and the reply is "MessageIds=,MessageNames=".
                if (string.IsNullOrEmpty(MessageIds))
                {
                    MessageIds += Messages[i].GetString("MessageId");
                    MessageNames += Messages[i].GetString("Name");
                }
                else
                {
                    MessageIds += "|" + Messages[i].GetString("MessageId");
                    MessageNames += "|" + Messages[i].GetString("Name");
                }
            }
            HttpContext.Current.Response.Write("MessageIds=" + MessageIds + ",MessageNames=" + MessageNames);
        }

		/// <summary>
		/// Receives one block of a file upload. It replies "0" when a block is accepted or the file
		/// is stored, and "1" when a name part is bad, the file cannot be moved or the insert
		/// fails. Other codes are "3" for an unknown storage, "4" for an unregistered extension,
		/// "5" for a duplicate name, "7" when no data was posted, "12" when the file limit is
		/// reached, "13" and "14" for storage and user quota, and "15" for an unlicensed type. Any
		/// other code from SavePostedFile is echoed back.
		/// </summary>
		public static void Upload()
		{
            int userid = Current.Querys.GetInt("UserId");
			int storageid = Current.Querys.GetInt("StorageId");
            int folderid = Current.Querys.GetInt("FolderId");
            // Size is the full file length, Position is the byte offset of this block and Block is
            // the block length; the client sends all three with every block.
            long size = Current.Querys.GetLong("Size");
            long position = Current.Querys.GetLong("Position");
            long block = Current.Querys.GetLong("Block");
            HttpPostedFile PostedFile = HttpContext.Current.Request.Files["FileData"];
            // A request without a FileData part, or with an empty one, gets "7" before any lookup
            // is made.
            if (PostedFile != null && PostedFile.ContentLength > 0)
			{
                // Both records are loaded before branching; an anonymous caller gets a User record
                // with UserId 0 or less, which later selects the fixed anonymous owner name and
                // the storage-wide capacity.
                CHash User = TeldeRen.Manage.User.Detail(userid);
                CHash Storage = TeldeRen.Manage.Storage.Detail(storageid);
                // Only blocks strictly inside the file skip the checks. With Size=1000 and
                // Block=100, Position 200 lands here, but Position 0, 100 and 900 fail the test
                // and go through the full quota, licence, extension and duplicate-name checks in
                // the else branch.
                if (position > block && position < size - block)
                {
                    string FileId = Current.Querys.GetString("FileId");
                    string Extension = Path.GetExtension(PostedFile.FileName).Replace(".", "").ToUpper();
                    // FileId and Extension end up in a file path, so any character that
                    // Path.GetInvalidFileNameChars lists (including path separators on Windows) is
                    // rejected with "1" before a path is built.
                    if (!IsFileNamePart(FileId) || !IsFileNamePart(Extension))
                    {
                        HttpContext.Current.Response.Write("1");
                        return;
                    }
                    // The temporary file sits under the storage path in a sub-path for the
                    // upper-cased extension, named FileId.EXT.tmp, so every block of one upload
                    // lands in the same file as long as the client keeps FileId and the file name
                    // stable.
                    string SavePath = CFile.GetPhysicalPath(Storage.GetString("Path"), Extension);
                    string SourceFileName = CFile.GetPhysicalPath(SavePath, FileId + "." + Extension + ".tmp");
                    // The code treats a result of 0 as the whole file being present, 1 as a block
                    // accepted with nothing more to do, and anything else as an error code passed
                    // straight to the client.
                    CResult Result = Current.SavePostedFile(SourceFileName, true, "FileData", size, position, (int)block);
                    if (Result.Result == 0)
                    {
                        // Collects every column for the new DR_FILE row; SaveFile adds FileName,
                        // Type, Length and any Preview, Thumb and Attribute_Item_ entries to this
                        // same object before it is inserted.
                        CHash Record = new CHash();
                        Record.Add("Name", Path.GetFileName(PostedFile.FileName));
                        Record.Add("StorageId", storageid);
                        Record.Add("ParentId", folderid);
                        Record.Add("Extension", Extension);
                        Record.Add("OwnerId", User.GetInt("UserId"));
                        if (User.GetInt("UserId") > 0)
                        {
                            // The display name prefers Nick over Username. OwnerPath is GradePath
                            // plus GradeName with a ">" appended only when GradeName is set, for
                            // example "School>Class 1>".
                            Record.Add("OwnerName", User.IsNull("Nick") ? User.GetString("Username") : User.GetString("Nick"));
                            Record.Add("OwnerPath", User.GetString("GradePath") + User.GetString("GradeName") + (User.IsNull("GradeName") ? "" : ">"));
                        }
                        else
                        {
                            // Callers with no matching user are recorded with UserId 0 or less and
                            // this fixed name, with an empty owner path.
                            Record.Add("OwnerName", "匿名访客");
                            Record.Add("OwnerPath", "");
                        }
                        Record.Add("OwnerIP", Current.UserAddress);
                        // Inside a folder the path is the folder's Path plus its Name and "/",
                        // while at the storage root it is the storage Name followed by ">",
                        // matching the paths UploadCreate gives folders.
                        if (folderid > 0)
                        {
                            CHash Folder = TeldeRen.Public.Folder.Detail(folderid);
                            Record.Add("Path", Folder["Path"] + "" + Folder["Name"] + "/");
                        }
                        else
                        {
                            Record.Add("Path", Storage["Name"] + ">");
                        }
                        // SaveFile moves the .tmp file into place and fills in the record; if the
                        // move fails it deletes the temporary file and this handler replies "1".
                        if (SaveFile(SourceFileName, Storage.GetString("Path"), FileId, ref Record))
                        {
                            if (ShortSql.Insert("DR_FILE", Record) > 0)
                            {
                                // The new id is read back by name, storage and parent folder, so
                                // it depends on that triple being unique, which the duplicate-name
                                // check on the end blocks enforces.
                                int fileid = Base.ToInt(ShortSql.Scalar("DR_FILE", "FileId", true,
                                    "Name='" + Path.GetFileName(PostedFile.FileName).Replace("'", "''") + "'", "StorageId=" + storageid,
                                    "ParentId=" + folderid));
                                if (fileid > 0)
                                {
                                    CHash Attributes = new CHash();
                                    // Only the Attribute_Item_ entries that SaveFile gathered from
                                    // the file's metadata are passed to SetAttribute.
                                    Record.CopyByPrefix("Attribute_Item_", ref Attributes);
                                    SetAttribute(fileid, Attributes);
                                }
                                // The stored procedures receive the new id with object type 3
                                // (UploadCreate passes 2 for folders) and are then told to update
                                // the storage and folder totals for this user.
                                ShortSql.Query("EXEC ET_POPEM_INIT " + userid + "," + fileid + ",3," + storageid + "," + folderid);
                                ShortSql.Query("EXEC ET_RESOURCE_UPDATE " + storageid + "," + folderid + "," + userid);
                                CHash Log = new CHash();
                                Log.Add("OwnerId", userid);
                                Log.Add("OwnerName", User.IsNull("Nick") ? User.GetString("Username") : User.GetString("Nick"));
                                Log.Add("OwnerIP", Current.UserAddress);
                                Log.Add("ObjectId", fileid);
                                Log.Add("ObjectName", Path.GetFileName(PostedFile.FileName));
                                Log.Add("ObjectType", (int)TeldeRen.Manage.Log.ObjectType.File);
                                // The log text keeps its {0} and {1} placeholders; the owner and
                                // object names stored beside it are what fill them in.
                                Log.Add("Text", "用户[{0}]上传新文件[{1}]");
                                ShortSql.Insert("DS_LOG", Log);
                                HttpContext.Current.Response.Write("0");
                            }
                            else
                            {
                                HttpContext.Current.Response.Write("1");
                            }
                        }
                        else
                        {
                            HttpContext.Current.Response.Write("1");
                        }
                    }
                    else if (Result.Result == 1)
                    {
                        // A block that was stored without completing the file gets the same "0" as
                        // a finished upload, so the client simply sends the next block.
                        HttpContext.Current.Response.Write("0");
                    }
                    else
                    {
                        HttpContext.Current.Response.Write(Result.Result);
                    }
                }
                else
                {
                    // The checks below only run when the storage exists; otherwise the reply is
                    // "3".
                    if (Storage.GetInt("StorageId") > 0)
                    {
                        // A licensed file limit of 0 or less turns the count check off; otherwise
                        // reaching the limit across all of DR_FILE blocks every further upload
                        // with "12".
                        int FileCount = Common.APP_ACCREDIT.Files;
                        if (FileCount > 0 && (Base.ToInt(ShortSql.Scalar("DR_FILE", "Count(*)", true, "FileId>0")) >= FileCount))
                        {
                            HttpContext.Current.Response.Write("12");
                            return;
                        }
                        long UserCapacity;
                        // Users with Manage equal to 2 and anonymous callers are limited only by
                        // the storage capacity; everyone else is limited by their own Capacity
                        // column.
                        if (User.GetInt("Manage") == 2 || User.GetInt("UserId") <= 0)
                        {
                            UserCapacity = Storage.GetLong("Capacity");
                        }
                        else
                        {
                            UserCapacity = User.GetLong("Capacity");
                        }
                        long UserUsed = User.GetLong("Used");
                        long StorageCapacity = Storage.GetLong("Capacity");
                        long StorageUsed = Storage.GetLong("Used");
                        // Uses the larger of the declared Size and the posted block length. For
                        // example, with Used 900, Capacity 1000 and Size 200, the sum 1100 exceeds
                        // the capacity and the reply is "13".
                        long SourceSize = Math.Max(size, PostedFile.InputStream.Length);
                        if (StorageUsed + SourceSize > StorageCapacity)
                        {
                            HttpContext.Current.Response.Write("13");
                            return;
                        }
                        // The user quota is checked after the storage quota, so when both are
                        // exceeded the client sees "13", not "14".
                        if (UserUsed + SourceSize > UserCapacity)
                        {
                            HttpContext.Current.Response.Write("14");
                            return;
                        }
                        string FileId = Current.Querys.GetString("FileId");
                        string Extension = Path.GetExtension(PostedFile.FileName).Replace(".", "").ToUpper();
                        if (!IsFileNamePart(FileId) || !IsFileNamePart(Extension))
                        {
                            HttpContext.Current.Response.Write("1");
                            return;
                        }
                        string SavePath = CFile.GetPhysicalPath(Storage.GetString("Path"), Extension);
                        string SourceFileName = CFile.GetPhysicalPath(SavePath, FileId + "." + Extension + ".tmp");
                        // Each extension is wrapped in braces before the search, so "JP" becomes
                        // "{JP}" and does not match inside "{JPG}". A type family is refused with
                        // "15" only when its licence flag is off.
                        if (!Common.APP_ACCREDIT.Image && "{JPEG},{JPG},{GIF},{PNG},{BMP},{TIFF},{TIF},{EMF},{WMF},{PSD},{ICON},{ICO},{CUR},{SWF}".IndexOf("{" + Extension + "}") >= 0)
                        {
                            HttpContext.Current.Response.Write("15");
                        }
                        else if (!Common.APP_ACCREDIT.Sound && "{MP3},{WMA}".IndexOf("{" + Extension + "}") >= 0)
                        {
                            HttpContext.Current.Response.Write("15");
                        }
                        else if (!Common.APP_ACCREDIT.Video && "{ASX},{ASF},{MPG},{MPEG},{WMV},{3GP},{MP4},{MOV},{AVI},{FLV},{RA},{RM},{RAM},{RMVB}".IndexOf("{" + Extension + "}") >= 0)
                        {
                            HttpContext.Current.Response.Write("15");
                        }
                        else if (!Common.APP_ACCREDIT.Document && "{RTF},{TXT},{HTM},{HTML},{MHT},{PDF},{DOC},{DOCX},{XLS},{XLSX},{PPT},{PPTX}".IndexOf("{" + Extension + "}") >= 0)
                        {
                            HttpContext.Current.Response.Write("15");
                        }
                        else if (!Common.APP_ACCREDIT.Soft && "{EXE},{DLL},{MSI}".IndexOf("{" + Extension + "}") >= 0)
                        {
                            HttpContext.Current.Response.Write("15");
                        }
                        else
                        {
                            // The extension must also have a DS_EXTENSION row; unknown extensions
                            // get "4" even when their type family is licensed.
                            if (Base.ToInt(ShortSql.Scalar("DS_EXTENSION", "ExtensionId", true,
                                "Extension='" + Extension.Replace("'", "''") + "'")) > 0)
                            {
                                // A file with the same name in the same storage and folder gets
                                // "5". Because the last block also passes through here, a file
                                // with the same name that finished meanwhile is caught before the
                                // final block is written.
                                if (Base.ToInt(ShortSql.Scalar("DR_FILE", "FileId", true,
                                    "Name='" + Path.GetFileName(PostedFile.FileName).Replace("'", "''") + "'", "StorageId=" + storageid,
                                    "ParentId=" + folderid)) > 0)
                                {
                                    HttpContext.Current.Response.Write("5");
                                }
                                else
                                {
                                    // From here the flow matches the inner-block branch: write the
                                    // block, and on completion build the record, move the file,
                                    // insert the row, set attributes, run the procedures and log.
                                    CResult Result = Current.SavePostedFile(SourceFileName, true, "FileData", size, position, (int)block);
                                    if (Result.Result == 0)
                                    {
                                        CHash Record = new CHash();
                                        Record.Add("Name", Path.GetFileName(PostedFile.FileName));
                                        Record.Add("StorageId", storageid);
                                        Record.Add("ParentId", folderid);
                                        Record.Add("Extension", Extension);
                                        Record.Add("OwnerId", User.GetInt("UserId"));
                                        if (User.GetInt("UserId") > 0)
                                        {
                                            Record.Add("OwnerName", User.IsNull("Nick") ? User.GetString("Username") : User.GetString("Nick"));
                                            Record.Add("OwnerPath", User.GetString("GradePath") + User.GetString("GradeName") + (User.IsNull("GradeName") ? "" : ">"));
                                        }
                                        else
                                        {
                                            Record.Add("OwnerName", "匿名访客");
                                            Record.Add("OwnerPath", "");
                                        }
                                        Record.Add("OwnerIP", Current.UserAddress);
                                        if (folderid > 0)
                                        {
                                            CHash Folder = TeldeRen.Public.Folder.Detail(folderid);
                                            Record.Add("Path", Folder["Path"] + "" + Folder["Name"] + "/");
                                        }
                                        else
                                        {
                                            Record.Add("Path", Storage["Name"] + ">");
                                        }
                                        if (SaveFile(SourceFileName, Storage.GetString("Path"), FileId, ref Record))
                                        {
                                            if (ShortSql.Insert("DR_FILE", Record) > 0)
                                            {
                                                int fileid = Base.ToInt(ShortSql.Scalar("DR_FILE", "FileId", true,
                                                    "Name='" + Path.GetFileName(PostedFile.FileName).Replace("'", "''") + "'", "StorageId=" + storageid,
                                                    "ParentId=" + folderid));
                                                if (fileid > 0)
                                                {
                                                    CHash Attributes = new CHash();
                                                    Record.CopyByPrefix("Attribute_Item_", ref Attributes);
                                                    SetAttribute(fileid, Attributes);
                                                }
                                                ShortSql.Query("EXEC ET_POPEM_INIT " + userid + "," + fileid + ",3," + storageid + "," + folderid);
                                                ShortSql.Query("EXEC ET_RESOURCE_UPDATE " + storageid + "," + folderid + "," + userid);
                                                CHash Log = new CHash();
                                                Log.Add("OwnerId", userid);
                                                Log.Add("OwnerName", User.IsNull("Nick") ? User.GetString("Username") : User.GetString("Nick"));
                                                Log.Add("OwnerIP", Current.UserAddress);
                                                Log.Add("ObjectId", fileid);
                                                Log.Add("ObjectName", Path.GetFileName(PostedFile.FileName));
                                                Log.Add("ObjectType", (int)TeldeRen.Manage.Log.ObjectType.File);
                                                Log.Add("Text", "用户[{0}]上传新文件[{1}]");
                                                ShortSql.Insert("DS_LOG", Log);
                                                HttpContext.Current.Response.Write("0");
                                            }
                                            else
                                            {
                                                HttpContext.Current.Response.Write("1");
                                            }
                                        }
                                        else
                                        {
                                            HttpContext.Current.Response.Write("1");
                                        }
                                    }
                                    else if (Result.Result == 1)
                                    {
                                        HttpContext.Current.Response.Write("0");
                                    }
                                    else
                                    {
                                        HttpContext.Current.Response.Write(Result.Result);
                                    }
                                }
                            }
                            else
                            {
                                // The extension was not found in DS_EXTENSION.
                                HttpContext.Current.Response.Write("4");
                            }
                        }
                    }
                    else
                    {
                        // The StorageId did not match any storage.
                        HttpContext.Current.Response.Write("3");
                    }
                }
            }
            else
			{
                // No FileData part, or an empty one, was posted.
                HttpContext.Current.Response.Write("7");
			}
		}

		/// <summary>
		/// Feeds a folder picker. Each line has six comma-separated fields:
		/// "FolderId,Name,StorageId,ParentId,Path,Childs" inside a storage, or
		/// "StorageId,Name,0,0,,Childs" for the list of storages when StorageId is 0 or less.
		/// </summary>
		public static void UploadQuery()
		{
            int storageid = Current.Querys.GetInt("StorageId");
			int folderid = Current.Querys.GetInt("FolderId");
            int userid = Current.Querys.GetInt("UserId");
            // IsFolder=1 is passed to GetTreeItems as 1 and any other value as 0.
            bool isFolder = Current.Querys.GetInt("IsFolder") == 1 ? true : false;
			if (storageid > 0)
			{
                CTable Items = Resource.GetTreeItems(storageid, folderid, userid, 0, (isFolder ? 1 : 0));
				for (int i = 0; i < Items.Count; i++)
				{
                    HttpContext.Current.Response.Write(Items[i].GetString("FolderId") + "," + Items[i].GetString("Name") + "," +
                        Items[i].GetString("StorageId") + "," + Items[i].GetString("ParentId") + "," +
                        Items[i].GetString("Path") + "," + Items[i].GetString("Childs") + "\n");
				}
			}
			else
			{
                CTable Items = Resource.GetTreeItems(0, 0, userid, 0, (isFolder ? 1 : 0));
                for (int i = 0; i < Items.Count; i++)
                {
                    // The fixed ",0,0,," keeps storage rows at the same six fields as folder rows,
                    // with zero ids and an empty path.
                    HttpContext.Current.Response.Write(Items[i].GetString("StorageId") + "," + Items[i].GetString("Name") +
                    ",0,0,," + Items[i].GetString("Childs") + "\n");
                }
			}
		}

		/// <summary>
		/// Creates a folder and replies with its new id. If the name already exists it replies
		/// "existingId,message", and when the insert fails it replies "0,message", so the client
		/// can read the id before the first comma in every case.
		/// </summary>
		public static void UploadCreate()
		{
            int storageid = Current.Querys.GetInt("StorageId");
			int folderid = Current.Querys.GetInt("FolderId");
            int userid = Current.Querys.GetInt("UserId");
			string name = Current.Querys.GetString("Name");
            // Only the last path segment of the supplied name is kept; a name sent as "a\b\c"
            // creates a folder called "c".
            DirectoryInfo Directory = new DirectoryInfo(name);
            name = Directory.Name;
            // A folder with the same name under the same storage and parent is reused, not
            // duplicated, and its id is sent back with a message.
            int existfolderid = Base.ToInt(ShortSql.Scalar("DR_FOLDER", "FolderId", true, "StorageId=" + storageid,
				"ParentId=" + folderid, "Name='" + name.Replace("'", "''") + "'"));
            if (existfolderid > 0)
			{
				HttpContext.Current.Response.Write(existfolderid.ToString() + ",同名文件夹已经存在");
			}
			else
			{
				CHash Record = new CHash();
                CHash User = TeldeRen.Manage.User.Detail(userid);
                Record.Add("Name", name);
                Record.Add("StorageId", storageid);
                Record.Add("ParentId", folderid);
                Record.Add("OwnerId", User.GetInt("UserId"));
                if (User.GetInt("UserId") > 0)
                {
                    Record.Add("OwnerName", User.IsNull("Nick") ? User.GetString("Username") : User.GetString("Nick"));
                    Record.Add("OwnerPath", User.GetString("GradePath") + User.GetString("GradeName") + (User.IsNull("GradeName") ? "" : ">"));
                }
                else
                {
                    Record.Add("OwnerName", "匿名访客");
                    Record.Add("OwnerPath", "");
                }
                Record.Add("OwnerIP", Current.UserAddress);
				if (folderid > 0)
				{
                    CHash Folder = TeldeRen.Public.Folder.Detail(folderid);
					// Child folders extend the parent's Path with its Name and "/"; folders at the
					// root start from the storage Name and ">".
					Record.Add("Path", Folder["Path"] + "" + Folder["Name"] + "/");
				}
				else
				{
                    CHash Storage = TeldeRen.Manage.Storage.Detail(storageid);
					Record.Add("Path", Storage["Name"] + ">");
				}
				if (ShortSql.Insert("DR_FOLDER", Record) > 0)
				{
                    // The id is read back by the same storage, parent and name triple that the
                    // existence check used.
                    int afolderid = Base.ToInt(ShortSql.Scalar("DR_FOLDER", "FolderId", true, "StorageId=" + storageid,
						"ParentId=" + folderid, "Name='" + name.Replace("'", "''") + "'"));
					// Object type 2 marks a folder for ET_POPEM_INIT, while Upload passes 3 for
					// files.
					ShortSql.Query("EXEC ET_POPEM_INIT " + User.GetInt("UserId") + "," + afolderid + ",2," + storageid + "," + folderid);
                    ShortSql.Query("EXEC ET_RESOURCE_UPDATE " + storageid + "," + folderid + "," + userid);
                    CHash Log = new CHash();
                    Log.Add("OwnerId", userid);
                    Log.Add("OwnerName", User.IsNull("Nick") ? User.GetString("Username") : User.GetString("Nick"));
                    Log.Add("OwnerIP", Current.UserAddress);
                    Log.Add("ObjectId", afolderid);
                    Log.Add("ObjectName", name);
                    Log.Add("ObjectType", (int)TeldeRen.Manage.Log.ObjectType.Folder);
                    Log.Add("Text", "用户[{0}]新建文件夹[{1}]");
                    ShortSql.Insert("DS_LOG", Log);
					HttpContext.Current.Response.Write(afolderid.ToString());
				}
				else
				{
					HttpContext.Current.Response.Write("0,新建文件夹失败");
				}
			}
		}

		/// <summary>
		/// Deletes the .tmp file of an abandoned upload, using the same path rule that Upload uses,
		/// and replies "0"; an unknown storage or a bad name part gives "1".
		/// </summary>
		public static void UploadCancel()
		{
            int storageid = Current.Querys.GetInt("StorageId");
			CHash Storage = TeldeRen.Manage.Storage.Detail(storageid);
			if (Storage.GetInt("StorageId") > 0)
			{
                string FileId = Current.Querys.GetString("FileId");
                // Only the dots are stripped from Extension. It is not upper-cased here, while
                // Upload upper-cases it before building the path.
                string Extension = Current.Querys.GetString("Extension").Replace(".", "");
                if (!IsFileNamePart(FileId) || !IsFileNamePart(Extension))
                {
                    HttpContext.Current.Response.Write("1");
                    return;
                }
                string SavePath = CFile.GetPhysicalPath(Storage.GetString("Path"), Extension);
                string SourceFileName = CFile.GetPhysicalPath(SavePath, FileId + "." + Extension + ".tmp");
                CFile.FileDelete(SourceFileName);
                HttpContext.Current.Response.Write("0");
			}
            else
            {
                HttpContext.Current.Response.Write("1");
            }
		}

		/// <summary>
		/// Returns up to Block bytes of a stored file starting at Position as an attachment. A
		/// missing file, or a Position at or past the end, returns the text "0" with a
		/// Content-Length header of 0.
		/// </summary>
		public static void Download()
		{
            int fileid = Current.Querys.GetInt("FileId");
            int block = Current.Querys.GetInt("Block");
            int position = Current.Querys.GetInt("Position");
			CHash File = _File.Detail(fileid);
			if (File.GetInt("FileId") > 0)
			{
                CHash Storage =  TeldeRen.Manage.Storage.Detail(File.GetInt("StorageId"));
				// Names without a dot get the stored Extension appended, for example "report" plus
				// "PDF" gives "report.PDF".
				string offName = File.GetString("Name").IndexOf(".") < 0 ? File.GetString("Name") + "."
					+ File.GetString("Extension") : File.GetString("Name");
				string offFileName = CFile.GetPhysicalPath(Storage.GetString("Path"), File.GetString("FileName"));
				// Opened read-only with FileShare.Read, so other readers can open the same file at
				// the same time.
				Stream str = new FileStream(offFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				if (position >= str.Length)
				{
                    // The stream is closed before Response.End, because End stops the rest of the
                    // request from running.
                    str.Close();
                    HttpContext.Current.Response.Clear();
                    HttpContext.Current.Response.AddHeader("Content-Length", "0");
                    HttpContext.Current.Response.Write("0");
                    HttpContext.Current.Response.End();
					return;
				}
				// The last block is shortened to what is left; with a length of 250, Position=200
				// and Block=100 it becomes 50 bytes.
				if ((position + block) > str.Length)
				{
					block = (int)(str.Length - position);
				}
				str.Position = position;
				// The buffer and the Content-Length header both use the block size, not the count
				// returned by Read.
				byte[] buffer = new byte[block];
				int size = str.Read(buffer, 0, block);
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.AddHeader("Content-Length", block.ToString());
                HttpContext.Current.Response.ContentType = "application/octet-stream";
                // The file name goes into Content-Disposition exactly as stored, without quoting
                // or encoding.
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=" + offName);
                HttpContext.Current.Response.OutputStream.Write(buffer, 0, buffer.Length);
                HttpContext.Current.Response.Flush();
				str.Close();
                HttpContext.Current.Response.End();
			}
			else
			{
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.AddHeader("Content-Length", "0");
                HttpContext.Current.Response.Write("0");
                HttpContext.Current.Response.End();
			}
		}

		/// <summary>
		/// Lists the items of one folder as "I=,T=,N=,S=,P=" lines for the client to fetch; an
		/// unknown folder gives an empty body.
		/// </summary>
		public static void DownloadFolder()
		{
            int folderid = Current.Querys.GetInt("ResourceId");
            int userid = Current.Querys.GetInt("UserId");
			CHash Folder = TeldeRen.Public.Folder.Detail(folderid);
			if (Folder.GetInt("FolderId") > 0)
			{
				// Requests page 1 with a page size of 10000000 in name order, so in practice the
				// whole folder comes back in one reply.
				CTable Items = Resource.GetListItems(Folder.GetInt("StorageId"), Folder.GetInt("FolderId"), userid, "Name Asc", 1, 10000000);
				for (int i = 0; i < Items.Count; i++)
				{
					string name = Items[i].GetString("Name");
					// Names without a dot get their extension appended, except for type 2 items,
					// which DownloadFile treats as folders.
					name = (name.IndexOf(".") < 0 && Items[i].GetInt("ResourceType") != 2) ? name + "."
						+ Items[i].GetString("Extension") : name;
                    HttpContext.Current.Response.Write("I=" + Items[i].GetString("ResourceId") + ",T=" + Items[i].GetString("ResourceType")
                        + ",N=" + name + ",S=" + Items[i].GetString("Length") + ",P=" + Items[i].GetString("Path") + "\n");
				}
			}
			else
			{
                HttpContext.Current.Response.Write("");
			}
		}

		/// <summary>
		/// Describes one item before download as "N=name,S=length,P=path": TypeId 2 looks up a
		/// folder with an empty size, and any other TypeId looks up a file; an unknown id gives
		/// "N=,S=,P=".
		/// </summary>
		public static void DownloadFile()
        {
            int fileid = Current.Querys.GetInt("FileId");
            int type = Current.Querys.GetInt("TypeId");
            int userid = Current.Querys.GetInt("UserId");
            if (type == 2)
			{
				CHash Folder = TeldeRen.Public.Folder.Detail(fileid);
				if (Folder.GetInt("FolderId") > 0)
				{
                    HttpContext.Current.Response.Write("N=" + Folder.GetString("Name") + ",S=,P=" +
                        Folder.GetString("Path"));
				}
				else
				{
                    HttpContext.Current.Response.Write("N=,S=,P=");
				}
			}
			else
			{
				CHash File = _File.Detail(fileid);
				if (File.GetInt("FileId") > 0)
				{
                    // The download counter goes up when the description is requested, before any
                    // bytes are sent by Download.
                    ShortSql.Query("Update DR_FILE Set DCount=DCount+1 Where FileId=" + File.GetInt("FileId"));
					string name = File.GetString("Name").IndexOf(".") < 0 ? File.GetString("Name") + "."
						+ File.GetString("Extension") : File.GetString("Name");
                    HttpContext.Current.Response.Write("N=" + name + ",S=" + File.GetString("Length") + ",P=" + 
                        File.GetString("Path"));
				}
				else
				{
                    HttpContext.Current.Response.Write("N=,S=,P=");
				}
			}
		}

        /// <summary>
        /// Moves a finished temporary upload into its final place and fills Record with type,
        /// preview, thumbnail, metadata and length. It returns false only when the move fails.
        /// Errors while building previews or reading metadata are swallowed, so the file is still
        /// recorded with whatever entries were added before the error.
        /// </summary>
        private static bool SaveFile(string SourceFileName, string StoragePath, string FileId, ref CHash Record)
		{
            bool processed = false;
			string lowerExtension = Record.GetString("Extension").ToLower();
            // The final location is a lower-case extension folder under the storage. FileId "abc"
            // with Extension "JPG" gives "jpg\abc.jpg", and StoragePath is joined by plain
            // concatenation, so it needs its trailing separator.
            string relativeFileName = lowerExtension + @"\" + FileId + "." + lowerExtension;
            CFileInfo.FilePropertiesInfo FilePropertiesInfo = new CFileInfo.FilePropertiesInfo();
            string Properties;
            CResult Result = CFile.FileMoveTo(SourceFileName, StoragePath + relativeFileName, true);
            if (Result.Result == 0)
			{
                // Any "Filename" entry is removed before FileName is set to the relative path,
                // leaving a single key for the stored name.
                Record.Remove("Filename");
                Record["FileName"] = relativeFileName;
                // Captured right after the move; Length is read from it only after the switch, and
                // the read does not depend on whether the switch succeeded.
                FileInfo FileInformation = new FileInfo(StoragePath + relativeFileName);
				try
				{
					switch (Record.GetString("Extension"))
					{
                        #region Picture
                        case "JPEG":
                        case "JPG":
                        case "GIF":
                        case "PNG":
                        case "BMP":
                        case "TIFF":
                        case "TIF":
                        case "EMF":
                        case "WMF":
                            // Type codes written in this switch: 1 picture, 2 sound, 3 video, 4
                            // document, 5 software. Extensions with no case get no Type entry.
                            Record.Add("Type", 1);
                            // The 560 size preview goes to a .jpg.pre file first; the watermark
                            // step then writes the final pre_FileId.jpg that Preview points to.
                            CImage.ZoomImage(StoragePath + relativeFileName, 560, false, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            // APP_WATERMARKMODE chooses an image watermark; otherwise a text
                            // watermark is drawn with a fixed font, size and colours.
                            if (Common.APP_WATERMARKMODE)
                            {
                                CImage.ImageWatermark(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", Common.APP_WATERMARKIMAGE, 5, Common.APP_WATERMARKPOSITION, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                            }
                            else
                            {
                                CImage.TextWatermark(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", Common.APP_WATERMARKIMAGE, "黑体", 24, "#FFFFFF", "#000000", 5, Common.APP_WATERMARKPOSITION, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                            }
                            Record.Add("Preview", lowerExtension + @"\pre_" + FileId + ".jpg");
                            // The 96 by 96 thumbnail is cut from the unwatermarked .pre file and
                            // saved under the application's Data\Thumb folder; the .pre file is
                            // then deleted, leaving only the preview and the thumbnail.
                            if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre"))
							{
								CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
								Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
								CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
							}
							// EXIF values are stored as display strings, for example a resolution
							// of "72 x 72 dpi" and an exposure time formatted to four decimals
							// plus " s".
							CImageExif ExifData = new CImageExif(StoragePath + relativeFileName);
							Record.Add("Attribute_Item_Width", ExifData.Width);
							Record.Add("Attribute_Item_Height", ExifData.Height);
							Record.Add("Attribute_Item_Dimensions", ExifData.Width + " x " + ExifData.Height + " px");
							Record.Add("Attribute_Item_Resolution", ExifData.ResolutionX + " x " + ExifData.ResolutionY + " dpi");
                            Record.Add("Attribute_Item_Orientation", Enum.GetName(typeof(CImageExif.Orientations), ExifData.Orientation));
							Record.Add("Attribute_Item_Maker", ExifData.EquipmentMaker);
							Record.Add("Attribute_Item_Model", ExifData.EquipmentModel);
							Record.Add("Attribute_Item_Original", ExifData.DateTimeOriginal.ToString());
                            Record.Add("Attribute_Item_Exposure Time", ExifData.ExposureTime.ToString("N4") + " s");
                            Record.Add("Attribute_Item_Exposure Program", Enum.GetName(typeof(CImageExif.ExposurePrograms), ExifData.ExposureProgram));
                            Record.Add("Attribute_Item_Exposure Mode", Enum.GetName(typeof(CImageExif.ExposureMeteringModes), ExifData.ExposureMeteringMode));
                            Record.Add("Attribute_Item_Aperture", "F" + ExifData.Aperture.ToString("N4"));
                            Record.Add("Attribute_Item_Subject Distance", ExifData.SubjectDistance.ToString("N2") + " m");
                            Record.Add("Attribute_Item_Focal Length", ExifData.FocalLength);
                            Record.Add("Attribute_Item_Flash", Enum.GetName(typeof(CImageExif.FlashModes), ExifData.FlashMode));
                            Record.Add("Attribute_Item_Light Source (WB)", Enum.GetName(typeof(CImageExif.LightSources), ExifData.LightSource));
							Record.Add("Attribute_Item_ISO Sensitivity", ExifData.ISO);
							// Dispose is only reached when no earlier line threw; an exception
							// jumps straight to the outer catch.
							ExifData.Dispose();
							break;
                        case "PSD":
                            Record.Add("Type", 1);
                            // PSD files are first flattened to a .jpg.tmp image, then follow the
                            // same zoom, watermark and thumbnail steps; without that image, no
                            // Preview entry is added.
                            CFileInfo.PhotoShopImage(StoragePath + relativeFileName, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp");
                            if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp"))
                            {
                                CImage.ZoomImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp", 560, false, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                                if (Common.APP_WATERMARKMODE)
                                {
                                    CImage.ImageWatermark(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", Common.APP_WATERMARKIMAGE, 5, Common.APP_WATERMARKPOSITION, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                                }
                                else
                                {
                                    CImage.TextWatermark(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", Common.APP_WATERMARKIMAGE, "黑体", 24, "#FFFFFF", "#000000", 5, Common.APP_WATERMARKPOSITION, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                                }
                                Record.Add("Preview", lowerExtension + @"\pre_" + FileId + ".jpg");
                                CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp");
                            }
                            if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre"))
                            {
                                CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            }
                            CFileInfo.PhotoShopProperties(StoragePath + relativeFileName, ref FilePropertiesInfo);
                            Record.Add("Attribute_Item_Width", FilePropertiesInfo.Width);
                            Record.Add("Attribute_Item_Height", FilePropertiesInfo.Height);
                            Record.Add("Attribute_Item_Maker", FilePropertiesInfo.Camera);
                            break;
                        case "ICON":
                        case "ICO":
                        case "CUR":
                            Record.Add("Type", 1);
                            // Icons and cursors get a thumbnail only, without a watermarked
                            // preview.
                            CFileInfo.IconThumb(StoragePath + relativeFileName, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre"))
                            {
                                CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            }
                            CFileInfo.IconProperties(StoragePath + relativeFileName, ref FilePropertiesInfo);
                            Record.Add("Attribute_Item_Width", FilePropertiesInfo.Width);
                            Record.Add("Attribute_Item_Height", FilePropertiesInfo.Height);
                            break;
                        case "SWF":
                            Record.Add("Type", 1);
                            // SWF files are rendered to a still image that goes through the same
                            // watermark and thumbnail steps as pictures.
                            CFileInfo.FlashImage(StoragePath + relativeFileName, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            if (Common.APP_WATERMARKMODE)
                            {
                                CImage.ImageWatermark(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", Common.APP_WATERMARKIMAGE, 5, Common.APP_WATERMARKPOSITION, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                            }
                            else
                            {
                                CImage.TextWatermark(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", Common.APP_WATERMARKIMAGE, "黑体", 24, "#FFFFFF", "#000000", 5, Common.APP_WATERMARKPOSITION, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                            }
                            Record.Add("Preview", lowerExtension + @"\pre_" + FileId + ".jpg");
                            if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre"))
                            {
                                CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            }
                            CFileInfo.FlashProperties(StoragePath + relativeFileName, ref FilePropertiesInfo);
                            Record.Add("Attribute_Item_Width", FilePropertiesInfo.Width);
                            Record.Add("Attribute_Item_Height", FilePropertiesInfo.Height);
                            Record.Add("Attribute_Item_Maker", FilePropertiesInfo.Camera);
                            break;
                        #endregion
                        #region Sound
                        case "MP3":
                        case "WMA":
                            Record.Add("Type", 2);
                            // Sound files get an FLV preview made by the bundled ffmpeg under the
                            // application's Attach folder; Preview uses the upper-case Extension
                            // in its path.
                            CFileInfo.FFMpegFlv(StoragePath + relativeFileName, Current.PhysicalPath + @"Attach\FFMpeg\ffmpeg.exe",
                                1, 30, 256, null, StoragePath + lowerExtension + @"\pre_" + FileId + ".flv");
                            Record.Add("Preview", Record.GetString("Extension") + @"\pre_" + FileId + ".flv");
                            // Properties are read twice, first by ffmpeg and then by
                            // GetProperties, into the same FilePropertiesInfo, so the tag fields
                            // below reflect both calls.
                            CFileInfo.FFMpegProperties(StoragePath + relativeFileName,
                                Current.PhysicalPath + @"Attach\FFMpeg\ffmpeg.exe", ref FilePropertiesInfo, out Properties);
                            CFileInfo.GetProperties(StoragePath + relativeFileName, ref FilePropertiesInfo);
                            Record.Add("Attribute_Item_Album", FilePropertiesInfo.Album);
                            Record.Add("Attribute_Item_Artist", FilePropertiesInfo.Artist);
                            Record.Add("Attribute_Item_Author", FilePropertiesInfo.Author);
                            Record.Add("Attribute_Item_Category", FilePropertiesInfo.Category);
                            Record.Add("Attribute_Item_Comments", FilePropertiesInfo.Comments);
                            Record.Add("Attribute_Item_Description", FilePropertiesInfo.Description);
                            Record.Add("Attribute_Item_Duration", FilePropertiesInfo.Duration);
                            Record.Add("Attribute_Item_Number", FilePropertiesInfo.Number);
                            Record.Add("Attribute_Item_SoundTrack", FilePropertiesInfo.SoundTrack);
                            Record.Add("Attribute_Item_Subject", FilePropertiesInfo.Subject);
                            Record.Add("Attribute_Item_Title", FilePropertiesInfo.Title);
                            Record.Add("Attribute_Item_Year", FilePropertiesInfo.Year);
                            break;
                        #endregion
                        #region Video
                        case "ASX":
                        case "ASF":
                        case "MPG":
                        case "MPEG":
                        case "WMV":
                        case "3GP":
                        case "MP4":
                        case "MOV":
                        case "AVI":
                        case "FLV":
                            // Video files are typed 3, and their width, height and duration come
                            // from ffmpeg's report.
                            Record.Add("Type", 3);
                            CFileInfo.FFMpegProperties(StoragePath + relativeFileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", ref FilePropertiesInfo, out Properties);
                            Record.Add("Attribute_Item_Width", FilePropertiesInfo.Width);
                            Record.Add("Attribute_Item_Height", FilePropertiesInfo.Height);
                            Record.Add("Attribute_Item_Duration", FilePropertiesInfo.Duration);
                            TimeSpan Time = new TimeSpan(0);
                            int TimeSec = 0;
                            try
                            {
                                // TimeSec is a fifth of the duration; "00:01:40" is 100 seconds
                                // and gives 20. A duration that does not parse leaves TimeSec at
                                // 0.
                                Time = TimeSpan.Parse(FilePropertiesInfo.Duration);
                                TimeSec = System.Convert.ToInt32(Time.TotalSeconds / 5);
                            }
                            catch { }
                            // With APP_VIDEOMODE on, the preview is an FLV starting at TimeSec and
                            // the thumbnail is taken from that FLV's first frame; otherwise a
                            // still montage is made.
                            if (Common.APP_VIDEOMODE)
                            {
                                CFileInfo.FFMpegFlv(StoragePath + relativeFileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe",
                                    TimeSec, 15, 256, null, StoragePath + lowerExtension + @"\pre_" + FileId + ".flv");
                                Record.Add("Preview", Record.GetString("Extension") + @"\pre_" + FileId + ".flv");
                                if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".flv"))
                                {
                                    CFileInfo.FFMpegImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".flv", Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe",
                                        0, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp", out Properties);
                                    CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                    Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                    CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp");
                                }
                            }
                            else
                            {
                                if (TimeSec > 0)
                                {
                                    // Four frames are taken at TimeSec times 1 to 4 (20, 40, 60
                                    // and 80 seconds in the example above) and combined into one
                                    // montage image; the first frame also becomes the thumbnail,
                                    // then all four frame files are deleted.
                                    string[] FilesArray = new string[4];
                                    for (int i = 1; i < 5; i++)
                                    {
                                        CFileInfo.FFMpegImage(StoragePath + relativeFileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe",
                                            TimeSec * i, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg." + i, out Properties);
                                        FilesArray[i - 1] = StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg." + i;
                                    }
                                    CImage.MontageImage(FilesArray, 280, 280, 2, 3, "#FFFFFF", "#FFFFFF", StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                                    Record.Add("Preview", Record.GetString("Extension") + @"\pre_" + FileId + ".jpg");
                                    if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.1"))
                                    {
                                        CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.1", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                        Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                    }
                                    foreach (string FileName in FilesArray)
                                    {
                                        CFile.FileDelete(FileName);
                                    }
                                }
                            }
                            break;
                        #endregion
                        #region Real
                        case "RA":
                        case "RM":
                        case "RAM":
                        case "RMVB":
                            // Real media follows the video flow, but conversion uses the bundled
                            // Mencoder. In montage mode each frame is cut as a short AVI clip, a
                            // frame is taken from the clip, and the clip is deleted.
                            Record.Add("Type", 3);
                            CFileInfo.FFMpegProperties(StoragePath + relativeFileName, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe", ref FilePropertiesInfo, out Properties);
                            Record.Add("Attribute_Item_Width", FilePropertiesInfo.Width);
                            Record.Add("Attribute_Item_Height", FilePropertiesInfo.Height);
                            Record.Add("Attribute_Item_Duration", FilePropertiesInfo.Duration);
                            TimeSpan M2FTime = new TimeSpan(0);
                            int M2FTimeSec = 0;
                            try
                            {
                                M2FTime = TimeSpan.Parse(FilePropertiesInfo.Duration);
                                M2FTimeSec = System.Convert.ToInt32(M2FTime.TotalSeconds / 5);
                            }
                            catch { }
                            if (Common.APP_VIDEOMODE)
                            {
                                CFileInfo.MencoderFlv(StoragePath + relativeFileName, Current.PhysicalPath + @"Attach\Mencoder\Mencoder.exe",
                                    M2FTimeSec, 15, 256, null, StoragePath + lowerExtension + @"\pre_" + FileId + ".flv");
                                Record.Add("Preview", Record.GetString("Extension") + @"\pre_" + FileId + ".flv");
                                if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".flv"))
                                {
                                    CFileInfo.FFMpegImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".flv", Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe",
                                        0, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp", out Properties);
                                    CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                    Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                    CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.tmp");
                                }
                            }
                            else
                            {
                                if (M2FTimeSec > 0)
                                {
                                    string[] FilesArray = new string[4];
                                    for (int i = 1; i < 5; i++)
                                    {
                                        CFileInfo.MencoderAvi(StoragePath + relativeFileName, Current.PhysicalPath + @"Attach\Mencoder\Mencoder.exe",
                                        M2FTimeSec * i, 1, null, StoragePath + lowerExtension + @"\pre_" + FileId + ".avi." + i);
                                        CFileInfo.FFMpegImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".avi." + i, Current.PhysicalPath + @"Attach\ffMpeg\ffMpeg.exe",
                                            1, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg." + i, out Properties);
                                        CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".avi." + i);
                                        FilesArray[i - 1] = StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg." + i;
                                    }
                                    CImage.MontageImage(FilesArray, 280, 280, 2, 3, "#FFFFFF", "#FFFFFF", StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg");
                                    Record.Add("Preview", Record.GetString("Extension") + @"\pre_" + FileId + ".jpg");
                                    if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.1"))
                                    {
                                        CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.1", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                        Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                    }
                                    foreach (string FileName in FilesArray)
                                    {
                                        CFile.FileDelete(FileName);
                                    }
                                }
                            }
                            break;
                        #endregion
                        #region Document
                        case "RTF":
                        case "TXT":
                        case "HTM":
                        case "HTML":
                        case "MHT":
                        case "PDF":
                        case "DOC":
                        case "DOCX":
                        case "XLS":
                        case "XLSX":
                        case "PPT":
                        case "PPTX":
                            // Documents store a text summary limited to 2000 by Base.Length and
                            // Base.SubString; "Summary" is a DR_FILE column, not an attribute.
                            Record.Add("Type", 4);
                            string Summary = CFileInfo.DocumentSummary(StoragePath + relativeFileName);
                            Record.Add("Summary", Base.Length(Summary) <= 2000 ? Summary : Base.SubString(Summary, 2000));
                            break;
                        #endregion
                        #region Software
                        case "EXE":
                        case "DLL":
                        case "MSI":
                            // Executables and installers get their icon as a thumbnail plus the
                            // version resource fields.
                            Record.Add("Type", 5);
                            CFileInfo.ApplicationIcon(StoragePath + relativeFileName, StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            if (System.IO.File.Exists(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre"))
                            {
                                CImage.CenterImage(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.Center, Current.PhysicalPath + @"Data\Thumb\th_" + FileId + ".jpg");
                                Record.Add("Thumb", @"Data/Thumb/th_" + FileId + ".jpg");
                                CFile.FileDelete(StoragePath + lowerExtension + @"\pre_" + FileId + ".jpg.pre");
                            }
                            CFileInfo.ApplicationProperties(StoragePath + relativeFileName, ref FilePropertiesInfo);
                            Record.Add("Attribute_Item_Title", FilePropertiesInfo.Title);
                            Record.Add("Attribute_Item_Company", FilePropertiesInfo.Company);
                            Record.Add("Attribute_Item_Trademarks", FilePropertiesInfo.Trademarks);
                            Record.Add("Attribute_Item_Copyright", FilePropertiesInfo.Copyright);
                            Record.Add("Attribute_Item_Description", FilePropertiesInfo.Description);
                            Record.Add("Attribute_Item_Comments", FilePropertiesInfo.Comments);
                            break;
                        #endregion
					}
				}
				catch { }
                // Length is always read from the moved file, even when metadata extraction failed.
                Record.Add("Length", FileInformation.Length);
                processed = true;
			}
			else
			{
                // A failed move deletes the temporary upload, so the client must send the file
                // again from the start.
                CFile.FileDelete(SourceFileName);
                processed = false;
			}
			return processed;
        }

        /// <summary>
        /// Returns true for null and for any string with no character from
        /// Path.GetInvalidFileNameChars; the upload handlers use it to keep FileId and Extension to
        /// a single name segment.
        /// </summary>
        private static bool IsFileNamePart(string value)
        {
            return value == null || value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Stores each attribute value for a file. Keys that parse as integers are treated as
        /// attribute ids, and other keys are treated as attribute names. Unknown attributes are
        /// skipped, null values delete the stored row, and other values update the existing row or
        /// insert a new one. Database errors are swallowed, and the method returns true in every
        /// case.
        /// </summary>
        private static bool SetAttribute(int FileId, CHash Attributes)
		{
            foreach (string Name in Attributes.Keys)
            {
                CHash Attribute;
                if (Base.IsInt(Name))
                {
                    Attribute = TeldeRen.Manage.Attribute.Detail(Base.ToInt(Name));
                }
                else
                {
                    Attribute = TeldeRen.Manage.Attribute.Detail(Name);
                }
                if (Attribute.GetInt("AttributeId") > 0)
                {
                    // A null value clears the attribute for this file, not storing an empty value.
                    if (Base.IsNull(Attributes[Name]))
                    {
                        ShortSql.Delete("DR_FILE_ATTRIBUTE", true, new string[] { "FileId=" + FileId, "AttributeId=" + Attribute.GetInt("AttributeId") });
                    }
                    else
                    {
                        int Type = 0;
                        string Column = "";
                        // Attribute types 3 and 10 store a date in DateValue as AttributeType 1,
                        // and types 4 and 11 store a number in NumberValue as AttributeType 2. Any
                        // other type keeps only the text AttributeValue, with AttributeType 0.
                        switch (Attribute.GetInt("Type"))
                        {
                            case 3:
                                Type = 1;
                                Column = "DateValue";
                                break;
                            case 4:
                                Type = 2;
                                Column = "NumberValue";
                                break;
                            case 10:
                                Type = 1;
                                Column = "DateValue";
                                break;
                            case 11:
                                Type = 2;
                                Column = "NumberValue";
                                break;
                        }
                        // Counting the existing rows for this file and attribute decides between
                        // update and insert, so each file holds at most one row per attribute
                        // through this path.
                        if (Base.ToInt(ShortSql.Scalar("DR_FILE_ATTRIBUTE", "Count(*)", true,
                            "FileId=" + FileId, "AttributeId=" + Attribute.GetInt("AttributeId"))) > 0)
                        {
                            CHash Record = new CHash();
                            Record.Add("AttributeType", Type);
                            Record.Add("AttributeValue", Attributes.GetString(Name));
                            if (!string.IsNullOrEmpty(Column))
                            {
                                Record.Add(Column, Attributes[Name]);
                            }
                            // A value that cannot be stored in the typed column, such as text in
                            // NumberValue, makes the update throw; the exception is swallowed and
                            // that attribute is left unchanged.
                            try
                            {
                                ShortSql.Update("DR_FILE_ATTRIBUTE", Record, true, "AttributeId=" + Attribute.GetInt("AttributeId"), "FileId=" + FileId);
                            }
                            catch { }
                        }
                        else
                        {
                            CHash Record = new CHash();
                            Record.Add("FileId", FileId);
                            Record.Add("AttributeId", Attribute.GetInt("AttributeId"));
                            Record.Add("AttributeName", Attribute.GetString("Name"));
                            Record.Add("AttributeType", Type);
                            Record.Add("AttributeValue", Attributes.GetString(Name));
                            if (!string.IsNullOrEmpty(Column))
                            {
                                Record.Add(Column, Attributes[Name]);
                            }
                            try
                            {
                                ShortSql.Insert("DR_FILE_ATTRIBUTE", Record);
                            }
                            catch { }
                        }
                    }
                }
            }
            // Callers do not need to check the result, since it is true whatever happened above.
            return true;
        }

	}
}
