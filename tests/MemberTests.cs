using Chukeh;
using Chukeh.Data;
using TeldeRen.Public;
using Xunit;

namespace TeldeRen.Tests
{
    public class MemberTests
    {
        public MemberTests()
        {
            Site.Request();
            Site.ResetDatabase();
        }

        [Fact]
        public void JoinInThenSignIn()
        {
            Assert.Equal(0, Member.JoinIn(Site.Form("Username", "bob", "Password", "secret", "Email", "bob@example.org")).Result);
            CHash Bob = TeldeRen.Manage.User.Detail("bob");
            Assert.Equal(1, Bob.GetInt("GradeId"));
            Assert.Equal(0, Bob.GetInt("State"));

            Assert.Equal(2, Member.SignIn(Site.Form("Username", "bob", "Password", "wrong")).Result);
            Assert.Equal(0, Common.GetTicket(false).GetInt("UserId"));

            Assert.Equal(-1, Member.SignIn(Site.Form("Username", "bob", "Password", "secret")).Result);
            Assert.Equal(Bob.GetInt("UserId"), Common.GetTicket(false).GetInt("UserId"));
            Assert.Equal(1, TeldeRen.Manage.User.Detail("bob").GetInt("State"));
            Assert.Equal(0, Member.SignIn(Site.Form("Username", "bob", "Password", "secret")).Result);

            ShortSql.Update("DU_USER", "State=2", true, "Username='bob'");
            Assert.Equal(1, Member.SignIn(Site.Form("Username", "bob", "Password", "secret")).Result);
            Assert.Equal(3, Member.SignIn(Site.Form("Username", "nobody", "Password", "secret")).Result);
        }

        [Fact]
        public void JoinInRefusesTakenNamesAndEmailsAndStaleForms()
        {
            Site.JoinIn("carol");
            Assert.Equal(4, Member.JoinIn(Site.Form("Username", "carol", "Password", "x")).Result);
            Assert.Equal(2, Member.JoinIn(Site.Form("Username", "carla", "Password", "x", "Email", "carol@example.org")).Result);
            Assert.Equal(5, Member.JoinIn(Site.Form("Password", "x")).Result);
            CHash Stale = Site.Form("Username", "dave", "Password", "x");
            Stale["VerityId"] = Chukeh.Security.MD5.Encrypt(System.DateTime.Now.AddMinutes(-61).Ticks.ToString(), null);
            Assert.Equal(4, Member.JoinIn(Stale).Result);
        }
    }
}
