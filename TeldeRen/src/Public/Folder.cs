/*
 * Manages folder rows in DR_FOLDER. A top-level folder's Path is its storage name plus ">". A
 * lower folder's Path is its parent's Path plus the parent's Name plus "/", so in storage "Disk",
 * folder A holding B gives B the Path "Disk>A/". Create and Edit both trim the name and reject a
 * same-named sibling through GetId. After a successful write they run stored procedures and add a
 * DS_LOG row through AppendLog.
 */
using System;
using System.Data;
using System.Web;
using System.IO;
using System.Text;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;
using Chukeh.Security;
using TeldeRen.Manage;

namespace TeldeRen.Public
{
	public class Folder
	{
		#region "GetPopems(int FolderId)*获取文件夹所有权限"
		/// <summary>
		/// 获取文件夹所有权限
		/// </summary>
		/// <param name="FolderId">文件夹Id</param>
		public static CTable GetPopems(int FolderId)
		{
			// ResourceType 2 is the same value that Create passes to ET_POPEM_INIT for a new
			// folder.
			return ShortSql.List("DR_POPEM","*",true,"ResourceId="+FolderId,"ResourceType=2");
		}
		#endregion
		#region "Detail(int Id)*获取文件夹"
		/// <summary>
		/// 获取文件夹
		/// </summary>
		/// <param name="Id">文件夹Id</param>
		public static CHash Detail(int Id)
		{
			// For folder A at Path "Disk>", Childs counts every folder and file whose Path starts
			// with "Disk>A/", at any depth, not just direct children.
			return ShortSql.Record("DR_FOLDER","*,((Select Count(*) From DR_FOLDER F Where F.Path Like DR_FOLDER.Path+DR_FOLDER.Name+'/%') + (Select Count(*) From DR_FILE E Where E.Path Like DR_FOLDER.Path+DR_FOLDER.Name+'/%')) As Childs",true,"FolderId="+Id);
		}
		#endregion
	
		#region "Create(CHash Forms)*新建文件夹"
		public static CResult Create(CHash Forms)
		{
			//不安全或者非法登录
			if(Current.VerityId(Forms.GetString("VerityId"),60)==false)
				return new CResult(5,"不安全或非法操作，请重试");
			
			//清除文件夹名称的空格
			Forms["Name"]=Forms.GetString("Name").Trim();

			// With Id 0, GetId looks for any sibling with this name under the same storage and
			// parent.
			if(GetId(Forms.GetInt("StorageId"),Forms.GetInt("ParentId"),0,Forms.GetString("Name"))>0)
				return new CResult(4,"文件夹["+Forms["Name"]+"]在此路径中已经存在");
			
			CHash Ticket=Personal.Base.Ticket;
			Forms.Add("OwnerId",Ticket.GetInt("UserId"));
			// When the ticket's UserId is not above 0, the owner is recorded as an anonymous
			// visitor with an empty OwnerPath.
			if(Ticket.GetInt("UserId")>0)
			{
				Forms.Add("OwnerName",(Ticket.IsNull("Nick")?Ticket.GetString("Username"):Ticket.GetString("Nick")));
				// GradePath "Staff>" with GradeName "Dev" gives "Staff>Dev>"; with no GradeName,
				// only GradePath remains.
				Forms.Add("OwnerPath",Ticket.GetString("GradePath")+Ticket.GetString("GradeName")+(Ticket.IsNull("GradeName")?"":">"));
			}
			else
			{
				Forms.Add("OwnerName","匿名访客");
				Forms.Add("OwnerPath","");
			}

			Forms.Add("OwnerIP",Ticket.GetString("IP"));

			if(Forms.GetInt("ParentId")>0)
			{
				CHash Parent=Detail(Forms.GetInt("ParentId"));
				Forms.Add("Path",Parent["Path"]+string.Empty+Parent["Name"]+"/");
			}
			else
				Forms.Add("Path",Storage.Detail(Forms.GetInt("StorageId"))["Name"]+">");

			if(ShortSql.Insert("DR_FOLDER",Forms)>0)
			{
				// The insert's result is only compared with 0, so the new FolderId is looked up
				// again by storage, parent and name, and this lookup must come after the insert.
				int FolderId=GetId(Forms.GetInt("StorageId"),Forms.GetInt("ParentId"),0,Forms.GetString("Name"));
				//新建文件夹，继承文件夹的权限；初始化文件夹的权限，文件夹新建者为所有者，有所有权限。
				ShortSql.Query("EXEC ET_POPEM_INIT "+Ticket.GetInt("UserId")+","+FolderId+",2,"+Forms.GetInt("StorageId")+","+Forms.GetInt("ParentId"));
				//更新资源及会员资源大小
				ShortSql.Query("EXEC ET_RESOURCE_UPDATE "+Forms.GetInt("StorageId")+","+Forms.GetInt("ParentId")+","+Ticket.GetInt("UserId"));
				//新建文件夹日志.
				AppendLog(FolderId,Forms.GetString("Name"),"用户[{0}]新建文件夹[{1}]");
				return new CResult(0,"新建文件夹["+Forms["Name"]+"]成功");
			}
			else
				return new CResult(1,"新建文件夹["+Forms["Name"]+"]失败");
		}
		#endregion
		#region "Edit(CHash Forms)*编辑文件夹"
		public static CResult Edit(CHash Forms)
		{
			//不安全或者非法登录
			if(Current.VerityId(Forms.GetString("VerityId"),60)==false)
				return new CResult(4,"不安全或非法操作，请重试");

			CHash Record=Detail(Forms.GetInt("FolderId"));
			if(Record.GetInt("FolderId")<=0)
				return new CResult(3,"文件夹不存在或已删除");
			
			//清除文件夹名称的空格
			Forms["Name"]=Forms.GetString("Name").Trim();

			// Passing the folder's own Id excludes it, so saving without a rename does not count
			// as a clash.
			if(GetId(Record.GetInt("StorageId"),Record.GetInt("ParentId"),Forms.GetInt("FolderId"),Forms.GetString("Name"))>0)
				return new CResult(2,"文件夹["+Forms["Name"]+"]在此路径中已经存在");

			if(ShortSql.Update("DR_FOLDER",Forms)>0)
			{
				//更新文件夹相关，文件夹及其子文件夹，文件夹中的文件及其子文件夹。
				ShortSql.Query("EXEC ET_FOLDER_MODIFY '"+SafeSql(Forms.GetString("Name"))+"','"+SafeSql(Record.GetString("Path")+Record.GetString("Name"))+"/','"+SafeSql(Record.GetString("Path")+Forms.GetString("Name"))+"/'");
				
				AppendLog(Forms.GetInt("FolderId"),Forms.GetString("Name"),"用户[{0}]编辑文件夹[{1}]信息");
				return new CResult(0,"编辑文件夹["+Forms["Name"]+"]信息成功");
			}
			else
				return new CResult(1,"编辑文件夹["+Forms["Name"]+"]信息失败");
		}
		#endregion

		#region "GetId(int StorageId,int FolderId,int Id,string Name)*获取文件夹Id"
		/// <summary>
		/// 获取文件夹Id
		/// </summary>
		/// <param name="StorageId">文件夹所在的存储设备Id</param>
		/// <param name="FolderId">文件夹所在的文件夹Id</param>
		/// <param name="Id">文件夹Id，大于0则为编辑，等于0则为新建</param>
		/// <param name="Name">文件夹名称</param>
		private static int GetId(int StorageId,int FolderId,int Id,string Name)
		{
			// Callers treat any result above 0 as an existing same-named folder.
			if(Id>0)
				return Base.ToInt(ShortSql.Scalar("DR_FOLDER","FolderId",true,"FolderId<>"+Id,"StorageId="+StorageId,"ParentId="+FolderId,"Name='"+SafeSql(Name)+"'"));
			return Base.ToInt(ShortSql.Scalar("DR_FOLDER","FolderId",true,"StorageId="+StorageId,"ParentId="+FolderId,"Name='"+SafeSql(Name)+"'"));
		}
		#endregion

		#region "SafeSql(string Value)*转义SQL字符串"
		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string SafeSql(string Value)
		{
			// Doubles each single quote, so O'Neil becomes O''Neil; null is returned as null.
			return Value==null?null:Value.Replace("'","''");
		}
		#endregion

		#region "AppendLog(int Id,string Name,string Text)*添加日志"
		/// <summary>
		/// 添加日志
		/// </summary>
		private static CResult AppendLog(int Id,string Name,string Text)
		{
			CHash Ticket=Common.GetTicket(true);
			CHash Form=new CHash();
			Form.Add("OwnerId",Ticket.GetInt("UserId"));
			Form.Add("OwnerName",(Ticket.IsNull("Nick")?Ticket.GetString("Username"):Ticket.GetString("Nick")));
			Form.Add("OwnerIP",Ticket.GetString("IP"));
			Form.Add("ObjectId",Id);
			Form.Add("ObjectName",Name);
			Form.Add("ObjectType",(int)Log.ObjectType.Folder);
			// Text is stored as given, and its {0} and {1} placeholders are not filled in here.
			Form.Add("Text",Text);
			if(ShortSql.Insert("DS_LOG",Form)>0)
				return new CResult(0,"插入新日志成功");
			return new CResult(1,"插入新日志失败");
		}
		#endregion
	}
}
