using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Chukeh;
using Chukeh.Data;
using Chukeh.IO;
using Xunit;

namespace TeldeRen.Tests
{
    /// <summary>Points the running site's App.Config at the test database (and mail at Smtp), and puts it back after.</summary>
    public class SiteSettings : IDisposable
    {
        public static readonly string SiteRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "TeldeRen"));
        readonly string Config = Path.Combine(SiteRoot, "Data", "Config", "App.Config");
        readonly string Saved;

        public SiteSettings()
        {
            Saved = File.ReadAllText(Config);
            Set("connectionSettings", "ConnectionString", Site.CONNECTION);
        }

        public void Set(string Node, string Key, string Value)
        {
            new CXml(Config).SetNodeAttributeValue("configuration/" + Node + "/add[@key='" + Key + "']", "value", Value);
        }

        public void Dispose()
        {
            File.WriteAllText(Config, Saved);
        }
    }

    public class SiteTests : IClassFixture<SiteSettings>
    {
        readonly SiteSettings Settings;
        readonly Browser Ann = new Browser();

        public SiteTests(SiteSettings Settings)
        {
            this.Settings = Settings;
            Site.Request();
            Site.ResetDatabase();
        }

        void JoinAndSignIn(Browser Visitor, string Username)
        {
            Visitor.Post("/Main/Member/JoinIn.aspx", "Action", "JoinIn", "Username", Username, "Password", "pw-" + Username, "Email", Username + "@example.org");
            Visitor.Post("/Main/Member/SignIn.aspx", "Action", "SignIn", "Username", Username, "Password", "pw-" + Username);
        }

        [Fact]
        public void RegisterThenSignIn()
        {
            Assert.Equal("/Main/Member/SignIn.aspx", Ann.Post("/Main/Member/JoinIn.aspx", "Action", "JoinIn", "Username", "ann", "Password", "secret", "Email", "ann@example.org", "Manage", "2"));
            Assert.Equal("新用户[ann]注册成功", Browser.Result(Ann.Get("/Main/Member/SignIn.aspx")));
            Assert.Equal(0, TeldeRen.Manage.User.Detail("ann").GetInt("Manage"));

            Assert.Equal("/Main/Member/SignIn.aspx", Ann.Post("/Main/Member/SignIn.aspx", "Action", "SignIn", "Username", "ann", "Password", "wrong"));
            Assert.Equal("您输入的密码不正确", Browser.Result(Ann.Get("/Main/Member/SignIn.aspx")));
            Assert.Equal("/Main/Personal/Info.aspx", Ann.Post("/Main/Member/SignIn.aspx", "Action", "SignIn", "Username", "ann", "Password", "secret"));
            Assert.Contains("<span id=\"user\">ann</span>", Ann.Get("/Main/Personal/Info.aspx"));

            Assert.Matches("<td>用户</td>\\s*<td>用户\\[ann\\]登录系统", Ann.Get("/Main/Personal/Log.aspx"));
        }

        [Fact]
        public void RegistrationStopsAtTheTrialLimit()
        {
            for (int i = 1; i <= 4; i++) Site.JoinIn("user" + i);
            Ann.Post("/Main/Member/JoinIn.aspx", "Action", "JoinIn", "Username", "ann", "Password", "secret", "Email", "ann@example.org");
            Assert.Equal("用户已经达到了系统允许的最大上限 [5] 个，请联系管理员", Browser.Result(Ann.Get("/Main/Member/JoinIn.aspx")));
            Assert.Equal(5, Base.ToInt(ShortSql.Scalar("DU_USER", "Count(*)", true, "UserId>0")));
        }

        [Fact]
        public void DesktopClientTicketSignsInOnlyWhenMinted()
        {
            int Id = Site.JoinIn("ann");
            Assert.Equal("您还没有登录或者已离开太久", Browser.Result(Ann.Get("/Main/Personal/Info.aspx?TicketId=IFJLKSSC" + Id + "AEVPOKLO")));
            string Ticket = Chukeh.Security.MD5.Encrypt("IFJLKSSC" + Id + "AEVPOKLO");
            Assert.Contains("<span id=\"user\">ann</span>", new Browser().Get("/Main/Personal/Info.aspx?TicketId=" + Uri.EscapeDataString(Ticket)));
        }

        [Fact]
        public void GuestIsSentToSignInAndBack()
        {
            Site.JoinIn("ann");
            ShortSql.Update("DU_USER", "State=1", true, "Username='ann'");
            string Page = Ann.Get("/Main/Personal/Message.aspx?PageId=1");
            Assert.Equal("您还没有登录或者已离开太久", Browser.Result(Page));
            string Back = System.Text.RegularExpressions.Regex.Match(Page, "action=\"(/Main/Member/SignIn.aspx\\?ReturnUrl=[^\"]+)\"").Groups[1].Value;
            Assert.Equal("/Main/Personal/Message.aspx?PageId=1", Ann.Post(WebUtility.HtmlDecode(Back), "Action", "SignIn", "Username", "ann", "Password", "pw-ann"));
        }

        [Fact]
        public void ProfileKeepsExtendedFieldsAndPasswordNeedsTheOldOne()
        {
            Site.SignIn(1);
            Assert.Equal(0, TeldeRen.Manage.Extand.Add(Site.Form("Name", "部门", "Type", 1)).Result);
            JoinAndSignIn(Ann, "ann");
            int Field = TeldeRen.Manage.Extand.Extands()[0].GetInt("ExtandId");

            Assert.Equal(0, TeldeRen.Manage.Extand.Add(Site.Form("Name", "入职", "Type", 3)).Result);
            int Joined = Base.ToInt(ShortSql.Scalar("DS_EXTAND", "ExtandId", true, "Name='入职'"));

            Ann.Post("/Main/Personal/Info.aspx", "Action", "SetInfo", "Nick", "Annie", "Extand_Item_" + Field, "研发部", "Extand_Item_" + Joined, "去年", "Manage", "2");
            string Page = Ann.Get("/Main/Personal/Info.aspx");
            Assert.Equal("编辑基本资料成功", Browser.Result(Page));
            Assert.Contains("value=\"研发部\"", Page);
            Assert.Contains("value=\"去年\"", Page);
            Assert.Equal(0, TeldeRen.Manage.User.Detail("ann").GetInt("Manage"));
            Assert.Equal("研发部", ShortSql.Scalar("DU_EXTAND", "ExtandValue", true, "UserId=" + TeldeRen.Manage.User.Detail("ann").GetInt("UserId"), "ExtandId=" + Field));
            Assert.Equal("Annie", TeldeRen.Manage.User.Detail("ann").GetString("Nick"));

            Ann.Post("/Main/Personal/Info.aspx", "Action", "SetSafe", "OldPassword", "wrong", "Password", "new", "Email", "ann@example.org");
            Assert.Equal("您提供的旧密码不正确", Browser.Result(Ann.Get("/Main/Personal/Info.aspx")));
            Ann.Post("/Main/Personal/Info.aspx", "Action", "SetSafe", "OldPassword", "pw-ann", "Password", "new", "Email", "ann@example.org");
            Assert.Equal("密码安全设置成功", Browser.Result(Ann.Get("/Main/Personal/Info.aspx")));
            Assert.Equal("new", Chukeh.Security.DES.Decrypt(TeldeRen.Manage.User.Detail("ann").GetString("Password")));
            Assert.Contains("用户[ann]密码安全设置", Ann.Get("/Main/Personal/Log.aspx"));
        }

        [Fact]
        public void AvatarUploadMakesTheHeaderFile()
        {
            JoinAndSignIn(Ann, "ann");
            MemoryStream Png = new MemoryStream();
            using (System.Drawing.Bitmap Image = new System.Drawing.Bitmap(200, 150)) Image.Save(Png, System.Drawing.Imaging.ImageFormat.Png);
            Ann.PostFile("/Main/Personal/Info.aspx", "Header", "me.png", Png.ToArray(), "Action", "SetHeader", "CutTop", "0", "CutLeft", "0");
            Assert.Equal("修改用户头像成功", Browser.Result(Ann.Get("/Main/Personal/Info.aspx")));
            string Header = TeldeRen.Manage.User.Detail("ann").GetString("Header");
            Assert.StartsWith("Data/Header/Header_", Header);
            Assert.True(File.Exists(Path.Combine(SiteSettings.SiteRoot, Header)));

            Ann.Post("/Main/Personal/Info.aspx", "Action", "ClearHeader");
            Assert.False(File.Exists(Path.Combine(SiteSettings.SiteRoot, Header)));
        }

        [Fact]
        public void MessageToAGroupReachesEachMemberAndIsMarkedRead()
        {
            Browser Bob = new Browser(), Cat = new Browser();
            JoinAndSignIn(Ann, "ann");
            JoinAndSignIn(Bob, "bob");
            JoinAndSignIn(Cat, "cat");
            Ann.Post("/Main/Personal/Message.aspx", "Action", "Post", "RecvIds", "1|1", "Name", "周会", "Remark", "明天九点");
            Assert.Equal("2 条新消息发送成功", Browser.Result(Ann.Get("/Main/Personal/Message.aspx")));

            Assert.Contains("<span id=\"messages\">1</span>", Cat.Get("/Main/Personal/Default.aspx"));
            int Id = Base.ToInt(ShortSql.Scalar("DU_MESSAGE", "MessageId", true, "RecvName='bob'"));
            Cat.Get("/Main/Personal/Message.aspx?MessageId=" + Id);
            Cat.Post("/Main/Personal/Message.aspx", "Action", "Delete", "MessageId", Id.ToString());
            Assert.Equal("删除消息失败", Browser.Result(Cat.Get("/Main/Personal/Message.aspx")));
            Assert.Contains("<span id=\"messages\">1</span>", Bob.Get("/Main/Personal/Default.aspx"));
            Assert.Contains("明天九点", Bob.Get("/Main/Personal/Message.aspx?MessageId=" + Id));
            Assert.Contains("<span id=\"messages\">0</span>", Bob.Get("/Main/Personal/Default.aspx"));
            Assert.Contains("<span id=\"messages\">1</span>", Cat.Get("/Main/Personal/Default.aspx"));
        }

        [Fact]
        public void ForgottenPasswordIsMailed()
        {
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            string Mail = null;
            Thread Sink = new Thread(() =>
            {
                using (TcpClient Peer = Listener.AcceptTcpClient())
                using (StreamReader Reader = new StreamReader(Peer.GetStream()))
                using (StreamWriter Writer = new StreamWriter(Peer.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                {
                    StringBuilder Data = new StringBuilder();
                    Writer.WriteLine("220 sink");
                    for (string Line; (Line = Reader.ReadLine()) != null;)
                    {
                        if (Line.StartsWith("DATA")) { Writer.WriteLine("354 go on"); while ((Line = Reader.ReadLine()) != ".") Data.AppendLine(Line); Mail = Data.ToString(); }
                        if (Line.StartsWith("QUIT")) { Writer.WriteLine("221 bye"); break; }
                        Writer.WriteLine("250 ok");
                    }
                }
            });
            Sink.Start();
            Settings.Set("smtpSettings", "Server", "127.0.0.1:" + ((IPEndPoint)Listener.LocalEndpoint).Port);
            Settings.Set("smtpSettings", "Email", "system@example.org");
            try
            {
                Site.JoinIn("ann");
                Ann.Post("/Main/Member/Forget.aspx", "Action", "Forget", "Username", "ann", "Email", "wrong@example.org");
                Assert.Equal("您提供的电子邮箱[wrong@example.org]不正确", Browser.Result(Ann.Get("/Main/Member/Forget.aspx")));
                Ann.Post("/Main/Member/Forget.aspx", "Action", "Forget", "Username", "ann", "Email", "ann@example.org");
                Assert.Equal("密码已被发送您注册时的邮箱[ann@example.org]", Browser.Result(Ann.Get("/Main/Member/Forget.aspx")));
                Assert.True(Sink.Join(10000));
                Assert.Contains("ann@example.org", Mail);
                string Body = Mail.Substring(Mail.IndexOf("\n\n") + 2).Replace("\n", "");
                Assert.Contains("<b>pw-ann</b>", Encoding.UTF8.GetString(Convert.FromBase64String(Body)));
            }
            finally
            {
                Settings.Set("smtpSettings", "Server", "");
                Listener.Stop();
            }
        }
    }
}
