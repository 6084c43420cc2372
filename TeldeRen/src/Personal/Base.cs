/*
 * Lets the signed-in user change their own DU_USER row: profile (birthday, nick, extended items),
 * email and password, and avatar image upload or removal. Each operation first passes
 * Current.VerityId, then reads the user row through the Ticket property, which looks the user up
 * again by the ticket's UserId. It updates only that user's row and finally writes a DS_LOG entry
 * typed as Log.ObjectType.User through AppendLog.
 */
using System;
using System.IO;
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

namespace TeldeRen.Personal
{
    /// <summary>
    /// 个人信息基本类
    /// </summary>
    public class Base
    {
        #region 数据获取区

        /// <summary>
        /// 获取用户详细信息
        /// </summary>
        /// <returns>用户详细信息</returns>
        public static CHash Ticket
        {
            get
            {
                // Each read queries User.Detail again, so the operations copy it once into the
                // local UserRow and reuse it.
                return TeldeRen.Manage.User.Detail(Common.GetTicket(true).GetInt("UserId"));
            }
        }

        #endregion

        #region 操作函数区

        /// <summary>
        /// 修改个人基本资料
        /// </summary>
        /// <param name="Forms">提交表单数据</param>
        /// <returns>操作结果</returns>
        public static CResult SetInfo(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                // A row whose UserId is not positive means the account no longer exists; the
                // operation then returns code 3.
                CHash UserRow = Ticket;
                if (UserRow.GetInt("UserId") > 0)
                {
                    //处理出生日期
                    string Birthday = Forms["BirthdayYear"] + "-" + Forms["BirthdayMonth"] + "-" + Forms["BirthdayDay"];
                    DateTime DefaultTime = DateTime.Now;
                    // Unparseable input falls back to tomorrow, which fails the test below.
                    // Birthday is therefore left out of the update, as it is for any future date.
                    DateTime NewBirthday = Chukeh.Base.ToDateTime(Birthday, DefaultTime.AddDays(1));
                    CHash InfoRow = new CHash();
                    if (NewBirthday < DateTime.Now)
                    {
                        InfoRow.Add("Birthday", NewBirthday);
                    }

                    //检查昵称是否留空
                    if (Forms.IsNull("Nick"))
                    {
                        // An empty nick is replaced by the username, so the stored Nick is never
                        // left empty by this method.
                        Forms["Nick"] = UserRow["Username"];
                    }
                    InfoRow.Add("Nick", Forms["Nick"]);

                    //保存记录
                    if (ShortSql.Update("DU_USER", InfoRow, true, "UserId=" + UserRow.GetInt("UserId")) > 0)
                    {
                        CHash FollowHash = new CHash();
                        // The extended items are copied from Current.Querys by the "Extand_Item_"
                        // prefix, not from Forms.
                        Current.Querys.CopyByPrefix("Extand_Item_", ref FollowHash);
                        // Extended items are written only after the main update succeeded.
                        TeldeRen.Manage.User.SetExtand(UserRow, FollowHash);

                        //插入管理日志
                        AppendLog(UserRow.GetInt("UserId"), Forms.GetString("Nick"), "用户[{0}]编辑基本资料");

                        return new CResult(0, "编辑基本资料成功");
                    }
                    else
                    {
                        return new CResult(1, "编辑基本资料失败");
                    }
                }
                else
                {
                    return new CResult(3, "当前用户已删除或不存在");
                }


            }
            else
            {
                return new CResult(4, "不安全或非法操作，请重试");
            }
        }


        /// <summary>
        /// 修改密码安全设置
        /// </summary>
        /// <param name="Forms">提交表单数据</param>
        /// <returns>操作结果</returns>
        public static CResult SetSafe(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash UserRow = Ticket;
                if (UserRow.GetInt("UserId") > 0)
                {

                    // The stored password is DES-encrypted, so the old password is checked against
                    // its decrypted form; a mismatch returns code 3 before the email is checked.
                    if (Forms.GetString("OldPassword") != DES.Decrypt(UserRow.GetString("Password")))
                    {
                        return new CResult(3, "您提供的旧密码不正确");
                    }
                    else if (TeldeRen.Manage.User.Detail(UserRow.GetInt("UserId"), Forms.GetString("Email")).GetInt("UserId") > 0)
                    {
                        return new CResult(2, "电子邮箱[" + Forms.GetString("Email") + "]已被使用");
                    }
                    else
                    {
                        //组合数据
                        CHash PasswordRow = new CHash();
                        PasswordRow.Add("Email", Forms["Email"]);
                        // The new password is stored with DES.Encrypt, which keeps it readable by
                        // the Decrypt comparison above.
                        PasswordRow.Add("Password", DES.Encrypt(Forms["Password"].ToString()));

                        //修改记录
                        if (ShortSql.Update("DU_USER", PasswordRow, true, "UserId=" + UserRow.GetInt("UserId")) > 0)
                        {
                            //插入管理日志
                            AppendLog(UserRow.GetInt("UserId"), UserRow.GetString("Username"), "用户[{0}]密码安全设置");

                            return new CResult(0, "密码安全设置成功");
                        }
                        else
                        {
                            return new CResult(1, "密码安全设置失败");
                        }
                    }
                }
                else
                {
                    return new CResult(4, "当前用户已删除或不存在");
                }
            }
            else
            {
                return new CResult(5, "不安全或非法操作，请重试");
            }
        }

        /// <summary>
        /// 修改头像设置
        /// </summary>
        /// <param name="Forms">提交表单数据</param>
        /// <returns>操作结果</returns>
        public static CResult SetHeader(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash UserRow = Ticket;
                if (UserRow.GetInt("UserId") > 0)
                {
                    //获取文件名
                    string HeaderFileName = CFile.GetGuidFileName(".jpg");
                    //获取物理路径
                    string HeaderFileFull = Chukeh.Current.PhysicalPath + "Data\\Header\\Header_" + HeaderFileName;

                    //保存图片
                    Chukeh.Current.SavePostedHeader(HeaderFileFull, true, Forms.GetInt("CutTop"), Forms.GetInt("CutLeft"), 120, "Header");
                    // Success of the save is judged only by the file existing afterwards, not by a
                    // return value.
                    if (System.IO.File.Exists(HeaderFileFull))
                    {
                        //删除原有图片
                        if (!UserRow.IsNull("Header"))
                        {
                            // The old avatar is removed only after the new file exists, so a
                            // failed save leaves the previous image in place. The stored relative
                            // path is prefixed with "~" before being mapped to a physical path.
                            Chukeh.IO.CFile.FileDelete(Chukeh.IO.CFile.GetPhysicalPath("~" + UserRow.GetString("Header")));
                        }

                        // The row stores a web-style relative path with forward slashes, while the
                        // file was written with backslashes.
                        if (ShortSql.Update("DU_USER", "Header=Data/Header/Header_" + HeaderFileName, true, "UserId=" + UserRow.GetInt("UserId")) > 0)
                        {
                            //插入管理日志
                            AppendLog(UserRow.GetInt("UserId"), UserRow.GetString("Username"), "用户[{0}]修改头像图片");

                            return new CResult(0, "修改用户头像成功");
                        }
                        else
                        {
                            return new CResult(1, "修改用户头像失败");
                        }
                    }
                    else
                    {
                        return new CResult(2, "保存头像图片失败");
                    }
                }
                else
                {
                    return new CResult(3, "当前用户已删除或不存在");
                }


            }
            else
            {
                return new CResult(4, "不安全或非法操作，请重试");
            }
        }

        /// <summary>
        /// 删除头像设置
        /// </summary>
        /// <param name="Forms">提交表单数据</param>
        /// <returns>操作结果</returns>
        public static CResult ClearHeader(CHash Forms)
        {
            if (Current.VerityId(Forms.GetString("VerityId"), 60))
            {
                CHash UserRow = Ticket;
                if (UserRow.GetInt("UserId") > 0)
                {
                    //删除原有图片
                    if (!UserRow.IsNull("Header"))
                    {
                        // A missing Header value skips deletion, so clearing an account with no
                        // avatar only runs the update.
                        Chukeh.IO.CFile.FileDelete(Chukeh.IO.CFile.GetPhysicalPath("~" + UserRow.GetString("Header")));
                    }

                    // "Header=" with nothing after it sets the column to an empty value.
                    if (ShortSql.Update("DU_USER", "Header=", true, "UserId=" + UserRow.GetInt("UserId")) > 0)
                    {
                        //插入管理日志
                        AppendLog(UserRow.GetInt("UserId"), UserRow.GetString("Username"), "用户[{0}]清除头像图片");

                        return new CResult(0, "清除用户头像成功");
                    }
                    else
                    {
                        return new CResult(1, "清除用户头像失败");
                    }
                }
                else
                {
                    return new CResult(2, "当前用户已删除或不存在");
                }


            }
            else
            {
                return new CResult(3, "不安全或非法操作，请重试");
            }
        }

        #endregion

        #region 其它操作区

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Id">操作编号</param>
        /// <param name="Username">当前登录用户</param>
        /// <param name="Text">操作描述</param>
        /// <returns>操作结果</returns>
        public static CResult AppendLog(int Id, string Username, string Text)
        {
            // ObjectName receives whatever the caller passes, which is a nick or a username in
            // this class. The owner is read from a fresh ticket rather than from UserRow.
            CHash Ticket = Common.GetTicket(true);
            CHash Forms = new CHash();
            Forms.Add("OwnerId", Ticket.GetInt("UserId"));
            Forms.Add("OwnerName", (Ticket.IsNull("Nick") ? Ticket.GetString("Username") : Ticket.GetString("Nick")));
            Forms.Add("OwnerIP", Ticket.GetString("IP"));
            Forms.Add("ObjectId", Id);
            Forms.Add("ObjectName", Username);
            Forms.Add("ObjectType", (int)TeldeRen.Manage.Log.ObjectType.User);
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
