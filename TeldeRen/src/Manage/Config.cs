/*
 * Handles system-wide settings for the administrator. Reset and Modify rewrite the static settings
 * held on Common, but only after the form's VerityId passes Current.VerityId. Both keep robots.txt
 * in the site root in step with the no-robots flag and record the change in DS_LOG through
 * AppendLog. VersionUrl assembles a query string from the application identity, a network
 * adapter's hardware address, the host address and counts supplied by the caller. Stat reruns the
 * database recount procedure. All members are static and share state only through Common and the
 * database.
 */
using System;
using System.IO;
using System.Data;
using System.Security;
using System.Xml.Xsl;
using System.Text;
using System.Management;
using System.Data.SqlClient;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;
using Chukeh.Plus;
using Chukeh.Security;

namespace TeldeRen.Manage
{
    /// <summary>
    /// 系统配置基本类
    /// </summary>
    public class Config
    {
        #region 全局设置

        /// <summary>
        /// 取得连接字符串
        /// </summary>
        /// <param name="Storages">存储区统计</param>
        /// <param name="Folders">文件夹统计</param>
        /// <param name="Files">文件统计</param>
        /// <param name="Tags">标签统计</param>
        /// <param name="Users">用户统计</param>
        /// <returns>连接字符串</returns>
        public static string VersionUrl(int Storages, int Folders, int Files, int Tags, int Users)
        {
            // Stays empty when no IP-enabled adapter is found or the WMI query throws, and the URL
            // is still built with an empty TheId.
            string strMAC = string.Empty;

            // Any failure while reading adapters is swallowed, so this part never makes the method
            // throw.
            try
            {
                ManagementClass MC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection MOC = MC.GetInstances();

                // Every IP-enabled adapter overwrites strMAC, so with several adapters the last
                // one enumerated wins. Colons are stripped, so 00:1A:2B:3C:4D:5E becomes
                // 001A2B3C4D5E.
                foreach (ManagementObject MO in MOC)
                {
                    if ((bool)MO["IPEnabled"])
                    {
                        strMAC = MO["MacAddress"].ToString().Replace(":", "");
                    }
                }
            }
            catch { }

            return "Http://www.telderen.example/Instance/Handler.asp?Version="
                + Common.NUMBER + "&Name="
                + Common.APP_NAME
                + "&TheId=" + strMAC.Replace(":", "0")
                + "&VerityId=" + Common.APP_SERIALID
                + "&RemoteId=" + Current.HostAddress
                + "&Storage=" + Storages
                + "&Folder=" + Folders
                + "&File=" + Files
                + "&Tag=" + Tags
                + "&User=" + Users;
        }
        /// <summary>
        /// 重新统计数据
        /// </summary>
        /// <returns>数据统计结果</returns>
        public static CHash Stat()
        {
            // Executes the ET_ALL_RESTAT procedure and returns the record it yields.
            return ShortSql.Record("EXEC ET_ALL_RESTAT");
        }


        /// <summary>
        /// 恢复默认配置
        /// </summary>
        /// <param name="Forms">提交表单数据</param>
        /// <returns>操作结果</returns>
        public static CResult Reset(CHash Forms)
        {
            // Nothing changes unless Current.VerityId accepts the submitted VerityId; on rejection
            // code 1 is returned and no log entry is written.
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                //删除robots.txt
                CFile.FileDelete(Current.PhysicalPath + "robots.txt");

                //恢复默认设置
                Common.APP_NAME = "示例网络存储管理系统";
                // APP_SERIALID is left untouched, so a reset keeps the current serial, while the
                // four SMTP fields below are cleared to empty strings.
                Common.APP_DEFAULT = true;
                // False matches the deletion of robots.txt above, so the flag and the file agree
                // after a reset.
                Common.APP_DISABLEDROBOT = false;
                Common.APP_UNJOININ = false;
                Common.APP_CANBROSWER = true;
                Common.APP_SMTPSERVER = "";
                Common.APP_SMTPEMAIL = "";
                Common.APP_SMTPUSERNAME = "";
                Common.APP_SMTPPASSWORD = "";

                //插入管理日志
                AppendLog("管理员[{0}]恢复默认系统配置信息");

                // The result of AppendLog is not consulted, so success is reported whenever the
                // VerityId check passed.
                return new CResult(0, "恢复默认配置成功");
            }
            else
            {
                return new CResult(1, "不安全或非法操作，请重试");
            }
        }

        /// <summary>
        /// 修改系统设置
        /// </summary>
        /// <param name="Forms">提交表单数据</param>
        /// <returns>操作结果</returns>
        public static CResult Modify(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // Every setting is overwritten from the form, so a field absent from the
                // submission takes whatever GetString or GetBool yields for a missing key rather
                // than keeping its old value.
                Common.APP_NAME = Forms.GetString("Name");
                Common.APP_SERIALID = Forms.GetString("SerialId");
                Common.APP_DEFAULT = Forms.GetBool("Default");
                Common.APP_DISABLEDROBOT = Forms.GetBool("NoRobots");
                Common.APP_UNJOININ = Forms.GetBool("UnJoinIn");
                Common.APP_CANBROSWER = Forms.GetBool("CanBroswer");
                Common.APP_SMTPSERVER = Forms.GetString("SmtpServer");
                Common.APP_SMTPEMAIL = Forms.GetString("SmtpEmail");
                Common.APP_SMTPUSERNAME = Forms.GetString("SmtpUsername");
                Common.APP_SMTPPASSWORD = Forms.GetString("SmtpPassword");

                //robots.txt处理
                if (Common.APP_DISABLEDROBOT)
                {
                    // Writes rules telling every user agent to stay out of the whole site. The
                    // else branch removes the file, so its presence always mirrors
                    // APP_DISABLEDROBOT after a save.
                    CFile.SetFileText(Current.PhysicalPath + "robots.txt", false, "User-agent: *\r\nDisallow: /");
                }
                else
                {
                    CFile.FileDelete(Current.PhysicalPath + "robots.txt");
                }

                //插入管理日志
                AppendLog("管理员[{0}]修改系统配置信息");

                return new CResult(0, "修改系统配置成功");
            }
            else
            {
                return new CResult(1, "不安全或非法操作，请重试");
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Text">操作描述</param>
        /// <returns>操作结果</returns>
        private static CResult AppendLog(string Text)
        {
            // Builds a DS_LOG row from the current login ticket. OwnerName falls back to Username
            // when Nick is null, and ObjectId is 0 because the configuration is not a numbered
            // object. The Text template is stored as passed, placeholder included.
            CHash Ticket = Common.GetTicket(true);
            CHash Forms = new CHash();
            Forms.Add("OwnerId", Ticket.GetInt("UserId"));
            Forms.Add("OwnerName", Ticket.IsNull("Nick") ? Ticket.GetString("Username") : Ticket.GetString("Nick"));
            Forms.Add("OwnerIP", Ticket.GetString("IP"));
            Forms.Add("ObjectId", 0);
            Forms.Add("ObjectName", "系统配置");
            Forms.Add("ObjectType", (int)Log.ObjectType.Config);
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
