/*
 * Tests TorvetoDbController on the temp file that DbTest has already made with CreateLocalDb. It
 * covers the connect and close events and state, the paths and extensions both open methods refuse
 * and their messages, the schema version check against the Meta table, MetaAccessor, and Include
 * queries through a TorvetoDbContext opened afterwards. Because the context shares the
 * controller's connection, each test can change the Meta rows directly.
 */
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Threading.Tasks;
using IxdaVel.TeltaTor.Accessors;
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace IxdaVel.TeltaTor.Tests
{
    public class ControllerTests : DbTest
    {
        [Fact]
        public void CreatedFileOpensAndCloses()
        {
            // The counters subscribe after the constructor's CreateLocalDb, so only events raised
            // in this test are counted.
            int connected = 0, closed = 0;
            Controller.ConnectToLocalDbEvent += () => connected++;
            Controller.CloseDbEvent += () => closed++;

            // Closing the connection made by the constructor raises CloseDbEvent exactly once.
            Controller.CloseDbConnection();
            Assert.False(Controller.HasDbConnection);
            Assert.Equal(1, closed);

            // Reconnecting to the same file raises ConnectToLocalDbEvent once and sets
            // CurrentDbPath to the given path.
            var result = Controller.ConnectToLocalDb(DbPath);
            Assert.True(result.Success, result.Message);
            Assert.True(Controller.HasDbConnection);
            Assert.Equal(DbPath, Controller.CurrentDbPath);
            Assert.Equal(1, connected);
        }

        [Fact]
        public void CreateLocalDbRefusesWrongExtensionAndRaisesEvent()
        {
            int connected = 0;
            Controller.ConnectToLocalDbEvent += () => connected++;

            // Only the extension's case differs here, yet the call is refused and no connect event
            // is raised, so the extension check is case-sensitive.
            Assert.False(Controller.CreateLocalDb(Path.ChangeExtension(DbPath, ".DB")).Success);
            Assert.Equal(0, connected);

            Assert.True(Controller.CreateLocalDb(DbPath).Success);
            Assert.Equal(1, connected);
            // The file's Meta versions are sorted before the comparison, so DatabaseMeta.AllMetas
            // is expected to list its versions in ascending order.
            Assert.Equal(DatabaseMeta.AllMetas.Select(m => m.Version), new TorvetoDbContext().Meta.Select(m => m.Version).OrderBy(v => v));
        }

        [Fact]
        public void CreateLocalDbReplacesAFileThisProcessOpened()
        {
            // A project written before the file is created again shows whether the old content
            // survives.
            AddProject("A");

            // CreateLocalDb on the file that is already open replaces it, and the new connection
            // sees no projects.
            Assert.True(Controller.CreateLocalDb(DbPath).Success);
            Assert.Empty(new ProjectAccessor().GetAllProjects());

            // Reconnecting confirms that the file on disk is empty too, not just the connection.
            Assert.True(Controller.ConnectToLocalDb(DbPath).Success);
            Assert.Empty(new ProjectAccessor().GetAllProjects());
        }

        [Fact]
        public void ConnectToLocalDbRefusesMissingFileAndWrongExtension()
        {
            // A path to a file that does not exist is refused with the missing-file message.
            Assert.Equal("文件不存在", Controller.ConnectToLocalDb(DbPath + ".missing.db").Message);

            var txt = Path.ChangeExtension(DbPath, ".txt");
            // The valid database is copied to .txt so that only the extension differs. The finally
            // block deletes the copy even when the assert fails.
            File.Copy(DbPath, txt);
            try
            {
                Assert.Equal("文件的扩展名不正确", Controller.ConnectToLocalDb(txt).Message);
            }
            finally
            {
                File.Delete(txt);
            }
        }

        [Fact]
        public void ConnectToLocalDbChecksTheSchemaVersion()
        {
            using (var context = new TorvetoDbContext())
            {
                // Removing the version 9 row makes the file read as older than the program.
                context.Meta.Remove(context.Meta.Single(m => m.Version == 9));
                context.SaveChanges();
            }
            var older = Controller.ConnectToLocalDb(DbPath);
            Assert.False(older.Success);
            Assert.Contains("较旧版本", older.Message);

            // The file is created again before each case, so each case changes only one thing in
            // the Meta table.
            Assert.True(Controller.CreateLocalDb(DbPath).Success);
            using (var context = new TorvetoDbContext())
            {
                // A version 10 row beyond the program's versions makes the file read as newer.
                context.Meta.Add(new Meta { Version = 10, VersionReleaseName = "V9.9.9" });
                context.SaveChanges();
            }
            var newer = Controller.ConnectToLocalDb(DbPath);
            Assert.False(newer.Success);
            Assert.Contains("较新版本", newer.Message);

            Assert.True(Controller.CreateLocalDb(DbPath).Success);
            using (var context = new TorvetoDbContext())
            {
                // A Meta table with no rows marks the file as not a valid database, and the
                // connection is left closed.
                context.Meta.RemoveRange(context.Meta);
                context.SaveChanges();
            }
            var empty = Controller.ConnectToLocalDb(DbPath);
            Assert.False(empty.Success);
            Assert.Equal("该文件不是有效的灌浆数据库文件", empty.Message);
            Assert.False(Controller.HasDbConnection);
        }

        [Fact]
        public async Task MetaAccessorReadsTheNewestVersion()
        {
            // GetMeta reports 9, the newest version in a fresh file. The async call must return
            // DatabaseMeta.Current.
            Assert.Equal(9, new MetaAccessor().GetMeta().Version);
            Assert.Equal(DatabaseMeta.Current, await new MetaAccessor().GetMetaAsync());
        }

        [Fact]
        public void ContextServesIncludeQueries()
        {
            // An adit, a dam section and a borehole are added under one project, then read back
            // through a plain context with Include instead of through the accessors.
            int projectId = AddProject("P");
            new AditAccessor().AddAdit(new Adit { ProjectId = projectId, Name = "PD1" });
            new DamSectionAccessor().AddDamSection(new DamSection { ProjectId = projectId, Name = "B1" });
            AddBorehole(projectId, "ZK01");

            using (var dbContext = new TorvetoDbContext())
            {
                var project = dbContext.Projects
                    .Include(p => p.Adits)
                    .Include(p => p.DamSections)
                    .Include(p => p.Boreholes)
                    .Single(p => p.Id == projectId);
                Assert.Equal("PD1", Assert.Single(project.Adits).Name);
                Assert.Equal("B1", Assert.Single(project.DamSections).Name);
                Assert.Equal("ZK01", Assert.Single(project.Boreholes).Code);
            }
        }
    }
}
