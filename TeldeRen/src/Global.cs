/*
 * Renders the shared page frame by filling templates through Current.IncludeFile with a CHash
 * built from the login ticket and the app settings. Meta stores the request start time under
 * APPSTARTTIME in Current.Items, and Foot reads it back to report the processing time, so Meta
 * must run first for that figure to mean anything. Head adds login, menu and message-count data,
 * and Result writes out any pending CResult message through one of two templates.
 */
using System;
using System.Text;
using Chukeh;
using Chukeh.Data;
using Chukeh.Security;

namespace TeldeRen
{
    public class Global
    {
        /// <summary>
        /// 初始化总框架的META信息
        /// </summary>
        /// <param name="Url">模板</param>
        /// <param name="Title">标题</param>
        /// <param name="Plus">扩充css/js</param>
        public static void Meta(string Url, string Title, params string[] Plus)
        {
            // APPSTARTTIME is set only here, so calling Foot without a prior Meta reports a
            // processing time near zero.
            Current.AddItems("NAME", Common.APP_NAME, "VERSION", Common.VERSION, "APPSTARTTIME", System.DateTime.Now);

            StringBuilder Str = new StringBuilder();
            // The hash starts from the login ticket, so the template sees UserId, Nick and the
            // other ticket fields alongside Title and Plus.
            CHash Hash = Common.GetTicket(true);
            Hash.Add("Title", Title);

            if (Common.APP_DISABLEDROBOT)
            {
                Str.Append("<meta name=\"robots\" content=\"noarchive\">\r\n");
            }

            // An extra is emitted only if it ends in css or js, ignoring case. A value containing
            // a slash is used as given; otherwise it is looked up under Main/Css or Main/Js of the
            // virtual root, so "list.css" becomes <Virtual>Main/Css/list.css.
            foreach (string strPlus in Plus)
            {
                if (strPlus.EndsWith("css", StringComparison.OrdinalIgnoreCase))
                {
                    if (strPlus.IndexOf("/") >= 0)
                    {
                        Str.Append("<link href=\"" + strPlus + "\" type=\"text/css\" rel=\"stylesheet\" />\r\n");
                    }
                    else
                    {
                        Str.Append("<link href=\"" + Current.Virtual + "Main/Css/" + strPlus + "\" type=\"text/css\" rel=\"stylesheet\" />\r\n");
                    }
                }

                if (strPlus.EndsWith("js", StringComparison.OrdinalIgnoreCase))
                {
                    if (strPlus.IndexOf("/") >= 0)
                    {
                        Str.Append("<script language=\"javascript\" type=\"text/javascript\" src=\"" + strPlus + "\"></script>\r\n");
                    }
                    else
                    {
                        Str.Append("<script language=\"javascript\" type=\"text/javascript\" src=\"" + Current.Virtual + "Main/Js/" + strPlus + "\"></script>\r\n");
                    }
                }
            }

            Hash.Add("Plus", Str.ToString());

            Current.IncludeFile(Url, Hash);
        }

        /// <summary>
        /// 初始化总框架的头部信息
        /// </summary>
        /// <param name="Url">模板</param>
        /// <param name="Selected">高亮菜单</param>
        public static void Head(string Url, string Selected)
        {
            CHash Hash = Common.GetTicket(true);
            Hash.Add("ReturnUrl", Common.GetReturnUrl());
            Hash.Add("Keyword", Current.Querys["Keyword"]);

            Hash.Add("System", false);
            Hash.Add("Personal", false);
            Hash.Add("Broswer", false);
            Hash.Add("Search", false);
            Hash.Add("Default", false);

            // Logged-in members may always browse; guests may browse only when the CanBroswer
            // setting is on.
            Hash.Add("CanBroswer", (Hash.GetInt("UserId") > 0) || Common.APP_CANBROSWER);


            if (Hash.GetInt("UserId") > 0)
            {
                // Counts DU_MESSAGE rows with this user as RecvId and State=0; guests skip the
                // query and get 0.
                Hash.Add("Messages", ShortSql.Scalar("DU_MESSAGE", "Count(*)", true, "RecvId=" + Hash.GetInt("UserId"), "State=0"));
            }
            else
            {
                Hash.Add("Messages", 0);
            }

            // Exactly one menu flag becomes true, and an unrecognised name highlights Default.
            switch (Selected)
            {
                case "System": Hash["System"] = true; break;
                case "Personal": Hash["Personal"] = true; break;
                case "Broswer": Hash["Broswer"] = true; break;
                case "Search": Hash["Search"] = true; break;
                default: Hash["Default"] = true; break;
            }

            Current.IncludeFile(Url, Hash);
        }

        /// <summary>
        /// 初始化总框架的尾部信息
        /// </summary>
        /// <param name="Url">模板</param>
        public static void Foot(string Url)
        {
            // Falls back to the current time when Meta stored no DateTime, which gives about 0
            // seconds.
            System.DateTime AppStart = (Current.Items["APPSTARTTIME"] == null || Current.Items["APPSTARTTIME"].GetType().Name != "DateTime") ? System.DateTime.Now : (System.DateTime)(Current.Items["APPSTARTTIME"]);

            CHash Hash = new CHash();
            Hash.Add("ProcessTime", (System.DateTime.Now - AppStart).TotalSeconds);

            Current.IncludeFile(Url, Hash);

            CResult.CurrentResult(-1, string.Empty, true);
        }

        /// <summary>
        /// 初始化返回结果
        /// </summary>
        /// <param name="TrueHtml">正确</param>
        /// <param name="FalseHtml">错误</param>
        public static void Result(string TrueHtml, string FalseHtml)
        {
            CResult Result = CResult.CurrentResult(-1, string.Empty, true);
            if (Result.Result != -1)
            {
                // {0} 成功行、{1} 失败行的开头，{2} 行尾
                string Message = Result.Message.Replace("{0}", "<br />").Replace("{1}", "<br />").Replace("{2}", string.Empty);
                // Result 0 selects TrueHtml; any other value apart from -1 selects FalseHtml.
                if (Result.Result == 0)
                {
                    Current.Put(TrueHtml, Message);
                }
                else
                {
                    Current.Put(FalseHtml, Message);
                }
            }
        }
    }
}
