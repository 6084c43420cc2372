/*
 * Renders the member, personal and manage navigation bars by filling a template through
 * Current.IncludeFile. Personal and Manage start every menu flag at false, then set the one named
 * by Selected, with Default as the fallback. Manage also passes the SetBase, SetNotice, SetTags,
 * SetFiles and SetUsers permissions from TeldeRen.Personal.Base.Ticket as booleans.
 */
using Chukeh;
using Chukeh.Data;
using Chukeh.Security;

namespace TeldeRen
{
    public class Guide
    {
        /// <summary>
        /// 加载会员中心导航
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="GuideName"></param>
        public static void Member(string Url, string GuideName)
        {
            // GuideName is passed through unchanged, and no ticket data is added.
            CHash Hash = new CHash();
            Hash.Add("GuideName", GuideName);

            Current.IncludeFile(Url, Hash);
        }

        /// <summary>
        /// 加载个人空间导航
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Selected"></param>
        public static void Personal(string Url, string Selected)
        {
            CHash Hash = new CHash();
            // Default starts as the encrypted current page and is overwritten with true only when
            // Selected matches no other item, so the template may see either value.
            Hash.Add("Default", MD5.Encrypt(Current.Page));
            Hash.Add("Info", false);
            Hash.Add("Message", false);
            Hash.Add("Resource", false);
            Hash.Add("Log", false);

            switch (Selected)
            {
                case "Log": Hash["Log"] = true; break;
                case "Resource": Hash["Resource"] = true; break;
                case "Message": Hash["Message"] = true; break;
                case "Info": Hash["Info"] = true; break;
                default: Hash["Default"] = true; break;
            }

            Current.IncludeFile(Url, Hash);
        }

        /// <summary>
        /// 加载系统管理导航
        /// </summary>
        /// <param name="Url"></param>
        /// <param name="Selected"></param>
        public static void Manage(string Url, string Selected)
        {
            // A permission counts as granted only when its ticket field is greater than 0.
            CHash Ticket = TeldeRen.Personal.Base.Ticket;

            CHash Hash = new CHash();
            // Default behaves as in Personal: it holds the encrypted page unless the fallback case
            // replaces it with true.
            Hash.Add("Default", MD5.Encrypt(Current.Page));
            Hash.Add("Notice", false);
            Hash.Add("Storage", false);
            Hash.Add("Tag", false);
            Hash.Add("User", false);
            Hash.Add("Log", false);
            Hash.Add("Base", false);

            Hash.Add("SetBase", Ticket.GetInt("SetBase") > 0);
            Hash.Add("SetNotice", Ticket.GetInt("SetNotice") > 0);
            Hash.Add("SetTags", Ticket.GetInt("SetTags") > 0);
            Hash.Add("SetFiles", Ticket.GetInt("SetFiles") > 0);
            Hash.Add("SetUsers", Ticket.GetInt("SetUsers") > 0);

            switch (Selected)
            {
                case "Base": Hash["Base"] = true; break;
                case "Log": Hash["Log"] = true; break;
                case "User": Hash["User"] = true; break;
                case "Tag": Hash["Tag"] = true; break;
                case "Storage": Hash["Storage"] = true; break;
                case "Notice": Hash["Notice"] = true; break;
                default: Hash["Default"] = true; break;
            }

            Current.IncludeFile(Url, Hash);
        }
    }
}
