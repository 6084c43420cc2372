/*
 * Returns the DR_STORAGE row with the given StorageId; Folder.Create uses its Name to start a
 * top-level folder's Path.
 */
using System.Web;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;
using Chukeh.Security;
using TeldeRen.Manage;

namespace TeldeRen.Public
{
	public class Storage
	{
		#region "Detail(int Id)*获取存储设备"
		/// <summary>
		/// 获取存储设备
		/// </summary>
		/// <param name="Id">存储设备Id</param>
		public static CHash Detail(int Id)
		{
			return ShortSql.Record("DR_STORAGE","*",true,"StorageId="+Id);
		}
		#endregion

	}
}
