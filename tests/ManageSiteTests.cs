/*
 * Drives the Manage pages through a Browser and checks both the result line each page shows and
 * the state behind it, read through the Manage classes, ShortSql, or files under
 * SiteSettings.SiteRoot. Each test gets a fresh instance, so the constructor resets the database
 * and signs Admin in as admin before every test. Do is the usual step: Browser.Post takes the
 * VerityId from the page, posts, and gives back the redirect target; Admin.Get follows that
 * target, and Browser.Result pulls out the ok or error paragraph. Other users sign in through
 * Browsers of their own, so their cookies stay apart from the administrator's.
 */
using System;
using System.IO;
using Chukeh;
using Chukeh.Data;
using TeldeRen.Manage;
using Xunit;

namespace TeldeRen.Tests
{
    /// <summary>The Manage pages over HTTP, signed in as the first administrator.</summary>
    public class ManageSiteTests : IClassFixture<SiteSettings>
    {
        /// <summary>
        /// Keeps the administrator's cookies for all requests of one test.
        /// </summary>
        readonly Browser Admin = new Browser();

        public ManageSiteTests(SiteSettings Settings)
        {
            Site.Request();
            Site.ResetDatabase();
            // Post throws unless the page redirects, so a failed sign-in makes the test fail here.
            Admin.SignIn("admin", "admin");
        }

        /// <summary>Posts the fields to the page as the administrator and gives the result line it then shows.</summary>
        string Do(string Page, params string[] Fields)
        {
            // The message appears on the page reached after the redirect, not in the answer to the
            // post. An empty string means the page has no result paragraph.
            return Browser.Result(Admin.Get(Admin.Post(Page, Fields)));
        }

        static Browser SignedIn(string Username, string Password)
        {
            // A new Browser has no cookies, so the visitor's session stays apart from Admin's.
            Browser Visitor = new Browser();
            Visitor.SignIn(Username, Password);
            return Visitor;
        }

        [Fact]
        public void SiteNameIsChangedAndReset()
        {
            Assert.Equal("修改系统配置成功", Do("/Main/Manage/Base.aspx", "Action", "Modify", "Name", "资料库", "CanBroswer", "true", "NoRobots", "true"));
            Assert.Contains("<title>资料库</title>", Admin.Get("/Default.aspx"));
            // NoRobots writes robots.txt into the site root, ending with "Disallow: /". The test
            // deletes that file itself, before the reset.
            string Robots = Path.Combine(SiteSettings.SiteRoot, "robots.txt");
            Assert.EndsWith("Disallow: /", File.ReadAllText(Robots));
            File.Delete(Robots);
            Assert.Equal("恢复默认配置成功", Do("/Main/Manage/Base.aspx", "Action", "Reset"));
            Assert.Contains("<title>示例网络存储管理系统</title>", Admin.Get("/Default.aspx"));
        }

        [Fact]
        public void UserIsCreatedFrozenRestoredGivenAPasswordAndDeleted()
        {
            // Username takes a comma-separated list, and one post creates both users and reports
            // each of them.
            Assert.Contains("<p class=\"ok\">2 个新用户创建成功<br />创建新用户[dan]成功<br />创建新用户[eve]成功</p>",
                Admin.Get(Admin.Post("/Main/Manage/User.aspx", "Action", "Create", "Username", "dan,eve", "Password", "pw1", "GradeId", "1")));
            string Dan = User.Detail("dan").GetString("UserId");
            // Covert toggles the account: the first call freezes it and the second, below,
            // restores it.
            Assert.Equal("用户[dan]冻结成功", Do("/Main/Manage/User.aspx", "Action", "Covert", "UserId", Dan));
            Assert.Contains("<td>冻结</td>", Admin.Get("/Main/Manage/User.aspx?Keyword=dan"));
            // The keyword is echoed HTML-encoded, so "dan&eve" appears as dan&amp;eve.
            Assert.Contains("关键字[<b>dan&amp;eve</b>]", Admin.Get("/Main/Manage/User.aspx?Keyword=" + Uri.EscapeDataString("dan&eve")));
            // The frozen account's sign-in still redirects, since Post would throw otherwise. The
            // refusal shows as the result line on SignIn.aspx.
            Browser Visitor = SignedIn("dan", "pw1");
            Assert.Equal("您的帐号已被冻结，请联系管理员", Browser.Result(Visitor.Get("/Main/Member/SignIn.aspx")));

            Assert.Equal("用户[dan]恢复成功", Do("/Main/Manage/User.aspx", "Action", "Covert", "UserId", Dan));
            Assert.Equal("修改用户[dan]密码成功", Do("/Main/Manage/User.aspx", "Action", "SetPassword", "UserId", Dan, "Password", "pw2"));
            // A new Browser signs in with the new password and is redirected to the personal home
            // page.
            Assert.Equal("/Main/Personal/Default.aspx", new Browser().SignIn("dan", "pw2"));

            // Delete takes the user's id in the field "User".
            Assert.Equal("删除用户[dan]成功", Do("/Main/Manage/User.aspx", "Action", "Delete", "User", Dan));
            // Detail of a deleted user gives UserId 0.
            Assert.Equal(0, User.Detail("dan").GetInt("UserId"));
        }

        [Fact]
        public void GradeUnderAnotherTakesAMovedUser()
        {
            Assert.Equal("添加新用户分组成功", Do("/Main/Manage/Grade.aspx", "Action", "Add", "Name", "Staff", "ParentId", "0", "ParentPath", "", "Capacity", "10"));
            string Staff = Base.ToString(ShortSql.Scalar("DS_GRADE", "GradeId", true, "Name='Staff'"));
            // A child's page fills in ParentPath with the parent's name followed by ">".
            Assert.Contains("name=\"ParentPath\" value=\"Staff>\"", Admin.Get("/Main/Manage/Grade.aspx?ParentId=" + Staff));
            Assert.Equal("添加新用户分组成功", Do("/Main/Manage/Grade.aspx", "Action", "Add", "Name", "Sales", "ParentId", Staff, "ParentPath", "Staff>", "Capacity", "5"));
            string Sales = Base.ToString(ShortSql.Scalar("DS_GRADE", "GradeId", true, "Name='Sales'"));
            // The breadcrumb links each grade on the way down to Sales.
            Assert.Contains("Staff</a> &gt; <a href=\"Grade.aspx?ParentId=" + Sales + "\">Sales</a>", Admin.Get("/Main/Manage/Grade.aspx?ParentId=" + Sales));

            int Eve = Site.JoinIn("eve");
            // Moving a user sets GradePath to Sales's path, "Staff>", which does not include Sales
            // itself.
            Assert.Equal("移动用户[eve]至目标分组成功", Do("/Main/Manage/User.aspx", "Action", "Move", "User", Eve.ToString(), "TargetGradeId", Sales));
            Assert.Equal("Staff>", User.Detail(Eve).GetString("GradePath"));
        }

        [Fact]
        public void AdministratorWithUserRightsOnlyIsKeptFromSettings()
        {
            Site.JoinIn("bob");
            // Bob gets back-end access with the user right alone.
            Assert.Equal("添加新管理员成功", Do("/Main/Manage/Manager.aspx", "Action", "Add", "Username", "bob", "Manage", "1", "SetUsers", "1"));
            Browser Bob = SignedIn("bob", "pw-bob");
            Assert.Contains("<title>用户管理</title>", Bob.Get("/Main/Manage/User.aspx"));
            // The settings page refuses him and shows the refusal as its result line.
            Assert.Equal("您没有系统配置管理权限", Browser.Result(Bob.Get("/Main/Manage/Base.aspx")));
        }

        [Fact]
        public void TrialLicenceIsShownAndAPlainMemberIsSentAway()
        {
            // The dashboard states the trial limits of 5 users and 100 files.
            Assert.Contains("试用版，用户上限 5 个，文件上限 100 个", Admin.Get("/Main/Manage/Default.aspx"));
            Site.JoinIn("ann");
            // A member without the administrator right is refused, and the refusal shows on the
            // page reached after the redirect.
            Assert.Equal("您没有后台管理权限", Browser.Result(SignedIn("ann", "pw-ann").Get("/Main/Manage/Default.aspx")));
        }

        [Fact]
        public void ExtendedFieldShowsOnTheProfile()
        {
            Assert.Equal("添加新用户扩展属性成功", Do("/Main/Manage/Extand.aspx", "Action", "Add", "Name", "籍贯", "Type", "1"));
            string Page = Admin.Get("/Main/Personal/Info.aspx");
            Assert.Contains(">籍贯</label>", Page);
            // The profile's input for the field is named "Extand_Item_" followed by the field's
            // id.
            Assert.Contains("name=\"Extand_Item_" + Extand.Extands()[0].GetInt("ExtandId") + "\"", Page);
        }

        [Fact]
        public void FileTypeAndAttributeAreAdded()
        {
            // A png type is refused because the image licence is missing.
            Assert.Equal("您没有图片应用授权，无法添加图片类型 [PNG]", Do("/Main/Manage/Extension.aspx", "Action", "Add", "Extension", "png", "Name", "PNG 图像"));
            Assert.Equal("添加新文件类型成功", Do("/Main/Manage/Extension.aspx", "Action", "Add", "Extension", "7z", "Name", "7-Zip 压缩包"));
            // The extension is stored in upper case, and adding it writes the thumbnail
            // Thumb_7Z.jpg.
            string Thumb = Path.Combine(SiteSettings.SiteRoot, "Data", "Extension", "Thumb_7Z.jpg");
            Assert.True(File.Exists(Thumb));
            // Deleting the type also deletes that thumbnail.
            Assert.Equal("删除文件类型成功", Do("/Main/Manage/Extension.aspx", "Action", "Delete", "ExtensionId", Extension.Detail("7Z").GetString("ExtensionId")));
            Assert.False(File.Exists(Thumb));

            Assert.Equal("添加新资源扩展属性成功", Do("/Main/Manage/Attribute.aspx", "Action", "Add", "Name", "拍摄地点", "Type", "1"));
            Assert.Contains("<td>拍摄地点</td>", Admin.Get("/Main/Manage/Attribute.aspx"));
        }

        [Fact]
        public void StorageIsCreatedOnAFolderAndAGroupGetsReadRights()
        {
            string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A path that does not exist is refused, and the page does not create it.
            Assert.Equal("存储设备路径不存在或无访问权限", Do("/Main/Manage/Storage.aspx", "Action", "Create", "Name", "共享", "Path", Folder, "Capacity", "100"));
            Assert.False(Directory.Exists(Folder));
            Directory.CreateDirectory(Folder);
            Assert.Equal("创建新存储设备成功", Do("/Main/Manage/Storage.aspx", "Action", "Create", "Name", "共享", "Path", Folder, "Capacity", "100"));
            Assert.Contains("拥有此路径完全控制权限", Admin.Get("/Main/Manage/Storage.aspx"));
            string Storage = Base.ToString(ShortSql.Scalar("DR_STORAGE", "StorageId", true, "Name='共享'"));

            int Ann = Site.JoinIn("ann");
            // Before any right is set, Ann has no read right on the storage.
            Assert.Equal(0, Popem.Detail(Ann, Base.ToInt(Storage), 1).GetInt("PopemRead"));
            string Page = "/Main/Manage/Popem.aspx?ResourceId=" + Storage + "&ResourceType=1";
            // Owner 1 of type 2 is the default grade. After this right is set, Ann's read right
            // reads 1 through that grade.
            Assert.Equal("设置存储设备权限项目成功", Do(Page, "Action", "Set", "OwnerId", "1", "OwnerType", "2", "OwnerName", "默认分组", "PopemRead", "1"));
            Assert.Contains("默认分组（用户分组）</td><td>浏览 </td>", Admin.Get(Page));
            Assert.Equal(1, Popem.Detail(Ann, Base.ToInt(Storage), 1).GetInt("PopemRead"));
            // The log records the storage's creation under the storage type, with the
            // administrator named.
            Assert.Matches("<td>存储设备</td>\\s*<td>管理员\\[管理员\\]创建新存储设备\\[共享\\]", Admin.Get("/Main/Manage/Log.aspx"));

            // Sets a right for owner 0, all users. The four-argument Detail then reads that single
            // entry, whose OwnerId is null once the right is removed.
            Do(Page, "Action", "Set", "OwnerId", "0", "OwnerType", "2", "OwnerName", "所有用户", "PopemRead", "1");
            Assert.Equal("删除存储设备权限项目成功", Do(Page, "Action", "Remove", "OwnerId", "0", "OwnerType", "2"));
            Assert.True(Popem.Detail(0, 2, Base.ToInt(Storage), 1).IsNull("OwnerId"));
            Directory.Delete(Folder);
        }

        [Fact]
        public void TagIsAddedVouchedAndMoved()
        {
            Assert.Equal("添加新标签分组成功", Do("/Main/Manage/Group.aspx", "Action", "Add", "Name", "风景", "ParentId", "0", "ParentPath", ""));
            Assert.Equal("添加新标签分组成功", Do("/Main/Manage/Group.aspx", "Action", "Add", "Name", "人物", "ParentId", "0", "ParentPath", ""));
            int Scenery = Base.ToInt(ShortSql.Scalar("DS_GROUP", "GroupId", true, "Name='风景'"));
            int People = Base.ToInt(ShortSql.Scalar("DS_GROUP", "GroupId", true, "Name='人物'"));
            Assert.StartsWith("1 个新标签添加成功", Do("/Main/Manage/Tag.aspx", "Action", "Add", "Tags", "海边", "GroupId", Scenery.ToString()));
            string Id = Base.ToString(ShortSql.Scalar("DR_TAG", "TagId", true, "Name='海边'"));
            // TargetVouch 1 marks the tag as vouched.
            Assert.Equal("推荐标签[海边]成功", Do("/Main/Manage/Tag.aspx", "Action", "Vouch", "Tag", Id, "TargetVouch", "1"));
            Assert.Equal("移动标签[海边]至目标分组成功", Do("/Main/Manage/Tag.aspx", "Action", "Move", "Tag", Id, "TargetGroupId", People.ToString()));
            CHash Tag = TeldeRen.Manage.Tag.Detail(Base.ToInt(Id));
            Assert.Equal(People, Tag.GetInt("GroupId"));
            Assert.Equal(1, Tag.GetInt("Vouch"));
            // The Vouch=1 filter lists the tag with its new group, so moving it kept its vouch.
            Assert.Contains("<td>人物</td><td>正常</td>", Admin.Get("/Main/Manage/Tag.aspx?Vouch=1"));
            Assert.Contains("关键字[<b>海&amp;山</b>]", Admin.Get("/Main/Manage/Tag.aspx?Keyword=" + Uri.EscapeDataString("海&山")));
        }

        [Fact]
        public void NoticeWithABannerShowsOnTheHomePage()
        {
            // The redirect target is not followed here; the next Get of Notice.aspx shows the
            // result line.
            Admin.PostFile("/Main/Manage/Notice.aspx", "Banner", "banner.jpg", new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, "Action", "Post", "Name", "放假通知", "Remark", "元旦放假三天", "Type", "0");
            Assert.Equal("发布新公告成功", Browser.Result(Admin.Get("/Main/Manage/Notice.aspx")));
            Assert.Contains("元旦放假三天", Admin.Get("/Default.aspx"));
            CHash Notice = TeldeRen.Manage.Notice.Notices()[0];
            // Banner is a relative path stored with backslashes. Replacing them with "/" lets
            // Path.Combine build a path that works where "/" is the separator.
            string Banner = Path.Combine(SiteSettings.SiteRoot, Notice.GetString("Banner").Replace('\\', '/'));
            Assert.True(File.Exists(Banner));
            // Deleting the notice must also remove its banner file.
            Assert.Equal("删除公告成功", Do("/Main/Manage/Notice.aspx", "Action", "Delete", "NoticeId", Notice.GetString("NoticeId")));
            Assert.False(File.Exists(Banner));
        }

        [Fact]
        public void LogIsFilteredByUserBackedUpAndDeleted()
        {
            int Ann = Site.JoinIn("ann");
            // The nick contains "&" so that the log page's HTML encoding can be checked.
            SignedIn("ann", "pw-ann").Post("/Main/Personal/Info.aspx", "Action", "SetInfo", "Nick", "Ann&Co");
            Assert.Contains("用户[<b>Ann&amp;Co</b>]", Admin.Get("/Main/Manage/Log.aspx?OwnerId=" + Ann));
            Do("/Main/Manage/Grade.aspx", "Action", "Add", "Name", "Staff", "ParentId", "0", "ParentPath", "", "Capacity", "10");
            // Filtering by OwnerId 1 shows only the administrator's entries, so ann's sign-in must
            // be absent.
            string Page = Admin.Get("/Main/Manage/Log.aspx?OwnerId=1");
            Assert.Contains("管理员[管理员]添加新用户分组[Staff]", Page);
            Assert.DoesNotContain("用户[ann]登录系统", Page);
            Assert.Matches("<td>用户</td>\\s*<td>用户\\[ann\\]登录系统", Admin.Get("/Main/Manage/Log.aspx"));

            string Folder = Path.Combine(SiteSettings.SiteRoot, "Data", "BackUp");
            // The range runs from yesterday to tomorrow, so it covers today's entries at any hour.
            string Start = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), End = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            Assert.Equal("备份系统日志成功", Do("/Main/Manage/Log.aspx", "Action", "BackUp", "BackStart", Start, "BackEnd", End));
            // Exactly one Log_*.xml file must be written.
            string[] Files = Directory.GetFiles(Folder, "Log_*.xml");
            Assert.Single(Files);
            Assert.Contains("登录系统", File.ReadAllText(Files[0]));
            // Removes every backup file, so a later run again finds exactly one.
            foreach (string File in Directory.GetFiles(Folder, "Log_*")) System.IO.File.Delete(File);

            // Deleting over the same range must leave no log rows at all.
            Assert.StartsWith("删除系统日志成功", Do("/Main/Manage/Log.aspx", "Action", "Delete", "DeleteStart", Start, "DeleteEnd", End));
            Assert.Equal(0, Base.ToInt(ShortSql.Scalar("DS_LOG", "Count(*)", true, "LogId>0")));
        }
    }
}
