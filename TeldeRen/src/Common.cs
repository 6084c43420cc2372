/*
 * Holds the application-wide helpers: settings kept in an XML config file under the site's
 * physical path, a licence record cached until that file's write time changes, and the login
 * ticket stored in session and, optionally, a cookie. SetTicket builds the ticket text, and
 * GetTicket later decodes it into a CHash. NedTicket uses GetTicket to redirect visitors who lack
 * a login or a named permission, and it first queues a message through CResult.CurrentResult.
 * GetResult reads that pending result. The remaining helpers bind CTable data to Web controls and
 * escape text for JavaScript or JSON output.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;
using Chukeh.Security;

namespace TeldeRen
{
    public class Common
    {
        /// <summary>
        /// Appended directly to a physical root path, so the reader, the writer and the change
        /// check all address the same relative file.
        /// </summary>
        public const string CONFGPATH = @"Data\Config\App.Config";
        /// <summary>
        /// The same key names the session entry and the cookie that hold the encrypted ticket:
        /// SetTicket writes both, GetTicket reads them, and NedTicket overwrites the cookie under
        /// it.
        /// </summary>
        public const string TICKETSESSION = "TeldeRen_TICKET";
        public const string VERSION = "2010.5.1";
        public const int NUMBER = 2010500100;

        #region 扩展名组

        /// <summary>
        /// Every extension is upper-case and wrapped in braces, so searching for a braced token
        /// such as {JPG} matches that exact extension and not a longer one that merely contains it.
        /// </summary>
        public const string IMAGE_EXTENSION = "{JPEG},{JPG},{GIF},{PNG},{BMP},{TIFF},{TIF},{EMF},{WMF},{PSD},{ICON},{ICO},{CUR},{SWF}";

        public const string SOUND_EXTENSION = "{MP3},{WMA}";

        public const string VIDEO_EXTENSION = "{ASX},{ASF},{MPG},{MPEG},{WMV},{3GP},{MP4},{MOV},{AVI},{FLV},{RA},{RM},{RAM},{RMVB}";

        public const string DOCUMENT_EXTENSION = "{RTF},{TXT},{HTM},{HTML},{MHT},{PDF},{DOC},{DOCX},{XLS},{XLSX},{PPT},{PPTX}";

        public const string SOFT_EXTENSION = "{EXE},{DLL},{MSI}";

        #endregion

        #region 应用程序属性

        /// <summary>
        /// The last config write time seen by _APP_EXPIRATION. It starts at MinValue, so the first
        /// check reports a change and the first APP_ACCREDIT read loads the licence.
        /// </summary>
        private static DateTime _APP_CACHETIME = DateTime.MinValue;

        /// <summary>
        /// The cached licence is shared by all requests. It is rebuilt only when the config file
        /// has been written since the last check; otherwise the earlier object is returned as is.
        /// </summary>
        private static Accredit _APP_ACCREDIT;
        public static Accredit APP_ACCREDIT
        {
            get
            {
                // The check also advances _APP_CACHETIME, so only the first read after a change
                // reloads. A failed load is not retried until the file changes again.
                if (_APP_EXPIRATION())
                {
                    try
                    {
                        // APP_SERIALID is itself read from the config file, so this reload sees
                        // the freshly written serial.
                        _APP_ACCREDIT = Serial.SerialId(APP_SERIALID);
                    }
                    catch
                    {
                        // Any exception while reading the serial gives a restricted fallback. The
                        // state is 2, the expiration is one day in the past, every media category
                        // and client access are off, and the limits are 5 users and 100 files.
                        _APP_ACCREDIT = new Accredit();
                        _APP_ACCREDIT.State = 2;
                        _APP_ACCREDIT.Expiration = System.DateTime.Now.Add(new TimeSpan(-1, 0, 0, 0));
                        _APP_ACCREDIT.Image = false;
                        _APP_ACCREDIT.Sound = false;
                        _APP_ACCREDIT.Video = false;
                        _APP_ACCREDIT.Document = false;
                        _APP_ACCREDIT.Soft = false;
                        _APP_ACCREDIT.Client = false;
                        _APP_ACCREDIT.Users = 5;
                        _APP_ACCREDIT.Files = 100;
                    }

                }
                return _APP_ACCREDIT;
            }
        }

        /// <summary>
        /// Every APP_ setting builds a new CXml over the config file on each get or set; only the
        /// licence is cached.
        /// </summary>
        public static string APP_CONNECTIONSTRING
        {
            get
            {
                return APP_XMLREADER("connectionSettings", "ConnectionString");
            }
            set
            {
                APP_XMLWRITE("connectionSettings", "ConnectionString", value);
            }
        }

        public static string APP_NAME
        {
            get
            {
                return APP_XMLREADER("commonSettings", "Name");
            }
            set
            {
                APP_XMLWRITE("commonSettings", "Name", value);
            }
        }

        public static string APP_SERIALID
        {
            get
            {
                return APP_XMLREADER("commonSettings", "SerialID");
            }
            set
            {
                APP_XMLWRITE("commonSettings", "SerialID", value);
            }
        }

        /// <summary>
        /// Boolean settings are stored as text: the setter writes bool.ToString() ("True" or
        /// "False"), and the getter converts back with Base.ToBool.
        /// </summary>
        public static bool APP_DEFAULT
        {
            get
            {
                return Base.ToBool(APP_XMLREADER("commonSettings", "Default"));
            }
            set
            {
                APP_XMLWRITE("commonSettings", "Default", value.ToString());
            }
        }

        public static bool APP_DISABLEDROBOT
        {
            get
            {
                return Base.ToBool(APP_XMLREADER("commonSettings", "NoRobots"));
            }
            set
            {
                APP_XMLWRITE("commonSettings", "NoRobots", value.ToString());
            }
        }

        public static bool APP_UNJOININ
        {
            get
            {
                return Base.ToBool(APP_XMLREADER("memberSettings", "UnJoinIn"));
            }
            set
            {
                APP_XMLWRITE("memberSettings", "UnJoinIn", value.ToString());
            }
        }

        public static bool APP_CANBROSWER
        {
            get
            {
                return Base.ToBool(APP_XMLREADER("memberSettings", "CanBroswer"));
            }
            set
            {
                APP_XMLWRITE("memberSettings", "CanBroswer", value.ToString());
            }
        }

        public static string APP_SMTPSERVER
        {
            get
            {
                return APP_XMLREADER("smtpSettings", "Server");
            }
            set
            {
                APP_XMLWRITE("smtpSettings", "Server", value);
            }
        }

        public static string APP_SMTPEMAIL
        {
            get
            {
                return APP_XMLREADER("smtpSettings", "Email");
            }
            set
            {
                APP_XMLWRITE("smtpSettings", "Email", value);
            }
        }

        public static string APP_SMTPUSERNAME
        {
            get
            {
                return APP_XMLREADER("smtpSettings", "Username");
            }
            set
            {
                APP_XMLWRITE("smtpSettings", "Username", value);
            }
        }

        public static string APP_SMTPPASSWORD
        {
            get
            {
                return APP_XMLREADER("smtpSettings", "Password");
            }
            set
            {
                APP_XMLWRITE("smtpSettings", "Password", value);
            }
        }

        /// <summary>
        /// The SSO, watermark and video settings have no setters here, so they change only by
        /// editing the config file.
        /// </summary>
        public static string APP_SSOJOININ
        {
            get
            {
                return APP_XMLREADER("ssoSettings", "JoinInUrl");
            }
        }

        public static string APP_SSOSIGNIN
        {
            get
            {
                return APP_XMLREADER("ssoSettings", "SignInUrl");
            }
        }

        public static string APP_SSOFORGET
        {
            get
            {
                return APP_XMLREADER("ssoSettings", "ForgetUrl");
            }
        }

        public static string APP_VERITYID
        {
            get
            {
                return APP_XMLREADER("ssoSettings", "VerityId");
            }
        }

        public static bool APP_WATERMARKMODE
        {
            get
            {
                return Base.ToBool(APP_XMLREADER("imageSettings", "WatermarkMode"));
            }
        }

        public static string APP_WATERMARKIMAGE
        {
            get
            {
                return APP_XMLREADER("imageSettings", "WatermarkImage");
            }
        }

        public static CImage.PositionMode APP_WATERMARKPOSITION
        {
            get
            {
                // The value is upper-cased, so matching ignores case. Any other value falls back
                // to TopLeft: "bottomright" gives BottomRight, but "Bottom-Right" gives TopLeft.
                string value = APP_XMLREADER("imageSettings", "WatermarkPosition").ToUpper();
                switch (value)
                {
                    case "TOPRIGHT": return CImage.PositionMode.TopRight;
                    case "MIDDLE": return CImage.PositionMode.Middle;
                    case "BOTTOMLEFT": return CImage.PositionMode.BottomLeft;
                    case "BOTTOMRIGHT": return CImage.PositionMode.BottomRight;
                    default: return CImage.PositionMode.TopLeft;
                }
            }
        }

        public static bool APP_VIDEOMODE
        {
            get
            {
                return Base.ToBool(APP_XMLREADER("videoSettings", "PreviewMode"));
            }
        }

        #endregion

        #region 应用程序方法

        /// <summary>
        /// 判断配置文件是否发生改变
        /// </summary>
        /// <returns></returns>
        private static bool _APP_EXPIRATION()
        {
            // Returns true only when the write time is later than the stored one, and records the
            // new time. Two calls with no file change in between therefore return true, then
            // false.
            DateTime LastWriteTime = System.IO.File.GetLastWriteTime(Current.PhysicalPath + CONFGPATH);
            if (LastWriteTime > _APP_CACHETIME)
            {
                _APP_CACHETIME = LastWriteTime;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 验证票据是否有效
        /// </summary>
        /// <param name="UsedCookie"></param>
        public static void NedTicket(bool UsedCookie, string SpecialItem)
        {
            // A UserId of 0 or less means not logged in; GetTicket returns a Guest ticket with
            // UserId 0 when it finds no ticket.
            if (GetTicket(UsedCookie).GetInt("UserId") <= 0)
            {
                // This case is a caller that ignores the cookie while a valid cookie ticket still
                // exists. The session is cleared, the cookie is overwritten with null, and a
                // timeout message is queued instead of the generic one.
                if (UsedCookie == false && GetTicket(true).GetInt("UserId") > 0)
                {
                    Current.SessionClear();
                    Current.Cookie(TICKETSESSION, null, System.DateTime.Now.AddHours(1.0));
                    CResult.CurrentResult(new CResult(1, "您已离开太久，请重新登录"));
                }
                else
                {
                    CResult.CurrentResult(new CResult(1, "您还没有登录或者已离开太久"));
                }
                // The current path and query pass through MD5.Encrypt into ReturnUrl, and
                // GetReturnUrl(string) reverses it with MD5.Decrypt. Response.Redirect with one
                // argument ends the response, so nothing after this call in the page runs.
                HttpContext.Current.Response.Redirect(Current.Virtual + "Main/Member/SignIn.aspx?ReturnUrl=" + MD5.Encrypt(HttpContext.Current.Request.Url.PathAndQuery, null));
            }
            else
            {
                // SpecialItem names a ticket field such as Manage or SetUsers, and a value of 0 or
                // less in that field means the permission is missing. These checks use
                // GetTicket(false), so the cookie is ignored.
                if (!Base.IsNull(SpecialItem))
                {
                    // A missing MANAGE permission sends the user to the personal home. Every other
                    // missing permission goes to the manage home.
                    if (SpecialItem.ToUpper() == "MANAGE" && GetTicket(false).GetInt(SpecialItem) <= 0)
                    {
                        CResult.CurrentResult(new CResult(1, "您没有后台管理权限"));
                        HttpContext.Current.Response.Redirect(Current.Virtual + "Main/Personal/Default.aspx");
                    }
                    else if (GetTicket(false).GetInt(SpecialItem) <= 0)
                    {
                        // The switch only picks the message text; every missing permission, named
                        // or not, ends in the same redirect.
                        switch (SpecialItem.ToUpper())
                        {
                            case "SETNOTICE": CResult.CurrentResult(new CResult(1, "您没有公告管理权限")); break;
                            case "SETTAGS": CResult.CurrentResult(new CResult(1, "您没有标签管理权限")); break;
                            case "SETUSERS": CResult.CurrentResult(new CResult(1, "您没有用户管理权限")); break;
                            case "SETBASE": CResult.CurrentResult(new CResult(1, "您没有系统配置管理权限")); break;
                            default: CResult.CurrentResult(new CResult(1, "您没有特定管理权限")); break;
                        }

                        HttpContext.Current.Response.Redirect(Current.Virtual + "Main/Manage/Default.aspx");
                    }
                }
            }
        }

        /// <summary>
        /// 设置票据
        /// </summary>
        /// <param name="UsedCookie"></param>
        /// <param name="UserId"></param>
        /// <param name="Username"></param>
        /// <param name="Nick"></param>
        /// <param name="GradeId"></param>
        /// <param name="Manage"></param>
        /// <param name="SetNotice"></param>
        /// <param name="SetTags"></param>
        /// <param name="SetFiles"></param>
        /// <param name="SetUsers"></param>
        /// <param name="SetBase"></param>
        public static void SetTicket(bool UsedCookie, int UserId, string Username, string Nick, int GradeId, int Manage, int SetNotice, int SetTags, int SetFiles, int SetUsers, int SetBase)
        {
            // Builds the comma-separated key=value list that GetTicket later turns back into a
            // CHash, with the client address appended as IP. The whole string passes through
            // MD5.Encrypt before it is stored.
            string strTicket = MD5.Encrypt("UserId=" + UserId + ",Username=" + Username + ",Nick=" + Nick + ",GradeId=" + GradeId + ",Manage=" + Manage
                + ",SetNotice=" + SetNotice + ",SetTags=" + SetTags + ",SetFiles=" + SetFiles + ",SetUsers=" + SetUsers + ",SetBase=" + SetBase
                + ",IP=" + Current.UserAddress);

            // The ticket is always stored in session. The 14-day cookie copy is added only when
            // UsedCookie is true, and that copy lets GetTicket(true) recover the login after the
            // session ends.
            Current.Session(TICKETSESSION, strTicket);

            if (UsedCookie)
            {
                Current.Cookie(TICKETSESSION, strTicket, System.DateTime.Now.AddDays(14.0));
            }
        }

        /// <summary>
        /// 获得票据
        /// </summary>
        /// <param name="UsedCookie"></param>
        /// <returns></returns>
        public static CHash GetTicket(bool UsedCookie)
        {
            // TicketId from the query string is passed through MD5.Decrypt, two fixed marker
            // strings are removed, and the rest is converted to an int. This runs on every call,
            // even when the session branch wins.
            int id = Base.ToInt(MD5.Decrypt(Current.Querys.GetString("TicketId")).Replace("IFJLKSSC", "").Replace("AEVPOKLO", ""));
            // The sources are tried in order: session first, then the cookie (only if UsedCookie),
            // then the query-string id, and finally Guest.
            if (Current.Session(TICKETSESSION) != null)
            {
                return new CHash(MD5.Decrypt(Current.Session(TICKETSESSION).ToString()));
            }
            else if (UsedCookie && !Base.IsNull(Current.Cookie(TICKETSESSION)))
            {
                return new CHash(MD5.Decrypt(Current.Cookie(TICKETSESSION)));
            }
            else if (id > 0)
            {
                // On a successful lookup the ticket goes into session only, with no cookie, so
                // later calls in the same session take the first branch.
                CHash Hash = Manage.User.Detail(id);
                if (Hash.GetInt("UserId") > 0)
                {
                    SetTicket(false, Hash.GetInt("UserId"), Hash.GetString("Username"), Hash.GetString("Nick"), Hash.GetInt("GradeId"), Hash.GetInt("Manage"),
                    Hash.GetInt("SetNotice"), Hash.GetInt("SetTags"), Hash.GetInt("SetFiles"), Hash.GetInt("SetUsers"), Hash.GetInt("SetBase"));

                    // Builds the returned hash from the looked-up row with the same keys SetTicket
                    // writes, instead of reading the session back.
                    return new CHash("UserId=" + Hash["UserId"] + ",Username=" + Hash["Username"] + ",Nick=" + Hash["Nick"] + ",GradeId=" + Hash["GradeId"] + ",Manage=" + Hash["Manage"]
                    + ",SetNotice=" + Hash["SetNotice"] + ",SetTags=" + Hash["SetTags"] + ",SetFiles=" + Hash["SetFiles"] + ",SetUsers=" + Hash["SetUsers"] + ",SetBase=" + Hash["SetBase"]
                    + ",IP=" + Current.UserAddress);
                }
                else
                {
                    // An id that matches no user gives the same Guest ticket as having no ticket
                    // at all.
                    return new CHash("UserId=0,Username=Guest,Nick=匿名访客,GradeId=0,Manage=0,SetNotice=0,SetTags=0,SetFiles=0,SetUsers=0,SetBase=0,IP=" + Current.UserAddress);
                }
            }
            else
            {
                return new CHash("UserId=0,Username=Guest,Nick=匿名访客,GradeId=0,Manage=0,SetNotice=0,SetTags=0,SetFiles=0,SetUsers=0,SetBase=0,IP=" + Current.UserAddress);
            }
        }

        /// <summary>
        /// 解密票据
        /// </summary>
        /// <param name="TicketObject">票据对象</param>
        /// <returns>CHash，包含有：UserId/Username/Nick/GradeId/Manage等属性</returns>
        public static CHash GetTicket(Object TicketObject)
        {
            if (TicketObject != null && TicketObject.ToString().Trim() != "")
            {
                return new CHash(MD5.Decrypt(TicketObject.ToString()));
            }
            else
            {
                return new CHash("UserId=0,Username=Guest,Nick=匿名访客,GradeId=0,Manage=0,SetNotice=0,SetTags=0,SetFiles=0,SetUsers=0,SetBase=0,IP=127.0.0.1");
            }
        }

        /// <summary>
        /// 获得结果
        /// </summary>
        /// <param name="TrueHtml"></param>
        /// <param name="FalseHtml"></param>
        /// <returns></returns>
        public static string GetResult(string TrueHtml, string FalseHtml)
        {
            // Result -1 is treated as no pending result, 0 as success, and any other value as
            // failure. The message fills {0} of the chosen template: TrueHtml "<p>{0}</p>" with
            // message "Saved" gives "<p>Saved</p>".
            CResult Result = CResult.CurrentResult(-1, string.Empty, true);
            if (Result.Result != -1)
            {
                if (Result.Result == 0)
                {
                    return string.Format(TrueHtml, Result.Message);
                }
                else
                {
                    return string.Format(FalseHtml, Result.Message);
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获得加密后的ReturnUrl
        /// </summary>
        /// <returns></returns>
        public static string GetReturnUrl()
        {
            // Returns the value from Current.FilterUrl("ReturnUrl") after MD5.Encrypt; Global.Head
            // hands it to the header template.
            return MD5.Encrypt(Current.FilterUrl("ReturnUrl"));
        }

        /// <summary>
        /// 获得解密后的ReturnUrl
        /// </summary>
        /// <param name="DefaultUrl"></param>
        /// <returns></returns>
        public static string GetReturnUrl(string DefaultUrl)
        {
            // Request.Params searches the query string, form, cookies and server variables. An
            // absent or empty ReturnUrl returns DefaultUrl; otherwise the value passes through
            // MD5.Decrypt, matching the encryption in NedTicket and in the parameterless overload.
            if (Base.IsNull(HttpContext.Current.Request.Params["ReturnUrl"]))
            {
                return DefaultUrl;
            }
            else
            {
                return MD5.Decrypt(HttpContext.Current.Request.Params["ReturnUrl"]);
            }
        }

        /// <summary>
        /// 读取默认App.Config配置文件中的配置项
        /// </summary>
        /// <param name="Node">配置文件节点</param>
        /// <param name="Key">设置键名</param>
        /// <returns>string</returns>
        public static string APP_XMLREADER(string Node, string Key)
        {
            // Selects configuration/<Node>/add[@key='<Key>'] and returns its value attribute. For
            // example, Node commonSettings with Key Name selects
            // configuration/commonSettings/add[@key='Name'].
            CXml Xml = new CXml(Current.PhysicalPath + CONFGPATH);
            return Xml.GetNodeAttributeValue("configuration/" + Node + "/add[@key='" + Key + "']", "value");
        }

        /// <summary>
        /// 读取指定App.Config配置文件中的配置项
        /// </summary>
        /// <param name="PhysicalPath">配置文件路径</param>
        /// <param name="Node">配置文件节点</param>
        /// <param name="Key">设置键名</param>
        /// <returns>string</returns>
        public static string APP_XMLREADER(string PhysicalPath, string Node, string Key)
        {
            // Runs the same lookup under another root; CONFGPATH is still appended to the given
            // PhysicalPath.
            CXml Xml = new CXml(PhysicalPath + CONFGPATH);
            return Xml.GetNodeAttributeValue("configuration/" + Node + "/add[@key='" + Key + "']", "value");
        }

        /// <summary>
        /// 设置应用程序配置
        /// </summary>
        /// <param name="Key">设置键名</param>
        /// <param name="Value">设置键值</param>
        public static void APP_XMLWRITE(string Node, string Key, string Value)
        {
            // Sets the value attribute of the add element found by the same path shape that
            // APP_XMLREADER reads.
            CXml Xml = new CXml(Current.PhysicalPath + CONFGPATH);
            Xml.SetNodeAttributeValue("configuration/" + Node + "/add[@key='" + Key + "']", "value", Value);
        }

        #endregion

        #region 界面方法

        /// <summary>
        /// 获取当前文件组ID
        /// </summary>
        public static int OwnerGradeId
        {
            get
            {
                // A Manage value of 2 lets the caller choose any group through the GradeId query
                // parameter. Everyone else is fixed to their own GradeId, and 0 or less, as for
                // Guest, maps to 32767.
                if (Common.GetTicket(true).GetInt("Manage") == 2)
                {
                    return Current.Querys.GetInt("GradeId");
                }
                else
                {
                    int GradeId = Common.GetTicket(true).GetInt("GradeId");
                    if (GradeId <= 0) GradeId = 32767;
                    return GradeId;
                }
            }
        }

        /// <summary>
        /// 获取当前所在页数
        /// </summary>
        public static int CurrentPageId
        {
            get
            {
                // A missing, zero or negative PageId gives page 1.
                int nPage = Current.Querys.GetInt("PageId");
                return nPage > 0 ? nPage : 1;
            }
        }

        /// <summary>
        /// 获取当前日志所有者ID
        /// </summary>
        public static int LogOwnerId
        {
            get
            {
                // Returns -1 when OwnerId is absent from the query string.
                return Current.Querys.IsNull("OwnerId") ? -1 : Current.Querys.GetInt("OwnerId");
            }
        }

        /// <summary>
        /// 获取当前日志起始日期
        /// </summary>
        public static string LogStart
        {
            get
            {
                string strStart;
                // An absent or empty Start defaults to three months before now. A supplied value
                // is parsed and reformatted, so both branches return yyyy-MM-dd.
                if (!Current.Querys.IsNull("Start") && Current.Querys.GetString("Start") != "")
                {
                    DateTime DateTime = Current.Querys.GetDateTime("Start");
                    strStart = DateTime.ToString("yyyy-MM-dd");
                }
                else
                {
                    DateTime DateTime = System.DateTime.Now;
                    DateTime = DateTime.AddMonths(-3);
                    strStart = DateTime.ToString("yyyy-MM-dd");
                }
                return strStart;
            }
        }

        /// <summary>
        /// 获取当前日志终止日期
        /// </summary>
        public static string LogEnd
        {
            get
            {
                // An absent or empty End gives today; either way the result is formatted
                // yyyy-MM-dd.
                return Current.Querys.IsNull("End") || Current.Querys.GetString("End") == "" ? System.DateTime.Now.ToString("yyyy-MM-dd") : Current.Querys.GetDateTime("End").ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// 获得JavaScript格式化文本
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string GetTextarea(Object Value)
        {
            string str = Base.ToString(Value);
            // Backslashes are doubled first, so the backslashes added for quotes are not doubled
            // again. For example, the input a'b\ becomes a\'b\\, which is usable inside a single-
            // or double-quoted JavaScript string.
            str = str.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
            str = str.Replace("\r", "\\r");
            str = str.Replace("\n", "\\n");
            return str;
        }

        /// <summary>
        /// 绑定下拉列表
        /// </summary>
        /// <param name="Empty">空行的问候语</param>
        /// <param name="TextField">标签字段</param>
        /// <param name="ValueField">值字段</param>
        /// <param name="Table">数据表</param>
        /// <param name="WebSelect">下拉列表控件</param>
        public static void BindSelect(string Empty, string TextField, string ValueField, CTable Table, HtmlSelect WebSelect)
        {
            // A null control is ignored. The placeholder item, with an empty value, is inserted
            // after DataBind so the binding does not discard it.
            if (WebSelect != null)
            {
                WebSelect.DataSource = Table.ToDataTable("Table");
                WebSelect.DataTextField = TextField;
                WebSelect.DataValueField = ValueField;
                WebSelect.DataBind();

                if (!Base.IsNull(Empty))
                {
                    WebSelect.Items.Insert(0, new ListItem(Empty, ""));
                }
            }
        }

        /// <summary>
        /// 绑定Repeater控件
        /// </summary>
        /// <param name="Table"></param>
        /// <param name="WebRepeater"></param>
        public static void BindRepeater(CTable Table, Repeater WebRepeater)
        {
            if (WebRepeater != null)
            {
                // The CTable is bound as a DataTable named Table; a null Repeater is ignored.
                WebRepeater.DataSource = Table.ToDataTable("Table");
                WebRepeater.DataBind();
            }
        }

        /// <summary>
        /// 绑定DataList控件
        /// </summary>
        /// <param name="SelectedIndex">默认选中的索引</param>
        /// <param name="Table">数据表</param>
        /// <param name="WebDataList">DataList控件</param>
        public static void BindDataList(int SelectedIndex, CTable Table, DataList WebDataList)
        {
            if (WebDataList != null)
            {
                WebDataList.DataSource = Table.ToDataTable("Table");
                // SelectedIndex is set before DataBind so the selected row is marked as the items
                // are created.
                WebDataList.SelectedIndex = SelectedIndex;
                WebDataList.DataBind();
            }
        }

        /// <summary>
        /// 获得JSON格式文本
        /// </summary>
        /// <param name="Hash">JSON数据</param>
        /// <returns></returns>
        public static string GetJSON(CHash Hash)
        {
            string strJson = string.Empty;

            foreach (string Key in Hash.Keys)
            {
                // Keys are written unquoted, and every value becomes a double-quoted string with
                // backslash, double quote, CR and LF escaped. For example, Name=Tom, Age=3 gives
                // {Name:"Tom",Age:"3"}. A comma goes only before the second and later pairs, and
                // an empty hash gives {}.
                strJson += (strJson == string.Empty ? "" : ",") + Key + @":""" + Hash[Key].ToString().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + @"""";
            }

            return "{" + strJson + "}";
        }

        /// <summary>
        /// 获得JSON格式结果
        /// </summary>
        /// <param name="Result"></param>
        /// <returns></returns>
        public static string GetJSON(CResult Result)
        {
            // Result stays numeric, while Message is escaped by GetTextarea and wrapped in single
            // quotes, for example { Result:0,Message:'It\'s done' }.
            return "{ Result:" + Result.Result + ",Message:'" + GetTextarea(Result.Message) + "' }";
        }

        #endregion
    }
}
