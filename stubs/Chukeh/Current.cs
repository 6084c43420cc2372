// Stand-in for the maker's Chukeh library (not to be had): the current request, its session and output.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Chukeh.Data;
using Chukeh.IO;
using Chukeh.Security;

namespace Chukeh
{
    public class Current
    {
        static HttpContext Context { get { return HttpContext.Current; } }

        /// <summary>The site root with a trailing slash.</summary>
        public static string PhysicalPath
        {
            get
            {
                string Path = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
                return Path.EndsWith("/") || Path.EndsWith("\\") ? Path : Path + "/";
            }
        }

        public static string Virtual
        {
            get
            {
                string Path = HttpRuntime.AppDomainAppVirtualPath ?? "/";
                return Path.EndsWith("/") ? Path : Path + "/";
            }
        }

        /// <summary>The current page's address, below the site.</summary>
        public static string Page { get { return Context.Request.RawUrl; } }

        /// <summary>The query string and the posted form as one record.</summary>
        public static CHash Querys
        {
            get
            {
                CHash Hash = new CHash();
                if (Context == null) return Hash;
                foreach (string Key in Context.Request.QueryString.AllKeys)
                    if (Key != null) Hash[Key] = Context.Request.QueryString[Key];
                foreach (string Key in Context.Request.Form.AllKeys)
                    if (Key != null) Hash[Key] = Context.Request.Form[Key];
                return Hash;
            }
        }

        public static string UserAddress { get { return Context == null ? "127.0.0.1" : Context.Request.UserHostAddress; } }

        public static string HostAddress { get { return Context.Request.ServerVariables["LOCAL_ADDR"]; } }

        public static string Http { get { return Context.Request.IsSecureConnection ? "https://" : "http://"; } }

        public static string Domain { get { return Context.Request.Url.Authority; } }

        public static IDictionary Items { get { return Context.Items; } }

        /// <summary>Sets the items given as name, value, name, value…</summary>
        public static void AddItems(params object[] NameValues)
        {
            for (int i = 0; i + 1 < NameValues.Length; i += 2) Context.Items[NameValues[i]] = NameValues[i + 1];
        }

        public static object Session(string Name)
        {
            return Context == null || Context.Session == null ? null : Context.Session[Name];
        }

        public static void Session(string Name, object Value)
        {
            Context.Session[Name] = Value;
        }

        public static void SessionClear()
        {
            Context.Session.Clear();
        }

        public static string Cookie(string Name)
        {
            HttpCookie Cookie = Context == null ? null : Context.Request.Cookies[Name];
            return Cookie == null ? null : Cookie.Value;
        }

        /// <summary>Sets a cookie; a null value expires it.</summary>
        public static void Cookie(string Name, string Value, DateTime Expires)
        {
            HttpCookie Cookie = new HttpCookie(Name, Value ?? string.Empty);
            Cookie.Expires = Value == null ? DateTime.Now.AddDays(-1) : Expires;
            Cookie.HttpOnly = true;
            Context.Response.Cookies.Set(Cookie);
        }

        /// <summary>The current address without the query item Name.</summary>
        public static string FilterUrl(string Name)
        {
            string Url = Context.Request.Path;
            string Query = string.Empty;
            foreach (string Key in Context.Request.QueryString.AllKeys)
                if (Key != null && !string.Equals(Key, Name, StringComparison.OrdinalIgnoreCase))
                    Query += (Query == string.Empty ? "?" : "&") + Key + "=" + HttpUtility.UrlEncode(Context.Request.QueryString[Key]);
            return Url + Query;
        }

        public static void Put(string Format, params object[] Args)
        {
            Context.Response.Write(string.Format(Format, Args));
        }

        /// <summary>Writes the template at Url (below the site) with every $Key$ replaced by Hash[Key].</summary>
        public static void IncludeFile(string Url, CHash Hash)
        {
            string Text = File.ReadAllText(PhysicalPath + Url.TrimStart('~', '/'));
            Context.Response.Write(Regex.Replace(Text, @"\$(\w+)\$", m => Hash.ContainsKey(m.Groups[1].Value) ? Base.ToString(Hash[m.Groups[1].Value]) : m.Value));
        }

        /// <summary>Mints a form token.</summary>
        public static string VerityId()
        {
            return MD5.Encrypt(DateTime.Now.Ticks.ToString(), null);
        }

        /// <summary>Accepts a token minted at most Minutes ago.</summary>
        public static bool VerityId(string Token, int Minutes)
        {
            long Ticks = Base.ToLong(MD5.Decrypt(Token, null));
            return Ticks > 0 && new DateTime(Ticks) <= DateTime.Now && new DateTime(Ticks).AddMinutes(Minutes) >= DateTime.Now;
        }

        static HttpPostedFile PostedFile(string Field)
        {
            HttpPostedFile File = Context.Request.Files[Field];
            return File == null || File.ContentLength <= 0 ? null : File;
        }

        /// <summary>Saves the posted file of Field as FileName: 0 saved, 1 nothing posted, 2 the file exists.</summary>
        public static CResult SavePostedFile(string FileName, bool Cover, string Field)
        {
            HttpPostedFile File = PostedFile(Field);
            if (File == null) return new CResult(1, "没有上传文件");
            if (!Cover && System.IO.File.Exists(FileName)) return new CResult(2, "文件已经存在");
            CFile.CreatePath(FileName);
            File.SaveAs(FileName);
            return new CResult(0, "保存文件成功");
        }

        /// <summary>Writes the posted block at Position of FileName: 0 when it completes the Size bytes, 1 before.</summary>
        public static CResult SavePostedFile(string FileName, bool Cover, string Field, long Size, long Position, int Block)
        {
            HttpPostedFile File = PostedFile(Field);
            if (File == null) return new CResult(2, "没有上传文件");
            CFile.CreatePath(FileName);
            using (FileStream Stream = new FileStream(FileName, Position == 0 && Cover ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write))
            {
                Stream.Seek(Position, SeekOrigin.Begin);
                File.InputStream.CopyTo(Stream);
                return Stream.Position >= Size ? new CResult(0, "文件上传完成") : new CResult(1, "文件块上传成功");
            }
        }

        /// <summary>Saves a Size x Size crop of the posted image of Field at (Left, Top) as a JPEG.</summary>
        public static CResult SavePostedHeader(string FileName, bool Cover, int Top, int Left, int Size, string Field)
        {
            HttpPostedFile File = PostedFile(Field);
            if (File == null) return new CResult(1, "没有上传文件");
            if (!Cover && System.IO.File.Exists(FileName)) return new CResult(2, "文件已经存在");
            CFile.CreatePath(FileName);
            using (Image Source = Image.FromStream(File.InputStream))
            using (Bitmap Header = new Bitmap(Size, Size))
            using (Graphics Graphics = Graphics.FromImage(Header))
            {
                int Side = Math.Max(1, Math.Min(Size, Math.Min(Source.Width, Source.Height)));
                Graphics.Clear(Color.White);
                Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                Graphics.DrawImage(Source, new Rectangle(0, 0, Size, Size), new Rectangle(Math.Max(0, Left), Math.Max(0, Top), Side, Side), GraphicsUnit.Pixel);
                Header.Save(CFile.Local(FileName), ImageFormat.Jpeg);
            }
            return new CResult(0, "保存头像成功");
        }
    }
}
