/*
 * Helpers every test class uses to build an ASP.NET request and session in-process, rebuild the
 * test database and register or sign in members. The static constructor points Common at the test
 * database before any helper runs. Test constructors call Request before ResetDatabase, which
 * reads the init script under Current.PhysicalPath.
 */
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
        public const string CONNECTION = "server=127.0.0.1;database=TeldeRen_Test;uid=telderen;pwd=telderen";

        static Site()
        {
            Common.APP_CONNECTIONSTRING = CONNECTION;
        }

        /// <summary>The test database as DataBaseInit.txt leaves it: the default group (1) and admin (1).</summary>
        public static void ResetDatabase()
        {
            // RESTART IDENTITY makes ids start over, so the seeded rows get the ids the tests rely
            // on, such as group 1 and user 1.
            ShortSql.Query("TRUNCATE DU_USER, DU_EXTAND, DU_MESSAGE, DS_GRADE, DS_GROUP, DS_LOG, DS_NOTICE, DS_EXTAND, DS_EXTENSION, DS_ATTRIBUTE, "
                + "DR_STORAGE, DR_FOLDER, DR_FILE, DR_FILE_TAG, DR_FILE_ATTRIBUTE, DR_TAG, DR_POPEM RESTART IDENTITY");
            // The script is split on lines holding only GO, and each non-blank batch runs as its
            // own query.
            foreach (string Batch in System.Text.RegularExpressions.Regex.Split(File.ReadAllText(Current.PhysicalPath + "Data/DataBaseInit.txt"), @"^GO\s*$",
                System.Text.RegularExpressions.RegexOptions.Multiline))
                if (Batch.Trim() != "") ShortSql.Query(Batch);
        }

        /// <summary>A form of name, value pairs, with a fresh VerityId.</summary>
        public static CHash Form(params object[] NameValues)
        {
            CHash Form = new CHash();
            // Names and values alternate, and an odd last element is ignored. VerityId is set
            // after the loop, so it replaces any VerityId passed in; a test that needs another one
            // must set it afterwards.
            for (int i = 0; i + 1 < NameValues.Length; i += 2) Form[NameValues[i].ToString()] = NameValues[i + 1];
            Form["VerityId"] = Current.VerityId();
            return Form;
        }

        /// <summary>Signs the user in for this request, as Member.SignIn does.</summary>
        public static void SignIn(int UserId)
        {
            CHash User = TeldeRen.Manage.User.Detail(UserId);
            Common.SetTicket(false, UserId, User.GetString("Username"), User.GetString("Nick"), User.GetInt("GradeId"), User.GetInt("Manage"),
                User.GetInt("SetNotice"), User.GetInt("SetTags"), User.GetInt("SetFiles"), User.GetInt("SetUsers"), User.GetInt("SetBase"));
        }

        /// <summary>Registers a member through Member.JoinIn and gives the new UserId.</summary>
        public static int JoinIn(string Username)
        {
            // The password (pw- plus the name) and the example.org address are what SiteTests
            // signs in and checks with. Any nonzero result throws with the returned message.
            Chukeh.CResult Result = TeldeRen.Public.Member.JoinIn(Form("Username", Username, "Password", "pw-" + Username, "Email", Username + "@example.org"));
            if (Result.Result != 0) throw new InvalidOperationException(Result.Message);
            return TeldeRen.Manage.User.Detail(Username).GetInt("UserId");
        }
        public static HttpContext Request(string Query = "", CHash Form = null)
        {
            HttpRequest Request = new HttpRequest("Default.aspx", "http://127.0.0.1/Default.aspx" + (Query == "" ? "" : "?" + Query), Query);
            if (Form != null)
            {
                System.Collections.Specialized.NameValueCollection Fields = Request.Form;
                // Request.Form is read-only. The non-public IsReadOnly flag on its base collection
                // is cleared by reflection so the fields can be written, each value turned to a
                // string by Base.ToString.
                typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Fields, false);
                foreach (string Key in Form.Keys) Fields[Key] = Base.ToString(Form[Key]);
            }
            HttpContext Context = new HttpContext(Request, new HttpResponse(new StringWriter()));
            // Each call makes a new InProc session with a new id and a 20-minute timeout and sets
            // it as HttpContext.Current. Nothing kept in an earlier session carries over.
            HttpSessionStateContainer Session = new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(Context, Session);
            HttpContext.Current = Context;
            return Context;
        }
    }
}
