/*
 * Tests of Common's sign-in ticket, its settings file and its licence, each run after
 * Site.Request. A guest ticket is expected to read as user 0 named Guest, and values given to
 * SetTicket must come back from GetTicket. A setting written to App.Config must be readable both
 * directly and through APP_NAME; the file is then put back. The licence checks the values left
 * when the licence server refuses.
 */
using System;
using System.IO;
using Chukeh;
using Chukeh.Data;
using Xunit;

namespace TeldeRen.Tests
{
    public class CommonTests
    {
        [Fact]
        public void TicketKeptBySetTicketIsReadBackByGetTicket()
        {
            Site.Request();
            Assert.Equal(0, Common.GetTicket(true).GetInt("UserId"));
            Assert.Equal("Guest", Common.GetTicket(true).GetString("Username"));

            Common.SetTicket(false, 7, "alice", "Alice", 3, 2, 1, 0, 1, 0, 1);
            CHash Ticket = Common.GetTicket(false);
            Assert.Equal(7, Ticket.GetInt("UserId"));
            Assert.Equal("alice", Ticket.GetString("Username"));
            Assert.Equal(3, Ticket.GetInt("GradeId"));
            Assert.Equal(2, Ticket.GetInt("Manage"));
            Assert.Equal(1, Ticket.GetInt("SetBase"));
        }

        [Fact]
        public void SettingWrittenIsReadBack()
        {
            Site.Request();
            string Copy = Path.Combine(Current.PhysicalPath, "Data", "Config", "App.Config");
            // The whole file is kept and rewritten in finally, so the test's change does not reach
            // other tests, even when an assertion fails.
            string Saved = File.ReadAllText(Copy);
            try
            {
                Common.APP_XMLWRITE("commonSettings", "Name", "测试系统");
                Assert.Equal("测试系统", Common.APP_XMLREADER("commonSettings", "Name"));
                // APP_NAME must reflect the write at once.
                Assert.Equal("测试系统", Common.APP_NAME);
                Assert.False(Common.APP_UNJOININ);
            }
            finally
            {
                File.WriteAllText(Copy, Saved);
            }
        }

        [Fact]
        public void RefusedLicenceServerLeavesTheTrialLicence()
        {
            Site.Request();
            File.SetLastWriteTime(Path.Combine(Current.PhysicalPath, "Data", "Config", "App.Config"), DateTime.Now);
            // Serial.SerialId always throws here. These are therefore the trial values expected
            // after a refusal: state 2, 5 users, 100 files, and no image or client rights.
            Assert.Equal(2, Common.APP_ACCREDIT.State);
            Assert.Equal(5, Common.APP_ACCREDIT.Users);
            Assert.Equal(100, Common.APP_ACCREDIT.Files);
            Assert.False(Common.APP_ACCREDIT.Image);
            Assert.False(Common.APP_ACCREDIT.Client);
        }
    }
}
