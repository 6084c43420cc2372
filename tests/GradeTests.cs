/*
 * Calls Grade, Group and Tag directly in this process, after a database reset and signing in as
 * user 1. Each result is 0 on success and 2 for a duplicate name or a grade that is already gone.
 * The tests check that renaming, moving and deleting carry through to child items, users and tags.
 */
using Chukeh;
using Chukeh.Data;
using TeldeRen.Manage;
using Xunit;

namespace TeldeRen.Tests
{
    public class GradeTests
    {
        public GradeTests()
        {
            // xUnit makes a new instance for each test, so every test starts from this reset.
            Site.Request();
            Site.ResetDatabase();
            Site.SignIn(1);
        }

        [Fact]
        public void GradeAddEditMoveDelete()
        {
            Assert.Equal(0, Grade.Add(Site.Form("Name", "Staff", "ParentId", 0, "ParentPath", "", "Capacity", 10)).Result);
            int Staff = Base.ToInt(ShortSql.Scalar("DS_GRADE", "GradeId", true, "Name='Staff'"));
            // A Capacity posted as 10 is stored as 10 * 1024 * 1024 = 10485760.
            Assert.Equal(10L * 1024 * 1024, Grade.Detail(Staff).GetLong("Capacity"));
            Assert.Equal(0, Grade.Add(Site.Form("Name", "Sales", "ParentId", Staff, "ParentPath", "Staff>", "Capacity", 5)).Result);
            int Sales = Grade.Grades(Staff)[0].GetInt("GradeId");
            // The same name under the same parent gives 2.
            Assert.Equal(2, Grade.Add(Site.Form("Name", "Sales", "ParentId", Staff, "ParentPath", "Staff>")).Result);

            int Eve = Site.JoinIn("eve");
            // Puts Eve into Sales directly in SQL. Her GradePath is Sales's own Path "Staff>",
            // meaning the ancestors only.
            ShortSql.Update("DU_USER", "GradeId=" + Sales + ",GradePath=Staff>", true, "UserId=" + Eve);
            // Renaming Staff must rewrite the paths of the grades and users below it.
            Assert.Equal(0, Grade.Edit(Site.Form("GradeId", Staff, "Name", "People", "Capacity", 20)).Result);
            Assert.Equal("People>", Grade.Detail(Sales).GetString("Path"));
            Assert.Equal("People>", User.Detail(Eve).GetString("GradePath"));

            // Move shifts Sales's users into grade 1 while Sales itself stays where it is. With
            // Eve added, grade 1 counts 2 users.
            Assert.Equal(0, Grade.Move(Site.Form("SelectGradeId", Sales, "TargetGradeId", 1)).Result);
            Assert.Equal(1, User.Detail(Eve).GetInt("GradeId"));
            Assert.Equal(2, Grade.Detail(1).GetInt("Users"));

            // "_" matches any single character in SQL LIKE, so the path "Peo_le>" would match
            // "People>". Deleting this grade must leave Sales, which sits under People, in place.
            Assert.Equal(0, Grade.Add(Site.Form("Name", "Peo_le", "ParentId", 0, "ParentPath", "", "Capacity", 1)).Result);
            Assert.Equal(0, Grade.Delete(Site.Form("GradeId", ShortSql.Scalar("DS_GRADE", "GradeId", true, "Name='Peo_le'"))).Result);
            Assert.Equal(Sales, Grade.Detail(Sales).GetInt("GradeId"));

            // Puts Eve back in Sales so that deleting Staff has a user to move.
            ShortSql.Update("DU_USER", "GradeId=" + Sales, true, "UserId=" + Eve);
            // Deleting Staff also removes Sales, so Detail then gives 0, and moves Eve to grade 1.
            // A second delete of Staff gives 2.
            Assert.Equal(0, Grade.Delete(Site.Form("GradeId", Staff)).Result);
            Assert.Equal(0, Grade.Detail(Sales).GetInt("GradeId"));
            Assert.Equal(1, User.Detail(Eve).GetInt("GradeId"));
            Assert.Equal(2, Grade.Delete(Site.Form("GradeId", Staff)).Result);
        }

        [Fact]
        public void GroupAddEditMoveDelete()
        {
            Assert.Equal(0, Group.Add(Site.Form("Name", "Photos", "ParentId", 0, "ParentPath", "")).Result);
            int Photos = Group.Groups(0)[0].GetInt("GroupId");
            Assert.Equal(0, Group.Add(Site.Form("Name", "Trips", "ParentId", Photos, "ParentPath", "Photos>")).Result);
            int Trips = Group.Groups(Photos)[0].GetInt("GroupId");
            // A duplicate name at the root gives 2.
            Assert.Equal(2, Group.Add(Site.Form("Name", "Photos", "ParentId", 0, "ParentPath", "")).Result);

            // The full-width comma separates the tags, so two tags are added.
            Assert.Equal(0, Tag.Add(Site.Form("GroupId", Trips, "Tags", "sea，mountain")).Result);
            Assert.Equal(2, Group.Detail(Trips).GetInt("Tags"));
            Assert.Equal(0, Group.Edit(Site.Form("GroupId", Photos, "Name", "Pictures")).Result);
            Assert.Equal("Pictures>", Group.Detail(Trips).GetString("Path"));
            Assert.Equal("Pictures>", Tag.Tags(Trips, "Name Asc", 1, 10)[0].GetString("GroupPath"));

            // Moving Trips into Photos carries Trips's two tags to Photos.
            Assert.Equal(0, Group.Move(Site.Form("SelectGroupId", Trips, "TargetGroupId", Photos)).Result);
            Assert.Equal(2, Group.Detail(Photos).GetInt("Tags"));
            // This is the same LIKE wildcard case as for grades.
            Assert.Equal(0, Group.Add(Site.Form("Name", "Pictu_es", "ParentId", 0, "ParentPath", "")).Result);
            Assert.Equal(0, Group.Delete(Site.Form("GroupId", ShortSql.Scalar("DS_GROUP", "GroupId", true, "Name='Pictu_es'"))).Result);
            Assert.Equal(Trips, Group.Detail(Trips).GetInt("GroupId"));
            // Deleting Photos also removes Trips below it, and the tags are left with GroupId 0.
            Assert.Equal(0, Group.Delete(Site.Form("GroupId", Photos)).Result);
            Assert.Equal(0, Group.Detail(Trips).GetInt("GroupId"));
            Assert.Equal(0, Tag.Tags(0, "Name Asc", 1, 10)[0].GetInt("GroupId"));
        }
    }
}
