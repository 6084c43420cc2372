<%@ WebHandler Language="C#" Class="TeldeRen.Broswer.Download" %>
using System.Web;
using System.Web.SessionState;
using Chukeh;
using Chukeh.Data;

namespace TeldeRen.Broswer
{
    /// <summary>The stored file of FileId as an attachment under its name, where _File.Download allows it; else its message.</summary>
    public class Download : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext Context)
        {
            CResult Result = TeldeRen.Public._File.Download(Current.Querys);
            CHash FileRow = TeldeRen.Public._File.Detail(Current.Querys.GetInt("FileId"));
            if (Result.Result == 0)
            {
                Context.Response.ContentType = "application/octet-stream";
                Context.Response.AddHeader("Content-Disposition", "attachment; filename*=UTF-8''" + HttpUtility.UrlPathEncode(FileRow.GetString("Name")));
                Context.Response.WriteFile(TeldeRen.Public.Storage.Detail(FileRow.GetInt("StorageId")).GetString("Path") + FileRow.GetString("FileName"));
            }
            else
            {
                Context.Response.ContentType = "text/plain";
                Context.Response.Write(Result.Message);
            }
        }
    }
}
