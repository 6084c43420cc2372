/*
 * Tests of the log pages and the ShortSql helpers, each on a reset database with user 1 signed in.
 * The first test signs "ann" in through the public sign-in so a log line exists. It then filters
 * the log, backs up the current day's entries to Data/BackUp, and deletes by date range. The
 * second test adds four users and checks ShortSql's paging, ordering, Top, And/Or joining of
 * conditions, Scalar and Record.
 */
using System;
using System.IO;
using Chukeh;
using Chukeh.Data;
using TeldeRen.Manage;
using Xunit;

namespace TeldeRen.Tests
{
    public class LogTests
    {
        public LogTests()
        {
            Site.Request();
            Site.ResetDatabase();
            Site.SignIn(1);
        }

        [Fact]
        public void LogsBackUpDelete()
        {
            Site.Request();
            int Ann = Site.JoinIn("ann");
            // Ann's sign-in writes the log line read below; Site.SignIn(1) then makes user 1
            // current again.
            TeldeRen.Public.Member.SignIn(Site.Form("Username", "ann", "Password", "pw-ann"));
            Site.SignIn(1);
            string Querys;
            // Index 0 is expected to be ann's sign-in, so the newest entry comes first.
            CTable Logs = Log.Logs(0, 0, 0, 0, Common.LogStart, Common.LogEnd, 1, out Querys);
            Assert.Equal("用户[{1}]登录系统", Logs[0].GetString("Text"));
            Assert.Equal("ann", Logs[0].GetString("ObjectName"));
            Assert.StartsWith("<b>匿名访客</b>", Querys);
            Assert.Equal(2, Log.Logs(-1, 0, Ann, 9, "", "", 1, out Querys).Count);
            // A range eight to nine days back must hold nothing, since the database was just
            // reset.
            Assert.Empty(Log.Logs(-1, 0, 0, 0, DateTime.Now.AddDays(-9).ToString("yyyy-MM-dd"), DateTime.Now.AddDays(-8).ToString("yyyy-MM-dd"), 1, out Querys));

            string Folder = Path.Combine(Current.PhysicalPath, "Data", "BackUp");
            // Files are counted before and after, so backups left by earlier runs do not matter.
            int Before = Directory.GetFiles(Folder, "Log_*.xml").Length;
            Assert.Equal(0, Log.BackUp(Site.Form("BackStart", DateTime.Now.AddDays(-1), "BackEnd", DateTime.Now.AddDays(1))).Result);
            Assert.Equal(Before + 1, Directory.GetFiles(Folder, "Log_*.xml").Length);
            Assert.True(File.Exists(Path.Combine(Folder, "Log_Table.Schema")));

            // A range with no entries gives 1. The range around now gives 0, and after it no log
            // is left.
            Assert.Equal(1, Log.Delete(Site.Form("DeleteStart", DateTime.Now.AddDays(-9), "DeleteEnd", DateTime.Now.AddDays(-8))).Result);
            Assert.Equal(0, Log.Delete(Site.Form("DeleteStart", DateTime.Now.AddDays(-1), "DeleteEnd", DateTime.Now.AddDays(1))).Result);
            Assert.Empty(Log.Logs(-1, 0, 0, 0, "", "", 1, out Querys));
        }

        [Fact]
        public void ShortcutPagesOrdersAndJoinsConditions()
        {
            for (int i = 1; i <= 4; i++) Site.JoinIn("u" + i);
            string[] Order = { "UserId>1", "Username Desc" };
            // Order is descending by name among users with id above 1: u4, u3, u2 fill page 1 of
            // size 3, leaving only u1 on page 2.
            Assert.Equal("u4", ShortSql.List("DU_USER", 1, 3, "*", true, Order)[0].GetString("Username"));
            CTable Second = ShortSql.List("DU_USER", 2, 3, "*", true, Order);
            Assert.Single(Second);
            Assert.Equal("u1", Second[0].GetString("Username"));
            Assert.Equal(2, ShortSql.List("DU_USER", "Top 2 *", true, Order).Count);
            // With false the two conditions are expected to be joined by Or (u1 or u3 gives two
            // rows); with true, as on the next line, by And, and no user matches both.
            Assert.Equal(2, ShortSql.List("DU_USER", "*", false, "Username='u1'", "Username='u3'", "[UserId] Asc").Count);
            Assert.Empty(ShortSql.List("DU_USER", "*", true, "Username='u1'", "Username='u3'"));
            // Five users: the one left by the reset plus u1 to u4.
            Assert.Equal(5, Base.ToInt(ShortSql.Scalar("DU_USER", "Count(*)", true, new CHash())));
            // Id 3 is u2, because the reset user comes before u1.
            Assert.Equal("u2", ShortSql.Record("DU_USER", "*", true, new CHash("UserId=3")).GetString("Username"));
        }
    }
}
