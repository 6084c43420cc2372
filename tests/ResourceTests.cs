/*
 * Checks rights records and the resources they guard, in-process as user 1 over a storage made in
 * a fresh temporary folder. Rights are written through Popem or the ET_POPEM_SET procedure and
 * read back merged through ET_POPEM_GET. Folders, their paths and notices are then checked against
 * those rights.
 */
using System;
using System.IO;
using Chukeh;
using Chukeh.Data;
using TeldeRen.Manage;
using Xunit;

namespace TeldeRen.Tests
{
    public class ResourceTests
    {
        readonly int StorageId;

        public ResourceTests()
        {
            Site.Request();
            Site.ResetDatabase();
            Site.SignIn(1);
            // A unique folder for each test instance keeps storages apart. After the reset, the
            // storage made here is the only one, so Storages()[0] is it.
            string Folder = Path.Combine(Path.GetTempPath(), "telderen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Assert.Equal(0, Storage.Create(Site.Form("Name", "Disk", "Path", Folder, "Capacity", 100)).Result);
            StorageId = Storage.Storages()[0].GetInt("StorageId");
        }

        /// <summary>
        /// Reads the merged rights a user has on a resource of the given type. The result is one
        /// record with PopemCreate, PopemWrite, PopemEdit, PopemRead and PopemDownload flags.
        /// </summary>
        static CHash Rights(int UserId, int ResourceId, int ResourceType)
        {
            return ShortSql.Record("EXEC ET_POPEM_GET " + UserId + "," + ResourceId + "," + ResourceType);
        }

        [Fact]
        public void PopemSetDetailRemove()
        {
            int Ann = Site.JoinIn("ann");
            Assert.Equal(0, Popem.Set(Site.Form("OwnerId", Ann, "OwnerType", 1, "ResourceId", StorageId, "ResourceType", 1, "PopemRead", 1, "PopemWrite", 1)).Result);
            CHash Row = Popem.Detail(Ann, 1, StorageId, 1);
            Assert.Equal("ann", Row.GetString("OwnerName"));
            Assert.Equal(1, Popem.Detail(Ann, StorageId, 1).GetInt("PopemWrite"));
            Assert.Equal(0, Popem.Detail(Ann, StorageId, 1).GetInt("PopemCreate"));
            // Without OwnerType, Set gives 2. Remove gives 2 once the record is already gone, and
            // after removal the three-argument Detail shows no read right.
            Assert.Equal(2, Popem.Set(Site.Form("OwnerId", Ann, "ResourceId", StorageId, "ResourceType", 1)).Result);

            Assert.Equal(0, Popem.Remove(Site.Form("OwnerId", Ann, "OwnerType", 1, "ResourceId", StorageId, "ResourceType", 1)).Result);
            Assert.Equal(0, Popem.Detail(Ann, StorageId, 1).GetInt("PopemRead"));
            Assert.Equal(2, Popem.Remove(Site.Form("OwnerId", Ann, "OwnerType", 1, "ResourceId", StorageId, "ResourceType", 1)).Result);
        }

        [Fact]
        public void RightsComeFromTheUserTheGroupAndEveryone()
        {
            int Ann = Site.JoinIn("ann");
            // The arguments are owner, owner type, resource, resource type and then five flags in
            // the order Create, Write, Edit, Read, Download. Owner 0 of type 2 gets Read, group 1
            // gets Write and the user alone gets Download, so the merged row is 0,1,0,1,1. A guest
            // (user 0) gets only the owner-0 grant.
            ShortSql.Query("EXEC ET_POPEM_SET 0,2," + StorageId + ",1,0,0,0,1,0");
            ShortSql.Query("EXEC ET_POPEM_SET 1,2," + StorageId + ",1,0,1,0,0,0");
            ShortSql.Query("EXEC ET_POPEM_SET " + Ann + ",1," + StorageId + ",1,0,0,0,0,1");
            CHash Own = Rights(Ann, StorageId, 1);
            Assert.Equal(new[] { 0, 1, 0, 1, 1 }, new[] { Own.GetInt("PopemCreate"), Own.GetInt("PopemWrite"), Own.GetInt("PopemEdit"), Own.GetInt("PopemRead"), Own.GetInt("PopemDownload") });

            CHash Guest = Rights(0, StorageId, 1);
            Assert.Equal(1, Guest.GetInt("PopemRead"));
            Assert.Equal(0, Guest.GetInt("PopemWrite"));
            // User 1 has Edit on a folder with no records at all, while a member has nothing
            // there.
            Assert.Equal(1, Rights(1, 999, 2).GetInt("PopemEdit"));
            Assert.Equal(0, Rights(Ann, 999, 2).GetInt("PopemRead"));
        }

        [Fact]
        public void FolderCreateInheritsRightsAndEditCarriesPaths()
        {
            int Ann = Site.JoinIn("ann");
            ShortSql.Query("EXEC ET_POPEM_SET 1,2," + StorageId + ",1,0,0,0,1,1");
            // Names are trimmed, so the second create with Docs is refused with 4.
            Assert.Equal(0, TeldeRen.Public.Folder.Create(Site.Form("StorageId", StorageId, "ParentId", 0, "Name", " Docs ")).Result);
            Assert.Equal(4, TeldeRen.Public.Folder.Create(Site.Form("StorageId", StorageId, "ParentId", 0, "Name", "Docs")).Result);
            CHash Docs = TeldeRen.Public.Resource.GetTreeItems(StorageId, 0, Ann, 0, 0)[0];
            Assert.Equal("Disk>", Docs.GetString("Path"));
            // The new folder takes Read from the group grant on its storage but not Create. Its
            // creator holds a record of its own with Create.
            Assert.Equal(1, Rights(Ann, Docs.GetInt("FolderId"), 2).GetInt("PopemRead"));
            Assert.Equal(0, Rights(Ann, Docs.GetInt("FolderId"), 2).GetInt("PopemCreate"));
            Assert.Equal(1, Popem.Detail(1, 1, Docs.GetInt("FolderId"), 2).GetInt("PopemCreate"));
            Assert.Equal(0, TeldeRen.Public.Resource.GetTreeItems(StorageId, 0, Ann, 0, 1).Count);

            Assert.Equal(0, TeldeRen.Public.Folder.Create(Site.Form("StorageId", StorageId, "ParentId", Docs.GetInt("FolderId"), "Name", "Old")).Result);
            // Renaming the parent rewrites the child's Path, here to Disk>Papers/.
            Assert.Equal(0, TeldeRen.Public.Folder.Edit(Site.Form("FolderId", Docs.GetInt("FolderId"), "Name", "Papers")).Result);
            CHash Old = TeldeRen.Public.Resource.GetListItems(StorageId, Docs.GetInt("FolderId"), Ann, "Name Asc", 1, 10)[0];
            Assert.Equal("Disk>Papers/", Old.GetString("Path"));
            Assert.Equal(2, Old.GetInt("ResourceType"));
        }

        [Fact]
        public void NoticePostedIsListedToWhoMayReadIt()
        {
            int Ann = Site.JoinIn("ann");
            Assert.Equal(0, Notice.Post(Site.Form("Name", "Maintenance", "Remark", "Tonight", "Type", 1)).Result);
            // A notice posted without Last gets a Last one year ahead. This second notice, whose
            // Last is two days past, is not listed. A member sees Maintenance only after owner 0
            // of type 2 gets Read on it as resource type 4.
            Assert.Equal(0, Notice.Post(Site.Form("Name", "Old news", "Type", 0, "Last", DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"))).Result);
            int Id = Base.ToInt(ShortSql.Scalar("DS_NOTICE", "NoticeId", true, "Name='Maintenance'"));
            Assert.Equal(DateTime.Now.AddYears(1).Date, Notice.Detail(Id).GetDateTime("Last").Date);
            Assert.Single(Notice.Notices(10, 1, 0));
            Assert.Empty(Notice.Notices(10, Ann, 0));

            ShortSql.Query("EXEC ET_POPEM_SET 0,2," + Id + ",4,0,0,0,1,0");
            Assert.Equal("Maintenance", Notice.Notices(10, Ann, 0)[0].GetString("Name"));
            Assert.Empty(Notice.Notices(10, Ann, 2));
        }
    }
}
