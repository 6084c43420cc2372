/*
 * Handles member sign-in, sign-out, registration and password recovery against DU_USER, and
 * records successful steps through AppendLog as DS_LOG rows of object type User. Passwords are
 * stored DES-encrypted. JoinIn encrypts the submitted password, SignIn compares the decrypted
 * stored value with the submitted text, and Forget decrypts it into the mail. SignIn, JoinIn and
 * Forget first check the form's VerityId. Results are CResult codes where 0 means success.
 */
using System;
using System.Data;
using System.Web;
using System.Management;
using Chukeh;
using Chukeh.Data;
using Chukeh.Net;
using Chukeh.IO;
using Chukeh.Security;
using TeldeRen.Manage;
 
namespace TeldeRen.Public
{
	public class Member
	{
		#region "SignIn(CHash Forms)*会员登录"
		public static CResult SignIn(CHash Forms)
		{
			//不安全或者非法登录
			if(Current.VerityId(Forms.GetString("VerityId"),60)==false)
				return new CResult(4,"不安全或非法操作，请重试");
			
			CHash Record=User.Detail(Forms.GetString("Username"));
			
			// Codes: 3 unknown user, 2 wrong password, 1 frozen account (State 2), -1 first
			// sign-in, 0 normal sign-in.
			if(Record.GetInt("UserId") > 0)
			{
				if(DES.Decrypt(Record.GetString("Password"),null)==Forms.GetString("Password"))
				{
					if(Record.GetInt("State") == 2)
						return new CResult(1,"您的帐号已被冻结，请联系管理员");
					else
					{
						// The log is written before SetTicket, so its owner comes from whatever
						// ticket exists before this sign-in.
						AppendLog(Record.GetInt("UserId"),Record.GetString("Nick"),"用户[{1}]登录系统");
					
						if(Record.GetInt("State") == 0)	//初次登录状态为0，修改状态为登录
						{
							// Setting State to 1 here means the next sign-in takes the normal
							// branch.
							ShortSql.Update("DU_USER","State=1,Last="+DateTime.Now+",IP="+Current.UserAddress,true,"Username='"+SafeSql(Forms.GetString("Username"))+"'");
							//读取会员票据信息
							Common.SetTicket(Forms.GetString("Remember") == "Remember",Record.GetInt("UserId"),Record.GetString("Username"),Record.GetString("Nick"),Record.GetInt("GradeId"),Record.GetInt("Manage"),Record.GetInt("SetNotice"),Record.GetInt("SetTags"),Record.GetInt("SetFiles"),Record.GetInt("SetUsers"),Record.GetInt("SetBase"));
							return new CResult(-1,"这是您初次登录本系统，请先初始化您的个人资料");
						}
						else
						{
							ShortSql.Update("DU_USER","Last="+DateTime.Now+",IP="+Current.UserAddress,true,"Username='"+SafeSql(Forms.GetString("Username"))+"'");
							//读取会员票据信息
							Common.SetTicket(Forms.GetString("Remember") == "Remember",Record.GetInt("UserId"),Record.GetString("Username"),Record.GetString("Nick"),Record.GetInt("GradeId"),Record.GetInt("Manage"),Record.GetInt("SetNotice"),Record.GetInt("SetTags"),Record.GetInt("SetFiles"),Record.GetInt("SetUsers"),Record.GetInt("SetBase"));
							return new CResult(0,"登录成功");
						}
					}
				}
				else
					return new CResult(2,"您输入的密码不正确");
			}
			else
				return new CResult(3,"用户名["+Forms["Username"]+"]不存在");
		}
		#endregion
		#region "SignOut(CHash Forms)*退出登录"
		public static CResult SignOut(CHash Forms)
		{
			CHash Ticket=Common.GetTicket(true);
			// The log is written before the session is cleared and the ticket cookie is set to
			// null.
			AppendLog(Ticket.GetInt("UserId"),Ticket.GetString("Nick"),"用户[{1}]登出系统");
			Current.SessionClear();
			Current.Cookie(Common.TICKETSESSION,null,DateTime.Now.AddHours(1));
			return new CResult(0,"用户登出成功");
		}
		#endregion
		#region "JoinIn(CHash Forms)*会员加入"
		public static CResult JoinIn(CHash Forms)
		{
			//不安全或者非法登录
			if(Current.VerityId(Forms.GetString("VerityId"),60)==false)
				return new CResult(4,"不安全或非法操作，请重试");
			
			int Capacity=Common.APP_ACCREDIT.Users;
			int UserCount=Base.ToInt(ShortSql.Scalar("DU_USER","Count(*)",true,"UserId>0"));
			
			// A Capacity of 0 or less means no limit; with Capacity 50 and 50 users already
			// stored, registration is refused.
			if(Capacity > 0 && UserCount >= Capacity)
				return new CResult(3,"用户已经达到了系统允许的最大上限 ["+Capacity+"] 个，请联系管理员");
				
			if(Forms.IsNull("Username") == true)
				return new CResult(5,"用户名不能为空");

			if(GetId(0,Forms.GetString("Username")) > 0)
				return new CResult(4,"用户名["+Forms.GetString("Username")+"]已被使用");

			if(Forms.IsNull("Password") == true)
				return new CResult(3,"密码不能为空");

			if(Forms.IsNull("Email") == false)
			{
				if(User.Detail(0,Forms.GetString("Email")).GetInt("UserId") > 0)
					return new CResult(2,"电子邮箱["+Forms.GetString("Email")+"]已被使用");
			}

			CHash Grade=TeldeRen.Manage.Grade.Default();

			DateTime Now=DateTime.Now;
			// The Now.AddDays(1) default is later than now, so a date that yields it, like any
			// future date, is left out; "1990-5-3" is added.
			DateTime Birthday=Base.ToDateTime(Forms["BirthdayYear"]+"-"+Forms["BirthdayMonth"]+"-"+Forms["BirthdayDay"],Now.AddDays(1));
			if(Birthday < DateTime.Now)
				Forms.Add("Birthday",Birthday);
			
			if(Forms.IsNull("Nick")==true)
				Forms["Nick"]=Forms["Username"];

			Forms["GradeId"]=Grade["GradeId"];
			Forms["GradePath"]=Grade.GetString("Path");
			Forms["Capacity"]=Grade["Capacity"];

			Forms["Password"]=DES.Encrypt(Forms["Password"].ToString(),null);
			//-------------注册新会员-------------
			CHash Record=new CHash();
			// Only these eight columns are copied, so fields such as VerityId or the birthday
			// parts never reach the insert; Birthday is copied only when it was set above.
			foreach(string Column in new string[]{"Username","Password","Nick","Email","Birthday","GradeId","GradePath","Capacity"})
				if(Forms.ContainsKey(Column))
					Record.Add(Column,Forms[Column]);
			if(ShortSql.Insert("DU_USER",Record)>0)
			{
				// ET_GRADE_RESTAT runs only when the default grade supplied a GradeId above 0.
				if(Forms.GetInt("GradeId")>0)
					ShortSql.Query("EXEC ET_GRADE_RESTAT");
				
				// The new UserId is read back by username after the insert, since that lookup is
				// the only way to get it here.
				AppendLog(GetId(0,Forms.GetString("Username")),Forms.GetString("Nick"),"用户[{1}]注册成为新用户");
				return new CResult(0,"新用户["+Forms["Username"]+"]注册成功");
			}
			else
				return new CResult(1,"新用户注册失败");
		}
		#endregion
		#region "Forget(CHash Forms)*会员密码找回"
		public static CResult Forget(CHash Forms)
		{
			//不安全或者非法登录
			if(Current.VerityId(Forms.GetString("VerityId"),60)==false)
				return new CResult(3,"不安全或非法操作，请重试");
			
			CHash Record=User.Detail(Forms.GetString("Username"));

			if(Record==null || Record.GetInt("UserId") <= 0)
				return new CResult(4,"用户名["+Forms["Username"]+"]不存在");
			else if(Record.GetString("Email") != Forms.GetString("Email"))
				return new CResult(3,"您提供的电子邮箱["+Forms["Email"]+"]不正确");
			else if(Base.IsNull(Common.APP_SMTPSERVER) || Base.IsNull(Common.APP_SMTPEMAIL))
				return new CResult(2,"系统邮件服务器配置错误，无法向您发送密码，请与管理员联系");

			// The template's $Username$ and $Password$ markers are replaced with the account name
			// and the decrypted password.
			string Mail=CFile.GetFileText(Current.PhysicalPath+"Data\\Template\\ForgetMail.html");
			Mail=Mail.Replace("$Username$",Record.GetString("Username"));
			Mail=Mail.Replace("$Password$",DES.Decrypt(Record.GetString("Password"),null));
	
			CMail SendMail=new CMail(Common.APP_SMTPSERVER,Common.APP_SMTPUSERNAME,Common.APP_SMTPPASSWORD);
			// Code 1 means sending failed; only a successful send is logged.
			if(SendMail.Send(Common.APP_SMTPEMAIL,Common.APP_NAME,Record.GetString("Email"),"系统为您找到了您丢失的密码，请妥善保管",Mail)==false)
				return new CResult(1,"系统发送密码至邮箱["+Record.GetString("Email")+"]时出错，可能是系统邮件服务器信息不正确");
			else
			{
				AppendLog(Record.GetInt("UserId"),Record.GetString("Nick"),"用户[{1}]找回丢失的密码");
				return new CResult(0,"密码已被发送您注册时的邮箱["+Record.GetString("Email")+"]");
			}
		}
		#endregion

		#region "GetId(int Id,string Username)*获取会员Id"
		/// <summary>
		/// 获取会员Id
		/// </summary>
		/// <param name="Id">会员Id，大于0则为编辑，等于0则为新建</param>
		/// <param name="Username">会员用户名</param>
		private static int GetId(int Id,string Username)
		{
			// With Id above 0, a row is found only when that user has this username; JoinIn calls
			// with 0, which matches on the name alone.
			if(Id>0)
				return Base.ToInt(ShortSql.Scalar("DU_USER","UserId",true,"UserId="+Id,"Username='"+SafeSql(Username)+"'"));
			return Base.ToInt(ShortSql.Scalar("DU_USER","UserId",true,"Username='"+SafeSql(Username)+"'"));
		}
		#endregion

		#region "SafeSql(string Value)*转义SQL字符串"
		/// <summary>
		/// 转义SQL字符串中的单引号
		/// </summary>
		private static string SafeSql(string Value)
		{
			// This does the same quote doubling as Folder.SafeSql and is used wherever a username
			// goes into a quoted SQL literal.
			return Value==null?null:Value.Replace("'","''");
		}
		#endregion

		#region "AppendLog(int Id,string Username,string Text)*添加日志"
		/// <summary>
		/// 添加日志
		/// </summary>
		public static CResult AppendLog(int Id,string Username,string Text)
		{
			CHash Ticket=Common.GetTicket(true);
			CHash Form=new CHash();;
			Form.Add("OwnerId",Ticket.GetInt("UserId"));
			Form.Add("OwnerName",(Ticket.IsNull("Nick")?Ticket.GetString("Username"):Ticket.GetString("Nick")));
			Form.Add("OwnerIP",Ticket.GetString("IP"));
			Form.Add("ObjectId",Id);
			Form.Add("ObjectName",Username);
			// Unlike the log in Folder, ObjectType here is User and the method is public.
			Form.Add("ObjectType",(int)Log.ObjectType.User);
			Form.Add("Text",Text);
			if(ShortSql.Insert("DS_LOG",Form)>0)
				return new CResult(0,"插入新日志成功");
			return new CResult(1,"插入新日志失败");
		}
		#endregion
	}
}
