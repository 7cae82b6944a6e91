/*
 * Tests for the structure above the record rows: projects, adits, adit control points, dam
 * sections and boreholes. Each test adds rows through the accessors or the `DbTest` helpers. It
 * then checks name uniqueness within a project, batch inserts that fail as a whole, lookup
 * filters, updates and cascading removal. It also checks that the `With...` load flags and
 * `WithCancellationToken` apply to one call only. Sync batch failures surface as `Exception`,
 * while the async forms throw `AggregateException`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxdaVel.TeltaTor.Accessors;
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Xunit;

namespace IxdaVel.TeltaTor.Tests
{
    /// <summary>
    /// Jobs 6 to 10: projects, adits, control points, dam sections and boreholes.
    /// </summary>
    public class StructureTests : DbTest
    {
        [Fact]
        public async Task ProjectJobs()
        {
            var accessor = new ProjectAccessor();
            int a = accessor.AddProject(new Project { Name = "A" });
            // Project names must be unique; the second "A" is rejected with exactly `Exception`.
            Assert.Throws<Exception>(() => accessor.AddProject(new Project { Name = "A" }));
            var ids = await accessor.AddProjectListAsync(new List<Project> { new Project { Name = "B" }, new Project { Name = "C" } });
            Assert.Equal(3, accessor.GetAllProjects().Count);
            Assert.Equal("B", accessor.GetProject(ids[0]).Name);
            Assert.Equal(ids[1], (await accessor.GetProjectAsync("C")).Id);
            Assert.True(accessor.HasProject("A"));
            // Passing the same name twice gives false, while passing it once gives true.
            Assert.False(accessor.HasProject("A", "A"));

            accessor.UpdateProject(a, new Project { Name = "D" });
            Assert.Equal("D", accessor.GetProject(a).Name);

            // Builds a full tree under project `a`: adit, control point, dam section, a borehole
            // on the adit and a grouting record on that borehole. The checks after removal show
            // that each level is deleted with the project.
            int adit = new AditAccessor().AddAdit(new Adit { ProjectId = a, Name = "PD1" });
            new AditControlPointAccessor().AddControlPointList(new[] { new AditControlPoint { AditId = adit } });
            new DamSectionAccessor().AddDamSection(new DamSection { ProjectId = a, Name = "B1" });
            int borehole = AddBorehole(a, "ZK01", BoreholeParentType.Adit, adit);
            new GroutingRecordAccessor().AddRecord(new GroutingRecord { ParentId = borehole, SectionName = "1" });

            accessor.RemoveProject(a);
            Assert.False(accessor.HasProject(a));
            Assert.Empty(new AditAccessor().GetAllAdits());
            // Control points are queried by the old adit id, because the adit row itself is gone.
            Assert.Empty(new AditControlPointAccessor().GetControlPointsOfAdit(adit));
            Assert.Empty(new DamSectionAccessor().GetAllDamSections());
            Assert.Empty(new BoreholeAccessor().GetAllBoreholes());
            Assert.Empty(new GroutingRecordAccessor().GetAllRecords());
        }

        /// <summary>
        /// Shows that each load flag fills only its own navigation, and only for the call it is
        /// chained to.
        /// </summary>
        [Fact]
        public void ProjectLoadFlagsApplyToOneCall()
        {
            int p = AddProject("P");
            int adit = new AditAccessor().AddAdit(new Adit { ProjectId = p, Name = "PD1" });
            new AditControlPointAccessor().AddControlPointList(new[] { new AditControlPoint { AditId = adit } });
            new DamSectionAccessor().AddDamSection(new DamSection { ProjectId = p, Name = "B1" });
            int borehole = AddBorehole(p, "ZK01");
            using (var context = new TorvetoDbContext())
            {
                // The file row is added through the context directly, then attached to the
                // borehole by `ParentId`.
                context.Files.Add(new File { ParentId = borehole });
                context.SaveChanges();
            }

            var accessor = new ProjectAccessor();
            // `WithAditsAndDamSections` loads adits together with their control points, plus the
            // dam sections, but leaves `Boreholes` null.
            var project = accessor.WithAditsAndDamSections().GetProject(p);
            Assert.Single(Assert.Single(project.Adits).ControlPoints);
            Assert.Single(project.DamSections);
            Assert.Null(project.Boreholes);

            // `WithBoreholes().WithFile()` loads boreholes and their files, but not the grouting
            // records of those boreholes.
            project = accessor.WithBoreholes().WithFile().GetProject(p);
            Assert.Single(Assert.Single(project.Boreholes).Files);
            Assert.Null(project.Boreholes[0].GroutingRecords);

            // With no flag, the flags from the earlier calls have no effect, so both collections
            // are null.
            project = accessor.GetProject(p);
            Assert.Null(project.Adits);
            Assert.Null(project.Boreholes);
        }

        [Fact]
        public async Task AditJobs()
        {
            int p = AddProject("P"), q = AddProject("Q");
            var accessor = new AditAccessor();
            int a = accessor.AddAdit(new Adit { ProjectId = p, Name = "PD1" });
            // Adit names must be unique within a project; "PD1" is still allowed under project `q`
            // in the next batch.
            Assert.Throws<Exception>(() => accessor.AddAdit(new Adit { ProjectId = p, Name = "PD1" }));
            await accessor.AddAditListAsync(new List<Adit> { new Adit { ProjectId = q, Name = "PD1" }, new Adit { ProjectId = p, Name = "PD2" } });
            Assert.Equal(2, accessor.GetAditsOfProject(p).Count);
            // A batch with a name repeated inside it is rejected, and nothing from it is stored,
            // as the single `q` adit below shows.
            Assert.Throws<Exception>(() => accessor.AddAditList(new[] { new Adit { ProjectId = q, Name = "PD4" }, new Adit { ProjectId = q, Name = "PD4" } }));
            // The async batch reports the same duplicate as `AggregateException` instead of a
            // plain `Exception`.
            await Assert.ThrowsAsync<AggregateException>(() => accessor.AddAditListAsync(new[] { new Adit { ProjectId = q, Name = "PD4" }, new Adit { ProjectId = q, Name = "PD4" } }));
            Assert.Single(accessor.GetAditsOfProject(q));
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).WithProject().GetAllAditsAsync());
            Assert.Null((await accessor.GetAditsOfProjectAsync(q))[0].Project);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).AddAditListAsync(new[] { new Adit { ProjectId = q, Name = "PD5" } }));
            // The same "PD5" batch succeeds here; since a duplicate would throw, the cancelled
            // call above stored nothing.
            await accessor.AddAditListAsync(new[] { new Adit { ProjectId = q, Name = "PD5" } });
            Assert.True(accessor.HasAdit(q, "PD1"));
            // As with projects, the same name passed twice gives false.
            Assert.False(accessor.HasAdit(q, "PD1", "PD1"));

            await accessor.UpdateAditAsync(a, new Adit { ProjectId = p, Name = "PD3" });
            // Looks up the adit by project and its new name "PD3", with the project loaded for
            // this call.
            Assert.Equal("P", accessor.WithProject().GetAdit(p, "PD3").Project.Name);

            AddBorehole(p, "ZK01", BoreholeParentType.Adit, a);
            // ZK02 has the same parent id as the adit but a dam-section parent type. It survives
            // the removal below, so the cascade matches on both type and id.
            AddBorehole(p, "ZK02", BoreholeParentType.DamSection, a);
            accessor.RemoveAdit(a);
            Assert.False(accessor.HasAdit(a));
            Assert.Equal("ZK02", Assert.Single(new BoreholeAccessor().GetBoreholesOfProject(p)).Code);
        }

        [Fact]
        public async Task AditControlPointJobs()
        {
            int a = new AditAccessor().AddAdit(new Adit { ProjectId = AddProject("P"), Name = "PD1" });
            var accessor = new AditControlPointAccessor();
            accessor.AddControlPointList(new[] { new AditControlPoint { AditId = a }, new AditControlPoint { AditId = a } });
            // A batch naming two adit ids is rejected as a whole, and the count stays at two.
            Assert.Throws<Exception>(() => accessor.AddControlPointList(new[] { new AditControlPoint { AditId = a }, new AditControlPoint { AditId = a + 100 } }));
            Assert.Equal(2, (await accessor.GetControlPointsOfAditAsync(a)).Count);
            Assert.Equal(2, new AditAccessor().WithControlPoints().GetAdit(a).ControlPoints.Count);
            var ids = accessor.AddControlPointList(Enumerable.Range(0, 2).Select(_ => new AditControlPoint { AditId = a }));
            // The ids of the two newly added points match the last two points returned for the
            // adit, skipping the first two.
            Assert.Equal(accessor.GetControlPointsOfAdit(a).Select(c => c.Id).Skip(2), ids);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).WithAdit().GetControlPointsOfAditAsync(a));
            Assert.Null((await accessor.GetControlPointsOfAditAsync(a))[0].Adit);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).AddControlPointListAsync(new[] { new AditControlPoint { AditId = a } }));
            Assert.Single(await accessor.AddControlPointListAsync(new[] { new AditControlPoint { AditId = a } }));

            // Removes every control point of the adit at once, not by point id.
            accessor.RemoveControlPointsOfAdit(a);
            Assert.Empty(accessor.GetControlPointsOfAdit(a));
        }

        [Fact]
        public async Task DamSectionJobs()
        {
            int p = AddProject("P");
            var accessor = new DamSectionAccessor();
            int d = await accessor.AddDamSectionAsync(new DamSection { ProjectId = p, Name = "B1" });
            // B1 already exists, so the batch is rejected and B2 is not stored either.
            Assert.Throws<Exception>(() => accessor.AddDamSectionList(new[] { new DamSection { ProjectId = p, Name = "B2" }, new DamSection { ProjectId = p, Name = "B1" } }));
            Assert.Single(accessor.GetAllDamSections());

            accessor.UpdateDamSection(d, new DamSection { ProjectId = p, Name = "B3" });
            Assert.Equal("P", accessor.WithProject().GetDamSection(d).Project.Name);
            Assert.True(accessor.HasDamSection(p, "B3"));

            AddBorehole(p, "ZK01", BoreholeParentType.DamSection, d);
            // Mirrors the adit case: ZK02 has the dam section's id but an adit parent type, so it
            // is kept when the dam section is removed.
            AddBorehole(p, "ZK02", BoreholeParentType.Adit, d);
            accessor.RemoveDamSection(d);
            Assert.False(await accessor.HasDamSectionAsync(d));
            Assert.Equal("ZK02", Assert.Single(new BoreholeAccessor().GetAllBoreholes()).Code);
        }

        [Fact]
        public async Task BoreholeJobs()
        {
            int p = AddProject("P"), q = AddProject("Q");
            var accessor = new BoreholeAccessor();
            int first = AddBorehole(p, "ZK01");
            // Borehole codes must be unique within a project; the same code under `q` is allowed
            // next.
            Assert.Throws<Exception>(() => AddBorehole(p, "ZK01"));
            AddBorehole(q, "ZK01");
            // A live, uncancelled token lets the async batch run normally.
            var ids = await accessor.WithCancellationToken(new CancellationTokenSource().Token).AddBoreholeListAsync(new List<TorvetoBorehole>
            {
                new TorvetoBorehole { ProjectId = p, Code = "ZK02", ParentType = BoreholeParentType.DamSection, ParentId = 1, X = 200, Y = 300, Z = 75, Direction = 127.5, Angle = 50 },
                new TorvetoBorehole { ProjectId = p, Code = "ZK03", ParentType = BoreholeParentType.Adit, ParentId = 2, X = 600, Y = 300, Z = 110, Direction = 200, Angle = 36.1 },
            });

            var twice = new[] { new TorvetoBorehole { ProjectId = q, Code = "ZK05" }, new TorvetoBorehole { ProjectId = q, Code = "ZK05" } };
            Assert.Throws<Exception>(() => accessor.AddBoreholeList(twice));
            // The async batch reports the repeated code as `AggregateException`; neither batch
            // stores anything, so `q` keeps its one borehole.
            await Assert.ThrowsAsync<AggregateException>(() => accessor.AddBoreholeListAsync(twice));
            Assert.Single(accessor.GetBoreholesOfProject(q));

            // ZK02 at (200, 300) is inside both ranges of 100 to 500; ZK03 is left out because X =
            // 600.
            Assert.Equal(new[] { "ZK02" }, accessor.GetBoreholesWithinXY(p, 100, 500, 100, 500).Select(b => b.Code));
            // ZK02 at Z = 75 lies within 50 to 100; ZK03 at Z = 110 does not.
            Assert.Equal(new[] { "ZK02" }, (await accessor.GetBoreholesWithinZAsync(p, 50, 100)).Select(b => b.Code));
            // The bounds are given larger first; ZK02's 127.5 lies between 90 and 180, and ZK03's
            // 200 does not.
            Assert.Equal(new[] { "ZK02" }, accessor.GetBoreholesWithinDirection(p, 180, 90).Select(b => b.Code));
            // ZK03's 36.1 lies between 30 and 40; ZK02's 50 does not.
            Assert.Equal(new[] { "ZK03" }, accessor.GetBoreholesWithinAngle(p, 40, 30).Select(b => b.Code));
            // These lookups use the parent ids 1 and 2 set in the batch, matched to each
            // borehole's parent type.
            Assert.Equal(new[] { "ZK02" }, accessor.GetBoreholesOfDamSection(1).Select(b => b.Code));
            Assert.Equal(new[] { "ZK03" }, (await accessor.GetBoreholesOfAditAsync(2)).Select(b => b.Code));
            Assert.Equal(ids[1], accessor.GetBorehole(p, "ZK03").Id);
            Assert.True(accessor.HasBorehole(p, "ZK01"));
            Assert.False(accessor.HasBorehole(p, "ZK01", "ZK01"));

            // The update also changes the code, so the check fetches the borehole by its new code
            // "ZK09".
            accessor.UpdateBorehole(first, new TorvetoBorehole { ProjectId = p, Code = "ZK09", ParentType = BoreholeParentType.Adit, ParentId = 1, Depth = 76.5 });
            Assert.Equal(76.5, accessor.GetBorehole(p, "ZK09").Depth);

            new GroutingRecordAccessor().AddRecord(new GroutingRecord { ParentId = first, SectionName = "1" });
            // Two flags chained together both apply to this one call, and the plain call after it
            // loads no records.
            var loaded = accessor.WithProject().WithRecords().GetBorehole(first);
            Assert.Equal("P", loaded.Project.Name);
            Assert.Single(loaded.GroutingRecords);
            Assert.Null(accessor.GetBorehole(first).GroutingRecords);

            // Removing the borehole also removes its grouting record.
            await accessor.RemoveBoreholeAsync(first);
            Assert.False(accessor.HasBorehole(first));
            Assert.Empty(new GroutingRecordAccessor().GetAllRecords());
        }
    }
}
