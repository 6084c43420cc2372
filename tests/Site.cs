using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using Chukeh;
using Chukeh.Data;
using TeldeRen;

namespace TeldeRen.Tests
{
    /// <summary>A request and a session made for a test, over the test folder as the site root.</summary>
    public static class Site
    {
        public static HttpContext Request(string Query = "", CHash Form = null)
        {
            HttpRequest Request = new HttpRequest("Default.aspx", "http://127.0.0.1/Default.aspx" + (Query == "" ? "" : "?" + Query), Query);
            if (Form != null)
            {
                System.Collections.Specialized.NameValueCollection Fields = Request.Form;
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Fields, false);
                foreach (string Key in Form.Keys) Fields[Key] = Base.ToString(Form[Key]);
            }
            HttpContext Context = new HttpContext(Request, new HttpResponse(new StringWriter()));
            HttpSessionStateContainer Session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(Context, Session);
            HttpContext.Current = Context;
            return Context;
        }
    }
}
