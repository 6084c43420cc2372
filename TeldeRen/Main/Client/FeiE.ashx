<%@ WebHandler Language="C#" Class="TeldeRen.Client.FeiE" %>
using System.Web;
using Chukeh;

namespace TeldeRen.Client
{
    /// <summary>The desktop client's address: the Public.FeiE method that Action names answers in plain text; another Action, nothing.</summary>
    public class FeiE : IHttpHandler
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext Context)
        {
            Context.Response.ContentType = "text/plain";
            switch (Current.Querys.GetString("Action"))
            {
                case "SignIn": TeldeRen.Public.FeiE.SignIn(); break;
                case "State": TeldeRen.Public.FeiE.State(); break;
                case "Contacts": TeldeRen.Public.FeiE.Contacts(); break;
                case "Messages": TeldeRen.Public.FeiE.Messages(); break;
                case "Borads": TeldeRen.Public.FeiE.Borads(); break;
                case "Refrish": TeldeRen.Public.FeiE.Refrish(); break;
                case "Upload": TeldeRen.Public.FeiE.Upload(); break;
                case "UploadQuery": TeldeRen.Public.FeiE.UploadQuery(); break;
                case "UploadCreate": TeldeRen.Public.FeiE.UploadCreate(); break;
                case "UploadCancel": TeldeRen.Public.FeiE.UploadCancel(); break;
                case "Download": TeldeRen.Public.FeiE.Download(); break;
                case "DownloadFolder": TeldeRen.Public.FeiE.DownloadFolder(); break;
                case "DownloadFile": TeldeRen.Public.FeiE.DownloadFile(); break;
            }
        }
    }
}
