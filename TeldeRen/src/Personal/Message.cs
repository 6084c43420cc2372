/*
 * Lists, reads, sends and deletes rows of DU_MESSAGE. Read and Delete touch only rows whose RecvId
 * is the current ticket's UserId. Post and Delete return code 5 when the form's VerityId check
 * fails. Post inserts one row per receiver, expanding group receivers into their members.
 */
using System;
using System.Data;
using Chukeh;
using Chukeh.Data;
using Chukeh.Net;
using Chukeh.Security;
using TeldeRen.Manage;

namespace TeldeRen.Personal
{
	public class Message
	{
		public static CTable News(int Length, int UserId)
		{
			// News(5, 7) returns up to five State=0 messages for user 7, latest Last first, with
			// ties broken by the higher MessageId.
			return ShortSql.List("DU_MESSAGE", "Top "+Length+" *", true, "RecvId="+UserId, "State=0", "[Last] Desc", "MessageId Desc");
		}

		public static CTable Messages(int UserId , int PageId)
		{
			// There is no State filter here, so read and unread messages are listed together.
			return ShortSql.List("DU_MESSAGE", PageId, 15, "*", true, "RecvId="+UserId, "[Last] Desc", "MessageId Desc");
		}

		public static CHash Read(int Id)
		{
			int UserId=Common.GetTicket(true).GetInt("UserId");
			// The update runs before the fetch, so the returned record already shows State=1.
			ShortSql.Update("DU_MESSAGE", "State=1", true, "MessageId="+Id, "RecvId="+UserId);
			return ShortSql.Record("DU_MESSAGE", "*", true, "MessageId="+Id, "RecvId="+UserId);
		}

		public static CResult Post(CHash Forms)
		{
			//不安全或者非法登录
			if(Current.VerityId(Forms.GetString("VerityId"),60)==false)
				return new CResult(5,"不安全或非法操作，请重试");
      
			int Receiveds=0;
			// A RecvIds value like "5|0,3|1" sends to user 5 and to every member of group 3;
			// entries without exactly one '|' are skipped.
			string[] Recvs=Forms.GetString("RecvIds").Split(Convert.ToChar(","));
			CHash Ticket=Common.GetTicket(true);
			
			for(int i=0;i<Recvs.Length;i++)
			{
				string[] RecvString=Recvs[i].Split(Convert.ToChar("|"));//0为接受者ID，1为会员类型0或者会员组1
				
				if(Chukeh.Base.IsNull(Recvs[i]) == false && RecvString.Length == 2)
				{
					if(Chukeh.Base.ToInt(RecvString[1])==1)//接收对象为会员组,将为会员组所有会员添加一条新的消息记录.
					{
						// Receiveds counts successful inserts, so a group adds one for each of its
						// members.
						CTable Users=User.Users("",1,Chukeh.Base.ToInt(RecvString[0]),0,0,"Username Asc",1,10000000,out string Querys);
						for(int j=0;j<Users.Count;j++)
						{
							CHash Form=new CHash();
							Form.Add("Name",Forms.GetString("Name"));
							Form.Add("Remark",Forms.GetString("Remark"));
							Form.Add("Resources",Forms.GetString("Resources"));
							Form.Add("RecvId",Users[j].GetInt("UserId"));
							Form.Add("RecvName",(Users[j].IsNull("Nick")?Users[j].GetString("Username"):Users[j].GetString("Nick")));
							Form.Add("SendId",Ticket.GetInt("UserId"));
							Form.Add("SendName",(Ticket.IsNull("Nick")?Ticket.GetString("Username"):Ticket.GetString("Nick")));
							if(ShortSql.Insert("DU_MESSAGE",Form)>0)
								Receiveds++;
						}
					}
					else//个人
					{
						CHash AUser=User.Detail(Chukeh.Base.ToInt(RecvString[0]));
						// Entries whose looked-up UserId is not above 0 are skipped and not
						// counted.
						if(AUser.GetInt("UserId") > 0)
						{
							CHash Form=new CHash();
							Form.Add("Name",Forms.GetString("Name"));
							Form.Add("Remark",Forms.GetString("Remark"));
							Form.Add("Resources",Forms.GetString("Resources"));
							Form.Add("RecvId",AUser.GetInt("UserId"));
							Form.Add("RecvName",(AUser.IsNull("Nick")?AUser.GetString("Username"):AUser.GetString("Nick")));
							Form.Add("SendId",Ticket.GetInt("UserId"));
							Form.Add("SendName",(Ticket.IsNull("Nick")?Ticket.GetString("Username"):Ticket.GetString("Nick")));
							if(ShortSql.Insert("DU_MESSAGE",Form)>0)
								Receiveds++;
						}
					}
				}
			}

			if(Receiveds>0)
				return new CResult(0,Receiveds+" 条新消息发送成功");
			else
				return new CResult(1,"没有新消息发送成功");
		}

		public static CResult Delete(CHash Forms)
		{
			//不安全或者非法登录
			if(Current.VerityId(Forms.GetString("VerityId"),60)==false)
				return new CResult(5,"不安全或非法操作，请重试");
      
			if(ShortSql.Delete("DU_MESSAGE",true,"MessageId="+Forms.GetInt("MessageId"),"RecvId="+Common.GetTicket(true).GetInt("UserId")) > 0)
				return new CResult(0,"删除消息成功");
			else
				return new CResult(1,"删除消息失败");
		}
	}
}
