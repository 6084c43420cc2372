/*
 * Manages storage devices, which are directory paths stored in DR_STORAGE, and the albums in
 * DR_POPEM that hang off them. Create, Modify and Delete each check the VerityId token, then the
 * existing row, then name and path uniqueness, then write, and only after a successful write call
 * a stored procedure and log the action through AppendLog. Paths are kept with one trailing
 * backslash and capacities in bytes, and the path's access state is worked out again on every
 * save. Every name or path placed inside a quoted SQL literal first passes through SqlText.
 */
namespace TeldeRen.Manage {
	#region 引  用
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Data;
	using System.Text;
	using System.Web;

	using Chukeh;
	using Chukeh.Data;
	using Chukeh.IO;
	#endregion

	#region 存储设备管理
	public class Storage {
		/// <summary>
		/// 获取存储设备路径状态
		/// </summary>
		/// <param name="State">存储设备路径状态值</param>
		/// <returns>存储设备路径状态</returns>
		public static string StateName(Object State) {
			// Only 1 to 3 name a missing right. Every other value, 0 included, reads as full
			// control.
			switch (Base.ToInt(State)) {
				case 1:
					return "无此路径文件写入，改写权限";
				case 2:
					return "无此路径文件创建文件夹权限";
				case 3:
					return "无此路径访问权限";
				default:
					return "拥有此路径完全控制权限";
			}
		}
		/// <summary>
		/// 获取存储设备占用情况
		/// </summary>
		/// <param name="Capacity">存储设备容量</param>
		/// <param name="Used">存储设备已使用容量</param>
		/// <returns>存储设备占用情况</returns>
		public static string PrecentName(Object Capacity,Object Used) {
			Double capacity = Base.ToLong(Capacity);
			Double used = Base.ToLong(Used);
			// Percent used, rounded to two places. Capacity 2048 and Used 512 give 512 * 100 /
			// 2048 = 25. A capacity of zero or less returns "0" and skips the division.
			return capacity > 0 ? (Math.Round(used * 100 / capacity, 2)).ToString() : "0";
		}
		/// <summary>
		/// 获取存储设备容量文本值 
		/// </summary>
		/// <param name="Capacity">存储设备容量</param>
		/// <returns>存储设备容量文本值</returns>
		public static string CapacityName(Object Capacity) {
			return Base.ToSize(Base.ToLong(Capacity));
		}
		/// <summary>
		/// 获取存储设备列表
		/// </summary>
		/// <returns>存储设备列表</returns>
		public static CTable Storages() {
			return ShortSql.List("DR_STORAGE","*",true,"Name Asc");
		}
		/// <summary>
		/// 获取存储设备详细资料
		/// </summary>
		/// <param name="Id">存储设备标识</param>
		/// <returns>存储设备资料</returns>
		public static CHash Detail(Int32 Id) {
			return ShortSql.Record("DR_STORAGE","*",true,"StorageId="+Id);
		}
		/// <summary>
		/// 获取指定存储设备下的相册列表
		/// </summary>
		/// <param name="StorageId">存储设备标识</param>
		/// <returns>相册列表</returns>
		public static CTable GetPopems(Int32 StorageId) {
			// A ticket whose Manage value is 2 sees locked albums too. Any other ticket sees only
			// Lock=0. ResourceType=1 limits the list to albums owned by a storage device.
			if (Common.GetTicket(true).GetInt("Manage") == 2) {
				return ShortSql.List("DR_POPEM","*",true,"ResourceId="+StorageId,"ResourceType=1");
			} else {
				return ShortSql.List("DR_POPEM","*",true,"ResourceId="+StorageId,"ResourceType=1","Lock=0");
			}
		}
		/// <summary>
		/// 创建存储设备
		/// </summary>
		/// <param name="Forms">存储设备资料</param>
		/// <returns>处理结果</returns>
		public static CResult Create(CHash Forms) {
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				Forms["Name"] = Forms.GetString("Name").Trim();
				if (GetIdByName(0,Forms.GetString("Name")) > 0) {
					return new CResult(4,"存储设备["+Forms["Name"]+"]已经存在");
				} else {
					CHash Ticket = Common.GetTicket(true);
					// The backslash test runs before Trim, so "D:\data" and "D:\data\" both end as
					// "D:\data\" and then collide in the path check below.
					Forms["Path"] = (Forms.GetString("Path").EndsWith("\\")) ? (Forms.GetString("Path").Trim()) : (Forms.GetString("Path").Trim()+"\\");
					// The form gives capacity in megabytes, which is stored in bytes. An input of
					// 500 becomes 500 * 1024 * 1024 = 524288000.
					Forms["Capacity"] = Forms.GetLong("Capacity") * 1024 * 1024;
					Forms.Add("OwnerId",Ticket.GetInt("UserId"));
					Forms.Add("OwnerName",(Ticket.IsNull("Nick")) ? (Ticket.GetString("Username")) : (Ticket.GetString("Nick")));
					Forms.Add("OwnerIP",Ticket.GetString("IP"));
					// State holds the value shown by StateName. It is worked out from the
					// normalized path before the row is saved.
					Forms.Add("State",CFile.PathState(Forms.GetString("Path")).Result);
					if (GetIdByPath(0,Forms.GetString("Path")) > 0) {
						return new CResult(3,"存储设备路径["+Forms["Path"]+"]已经存在");
					} else {
						// The directory has to exist now. Otherwise nothing is inserted and code 2
						// is returned.
						if (Directory.Exists(Forms.GetString("Path"))) {
							if (ShortSql.Insert("DR_STORAGE",Forms) > 0) {
								// Insert gives a row count, not the new key, so the id is read
								// back by the path, which the check above keeps unique.
								Int32 StorageId = GetIdByPath(0,Forms.GetString("Path"));
								// Both ids are ints, so they join into the command as digits only.
								// The 1 is the same resource type that GetPopems filters on.
								ShortSql.Query("EXEC ET_POPEM_INIT "+Common.GetTicket(true).GetInt("UserId")+","+StorageId+",1,0,0");
								AppendLog(StorageId,Forms.GetString("Name"),"管理员[{0}]创建新存储设备[{1}]");
								return new CResult(0,"创建新存储设备成功");
							} else {
								return new CResult(1,"创建新存储设备失败");
							}
						} else {
							return new CResult(2,"存储设备路径不存在或无访问权限");
						}
					}
				}
			} else {
				return new CResult(5,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 修改存储设备
		/// </summary>
		/// <param name="Forms">存储设备资料</param>
		/// <returns>处理结果</returns>
		public static CResult Modify(CHash Forms) {
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				CHash Storage = Detail(Forms.GetInt("StorageId"));
				if (Storage.GetInt("StorageId") > 0) {
					Forms["Name"] = Forms.GetString("Name").Trim();
					if (GetIdByName(Forms.GetInt("StorageId"),Forms.GetString("Name")) > 0) {
						return new CResult(3,"存储设备["+Forms["Name"]+"]已经存在");
					} else {
						// Normalized the same way as in Create. Modify does not check that the
						// directory exists, but State is recalculated, so a missing path is still
						// recorded there.
						Forms["Path"] = (Forms.GetString("Path").EndsWith("\\")) ? (Forms.GetString("Path").Trim()) : (Forms.GetString("Path").Trim()+"\\");
						Forms["Capacity"] = Forms.GetLong("Capacity") * 1024 * 1024;
						Forms["State"] = CFile.PathState(Forms.GetString("Path")).Result;
						if (GetIdByPath(Forms.GetInt("StorageId"),Forms.GetString("Path")) > 0) {
							return new CResult(2,"存储设备路径["+Forms["Path"]+"]已经存在");
						} else {
							if (ShortSql.Update("DR_STORAGE",Forms,true,"StorageId="+Forms.GetInt("StorageId")) > 0) {
								// The stored procedure gets the name from the row loaded before
								// the update, so it receives the old name while the log below
								// records the new one.
								ShortSql.Query("EXEC ET_STORAGE_MODIFY "+Forms.GetInt("StorageId")+", '"+SqlText(Storage.GetString("Name"))+"'");
								AppendLog(Forms.GetInt("StorageId"),Forms.GetString("Name"),"管理员[{0}]修改存储设备[{1}]信息");
								return new CResult(0,"修改存储设备信息成功");
							} else {
								return new CResult(1,"修改存储设备信息失败");
							}
						}
					}
				} else {
					return new CResult(4,"您选择的存储设备已删除或不存在");
				}
			} else {
				return new CResult(5,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 删除存储设备
		/// </summary>
		/// <param name="Forms">存储设备资料</param>
		/// <returns>处理结果</returns>
		public static CResult Delete(CHash Forms) {
			if (Current.VerityId(Forms.GetString("VerityId"),60)) {
				CHash Storage = Detail(Forms.GetInt("StorageId"));
				if (Storage.GetInt("StorageId") > 0) {
					// Albums are cleared only after the device row is deleted. Their result does
					// not change the returned code.
					if (ShortSql.Delete("DR_STORAGE",true,"StorageId="+Forms.GetInt("StorageId")) > 0) {
						ShortSql.Query("EXEC ET_POPEM_CLEAR "+Forms.GetInt("StorageId")+",1");
						// The name comes from the row loaded before the delete.
						AppendLog(Forms.GetInt("StorageId"),Storage.GetString("Name"),"管理员[{0}]删除存储设备[{1}]");
						return new CResult(0,"删除存储设备成功");
					} else {
						return new CResult(1,"删除存储设备失败");
					}
				} else {
					return new CResult(2,"您选择的存储设备已删除或不存在");
				}
			} else {
				return new CResult(3,"不安全或非法操作，请重试");
			}
		}
		/// <summary>
		/// 通过指定名称获取存储设备ID
		/// </summary>
		/// <param name="Id">存储设备ID</param>
		/// <param name="Name">存储设备名称</param>
		/// <returns>存储设备ID</returns>
		private static Int32 GetIdByName(Int32 Id,String Name) {
			// A positive Id leaves that row out of the search, so a device saved with its own
			// unchanged name is not counted as a duplicate. Id 0 searches every row. No match
			// reads as a value that the callers' > 0 test treats as none.
			if (Id > 0) {
				return Base.ToInt(ShortSql.Scalar("DR_STORAGE","StorageId",true,"StorageId<>"+Id,"Name='"+SqlText(Name)+"'"));
			} else {
				return Base.ToInt(ShortSql.Scalar("DR_STORAGE","StorageId",true,"Name='"+SqlText(Name)+"'"));
			}
		}
		/// <summary>
		/// 通过指定路径获取存储设备ID
		/// </summary>
		/// <param name="Id">存储设备ID</param>
		/// <param name="Path">存储设备路径</param>
		/// <returns>存储设备ID</returns>
		private static Int32 GetIdByPath(Int32 Id,String Path) {
			// Same exclusion rule as GetIdByName, applied to the normalized path.
			if (Id > 0) {
				return Base.ToInt(ShortSql.Scalar("DR_STORAGE","StorageId",true,"StorageId<>"+Id,"Path='"+SqlText(Path)+"'"));
			} else {
				return Base.ToInt(ShortSql.Scalar("DR_STORAGE","StorageId",true,"Path='"+SqlText(Path)+"'"));
			}
		}
		/// <summary>
		/// 转义SQL字符串值
		/// </summary>
		/// <param name="Value">字符串值</param>
		/// <returns>转义后的字符串值</returns>
		private static String SqlText(String Value) {
			// A null value gives an empty string, and single quotes are doubled so the text stays
			// inside one quoted SQL literal.
			return (Value == null) ? (String.Empty) : (Value.Replace("'","''"));
		}
		/// <summary>
		/// 记录存储设备相关日志
		/// </summary>
		/// <param name="Id">存储设备ID</param>
		/// <param name="Name">存储设备名称</param>
		/// <param name="Text">日志内容模板</param>
		/// <returns>处理结果</returns>
		private static CResult AppendLog(Int32 Id,String Name,String Text) {
			// The entry is tied to the signed-in administrator from the ticket, using the nickname
			// and falling back to the username when Nick is null.
			CHash Ticket = Common.GetTicket(true);
			CHash Forms = new CHash();
			Forms.Add("OwnerId",Ticket.GetInt("UserId"));
			Forms.Add("OwnerName",(Ticket.IsNull("Nick")) ? (Ticket.GetString("Username")) : (Ticket.GetString("Nick")));
			Forms.Add("OwnerIP",Ticket.GetString("IP"));
			Forms.Add("ObjectId",Id);
			Forms.Add("ObjectName",Name);
			// Storage is 10 in Log.ObjectType, so Log.Logs can filter these entries by that type.
			Forms.Add("ObjectType",(int)Log.ObjectType.Storage);
			// Stored as a template with {0} for the administrator and {1} for the device name. It
			// is not formatted here.
			Forms.Add("Text",Text);
			if (ShortSql.Insert("DS_LOG",Forms) > 0) {
				return new CResult(0,"插入新日志成功");
			} else {
				return new CResult(1,"插入新日志失败");
			}
		}
	}
	#endregion
}
