/*
 * Drives the desktop client's handler at Main/Client/FeiE.ashx over plain HTTP, and sets up and
 * checks the state behind it by calling the TeldeRen and Chukeh classes directly in this process.
 * xUnit builds a new instance for each test, so the constructor runs before every test. It resets
 * the database, creates a storage on a fresh temporary folder and gives the user ann every right
 * on that storage; Dispose removes the folder afterwards. Call sends one handler request, either
 * as a GET or as a multipart post of one block, and Upload splits a file into such posts. The
 * tests compare the handler's plain-text answers exactly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Chukeh;
using Chukeh.Data;
using Xunit;

namespace TeldeRen.Tests
{
    /// <summary>Main/Client/FeiE.ashx over HTTP, as the desktop client calls it, for ann with every right on a storage of the test's own.</summary>
    public class ClientSiteTests : IClassFixture<SiteSettings>, IDisposable
    {
        /// <summary>
        /// Shared by all tests and holds no cookies; none are needed, because every request names
        /// its user in the query string.
        /// </summary>
        static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// A unique folder for each test instance, so the storage path never meets a folder left by
        /// an earlier test.
        /// </summary>
        readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly int Ann;

        public ClientSiteTests(SiteSettings Settings)
        {
            // Runs before ResetDatabase and before the direct TeldeRen.Manage calls below, which
            // work in this process rather than over HTTP.
            Site.Request();
            Site.ResetDatabase();
            Directory.CreateDirectory(Folder);
            Site.SignIn(1);
            // After the reset this is the first storage, so the tests address it as StorageId=1
            // and as ResourceId 1 in the right given below.
            TeldeRen.Manage.Storage.Create(Site.Form("Name", "共享", "Path", Folder, "Capacity", 100));
            // The tests sign in as this user with the password "pw-ann".
            Ann = Site.JoinIn("ann");
            // Grants all five rights to owner Ann of type 1 on resource 1 of type 1, which is the
            // storage just made, so every upload and download below is allowed.
            TeldeRen.Manage.Popem.Set(Site.Form("OwnerId", Ann, "OwnerType", 1, "ResourceId", 1, "ResourceType", 1,
                "PopemCreate", 1, "PopemWrite", 1, "PopemEdit", 1, "PopemRead", 1, "PopemDownload", 1));
        }

        public void Dispose()
        {
            // Recursive, so the extension folders and part files that the uploads leave inside it
            // are removed as well.
            Directory.Delete(Folder, true);
        }

        /// <summary>The handler's answer to Query; with a Block, that block posted as the file FileData named FileName.</summary>
        static string Call(string Query, byte[] Block = null, string FileName = null)
        {
            // Query is appended as it is, without encoding, so callers must pass values that are
            // already safe in a URL.
            string Url = Browser.Address + "/Main/Client/FeiE.ashx?" + Query;
            if (Block == null) return Client.GetStringAsync(Url).Result;
            MultipartFormDataContent Content = new MultipartFormDataContent();
            // The block goes in the file field FileData, and FileName is sent as that part's file
            // name.
            Content.Add(new ByteArrayContent(Block), "FileData", FileName);
            return Client.PostAsync(Url, Content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Uploads Data into the folder FolderId in blocks of Size bytes and gives each block's answer.</summary>
        string[] Upload(string FileName, byte[] Data, int Size, string FolderId = "0")
        {
            // One FileId is shared by every block, which ties the blocks to the same upload.
            string FileId = Guid.NewGuid().ToString("N");
            // The block count is Data.Length / Size rounded up. For example, 30000 bytes at 10000
            // give 3 posts at Position 0, 10000 and 20000, and 3 bytes at 10 give 1 post. Every
            // post carries the full Size, and Block is always Size even when the last piece is
            // shorter.
            return Enumerable.Range(0, (Data.Length + Size - 1) / Size).Select(i => Call("Action=Upload&UserId=" + Ann + "&StorageId=1&FolderId=" + FolderId + "&Size=" + Data.Length
                + "&Position=" + i * Size + "&Block=" + Size + "&FileId=" + FileId, Data.Skip(i * Size).Take(Size).ToArray(), FileName)).ToArray();
        }

        [Fact]
        public void SignInAnswersByPassword()
        {
            // A right password is answered with the user's id and a comma, a wrong one with -2, an
            // unknown user with -1, and an unknown action with an empty string.
            Assert.Equal(Ann + ",", Call("Action=SignIn&Username=ann&Password=pw-ann"));
            Assert.Equal("-2", Call("Action=SignIn&Username=ann&Password=wrong"));
            Assert.Equal("-1", Call("Action=SignIn&Username=nobody&Password=pw"));
            Assert.Equal("", Call("Action=Unknown"));
        }

        [Fact]
        public void StateIsSetAndContactsListTheOthers()
        {
            int Bob = Site.JoinIn("bob");
            Assert.Equal("1", Call("Action=State&UserId=" + Bob + "&State=1"));
            Assert.Equal(1, TeldeRen.Manage.User.Detail(Bob).GetInt("State"));
            // Ann's state is set as well before she lists her contacts; the list must show bob but
            // must leave out the caller herself.
            Call("Action=State&UserId=" + Ann + "&State=1");
            string Contacts = Call("Action=Contacts&UserId=" + Ann);
            Assert.Contains("I=" + Bob + ",N=bob,", Contacts);
            Assert.DoesNotContain("N=ann,", Contacts);
        }

        [Fact]
        public void UnreadMessagesAndReadableNoticesAreListed()
        {
            // RecvIds are separated by "|", and a Result of 0 means the message was posted.
            Assert.Equal(0, TeldeRen.Personal.Message.Post(Site.Form("RecvIds", Ann + "|0", "Name", "周会", "Remark", "九点")).Result);
            int Id = Base.ToInt(ShortSql.Scalar("DU_MESSAGE", "MessageId", true, "RecvId=" + Ann));
            Assert.StartsWith("I=" + Id + ",T=周会,P=1,", Call("Action=Messages&UserId=" + Ann));
            // Refrish puts the ids and names of the unread messages on one line.
            Assert.Equal("MessageIds=" + Id + ",MessageNames=周会", Call("Action=Refrish&UserId=" + Ann));

            TeldeRen.Manage.Notice.Post(Site.Form("Name", "放假", "Remark", "元旦", "Type", 0));
            TeldeRen.Manage.Notice.Post(Site.Form("Name", "内部", "Remark", "仅管理员", "Type", 0));
            int Holiday = Base.ToInt(ShortSql.Scalar("DS_NOTICE", "NoticeId", true, "Name='放假'"));
            // Only the first notice gets a read right, given to owner 0 of type 2, which
            // ManageSiteTests names as all users. The second notice has no right, so Borads must
            // leave it out.
            TeldeRen.Manage.Popem.Set(Site.Form("OwnerId", 0, "OwnerType", 2, "ResourceId", Holiday, "ResourceType", 4, "PopemRead", 1));
            string Borads = Call("Action=Borads&UserId=" + Ann);
            Assert.StartsWith("I=" + Holiday + ",T=放假,", Borads);
            Assert.DoesNotContain("内部", Borads);
        }

        [Fact]
        public void StoragesThenFoldersAreListedAndAFolderIsMadeOnce()
        {
            // Without a StorageId the answer lists the storages, each on a line ending in "\n". A
            // user with no rights, here bob, gets an empty answer.
            Assert.Equal("1,共享,0,0,,\n", Call("Action=UploadQuery&UserId=" + Ann));
            Assert.Equal("", Call("Action=UploadQuery&UserId=" + Site.JoinIn("bob")));
            string Made = Call("Action=UploadCreate&UserId=" + Ann + "&StorageId=1&FolderId=0&Name=照片");
            // A second folder with the same name is not made; the answer is the existing folder's
            // id followed by a message.
            Assert.Equal(Made + ",同名文件夹已经存在", Call("Action=UploadCreate&UserId=" + Ann + "&StorageId=1&FolderId=0&Name=照片"));
            // With StorageId, FolderId and IsFolder=1 the answer lists the folders, each with its
            // path in the form storage name and ">".
            Assert.Equal(Made + ",照片,1,0,共享>,\n", Call("Action=UploadQuery&UserId=" + Ann + "&StorageId=1&FolderId=0&IsFolder=1"));
        }

        [Fact]
        public void FileUploadedInBlocksIsListedAndDownloadedBack()
        {
            byte[] Data = new byte[30000];
            new Random(7).NextBytes(Data);
            string Made = Call("Action=UploadCreate&UserId=" + Ann + "&StorageId=1&FolderId=0&Name=照片");
            // Each of the three 10000-byte blocks must be answered with "0".
            Assert.Equal(new[] { "0", "0", "0" }, Upload("data.zip", Data, 10000, Made));
            int Id = Base.ToInt(ShortSql.Scalar("DR_FILE", "FileId", true, "Name='data.zip'"));
            // The folder listing and the file detail both report the full 30000 bytes and the path
            // storage>folder/.
            Assert.Equal("I=" + Id + ",T=3,N=data.zip,S=30000,P=共享>照片/\n", Call("Action=DownloadFolder&UserId=" + Ann + "&ResourceId=" + Made));
            Assert.Equal("N=data.zip,S=30000,P=共享>照片/", Call("Action=DownloadFile&UserId=" + Ann + "&FileId=" + Id + "&TypeId=3"));

            byte[] Back = new byte[0];
            // Reads the file back in 12000-byte blocks at Position 0, 12000 and 24000. The last
            // request asks for more than is left, so Back equals Data only if that request returns
            // just the remaining 6000 bytes.
            for (int Position = 0; Position < Data.Length; Position += 12000)
                Back = Back.Concat(Client.GetByteArrayAsync(Browser.Address + "/Main/Client/FeiE.ashx?Action=Download&FileId=" + Id + "&Block=12000&Position=" + Position).Result).ToArray();
            Assert.Equal(Data, Back);
        }

        [Fact]
        public void UnlicensedTypeAndAFileOverTheSpaceAreRefusedAndACancelledUploadLeavesNoPart()
        {
            // A jpg upload is refused on its first block with "15"; ManageSiteTests shows that
            // image types need a licence.
            Assert.Equal(new[] { "15" }, Upload("sea.jpg", new byte[] { 1, 2, 3 }, 10));
            // A declared Size of 200 * 1024 * 1024 = 209715200 bytes, on a storage created with
            // Capacity 100, is refused on the first block with "13".
            Assert.Equal("13", Call("Action=Upload&UserId=" + Ann + "&StorageId=1&FolderId=0&Size=" + 200 * 1024 * 1024 + "&Position=0&Block=10&FileId=" + Guid.NewGuid().ToString("N"), new byte[10], "big.zip"));
            string FileId = Guid.NewGuid().ToString("N");
            // Only the first of two 10-byte blocks of a 20-byte file is sent, so the upload is
            // left unfinished.
            Assert.Equal("0", Call("Action=Upload&UserId=" + Ann + "&StorageId=1&FolderId=0&Size=20&Position=0&Block=10&FileId=" + FileId, new byte[10], "part.zip"));
            // The part file sits in a folder named for the upper-case extension under the storage,
            // and is named with the FileId, the extension and ".tmp".
            string Part = Path.Combine(Folder, "ZIP", FileId + ".ZIP.tmp");
            Assert.True(File.Exists(Part));
            // UploadCancel finds the part by its FileId and Extension and must delete it.
            Assert.Equal("0", Call("Action=UploadCancel&StorageId=1&FileId=" + FileId + "&Extension=ZIP"));
            Assert.False(File.Exists(Part));
        }
    }
}
