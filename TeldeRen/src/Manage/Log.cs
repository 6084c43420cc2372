/*
 * Defines the object kinds that log rows are tagged with, turns a kind id into a display name, and
 * lists, backs up and deletes rows of DS_LOG. Other manage classes write rows with an ObjectType
 * value from the enum below, and Logs reads them back a page at a time under filters built from
 * its arguments. BackUp and Delete each check the VerityId token first and then act on all rows
 * strictly between two form dates. Logs also hands back, through its out parameter, an HTML
 * fragment describing the active filters for display.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

using Chukeh;
using Chukeh.Data;

namespace TeldeRen.Manage
{
    /// <summary>
    /// 日志类
    /// </summary>
    public class Log
    {
        /// <summary>
        /// 对象类型
        /// </summary>
        public enum ObjectType
        {
            /// <summary>
            /// 文件类型 = 1
            /// </summary>
            Extension = 1,
            /// <summary>
            /// 资源扩展属性 = 2
            /// </summary>
            Attribute,
            /// <summary>
            /// 资源分类 = 3
            /// </summary>
            Class,
            /// <summary>
            /// 用户扩展属性 = 4
            /// </summary>
            Extand,
            /// <summary>
            /// 标签分组 = 5
            /// </summary>
            Group,
            /// <summary>
            /// 用户分组 = 6
            /// </summary>
            Grade,
            /// <summary>
            /// 系统配置  = 7
            /// </summary>
            Config,
            /// <summary>
            /// 管理员  = 8
            /// </summary>
            Manager,
            /// <summary>
            /// 用户  = 9
            /// </summary>
            User,
            /// <summary>
            /// 存储设备  = 10
            /// </summary>
            Storage,
            /// <summary>
            /// 文件夹  = 11
            /// </summary>
            Folder,
            /// <summary>
            /// 文件  = 12
            /// </summary>
            File,
            /// <summary>
            /// 标签  = 13
            /// </summary>
            Tag,
            /// <summary>
            /// 公告  = 14
            /// </summary>
            Notice,
        }

        /// <summary>
        /// 获取对象类型名称
        /// </summary>
        /// <param name="Type">类型</param>
        /// <returns>状态名称</returns>
        public static string ObjectTypeName(object Type)
        {
            // Each case is keyed by the enum's int value, so a renumbered member moves its label
            // with it. Ids outside 1 to 14, and values Base.ToInt cannot read, get the unknown
            // label.
            switch (Base.ToInt(Type))
            {
                case (int)ObjectType.Extension:
                    return "文件类型";
                case (int)ObjectType.Attribute:
                    return "资源扩展属性";
                case (int)ObjectType.Class:
                    return "资源分类";
                case (int)ObjectType.Extand:
                    return "用户扩展属性";
                case (int)ObjectType.Group:
                    return "标签分组";
                case (int)ObjectType.Grade:
                    return "用户分组";
                case (int)ObjectType.Config:
                    return "系统配置";
                case (int)ObjectType.Manager:
                    return "管理员";
                case (int)ObjectType.User:
                    return "用户";
                case (int)ObjectType.Storage:
                    return "存储设备";
                case (int)ObjectType.Folder:
                    return "文件夹";
                case (int)ObjectType.File:
                    return "文件";
                case (int)ObjectType.Tag:
                    return "标签";
                case (int)ObjectType.Notice:
                    return "公告";
                default:
                    return "未知对象";
            }
        }
        /// <summary>
        /// 日志数据集
        /// </summary>
        /// <param name="UserId">用户编号</param>
        /// <param name="GradeId">用户分组编号</param>
        /// <param name="ObjectId">对象编号</param>
        /// <param name="ObjectType">对象类型</param>
        /// <param name="Start">开始日期</param>
        /// <param name="End">结束日期</param>
        /// <param name="PageId">指定用户分页号</param>
        /// <param name="Querys">查询条件</param>
        /// <returns></returns>
        public static CTable Logs(int UserId, int GradeId, int ObjectId, int ObjectType, string Start, string End, int PageId, out string Querys)
        {
            // Querys collects bold HTML pieces that describe the filters, while List collects the
            // SQL conditions that actually filter.
            Querys = string.Empty;
            ArrayList List = new ArrayList();

            // UserId -1 or lower means no owner filter. Zero is still a filter, on rows whose
            // OwnerId is 0, which the label calls anonymous visitors.
            if (UserId > -1)
            {
                List.Add("OwnerId=" + UserId);
                if (UserId == 0)
                {
                    Querys += "<b>匿名访客</b>";
                }
                else
                {
                    // The nickname is HTML encoded because it is placed inside the returned
                    // markup.
                    Querys = Querys + "用户[<b>" + System.Web.HttpUtility.HtmlEncode(Base.ToString(ShortSql.Scalar("DU_USER", "Nick", true, "UserId=" + UserId))) + "</b>]";
                }
            }
            if (GradeId > 0)
            {
                CHash Hash = Grade.Detail(GradeId);
                // A log row matches when its owner sits in this grade or in any grade below it.
                // With a stored Path of "A>" and Name "B", the pattern is 'A>B>%', which catches
                // "A>B>C" but not "A>BC".
                List.Add("Exists(Select * From DU_USER Where UserId=DS_LOG.OwnerId And (GradeId=" + GradeId + " Or GradePath Like '" + Hash.GetString("Path") + Hash.GetString("Name") + ">%'))");
                Querys += "分组[<b>" + Hash["Name"] + "</b>]";
            }
            if (ObjectId > 0)
            {
                List.Add("ObjectId=" + ObjectId);
            }

            // Ids 101 to 104 are not stored object types but text searches on the log message. Any
            // other positive id is matched against the ObjectType column.
            if (ObjectType > 0)
            {
                switch(ObjectType)
                {
                    case 101:
                        List.Add("Text Like '%上传%'");
                        break;
                    case 102:
                        List.Add("Text Like '%权限项目%'");
                        break;
                    case 103:
                        // No leading wildcard here or in 104, so only messages that start with the
                        // word match.
                        List.Add("Text Like '用户%'");
                        break;
                    case 104:
                        List.Add("Text Like '管理员%'");
                        break;
                    default:
                        List.Add("ObjectType=" + ObjectType);
                        break;
                }
                
            }
            if (!Base.IsNull(Start))
            {
                // The date goes through Base.ToDateTime and back into a quoted literal, so only a
                // value that parses as a date reaches the SQL text.
                List.Add("[Time]>='" + Base.ToDateTime(Start) + "'");
                Querys = Querys + "从[<b>" + Base.ToDateTime(Start).ToString("yyyy-MM-dd") + "</b>]";
            }
            else
            {
                // With no Start, no lower time condition is added.
                Querys += "从[<b>三个月前</b>]";
            }
            if (!Base.IsNull(End))
            {
                // One day is added so rows from any time on the End day still pass the <= test,
                // since the parsed End is taken as that day's start.
                List.Add("[Time]<='" + Base.ToDateTime(End).AddDays(1d) + "'");
                Querys = Querys + "到[<b>" + Base.ToDateTime(End).ToString("yyyy-MM-dd") + "</b>]";
            }
            else
            {
                Querys += "到[<b>今天</b>]";
            }

            // The sort order goes in as the last entry, the same position where Extands and
            // Storages pass theirs.
            List.Add("[Time] Desc");
            // Page PageId of the matching rows, 15 rows per page, newest first.
            return ShortSql.List("DS_LOG", PageId, 15, "*", true, (string[])List.ToArray(typeof(string)));
        }

        /// <summary>
        /// 备份日志
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult BackUp(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // Both bounds are exclusive, so a row stamped exactly at BackStart or BackEnd is
                // left out.
                DataSet DataSet = ShortSql.Fill("DS_LOG", "*", true, "[Time]>'" + Forms.GetDateTime("BackStart") + "'", "[Time]<'" + Forms.GetDateTime("BackEnd") + "'");

                string Path = Current.PhysicalPath + @"Data\BackUp\";
                // The file name comes from the current time with '-', '/' and ':' swapped for '_',
                // since ':' and '/' cannot appear in a Windows file name. The millisecond is added
                // so that two backups in the same second get different files.
                DataSet.WriteXml(Path + "Log_" + DateTime.Now.ToString().Replace("-", "_").Replace("/", "_").Replace(":", "_") + "_" + DateTime.Now.Millisecond + ".xml");
                // The schema file is written only the first time, so later backups reuse it and do
                // not overwrite it.
                if (!System.IO.File.Exists(Path + "Log_Table.Schema"))
                {
                    DataSet.WriteXmlSchema(Path + "Log_Table.Schema");
                }
                DataSet.Dispose();

                return new CResult(0, "备份系统日志成功");
            }
            return new CResult(1, "不安全或非法操作，请重试");
        }
        /// <summary>
        /// 删除日志
        /// </summary>
        /// <param name="Forms">表单集</param>
        /// <returns>操作结果</returns>
        public static CResult Delete(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // The bounds are exclusive, as in BackUp. A range that removes no rows returns
                // code 1 rather than success.
                int LogCount = ShortSql.Delete("DS_LOG", true, "[Time]>'" + Forms.GetDateTime("DeleteStart") + "'", "[Time]<'" + Forms.GetDateTime("DeleteEnd") + "'");
                if (LogCount > 0)
                {
                    return new CResult(0, "删除系统日志成功，共有" + LogCount + "条日志被删除");
                }
                return new CResult(1, "删除系统日志失败");
            }
            return new CResult(2, "不安全或非法操作，请重试");
        }
    }
}
