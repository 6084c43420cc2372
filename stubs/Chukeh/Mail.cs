// Stand-in for the maker's Chukeh library (not to be had): mail through System.Net.Mail.
using System;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Chukeh.Net
{
    public class CMail
    {
        readonly string Server;
        readonly string Username;
        readonly string Password;

        /// <summary>Server is "host" or "host:port".</summary>
        public CMail(string Server, string Username, string Password)
        {
            this.Server = Server;
            this.Username = Username;
            this.Password = Password;
        }

        public bool Send(string From, string FromName, string To, string Subject, string Body)
        {
            try
            {
                string[] Parts = Server.Split(':');
                using (SmtpClient Client = new SmtpClient(Parts[0], Parts.Length > 1 ? Base.ToInt(Parts[1]) : 25))
                using (MailMessage Message = new MailMessage(new MailAddress(From, FromName, Encoding.UTF8), new MailAddress(To)))
                {
                    if (!Base.IsNull(Username)) Client.Credentials = new NetworkCredential(Username, Password);
                    Message.Subject = Subject;
                    Message.SubjectEncoding = Encoding.UTF8;
                    Message.Body = Body;
                    Message.BodyEncoding = Encoding.UTF8;
                    Message.IsBodyHtml = true;
                    Client.Send(Message);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
