<%@ WebHandler Language="C#" Class="TeldeRen.Broswer.Preview" %>
using System.Web;
using Chukeh;
using Chukeh.Data;

namespace TeldeRen.Broswer
{
    /// <summary>The stored preview of FileId.</summary>
    public class Preview : IHttpHandler
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext Context)
        {
            CHash FileRow = TeldeRen.Public._File.Detail(Current.Querys.GetInt("FileId"));
            string FileName = TeldeRen.Public.Storage.Detail(FileRow.GetInt("StorageId")).GetString("Path") + FileRow.GetString("Preview");
            if (FileRow.IsNull("Preview") || !System.IO.File.Exists(FileName))
            {
                Context.Response.StatusCode = 404;
                return;
            }
            Context.Response.ContentType = MimeMapping.GetMimeMapping(FileRow.GetString("Preview"));
            Context.Response.WriteFile(FileName);
        }
    }
}
