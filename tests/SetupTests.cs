using System;
using System.Diagnostics;
using System.IO;
using Chukeh;
using Chukeh.Data;
using Xunit;

namespace TeldeRen.Tests
{
    /// <summary>The README's setup command, run on a folder and a database name of the test's own.</summary>
    public class SetupTests : IDisposable
    {
        readonly string Target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string Database = "Setup_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SetupTests()
        {
            Site.Request();
        }

        public void Dispose()
        {
            Common.APP_CONNECTIONSTRING = Site.CONNECTION;
            ShortSql.Query("DROP DATABASE IF EXISTS \"" + Database + "\" WITH (FORCE)");
            if (Directory.Exists(Target)) Directory.Delete(Target, true);
        }

        void Setup()
        {
            ProcessStartInfo Start = new ProcessStartInfo("bash", "setup.sh \"" + Target + "\" " + Database)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(SiteSettings.SiteRoot)
            };
            using (Process Process = Process.Start(Start)) Process.WaitForExit();
        }

        static bool Exists(string Database)
        {
            return Base.ToInt(ShortSql.Scalar("pg_database", "Count(*)", true, "datname='" + Database + "'")) > 0;
        }

        [Fact]
        public void SetupCreatesTheDatabaseAndPointsTheSiteAtIt()
        {
            Setup();
            string Connection = Common.APP_XMLREADER(Target + "/", "connectionSettings", "ConnectionString");
            Assert.Equal("server=127.0.0.1;database=" + Database + ";uid=telderen;pwd=telderen;", Connection);
            Assert.Empty(Directory.GetFiles(Path.Combine(Target, "Data"), "DataBase*.txt"));
            Assert.False(File.Exists(Path.Combine(Target, "Install_Log.txt")));

            Common.APP_CONNECTIONSTRING = Connection;
            Assert.Equal("admin", ShortSql.Scalar("DU_USER", "Username", true, "UserId=1"));
            Assert.Equal(0, Base.ToInt(ShortSql.Scalar("VR_RESOURCE", "Count(*)", true, "ResourceId>0")));
            Assert.Equal(1, ShortSql.Record("EXEC ET_ALL_RESTAT").GetInt("Users"));
        }

        [Fact]
        public void FailedCreateIsLoggedAndDropped()
        {
            ShortSql.Query("CREATE DATABASE \"" + Database + "\"");
            Setup();
            Assert.Contains("database \"" + Database + "\" already exists", File.ReadAllText(Path.Combine(Target, "Install_Log.txt")));
            Assert.False(Exists(Database));
            Assert.Equal(4, Directory.GetFiles(Path.Combine(Target, "Data"), "DataBase*.txt").Length);
            Assert.DoesNotContain(Database, Common.APP_XMLREADER(Target + "/", "connectionSettings", "ConnectionString"));
        }
    }
}
