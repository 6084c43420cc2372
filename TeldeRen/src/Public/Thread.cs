/*
 * Runs the background delete, move, copy and rotate jobs for stored files and folders. Each job
 * starts at one of four public entry points that take a CThread. An entry point takes the shared
 * context hash from the request items, adds the configured connection string and the session
 * ticket, and records an opening CResult with InitState. It then splits the Resources parameter
 * into "id_type" items and hands each one to a worker that opens its own SqlProvider. Workers
 * check existence and permissions, recurse into folders, call the SQL and file helpers, append a
 * DS_LOG row, and return a CResult that SetState appends to the thread's result list.
 */
using System;
using System.Data;
using System.Collections;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;
using TeldeRen.Manage; 

namespace TeldeRen.Public
{
	/// <summary>
	/// Every member is static and works only through its arguments. The progress list lives in the
	/// CThread's Argument, and the connection string lives in the context hash, so no state is kept
	/// between calls.
	/// </summary>
	public class Thread
	{
		//初始化状态
		static void InitState(CResult Result, CThread Thread)
		{
			Thread.Argument = null;
			// Starts a fresh list that holds only the opening result, so entries left in Argument
			// by an earlier job on the same thread are dropped.
			ArrayList _ResultArray = new ArrayList() ;
			_ResultArray.Add( Result );			
			Thread.Argument = _ResultArray;
		}
		
		//设置状态
		static void SetState(CResult Result, CThread Thread)
		{
			ArrayList _ResultArray;
		
			// Reuses the list that InitState stored. The runtime type name must be exactly
			// "ArrayList". If Argument is null or holds anything else, a new list is started and
			// the old content is replaced, not merged.
			if ( Thread.Argument != null && Thread.Argument.GetType().Name == "ArrayList" )
			{
				_ResultArray = (ArrayList)Thread.Argument;
			}
			else
			{
				_ResultArray = new ArrayList() ;
			}
			
			// Results are appended in call order, so nested folder results come before their
			// parent's own result. Argument is assigned again because a newly created list would
			// otherwise never be stored.
			_ResultArray.Add( Result );
			Thread.Argument = _ResultArray;
		}

		//SQL 文本转义
		static string SqlText(string Value)
		{
			// Doubles each single quote so the value can sit inside a quoted SQL literal; for
			// example, it's becomes it''s. A null value becomes an empty string, so callers can
			// concatenate without null checks.
			return Value == null ? string.Empty : Value.Replace("'", "''");
		}

		//HTML 文本编码
		static string HtmlText(object Value)
		{
			// Every result message wraps names and paths in <label> markup, so values are
			// HTML-encoded first. Convert.ToString turns a null object into an empty string before
			// encoding.
			return System.Web.HttpUtility.HtmlEncode(Convert.ToString(Value));
		}
		
		//追加日志
		static void AppendLog(CHash Items, int ObjectId, string ObjectName, Log.ObjectType ObjectType, string Text, SqlProvider Provider)
		{
			// Every helper below has this guard and returns a neutral value when there is no
			// provider: nothing here, 0, false, an empty string, or an empty CHash or CTable.
			if ( Provider == null )
			{
				return;
			}	

			// The owner name is Nick when it is set, otherwise Username. ObjectType is stored as
			// its integer value. Text is stored exactly as given, so the {0} and {1} placeholders
			// the callers pass are written into the log unfilled.
			Provider.RunText("Insert Into DS_LOG (OwnerId,OwnerName,OwnerIP,ObjectId,ObjectName,ObjectType,Text) " +
							 "Values(" + Items.GetInt("UserId") + ",'" 
									   + SqlText(Items.IsNull("Nick") ?  Items.GetString("Username") : Items.GetString("Nick") ) + "','" 
									   + SqlText(Items.GetString("IP")) + "'," 
									   + ObjectId + ",'" 
									   + SqlText(ObjectName) + "',"
									   + (int)ObjectType + ",'" 
									   + SqlText(Text) + "')" );
		}

		//读取文件资源数量
		static int FileCount(SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return 0;
			}
			
			// Counts every DR_FILE row across all storages. FileCopyTo compares this total against
			// the licence limit.
			Provider.RunText("Select Count(*) From DR_FILE", out object _Count);
			return Base.ToInt(_Count);
		}

		//判断文件名是否存在
		static bool ExistsFileName(int StorageId, string FileName, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}
			
			// Callers run this while the record in question still exists, so that record is one of
			// the rows counted. The method returns true only when the count is above one, meaning
			// another record points at the same physical FileName. For example, a file and its
			// same-storage copy give a count of 2, which returns true and keeps the shared disk
			// file.
			Provider.RunText("Select Count(*) From DR_FILE Where StorageId=" + StorageId + " And FileName='" + SqlText(FileName) + "'", out object _Count);
			return Base.ToInt(_Count) > 1;
		}

		//判断子目录和文件是否存在
		static bool ExistsChild(int FolderId, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}
			
			// Looks in the VR_RESOURCE view, so a child of either kind, folder or file, counts.
			Provider.RunText("Select Count(*) From VR_RESOURCE Where ParentId=" + FolderId, out object _Count);
			return Base.ToInt(_Count) > 0;
		}

		//文件删除
		static bool FileDelete(CHash Items, CHash FileInfo, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}
			
			// The storage row supplies the root Path that the relative FileName and Preview values
			// are resolved against.
			CHash _StorageInfo = StorageDetail(FileInfo.GetInt("StorageId"), Provider);
			
			// Disk files are removed only when no other record shares the FileName. The thumbnail
			// is resolved against the application root (_Physical) rather than the storage path.
			if ( !ExistsFileName( FileInfo.GetInt("StorageId"), FileInfo.GetString("FileName"), Provider) )
			{
				CFile.FileDelete(CFile.GetPhysicalPath(_StorageInfo.GetString("Path"), FileInfo.GetString("FileName")));
				CFile.FileDelete(CFile.GetPhysicalPath(_StorageInfo.GetString("Path"), FileInfo.GetString("Preview")));
				CFile.FileDelete(CFile.GetPhysicalPath(Items.GetString("_Physical"), FileInfo.GetString("Thumb")));
			}
			
			// The stored procedures run first, while the row still exists. Permission clearing
			// uses resource type 3, the code every file call in this class passes.
			Provider.RunText("EXEC ET_FILE_DELETE " + FileInfo.GetInt("FileId"));
			Provider.RunText("EXEC ET_POPEM_CLEAR " + FileInfo.GetInt("FileId") + ",3");
			
			// Success means at least one DR_FILE row was deleted.
			Provider.RunText("Delete DR_FILE Where FileId=" + FileInfo.GetInt("FileId"), out int _Count);
			return _Count > 0;
		}
		
		//文件移动
		static bool FileMoveTo(int StorageId, int ParentId, string Path, CHash Items, CHash FileInfo, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}
			
			CHash _Grade;
			
			string _OwnerName;
			string _OwnerPath;
			
			// A logged-in user (UserId above 0) gets an owner path built from their grade. For
			// example, grade Path "Staff>" and Name "Editors" give "Staff>Editors>". The trailing
			// ">" is left off when the grade has no Name.
			if ( Items.GetInt("UserId") > 0 ) 
			{
				_Grade = GradeDetail(Items.GetInt("GradeId"), Provider);
				
				_OwnerName = Items.IsNull("Nick") ? Items.GetString("Username") : Items.GetString("Nick");
				_OwnerPath = _Grade.GetString("Path") + _Grade.GetString("Name")  + (_Grade.IsNull("Name") ? "" : ">");
			}
			else
			{
				// A visitor who is not logged in gets a fixed anonymous owner name and an empty
				// owner path.
				_OwnerName = "匿名访客";
				_OwnerPath = "";
			}
			
			// The existing row is moved in place. Its location and Path change, and its owner
			// fields are rewritten to the acting user. The affected row count decides whether the
			// follow-up steps run.
			Provider.RunText("Update DR_FILE Set StorageId=" + StorageId + ",ParentId=" + ParentId + ",OwnerId=" + Items.GetInt("UserId") + ",OwnerName='" + SqlText(_OwnerName) + "',OwnerPath='" + SqlText(_OwnerPath) + "',OwnerIP='" + SqlText(Items.GetString("IP")) + "',Path='" + SqlText(Path) + "' Where FileId=" + FileInfo.GetInt("FileId"), out int _Count);
			if ( _Count > 0 )
			{
				// Permissions are cleared and then rebuilt for the acting user at the new storage
				// and parent.
				Provider.RunText("EXEC ET_POPEM_CLEAR " + FileInfo.GetInt("FileId") + ",3");
				Provider.RunText("EXEC ET_POPEM_INIT " + Items.GetInt("UserId") + "," + FileInfo.GetInt("FileId") + ",3," + StorageId + "," + ParentId);
				
				// FileInfo was read before the update, so it still holds the old location. Both
				// the old and the new location are refreshed with the previous OwnerId.
				Provider.RunText("EXEC ET_RESOURCE_UPDATE " + FileInfo.GetInt("StorageId") + "," + FileInfo.GetInt("ParentId") + "," + FileInfo.GetInt("OwnerId"));
				Provider.RunText("EXEC ET_RESOURCE_UPDATE " + StorageId + "," + ParentId + "," + FileInfo.GetInt("OwnerId"));
				return true;
			}
			else
			{
				return false;
			}
		}

		//文件复制
		static bool FileCopyTo(int StorageId, int ParentId, string Path, string Thumb, string Preview, string FileName, CHash Items, CHash FileInfo, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}

			CHash _Grade;
			
			string _OwnerName;
			string _OwnerPath;
			
			if ( Items.GetInt("UserId") > 0 ) 
			{
				_Grade = GradeDetail(Items.GetInt("GradeId"), Provider);
				
				_OwnerName = Items.IsNull("Nick") ? Items.GetString("Username") : Items.GetString("Nick");
				_OwnerPath = _Grade.GetString("Path") + _Grade.GetString("Name")  + (_Grade.IsNull("Name") ? "" : ">");
			}
			else
			{
				_OwnerName = "匿名访客";
				_OwnerPath = "";
			}
			
			
			// INSERT ... SELECT copies Name, Remark, Type, Extension, Length and Summary from the
			// source row. Location, owner and stored file paths come from the arguments, so a
			// cross-storage copy can point at newly written files.
			Provider.RunText("Insert Into DR_FILE (StorageId,ParentId,Name,Remark,OwnerId,OwnerName,OwnerPath,OwnerIP,Path,Type,Extension,Length,Thumb,Preview,FileName,Summary) " +
				"Select " + StorageId + "," + ParentId + ",Name, Remark," + Items.GetInt("UserId") + ",'" + SqlText(_OwnerName) + "','" + SqlText(_OwnerPath) + "','" + SqlText(Items.GetString("IP")) + "','" + SqlText(Path) + "',Type,Extension,Length,'" + SqlText(Thumb) +"','" + SqlText(Preview) + "','" + SqlText(FileName) + "',Summary From DR_FILE Where FileId=" + FileInfo.GetInt("FileId"), out int _Count);
			if ( _Count > 0 )
			{
				// The insert does not return the new id, so the row is found again by storage,
				// parent and name. This relies on the name being unique at the target, which
				// FileCopyTo checks before it gets here.
				CHash _FileNewInfo = FileDetail(StorageId, ParentId, FileInfo.GetString("Name"), Provider);

				// Attributes, tags, tag statistics and permissions are copied only when the new
				// row can be found. The method still returns true without them.
				if ( _FileNewInfo.GetInt("FileId") > 0 )
				{
					Provider.RunText("Insert Into DR_FILE_ATTRIBUTE (FileId, AttributeId, AttributeName, AttributeType, AttributeValue, NumberValue, DateValue) Select " +  _FileNewInfo.GetInt("FileId") +  ", AttributeId, AttributeName, AttributeType, AttributeValue, NumberValue, DateValue From DR_FILE_ATTRIBUTE Where FileId=" + FileInfo.GetInt("FileId"));
					Provider.RunText("Insert Into DR_FILE_TAG (FileId, TagId, TagName) Select " +  _FileNewInfo.GetInt("FileId") +  ", TagId, TagName From DR_FILE_TAG Where FileId=" + FileInfo.GetInt("FileId"));
					Provider.RunText("EXEC [ET_FILE_TAG_STAT] " +  _FileNewInfo.GetInt("FileId"));
					
					Provider.RunText("EXEC ET_POPEM_INIT " + Items.GetInt("UserId") + "," + _FileNewInfo.GetInt("FileId") + ",3," + StorageId + "," + ParentId);
				}				
				
				// Unlike the move, the target location is refreshed with the acting user's id
				// rather than the source owner.
				Provider.RunText("EXEC ET_RESOURCE_UPDATE " + FileInfo.GetInt("StorageId") + "," + FileInfo.GetInt("ParentId") + "," + FileInfo.GetInt("OwnerId"));
				Provider.RunText("EXEC ET_RESOURCE_UPDATE " + StorageId + "," + ParentId + "," + Items.GetInt("UserId"));
				return true;
			}
			else
			{
				return false;
			}
		}

		//文件夹删除
		static bool FolderDelete(CHash Items, CHash FolderInfo, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}
			
			// Clears folder permissions (type 2) and deletes only this row. The callers make sure
			// the folder has no children left before calling.
			Provider.RunText("EXEC ET_POPEM_CLEAR " + FolderInfo.GetInt("FolderId") + ",2");
			
			Provider.RunText("Delete DR_FOLDER Where FolderId=" + FolderInfo.GetInt("FolderId"), out int _Count);
			return _Count > 0;
		}

		//文件夹移动
		static bool FolderMoveTo(int StorageId, int ParentId, string Path, CHash Items, CHash FolderInfo, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}

			CHash _Grade;
			
			string _OwnerName;
			string _OwnerPath;
			
			if ( Items.GetInt("UserId") > 0 ) 
			{
				_Grade = GradeDetail(Items.GetInt("GradeId"), Provider);
				
				_OwnerName = Items.IsNull("Nick") ? Items.GetString("Username") : Items.GetString("Nick");
				_OwnerPath = _Grade.GetString("Path") + _Grade.GetString("Name")  + (_Grade.IsNull("Name") ? "" : ">");
			}
			else
			{
				_OwnerName = "匿名访客";
				_OwnerPath = "";
			}
			
			// A folder with the same name at the target is reused as it is, so moving or copying
			// into a place that already has one merges the contents into it.
			CHash _FolderNewInfo = FolderDetail(StorageId, ParentId, FolderInfo.GetString("Name"), Provider);
			if ( _FolderNewInfo.GetInt("FolderId") <= 0 )
			{
				// Inserts a copy of the source folder row at the target with the acting user as
				// owner. The source row is left untouched; a move deletes it later only if it ends
				// up empty.
				Provider.RunText("Insert Into DR_FOLDER (StorageId,ParentId,Name,Remark,OwnerId,OwnerName,OwnerPath,OwnerIP,Path,Summary) " +
					"Select " + StorageId + "," + ParentId + ",Name,Remark," + Items.GetInt("UserId") + ",'" + SqlText(_OwnerName) + "','" + SqlText(_OwnerPath) + "','" + SqlText(Items.GetString("IP")) + "','" + SqlText(Path) + "',Summary From DR_FOLDER Where FolderId=" + FolderInfo.GetInt("FolderId"), out int _Count);
				
				// The folder is read again to get the new FolderId, which the permission setup and
				// the caller's recursion need.
				_FolderNewInfo = FolderDetail(StorageId, ParentId, FolderInfo.GetString("Name"), Provider);
				
				Provider.RunText("EXEC ET_POPEM_INIT " + Items.GetInt("UserId") + "," + _FolderNewInfo.GetInt("FolderId") + ",2," + StorageId + "," + ParentId);
				// Both branches return true and the insert count is not checked, so callers always
				// go on to process the children.
				return true;
			}
			else
			{
				return true;
			}
		}

		//文件夹复制
		static bool FolderCopyTo(int StorageId, int ParentId, string Path, CHash Items, CHash FolderInfo, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return false;
			}


			CHash _Grade;
			
			string _OwnerName;
			string _OwnerPath;
			
			if ( Items.GetInt("UserId") > 0 ) 
			{
				_Grade = GradeDetail(Items.GetInt("GradeId"), Provider);
				
				_OwnerName = Items.IsNull("Nick") ? Items.GetString("Username") : Items.GetString("Nick");
				_OwnerPath = _Grade.GetString("Path") + _Grade.GetString("Name")  + (_Grade.IsNull("Name") ? "" : ">");
			}
			else
			{
				_OwnerName = "匿名访客";
				_OwnerPath = "";
			}
			
			// Same steps as FolderMoveTo. The two operations differ only in their callers: the
			// move worker deletes the emptied source folder afterwards, and the copy worker leaves
			// it in place.
			CHash _FolderNewInfo = FolderDetail(StorageId, ParentId, FolderInfo.GetString("Name"), Provider);
			if ( _FolderNewInfo.GetInt("FolderId") <= 0 )
			{
				Provider.RunText("Insert Into DR_FOLDER (StorageId,ParentId,Name,Remark,OwnerId,OwnerName,OwnerPath,OwnerIP,Path,Summary) " +
					"Select " + StorageId + "," + ParentId + ",Name,Remark," + Items.GetInt("UserId") + ",'" + SqlText(_OwnerName) + "','" + SqlText(_OwnerPath) + "','" + SqlText(Items.GetString("IP")) + "','" + SqlText(Path) + "',Summary From DR_FOLDER Where FolderId=" + FolderInfo.GetInt("FolderId"), out int _Count);
				
				_FolderNewInfo = FolderDetail(StorageId, ParentId, FolderInfo.GetString("Name"), Provider);
				
				Provider.RunText("EXEC ET_POPEM_INIT " + Items.GetInt("UserId") + "," + _FolderNewInfo.GetInt("FolderId") + ",2," + StorageId + "," + ParentId);
				return true;
			}
			else
			{
				return true;
			}
		}

		//得到目标路径
		static string QueryPath(int ParentId, CHash StorageInfo, CHash FolderInfo, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return string.Empty;
			}
			
			// For a folder target the path is the folder's Path, then its Name, then "/". For
			// example, Path "Disk>Docs/" and Name "Reports" give "Disk>Docs/Reports/". A ParentId
			// of 0 or less gives the storage Name followed by ">", such as "Disk>". The provider
			// is used only for the null guard.
			return ParentId > 0 ? FolderInfo.GetString("Path") + FolderInfo.GetString("Name") + "/" : StorageInfo.GetString("Name") + ">";
		}

		//得到用户详细信息
		static CHash UserDetail(int UserId, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}

			// Callers treat an id of 0 or less in the returned hash as "row not found".
			Provider.RunText("Select * From DU_USER Where UserId=" + UserId, out CHash _UserInfo);
			return _UserInfo;
		}		
		
		//得到文件详细信息
		static CHash FileDetail(int FileId, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}
			
			Provider.RunText("Select * From DR_FILE Where FileId=" + FileId, out CHash _FileInfo);
			return _FileInfo;
		}
		
		//得到文件详细信息
		static CHash FileDetail(int StorageId, int ParentId, string Name, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}
			
			// Looks a file up by its location and name. Move and copy use this to detect a name
			// clash at the target, and FileCopyTo uses it to find a newly inserted copy.
			Provider.RunText("Select * From DR_FILE Where StorageId=" + StorageId + " And ParentId=" + ParentId + " And Name='" + SqlText(Name) + "'", out CHash _FileInfo);
			return _FileInfo;
		}
		
		//得到用户组详细信息
		static CHash GradeDetail(int GradeId, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}

			Provider.RunText("Select * From DS_GRADE Where GradeId=" + GradeId, out CHash _Grade);
			return _Grade;
		}
		
		//得到文件夹详细信息
		static CHash FolderDetail(int FolderId, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}
			
			Provider.RunText("Select * From DR_FOLDER Where FolderId=" + FolderId, out CHash _FolderInfo);
			return _FolderInfo;
		}	

		//得到文件夹详细信息
		static CHash FolderDetail(int StorageId, int ParentId, string Name, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}
			
			Provider.RunText("Select * From DR_FOLDER Where StorageId=" + StorageId + " And ParentId=" + ParentId + " And Name='" + SqlText(Name) + "'", out CHash _FolderInfo);
			
			return _FolderInfo;
		}		
		
		//得到存储设备详细信息
		static CHash StorageDetail(int StorageId, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}
			
			Provider.RunText("Select * From DR_STORAGE Where StorageId=" + StorageId, out CHash _StorageInfo);
			return _StorageInfo;
		}
		
		//读取对象操作权限
		static CHash ResourcePopem(int ResourceId, int ResourceType, CHash Items, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}
			
			// The procedure takes user, resource id and resource type (2 for folder, 3 for file).
			// Callers read PopemEdit from the result.
			Provider.RunText("EXEC ET_POPEM_GET " + Items.GetInt("UserId") + "," + ResourceId + "," + ResourceType, out CHash _Popem);
			return _Popem;
		}

		//读取目录操作权限
		static CHash QueryPathPopem(int StorageId, int FolderId, CHash Items, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CHash();
			}
			
			// The storage root (FolderId 0 or less) is checked as resource type 1 against the
			// storage, and any real folder as type 2. Callers read PopemWrite or PopemCreate from
			// the result.
			if ( FolderId > 0 )
			{
				Provider.RunText("EXEC ET_POPEM_GET " + Items.GetInt("UserId") + "," + FolderId + ",2", out CHash _Popem);
				return _Popem;
			}
			else
			{
				Provider.RunText("EXEC ET_POPEM_GET " + Items.GetInt("UserId") + "," + StorageId + ",1", out CHash _Popem);
				return _Popem;
			}
			
		}
		
		//文件夹下的目录列表
		static CTable ResourceList(int FolderId, SqlProvider Provider)
		{
			if ( Provider == null )
			{
				return new CTable();
			}
			
			// Returns the direct children of both kinds. A ResourceType of 2 marks a folder, and
			// any other value is treated as a file.
			Provider.RunText("Select * From VR_RESOURCE Where ParentId=" + FolderId, out CTable _ResourceList);
			return _ResourceList;
		}

		

		/// <summary>
		/// 线程删除函数
		/// </summary>
		public static void ThreadDelete(CThread Thread)
		{
			// The context hash must already be in the request items. The connection string is
			// stored under "__ConnectionString" before the loop because every worker opens its
			// provider from that key.
			CHash _ContextHash = (CHash)Thread.Contexts.Items["__ContextHash"];
						
			((Hashtable)_ContextHash)["__ConnectionString"] = Common.APP_XMLREADER(_ContextHash.GetString("_Physical"), "connectionSettings", "ConnectionString");
			
			// After the ticket is merged in, the helpers read UserId, Nick, Username, GradeId and
			// IP from this same hash.
			_ContextHash.UniteWith( Common.GetTicket(Thread.Sessions[Common.TICKETSESSION]) );
			
			InitState(new CResult(0, "[" + DateTime.Now + "] 开始资源删除操作"), Thread);
			
			// Each entry has the form "id_type". For example, "15_2" deletes folder 15 and "42_3"
			// deletes file 42. A type other than "2" is handled as a file, and an entry without
			// exactly two parts is skipped with no result.
			string[] _Resources = Base.GetStrings(Thread.Contexts.Request.Params["Resources"]);
		
			for (int i=0; i<_Resources.Length; i++)
			{
				string[] _ResourceItem = _Resources[i].Split(Convert.ToChar("_"));
				if (_ResourceItem.Length == 2)
				{
					if ( _ResourceItem[1] == "2" )
						SetState(FolderDelete(Base.ToInt(_ResourceItem[0]), Thread, _ContextHash), Thread);
					else
						SetState(FileDelete(Base.ToInt(_ResourceItem[0]), Thread, _ContextHash), Thread);
				}
			}
			
			// Code 1 on the closing entry follows the per-item results, whatever codes those items
			// returned.
			SetState(new CResult(1, "[" + DateTime.Now + "] 资源删除完毕<br />点击“<b>关 闭</b>”刷新文件列表，点击“<b>详细信息</b>”查看删除日志"), Thread);
		}
		
		/// <summary>
		/// 线程移动函数
		/// </summary>
		public static void ThreadMoveTo(CThread Thread)
		{
			// The target for every listed item. A ParentId of 0 or less means the root of the
			// given storage.
			int StorageId = Base.ToInt(Thread.Contexts.Request.Params["StorageId"]);
			int ParentId = Base.ToInt(Thread.Contexts.Request.Params["ParentId"]);

			CHash _ContextHash = (CHash)Thread.Contexts.Items["__ContextHash"];
						
			((Hashtable)_ContextHash)["__ConnectionString"] =  Common.APP_XMLREADER(_ContextHash.GetString("_Physical"), "connectionSettings", "ConnectionString");
			
			_ContextHash.UniteWith( Common.GetTicket(Thread.Sessions[Common.TICKETSESSION]) );			
		
			InitState(new CResult(0, "[" + DateTime.Now + "] 开始资源移动操作"), Thread);
			
			string[] _Resources = Base.GetStrings(Thread.Contexts.Request.Params["Resources"]);
		
			for (int i=0; i<_Resources.Length; i++)
			{
				string[] _ResourceItem = _Resources[i].Split(Convert.ToChar("_"));
				if (_ResourceItem.Length == 2)
				{
					// Argument order: resource id, then target storage and parent. Each item gets
					// its own provider and its own result entry.
					if ( _ResourceItem[1] == "2" )
						SetState(FolderMoveTo(Base.ToInt(_ResourceItem[0]), StorageId, ParentId, Thread, _ContextHash), Thread);
					else
						SetState(FileMoveTo(Base.ToInt(_ResourceItem[0]), StorageId, ParentId, Thread, _ContextHash), Thread);
				}
			}
			SetState(new CResult(1, "[" + DateTime.Now + "] 资源移动完毕<br />点击“<b>关 闭</b>”刷新文件列表，点击“<b>详细信息</b>”查看移动日志"), Thread);
		}

		/// <summary>
		/// 线程复制函数
		/// </summary>
		public static void ThreadCopyTo(CThread Thread)
		{		
			// Read once and shared by every listed item and, through recursion, by their children.
			int StorageId = Base.ToInt(Thread.Contexts.Request.Params["StorageId"]);
			int ParentId = Base.ToInt(Thread.Contexts.Request.Params["ParentId"]);
					
			CHash _ContextHash = (CHash)Thread.Contexts.Items["__ContextHash"];
						
			((Hashtable)_ContextHash)["__ConnectionString"] =  Common.APP_XMLREADER(_ContextHash.GetString("_Physical"), "connectionSettings", "ConnectionString");
			
			_ContextHash.UniteWith( Common.GetTicket(Thread.Sessions[Common.TICKETSESSION]) );
			
			InitState(new CResult(0, "[" + DateTime.Now + "] 开始资源复制操作"), Thread);
			
			string[] _Resources = Base.GetStrings(Thread.Contexts.Request.Params["Resources"]);
		
			for (int i=0; i<_Resources.Length; i++)
			{
				string[] _ResourceItem = _Resources[i].Split(Convert.ToChar("_"));

				if (_ResourceItem.Length == 2)
				{
					if ( _ResourceItem[1] == "2" )
						SetState(FolderCopyTo(Base.ToInt(_ResourceItem[0]), StorageId, ParentId, Thread, _ContextHash), Thread);
					else
						SetState(FileCopyTo(Base.ToInt(_ResourceItem[0]), StorageId, ParentId, Thread, _ContextHash), Thread);
				}
			}
			SetState(new CResult(1, "[" + DateTime.Now + "] 资源复制完毕<br />点击“<b>关 闭</b>”刷新文件列表，点击“<b>详细信息</b>”查看复制日志"), Thread);
		}

		/// <summary>
		/// 线程旋转
		/// </summary>
		public static void ThreadRotate(CThread Thread)
		{
			// Without the image licence flag, the thread gets a single code-1 result and stops
			// before any configuration or resources are read.
			if( !Base.ToBool( Thread.Contexts.Items["__Accredit_Image"]) )
			{
				InitState(new CResult(1, "[" + DateTime.Now + "] 启动图片旋转操作失败，您的系统没有图片应用授权"), Thread);
				return;
			}
			
			int RotateMode = Base.ToInt(Thread.Contexts.Request.Params["RotateMode"]);
					
			CHash _ContextHash = (CHash)Thread.Contexts.Items["__ContextHash"];
						
			((Hashtable)_ContextHash)["__ConnectionString"] = Common.APP_XMLREADER( _ContextHash.GetString("_Physical"), "connectionSettings", "ConnectionString");
			
			_ContextHash.UniteWith(Common.GetTicket(Thread.Sessions[Common.TICKETSESSION]));
			
			// When WatermarkMode is true, WatermarkImage is used as an image watermark. When it is
			// false, the same string is drawn as text.
			bool _WmMode = Base.ToBool(Common.APP_XMLREADER( _ContextHash.GetString("_Physical"), "imageSettings", "WatermarkMode"));
			string _WmString = Common.APP_XMLREADER(_ContextHash.GetString("_Physical"), "imageSettings", "WatermarkImage");
			
			CImage.PositionMode _WmPosition;

			// The setting is upper-cased, so it matches in any letter case. TOPLEFT and any
			// unrecognised value both give TopLeft.
			switch (Common.APP_XMLREADER( _ContextHash.GetString("_Physical"), "imageSettings", "WatermarkPosition").ToUpper())
			{
				case "TOPRIGHT":
					_WmPosition = CImage.PositionMode.TopRight;
					break;
				case "MIDDLE":
					_WmPosition = CImage.PositionMode.Middle;
					break;
				case "BOTTOMLEFT":
					_WmPosition = CImage.PositionMode.BottomLeft;
					break;
				case "BOTTOMRIGHT":
					_WmPosition = CImage.PositionMode.BottomRight;
					break;
				default:
					_WmPosition = CImage.PositionMode.TopLeft;
					break;
			}
			
			InitState(new CResult(0, "[" + DateTime.Now + "] 开始图片旋转操作"), Thread);
			
			string[] _Resources = Base.GetStrings(Thread.Contexts.Request.Params["Resources"]);
			
			for (int i=0; i<_Resources.Length; i++)
			{
				string[] _ResourceItem = _Resources[i].Split(Convert.ToChar("_"));
				if (_ResourceItem.Length == 2)
				{
					// Only file entries (type "3") are rotated, and other entries are skipped
					// without a result. A RotateMode of 1 turns right; any other value turns left.
					if ( _ResourceItem[1] == "3" ) 
					{
						if ( RotateMode ==  1 ) 
							SetState(ImageTurnRight(Base.ToInt(_ResourceItem[0]), _WmMode, _WmString, _WmPosition, Thread, _ContextHash), Thread);
						else
							SetState(ImageTurnLeft(Base.ToInt(_ResourceItem[0]), _WmMode, _WmString, _WmPosition, Thread, _ContextHash), Thread);
					}
				}
			}
			
			SetState(new CResult(1, "[" + DateTime.Now + "] 图片旋转完毕<br />点击“<b>关 闭</b>”刷新文件列表，点击“<b>详细信息</b>”查看旋转日志"), Thread);
		}

		//文件删除
		static CResult FileDelete(int FileId, CThread Thread, CHash Items)
		{
			// Each call opens and disposes its own provider. During folder recursion, a child's
			// provider is opened while the parent's is still open.
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				CHash _FileInfo = FileDetail(FileId, Provider);
				
				// Result codes: 0 deleted, 1 delete step failed, 2 no edit permission, 3 file not
				// found.
				if ( _FileInfo.GetInt("FileId") > 0 )
				{
					CHash _Popem = ResourcePopem(FileId, 3, Items, Provider);
					
					if ( _Popem.GetInt("PopemEdit") > 0 )
					{
						if ( FileDelete(Items, _FileInfo, Provider) )
						{
							// The log is written only after the row delete succeeds.
							AppendLog(Items, FileId, _FileInfo.GetString("Name"), Log.ObjectType.File, "用户[{0}]删除文件[{1}]", Provider);
							return new CResult(0, "[" + DateTime.Now + "] 删除文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 成功");
						}
						else
						{
							return new CResult (1, "[" + DateTime.Now + "] 删除文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 删除");
						}		
					}
					else
					{
						return new CResult(2, "[" + DateTime.Now + "] 没有文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 的删除权限");
					}
				}
				else
				{
					return new CResult(3, "[" + DateTime.Now + "] 文件资源不存在或已删除");
				}
			}
		}
		
		//文件夹删除
		static CResult FolderDelete(int FolderId, CThread Thread, CHash Items)
		{
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				// Result codes: 0 deleted, 1 row delete failed, 2 children remain, 3 no edit
				// permission, 4 folder not found.
				CHash _FolderInfo = FolderDetail(FolderId, Provider);
				
				if ( _FolderInfo.GetInt("FolderId") > 0 )
				{
					CHash _Popem = ResourcePopem(FolderId, 2, Items, Provider);
					
					if ( _Popem.GetInt("PopemEdit") > 0 )
					{
						// Children are deleted depth-first through the same workers. Each child's
						// result goes straight into the thread state, so it appears before this
						// folder's own result.
						CTable _ResourceList = ResourceList(FolderId, Provider);
		
						for (int i=0; i<_ResourceList.Count; i++)
						{
							if ( _ResourceList[i].GetInt("ResourceType") == 2 )
								SetState(FolderDelete(_ResourceList[i].GetInt("ResourceId"), Thread, Items), Thread);
							else
								SetState(FileDelete(_ResourceList[i].GetInt("ResourceId"), Thread, Items), Thread);
						}
						
						// Checks again after the attempts. A child that was refused or failed
						// keeps the folder in place and returns code 2.
						if ( !ExistsChild(_FolderInfo.GetInt("FolderId"), Provider) )
						{
							if ( FolderDelete(Items, _FolderInfo, Provider) )
							{
								AppendLog(Items, FolderId, _FolderInfo.GetString("Name"), Log.ObjectType.Folder, "用户[{0}]删除文件夹[{1}]", Provider);
								return new CResult(0, "[" + DateTime.Now + "] 文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 删除成功");
							}
							else
							{
								return new CResult(1, "[" + DateTime.Now + "] 文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 删除失败");
							}
						}
						else
						{
							return new CResult(2, "[" + DateTime.Now + "] 文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 下有无法删除或删除失败的文件");
						}		
					}
					else
					{
						return new CResult(3, "[" + DateTime.Now + "] 没有文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 的删除权限");
					}
				}
				else
				{
					return new CResult(4, "[" + DateTime.Now + "] 文件夹不存在或已删除");
				}
			}
		}
		
		//文件移动
		static CResult FileMoveTo(int FileId, int StorageId, int ParentId, CThread Thread, CHash Items)
		{
			// Checks run in this order: file missing (5), same name already at the target (4), no
			// edit permission on the file (6), no write permission on the target (3).
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				CHash _FileInfo = FileDetail(FileId, Provider);
				
				if ( _FileInfo.GetInt("FileId") > 0 )
				{
					CHash _FolderInfo = FolderDetail(ParentId, Provider);
					CHash _StorageInfo = StorageDetail(StorageId, Provider);
					// The file's current storage decides whether disk files must move or only the
					// row changes.
					CHash _StorageOld = StorageDetail(_FileInfo.GetInt("StorageId"), Provider);
					CHash _PathPopem = QueryPathPopem(StorageId, ParentId, Items, Provider);
					
					string _URLPath = QueryPath(ParentId, _StorageInfo, _FolderInfo, Provider);
					
					if ( FileDetail(StorageId, ParentId, _FileInfo.GetString("Name"), Provider).GetInt("FileId") > 0 )
					{
						return new CResult(4, "[" + DateTime.Now + "] 目标路径 <label>" + HtmlText(_URLPath) + "</label> 已存在同名文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label>");
					}

					if ( ResourcePopem(FileId, 3, Items, Provider).GetInt("PopemEdit") <= 0 )
					{
						return new CResult(6, "[" + DateTime.Now + "] 没有文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 的移动权限");
					}

					if ( _PathPopem.GetInt("PopemWrite") > 0 )
					{
						bool _IsUpdate = true;
							
						// Within one storage only the database row changes and the disk file stays
						// where it is. Across storages the main file is copied to the same
						// relative FileName under the new storage path.
						if ( _StorageOld.GetInt("StorageId") != _StorageInfo.GetInt("StorageId") ) //不同存储设备移动
						{
							_IsUpdate = false;
							//同一存储设备上的复制文件共用的原文件保留
							bool _Shared = ExistsFileName(_StorageOld.GetInt("StorageId"), _FileInfo.GetString("FileName"), Provider);
							
							//移动文件
							if ( CFile.FileCopyTo(_StorageOld.GetString("Path") + _FileInfo.GetString("FileName"), _StorageInfo.GetString("Path") + _FileInfo.GetString("FileName"), true).Result == 0 )
							{
								//移动预览文件
								CFile.FileCopyTo(_StorageOld.GetString("Path") + _FileInfo.GetString("Preview"), _StorageInfo.GetString("Path") + _FileInfo.GetString("Preview"), true);
								// The preview copy result is not checked. The originals are
								// deleted only when no other record on the old storage uses the
								// FileName. The thumbnail lives under the application root, so it
								// is never moved.
								if ( !_Shared )
								{
									CFile.FileDelete(_StorageOld.GetString("Path") + _FileInfo.GetString("FileName"));
									CFile.FileDelete(_StorageOld.GetString("Path") + _FileInfo.GetString("Preview"));
								}
								
								_IsUpdate = true;	
							}
						}
						
						// Stays false only when the main file copy across storages failed, and
						// that gives code 2.
						if ( _IsUpdate )
						{
							if ( FileMoveTo(StorageId, ParentId, _URLPath, Items, _FileInfo, Provider) )
							{
								AppendLog(Items, FileId, _FileInfo.GetString("Name"), Log.ObjectType.File, "用户[{0}]移动文件[{1}]到[" + _URLPath + "]", Provider);
								return new CResult(0, "[" + DateTime.Now + "] 移动文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 成功");
							}
							else
							{
								return new CResult(1, "[" + DateTime.Now + "] 移动文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 失败");
							}	
						}
						else
						{
							return new CResult(2, "[" + DateTime.Now + "] 移动文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 失败");
						}
					}
					else
					{
						return new CResult(3, "[" + DateTime.Now + "] 没有目标路径 <label>" + HtmlText(_URLPath) + "</label> 的写入权限");
					}
				}
				else
				{
					return new CResult(5, "[" + DateTime.Now + "] 文件资源不存在或已删除");
				}
			}
		}
		
		//文件夹移动
		static CResult FolderMoveTo(int FolderId, int StorageId, int ParentId, CThread Thread, CHash Items)
		{
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				// Result codes: 0 moved, 1 destination folder not set up, 2 no create permission
				// on the target, 3 target inside the folder itself, 4 folder not found, 5 no edit
				// permission.
				CHash _FolderInfo = FolderDetail(FolderId, Provider);
				
				if ( _FolderInfo.GetInt("FolderId") > 0 )
				{
					CHash _FolderInfoTarget = FolderDetail(ParentId, Provider);
					CHash _StorageInfo = StorageDetail(StorageId, Provider);
					CHash _StorageOld = StorageDetail(_FolderInfo.GetInt("StorageId"), Provider);
					CHash _PathPopem = QueryPathPopem(StorageId, ParentId, Items, Provider);
					
					string _URLPath = QueryPath(ParentId, _StorageInfo, _FolderInfoTarget, Provider);

					// Rejects moving a folder into itself or into one of its own descendants on
					// the same storage. For example, folder "A" with Path "Disk>" gives the prefix
					// "Disk>A/". A target of subfolder "B" resolves to "Disk>A/B/", which starts
					// with that prefix, so it is refused.
					if ( _FolderInfo.GetInt("FolderId") == ParentId || ( _FolderInfo.GetInt("StorageId") == StorageId && _URLPath.StartsWith(_FolderInfo.GetString("Path") + _FolderInfo.GetString("Name") + "/") ) )
					{
						return new CResult(3, "[" + DateTime.Now + "] 目标路径 <label>" + HtmlText(_URLPath) + "</label> 不能为文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 自己或其子文件夹");
					}

					if ( ResourcePopem(FolderId, 2, Items, Provider).GetInt("PopemEdit") <= 0 )
					{
						return new CResult(5, "[" + DateTime.Now + "] 没有文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 的移动权限");
					}

					if ( _PathPopem.GetInt("PopemCreate") > 0 )
					{
						// The helper creates or reuses a same-named folder at the target. The
						// children are then moved into it one by one, instead of the folder row
						// being re-parented.
						if ( FolderMoveTo(StorageId, ParentId, _URLPath, Items, _FolderInfo, Provider) )
						{
							CHash _FolderNewInfo = FolderDetail(StorageId, ParentId, _FolderInfo.GetString("Name"), Provider);
							// Children are listed under the source folder and each one is moved
							// into the destination's FolderId, recursing for subfolders.
							CTable _ResourceList = ResourceList(_FolderInfo.GetInt("FolderId"), Provider);
		
							for (int i=0; i<_ResourceList.Count; i++)
							{
								if ( _ResourceList[i].GetInt("ResourceType") == 2 )
									SetState(FolderMoveTo(_ResourceList[i].GetInt("ResourceId"), StorageId, _FolderNewInfo.GetInt("FolderId"), Thread, Items), Thread);
								else
									SetState(FileMoveTo(_ResourceList[i].GetInt("ResourceId"), StorageId, _FolderNewInfo.GetInt("FolderId"), Thread, Items), Thread);
							}
							
							// The source row is removed only when every child has left it. The
							// helper's result is ignored, and no delete log entry is written for
							// it.
							if ( !ExistsChild(_FolderInfo.GetInt("FolderId"), Provider) )
							{
								FolderDelete(Items, _FolderInfo, Provider);
							}
			
							// Logged under the destination folder's id. Code 0 is returned once
							// the destination exists, even if some children stayed behind; their
							// own results carry those codes.
							AppendLog(Items, _FolderNewInfo.GetInt("FolderId"), _FolderNewInfo.GetString("Name"), Log.ObjectType.Folder, "用户[{0}]移动文件夹[{1}]到[" + _URLPath + "]", Provider);
							return new CResult(0, "[" + DateTime.Now + "] 移动文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 成功");
						}
						else
						{
							return new CResult(1, "[" + DateTime.Now + "] 移动文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 失败");
						}
					}
					else
					{
						return new CResult(2, "[" + DateTime.Now + "] 没有目标路径 <label>" + HtmlText(_URLPath) + "</label> 的建目录权限");
					}
				}
				else
				{
					return new CResult(4, "[" + DateTime.Now + "] 文件夹不存在或已删除");
				}
			}
		}
		
		//文件复制
		static CResult FileCopyTo(int FileId, int StorageId, int ParentId, CThread Thread, CHash Items)
		{
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				// When __Accredit_State is 0, the limit is __Accredit_Files × 1000; for example, 5
				// gives 5000. Otherwise the limit is 100. A limit of 0 skips the check.
				int _Max = Items.GetInt("__Accredit_State")  == 0 ? Items.GetInt("__Accredit_Files") * 1000 : 100 ;
				int _Count = FileCount(Provider);
				
				if ( _Max > 0 && _Count >=  _Max )
				{
					return new CResult(8, "[" + DateTime.Now + "] 资源已经达到了系统允许的最大上限 [" + _Max + "] 个");
				}
				
				// Quota checks come before the check that the source file exists, so code 8, 7 or
				// 6 can be returned first.
				CHash _UserInfo = UserDetail(Items.GetInt("UserId"), Provider);
				
				CHash _FileInfo = FileDetail(FileId, Provider);
				CHash _StorageInfo = StorageDetail(StorageId, Provider);
					
				// For a logged-in user whose Manage value is not 2, the user's own Capacity
				// applies. Otherwise the storage Capacity is the limit. The used amount is always
				// the user's Used.
				long _MaxSpaceUser = _UserInfo.GetInt("Manage") != 2 && _UserInfo.GetInt("UserId") > 0 ? _UserInfo.GetLong("Capacity") : _StorageInfo.GetLong("Capacity");
				long _CurrentSpaceUser = _UserInfo.GetLong("Used");
				
				long _MaxSpace = _StorageInfo.GetLong("Capacity");
				long _CurrentSpace = _StorageInfo.GetLong("Used");
				
				// Storage space is checked before personal space. For example, Capacity 1000 and
				// Used 900 with a file of Length 150 give 1050, which exceeds 1000 and returns
				// code 7.
				if( _CurrentSpace + _FileInfo.GetLong("Length") > _MaxSpace )
				{
					return new CResult(7, "[" + DateTime.Now + "] 存储设备 <label>" + HtmlText(_StorageInfo.GetString("Name")) + "</label> 空间已满");
				}
				
				if( _CurrentSpaceUser + _FileInfo.GetLong("Length") > _MaxSpaceUser )
				{
					return new CResult(6, "[" + DateTime.Now + "] 您的个人空间已满");
				}

				// Result codes here: 0 copied, 1 row insert failed, 2 disk copy failed, 3 no write
				// permission on the target, 4 name clash at the target, 5 file not found. The
				// source needs no edit permission.
				if ( _FileInfo.GetInt("FileId") > 0 )
				{
					CHash _FolderInfo = FolderDetail(ParentId, Provider);
					CHash _StorageOld = StorageDetail(_FileInfo.GetInt("StorageId"), Provider);
					CHash _PathPopem = QueryPathPopem(StorageId, ParentId, Items, Provider);
					
					string _URLPath = QueryPath(ParentId, _StorageInfo, _FolderInfo, Provider);
					
					if ( FileDetail(StorageId, ParentId, _FileInfo.GetString("Name"), Provider).GetInt("FileId") > 0 )
					{
						return new CResult(4, "[" + DateTime.Now + "] 目标路径 <label>" + HtmlText(_URLPath) + "</label> 已存在同名文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label>");
					}

					if ( _PathPopem.GetInt("PopemWrite") > 0 )
					{
						string _Thumb = string.Empty;
						string _Preview = string.Empty;
						string _FileName = string.Empty;
						
						bool _IsUpdate;
						
						// Across storages the disk files are copied under a new generated name, so
						// the copy does not depend on the source's files.
						if ( _StorageOld.GetInt("StorageId") != _StorageInfo.GetInt("StorageId") ) //不同存储设备复制
						{
							_IsUpdate = false;
							
							string _GuidFile = CFile.GetGuidFileName(".");
							
							//复制文件
							if ( CFile.FileCopyTo(_StorageOld.GetString("Path") + _FileInfo.GetString("FileName"), _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile +  _FileInfo.GetString("Extension").ToLower(), true).Result == 0 )
							{
								// The stored FileName is relative to the storage Path: the
								// Extension folder, a backslash, the generated name, then the
								// extension in lower case.
								_FileName = _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower();
								
								//复制预览文件
								if ( CFile.FileCopyTo(_StorageOld.GetString("Path") + _FileInfo.GetString("Preview"), _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" +  _GuidFile + System.IO.Path.GetExtension(_FileInfo.GetString("Preview")).Replace(".", ""), true).Result == 0 )
								{
									_Preview = _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + System.IO.Path.GetExtension(_FileInfo.GetString("Preview")).Replace(".", "");
								}
								
								//复制缩略图片
								if ( CFile.FileCopyTo(CFile.GetPhysicalPath(Items.GetString("_Physical"), _FileInfo.GetString("Thumb")), CFile.GetPhysicalPath(Items.GetString("_Physical"), "Data/Thumb/th_" +  _GuidFile + "jpg" ), true).Result == 0 )
								{
									_Thumb = "Data/Thumb/th_" + _GuidFile + "jpg";
								}
								// Only the main file copy decides success. A missing preview or
								// thumbnail does not stop the row insert.
								_IsUpdate = true;
							}
						}
						else
						{
							// Within one storage the new row points at the same disk files as the
							// source. This sharing is why ExistsFileName guards every physical
							// delete.
							_Thumb = _FileInfo.GetString("Thumb");
							_Preview = _FileInfo.GetString("Preview");
							_FileName = _FileInfo.GetString("FileName");
							
							_IsUpdate = true;
						}
						
						if ( _IsUpdate )
						{
							if ( FileCopyTo(StorageId, ParentId, _URLPath, _Thumb , _Preview, _FileName, Items, _FileInfo, Provider) )
							{
								// The log entry uses the source FileId, not the id of the new
								// copy.
								AppendLog(Items, FileId, _FileInfo.GetString("Name"), Log.ObjectType.File, "用户[{0}]复制文件[{1}]到[" + _URLPath + "]", Provider);
								return new CResult(0, "[" + DateTime.Now + "] 复制文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 成功");
							}
							else
							{
								return new CResult(1, "[" + DateTime.Now + "] 复制文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 失败");
							}	
						}
						else
						{
							return new CResult(2, "[" + DateTime.Now + "] 复制文件 <label>" + HtmlText(_FileInfo["Name"]) + "</label> 失败");
						}
					}
					else
					{
						return new CResult(3, "[" + DateTime.Now + "] 没有目标路径 <label>" + HtmlText(_URLPath) + "</label> 的写入权限");
					}
				}
				else
				{
					return new CResult(5, "[" + DateTime.Now + "] 文件资源不存在或已删除");
				}
			}
		}
		
		//文件夹复制
		static CResult FolderCopyTo(int FolderId, int StorageId, int ParentId, CThread Thread, CHash Items)
		{
			// Result codes: 0 copied, 1 destination folder not set up, 2 no create permission on
			// the target, 3 target inside the folder itself, 4 folder not found. The source needs
			// no edit permission.
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				CHash _FolderInfo = FolderDetail(FolderId, Provider);
				
				if ( _FolderInfo.GetInt("FolderId") > 0 )
				{
					CHash _FolderInfoTarget = FolderDetail(ParentId, Provider);
					CHash _StorageInfo = StorageDetail(StorageId, Provider);	
					CHash _StorageOld = StorageDetail(_FolderInfo.GetInt("StorageId"), Provider);
					CHash _PathPopem = QueryPathPopem(StorageId, ParentId, Items, Provider);
					
					string _URLPath = QueryPath(ParentId, _StorageInfo, _FolderInfoTarget, Provider);
					
					// The same self-or-descendant test as the folder move, based on the target
					// path's prefix.
					if ( _FolderInfo.GetInt("FolderId") == ParentId || ( _FolderInfo.GetInt("StorageId") == StorageId && _URLPath.StartsWith(_FolderInfo.GetString("Path") + _FolderInfo.GetString("Name") + "/") ) )
					{
						return new CResult(3, "[" + DateTime.Now + "] 目标路径 <label>" + HtmlText(_URLPath) + "</label> 不能为文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 自己或其子文件夹");
					}

					if ( _PathPopem.GetInt("PopemCreate") > 0 )
					{
						// The source folder and its children are left in place. Only the
						// destination folder is created or reused, and then filled.
						if ( FolderCopyTo(StorageId, ParentId, _URLPath, Items, _FolderInfo, Provider) )
						{
							CHash _FolderNewInfo = FolderDetail(StorageId, ParentId, _FolderInfo.GetString("Name"), Provider);
							CTable _ResourceList = ResourceList(_FolderInfo.GetInt("FolderId"), Provider);
		
							// Each child is copied into the new FolderId, and each child's result
							// is recorded in the thread state on its own. File children go through
							// the full quota checks one by one.
							for (int i=0; i<_ResourceList.Count; i++)
							{
								if ( _ResourceList[i].GetInt("ResourceType") == 2 )
									SetState(FolderCopyTo(_ResourceList[i].GetInt("ResourceId"), StorageId, _FolderNewInfo.GetInt("FolderId"), Thread, Items), Thread);
								else
									SetState(FileCopyTo(_ResourceList[i].GetInt("ResourceId"), StorageId, _FolderNewInfo.GetInt("FolderId"), Thread, Items), Thread);
							}
							// Code 0 is returned once the destination folder exists, even if
							// individual child copies were refused.
							AppendLog(Items, _FolderNewInfo.GetInt("FolderId"), _FolderNewInfo.GetString("Name"), Log.ObjectType.Folder, "用户[{0}]复制文件夹[{1}]到[" + _URLPath + "]", Provider);
							return new CResult(0, "[" + DateTime.Now + "] 复制文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 成功");

						}
						else
						{
							return new CResult(1, "[" + DateTime.Now + "] 复制文件夹 <label>" + HtmlText(_FolderInfo["Name"]) + "</label> 到 <label>" + HtmlText(_URLPath) + "</label> 失败");
						}
					}
					else
					{
						return new CResult(2, "[" + DateTime.Now + "] 没有目标路径 <label>" + HtmlText(_URLPath) + "</label> 的建目录权限");
					}
				}
				else
				{
					return new CResult(4, "[" + DateTime.Now + "] 文件夹不存在或已删除");
				}
			}
		}



		//图片左旋转
		static CResult ImageTurnLeft(int FileId, bool wmMode, string wmString, CImage.PositionMode wmPosition, CThread Thread, CHash Items)
		{	
			// Checks run in this order: file missing (4), no edit permission (5), unsupported
			// extension (3). After that the rotation runs: output missing (2), row update failed
			// (1), success (0).
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				CHash _FileInfo = FileDetail(FileId, Provider);
				
				if ( _FileInfo.GetInt("FileId") > 0 )
				{
					if ( ResourcePopem(FileId, 3, Items, Provider).GetInt("PopemEdit") <= 0 )
					{
						return new CResult(5, "[" + DateTime.Now + "] 没有图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 的旋转权限");
					}

					// Braces around each name make the test match whole extensions only. For
					// example, "TIF" matches "{TIF}" and is not found as part of "{TIFF}".
					string _ImageType = "{JPEG}{JPG}{GIF}{PNG}{BMP}{TIFF}{TIF}{EMF}{WMF}";						//图片类型常量
					string _CurrentType = _FileInfo.GetString("Extension").ToUpper();							//当前类型
					
					if ( _ImageType.IndexOf("{" + _CurrentType + "}") >= 0 )
					{
						CHash _StorageInfo = StorageDetail(_FileInfo.GetInt("StorageId"), Provider);
						// A fresh generated name means the rotated image is written beside the
						// original rather than over it.
						string _GuidFile = CFile.GetGuidFileName(".");											//创建文件名

						//开始旋转
						CImage.RotateImage(_StorageInfo.GetString("Path") + _FileInfo.GetString("FileName"), CImage.RotateMode.Left, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower());
						
						// Success of the rotation is judged only by whether the output file
						// exists. If it does not, code 2 is returned and the original is left
						// alone.
						if( System.IO.File.Exists(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower()) )
						{	
							// Makes a 560-size scaled copy with a temporary ".pre" suffix. The
							// watermark step below reads this copy and writes the final
							// "pre_<name>jpg" preview.
							CImage.ZoomImage(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower(), 560, false, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre");
							
							if( wmMode )
							{
								CImage.ImageWatermark(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre",wmString, 5, wmPosition, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg");
							}
							else
							{
								// Text mode draws the configured string with white and black
								// colours at size 24.
								CImage.TextWatermark(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre", wmString , "黑体" , 24 , "#FFFFFF" , "#000000", 5 , wmPosition, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg");
							}
							
							// The temporary scaled copy also feeds a 96×96 centred thumbnail under
							// the application's Data\Thumb folder, and is then deleted.
							if( System.IO.File.Exists(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre") )
							{
								//创建预览缩略图
								CImage.CenterImage(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.None, Items.GetString("_Physical") + "Data\\Thumb\\th_" + _GuidFile + "jpg");
								CFile.FileDelete(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre");
							}
							
							//删除原始文件，同一存储设备上的复制文件仍在使用时保留
							if ( !ExistsFileName(_FileInfo.GetInt("StorageId"), _FileInfo.GetString("FileName"), Provider) )
							{
								CFile.FileDelete(CFile.GetPhysicalPath(_StorageInfo.GetString("Path"), _FileInfo.GetString("FileName")));
								CFile.FileDelete(CFile.GetPhysicalPath(_StorageInfo.GetString("Path"), _FileInfo.GetString("Preview")));
								CFile.FileDelete(CFile.GetPhysicalPath(Items.GetString("_Physical"), _FileInfo.GetString("Thumb")));
							}
							
							// The length of the rotated file is stored as the new Length. The
							// update then points Thumb, Preview and FileName at the generated
							// names.
							System.IO.FileInfo fi = new System.IO.FileInfo(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower());
							
							//修改信息
							Provider.RunText("Update DR_FILE Set Thumb='Data/Thumb/th_" + _GuidFile + "jpg',Preview='" + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg',FileName='" + _FileInfo.GetString("Extension") + @"\" + _GuidFile + _FileInfo.GetString("Extension").ToLower() + "',Length=" + fi.Length + " Where FileId=" + FileId, out int _Count);
							
							// Attributes and the log are updated only when the DR_FILE row was
							// rewritten.
							if( _Count > 0 )
							{
								int _TmpWidth = 0;	//宽度
								int _TmpHeight = 0; //高度
									
							
								// Any failure to read the dimensions leaves width and height at 0,
								// and those zeros are still written.
								try
								{
									CImageExif ie = new CImageExif(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower());
									
									_TmpWidth = ie.Width;
									_TmpHeight = ie.Height;
									
									ie.Dispose();
								}catch{}
								// Updates only existing Width and Height attribute rows. A file
								// that has no such rows gets none added.
								Provider.RunText("Update DR_FILE_ATTRIBUTE Set AttributeValue='" + _TmpWidth + "',NumberValue=" + _TmpWidth + " Where AttributeName='Width' And FileId=" + FileId);
								Provider.RunText("Update DR_FILE_ATTRIBUTE Set AttributeValue='" + _TmpHeight + "',NumberValue=" + _TmpHeight + " Where AttributeName='Height' And FileId=" + FileId);
								AppendLog(Items, FileId, _FileInfo.GetString("Name"), Log.ObjectType.File, "用户[{0}]左旋转图片[{1}]", Provider);
								return new CResult(0, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 左旋转成功");
							}
							else
							{
								return new CResult(1, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 信息更新失败");
							}
						}
						else
						{
							return new CResult(2, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 左旋转失败");
						}
					}
					else
					{
						return new CResult(3, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 格式不正确");
					}
				}
				else
				{
					return new CResult(4, "[" + DateTime.Now + "] 图片资源不存在或已删除");
				}
			}
		}
		
		//图片右旋转
		static CResult ImageTurnRight(int FileId, bool wmMode, string wmString, CImage.PositionMode wmPosition, CThread Thread, CHash Items)
		{	
			// Works the same way as ImageTurnLeft, with the same checks and result codes. Only the
			// rotation direction and the log and message text differ.
			using (SqlProvider Provider = new SqlProvider( ((Hashtable)Items)["__ConnectionString"].ToString() ))
			{
				CHash _FileInfo = FileDetail(FileId, Provider);
				
				if ( _FileInfo.GetInt("FileId") > 0 )
				{
					if ( ResourcePopem(FileId, 3, Items, Provider).GetInt("PopemEdit") <= 0 )
					{
						return new CResult(5, "[" + DateTime.Now + "] 没有图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 的旋转权限");
					}

					string _ImageType = "{JPEG}{JPG}{GIF}{PNG}{BMP}{TIFF}{TIF}{EMF}{WMF}";						//图片类型常量
					string _CurrentType = _FileInfo.GetString("Extension").ToUpper();							//当前类型
					
					if ( _ImageType.IndexOf("{" + _CurrentType + "}") >= 0 )
					{
						CHash _StorageInfo = StorageDetail(_FileInfo.GetInt("StorageId"), Provider);
						// A new name on each call, so repeated rotations never overwrite the file
						// the row currently points at.
						string _GuidFile = CFile.GetGuidFileName(".");											//创建文件名

						//开始旋转
						CImage.RotateImage(_StorageInfo.GetString("Path") + _FileInfo.GetString("FileName"), CImage.RotateMode.Right, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower());
						
						// Nothing on disk or in the database changes unless the rotated output was
						// written.
						if( System.IO.File.Exists(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower()) )
						{
							
							// The scaled ".pre" copy is an intermediate file. Both the watermarked
							// preview and the thumbnail are made from it before it is removed.
							CImage.ZoomImage(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower(), 560, false, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre");
							
							if( wmMode )
							{
								CImage.ImageWatermark(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre",wmString, 5, wmPosition, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg");
							}
							else
							{
								CImage.TextWatermark(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre", wmString , "黑体" , 24 , "#FFFFFF" , "#000000", 5 , wmPosition, _StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg");
							}
							
							// The thumbnail is skipped when the scaled copy is missing, but the
							// row is still updated to the new thumbnail name.
							if(System.IO.File.Exists(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre"))
							{
								//创建预览缩略图
								CImage.CenterImage(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre", 96, 96, "#FFFFFF", "#FFFFFF", CImage.PositionMode.None, Items.GetString("_Physical") + "Data\\Thumb\\th_" + _GuidFile + "jpg");
								CFile.FileDelete(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg.pre");
							}
							
							//删除原始文件，同一存储设备上的复制文件仍在使用时保留
							if ( !ExistsFileName(_FileInfo.GetInt("StorageId"), _FileInfo.GetString("FileName"), Provider) )
							{
								CFile.FileDelete(CFile.GetPhysicalPath(_StorageInfo.GetString("Path"), _FileInfo.GetString("FileName")));
								CFile.FileDelete(CFile.GetPhysicalPath(_StorageInfo.GetString("Path"), _FileInfo.GetString("Preview")));
								CFile.FileDelete(CFile.GetPhysicalPath(Items.GetString("_Physical"), _FileInfo.GetString("Thumb")));
							}
							
							System.IO.FileInfo fi = new System.IO.FileInfo(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower());
							
							//修改信息
							Provider.RunText("Update DR_FILE Set Thumb='Data/Thumb/th_" + _GuidFile + "jpg',Preview='" + _FileInfo.GetString("Extension") + "\\pre_" + _GuidFile + "jpg',FileName='" + _FileInfo.GetString("Extension") + @"\" + _GuidFile + _FileInfo.GetString("Extension").ToLower() + "',Length=" + fi.Length + " Where FileId=" + FileId, out int _Count);
							// A row count of 0 returns code 1. By then the new files exist on disk
							// and unshared originals have already been deleted.
							if( _Count > 0 )
							{
								int _TmpWidth = 0;	//宽度
								int _TmpHeight = 0; //高度
									
							
								try
								{
									CImageExif ie = new CImageExif(_StorageInfo.GetString("Path") + _FileInfo.GetString("Extension") + "\\" + _GuidFile + _FileInfo.GetString("Extension").ToLower());
									
									_TmpWidth = ie.Width;
									_TmpHeight = ie.Height;
									
									ie.Dispose();
								}catch{}

								// Dimensions come from the rotated file, so width and height swap
								// relative to the original.
								Provider.RunText("Update DR_FILE_ATTRIBUTE Set AttributeValue='" + _TmpWidth + "',NumberValue=" + _TmpWidth + " Where AttributeName='Width' And FileId=" + FileId);
								Provider.RunText("Update DR_FILE_ATTRIBUTE Set AttributeValue='" + _TmpHeight + "',NumberValue=" + _TmpHeight + " Where AttributeName='Height' And FileId=" + FileId);
								// The placeholders stay unfilled, as in every other log call in
								// this class.
								AppendLog(Items, FileId, _FileInfo.GetString("Name"), Log.ObjectType.File, "用户[{0}]右旋转图片[{1}]", Provider);
								return new CResult(0, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 右旋转成功");
							}
							else
							{
								return new CResult(1, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 信息更新失败");
							}
						}
						else
						{
							return new CResult(2, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 右旋转失败");
						}
					}
					else
					{
						return new CResult(3, "[" + DateTime.Now + "] 图片 <label>" + HtmlText(_FileInfo.GetString("Name")) + "</label> 格式不正确");
					}
				}
				else
				{
					return new CResult(4, "[" + DateTime.Now + "] 图片资源不存在或已删除");
				}
			}
		}

		
		
		
	}
}
