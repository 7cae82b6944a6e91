/*
 * Tests UnionDataImporter.Save on a fresh database with one project. It checks that each row lands
 * under the parent named by its dictionary key, that a second save of the same data adds no
 * duplicates, and that a failing save writes nothing. The data is keyed by names and codes, not
 * ids: boreholes by adit or dam-section name, sections and records by borehole code, and
 * construction links by contract code, component, division, unit and borehole code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdaVel.TeltaTor.Accessors;
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using IxdaVel.TeltaTor.Utils;
using Xunit;

namespace IxdaVel.TeltaTor.Tests
{
    /// <summary>
    /// Job 17: UnionDataImporter.Save.
    /// </summary>
    public class ImporterTests : DbTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test has its own project in its own
        /// temp file.
        /// </summary>
        private readonly int _projectId;

        public ImporterTests()
        {
            _projectId = AddProject("P");
        }

        /// <summary>
        /// New objects each call, as a caller reading one project's data would make them.
        /// </summary>
        private UnionDataImporter Data(double value) => new UnionDataImporter
        {
            ProjectId = _projectId,
            Adits = new List<Adit> { new Adit { ProjectId = _projectId, Name = "PD1" } },
            DamSections = new List<DamSection> { new DamSection { ProjectId = _projectId, Name = "B1" } },
            AditControlPointDict = new Dictionary<string, List<AditControlPoint>> { ["PD1"] = new List<AditControlPoint> { new AditControlPoint(), new AditControlPoint() } },
            BoreholeDict = new Dictionary<string, List<TorvetoBorehole>>
            {
                ["PD1"] = new List<TorvetoBorehole> { new TorvetoBorehole { ProjectId = _projectId, Code = "ZK01", ParentType = BoreholeParentType.Adit } },
                ["B1"] = new List<TorvetoBorehole> { new TorvetoBorehole { ProjectId = _projectId, Code = "ZK02", ParentType = BoreholeParentType.DamSection } },
            },
            DesignSectionDict = new Dictionary<string, List<DesignTorvetoSection>> { ["ZK01"] = DesignSectionConverter.ParseSection("2-3", "0.5-0.8") },
            GroutingRecordDict = new Dictionary<string, List<GroutingRecord>> { ["ZK01"] = new List<GroutingRecord> { new GroutingRecord { BoreholeCode = "ZK01", SectionName = "1", Lu = value } } },
            GeophysicalRecordDict = new Dictionary<string, List<GeophysicalRecord>> { ["ZK02"] = new List<GeophysicalRecord> { new GeophysicalRecord { TestTypeName = "波速", Depth = 5, Value = value } } },
            InclinationRecordDict = new Dictionary<string, List<InclinationRecord>> { ["ZK02"] = new List<InclinationRecord> { new InclinationRecord() } },
            ConstructProjects = new List<ConstructProject>
            {
                new ConstructProject
                {
                    // Contract "HT1" and the names U1, D1 and N1 are the values the
                    // ConstructBoreholes tuple uses to link unit N1 to borehole ZK01.
                    ProjectId = _projectId, Name = "C", ContractCode = "HT1",
                    ConstructComponents = new List<ConstructComponent> { new ConstructComponent { Name = "U1",
                        ConstructDivisions = new List<ConstructDivision> { new ConstructDivision { Name = "D1",
                            ConstructUnits = new List<ConstructUnit> { new ConstructUnit { Name = "N1", Code = "001" } } } } } },
                },
            },
            ConstructBoreholes = new[] { Tuple.Create("HT1", "U1", "D1", "N1", "ZK01") },
        };

        [Fact]
        public void SaveWritesEachRowUnderItsParent()
        {
            // Save returns true when all of the data was written.
            Assert.True(Data(1).Save());

            // The adit and the dam section are found by project and name, since the database
            // assigns their ids.
            var adit = new AditAccessor().GetAdit(_projectId, "PD1");
            var dam = new DamSectionAccessor().GetDamSection(_projectId, "B1");
            // Both control points listed under the "PD1" key are attached to that adit.
            Assert.Equal(2, new AditControlPointAccessor().GetControlPointsOfAdit(adit.Id).Count);

            var boreholes = new BoreholeAccessor();
            var zk01 = boreholes.WithSections().WithRecords().GetBorehole(_projectId, "ZK01");
            // ZK01 has no ParentId in the data. Save sets it to the id of the adit named by its
            // "PD1" key, and sets ZK02's ParentId from the "B1" dam section in the same way.
            Assert.Equal(adit.Id, zk01.ParentId);
            Assert.Equal(2, zk01.DesignSections.Count);
            Assert.Single(zk01.GroutingRecords);
            var zk02 = boreholes.WithGeophysics().WithInclinations().GetBorehole(_projectId, "ZK02");
            Assert.Equal(dam.Id, zk02.ParentId);
            Assert.Single(zk02.GeophysicalRecords);
            Assert.Single(zk02.InclinationRecords);

            // The unit's id must be linked to ZK01's id through the code tuple.
            var unit = new ConstructProjectAccessor().GetProjects(_projectId).Single().ConstructComponents.Single().ConstructDivisions.Single().ConstructUnits.Single();
            Assert.Equal(zk01.Id, Assert.Single(new ConstructBoreholeAccessor().GetBoreholesOfUnit(unit.Id)).BoreholeId);
        }

        [Fact]
        public void SecondSaveAddsNoDuplicates()
        {
            Assert.True(Data(1).Save());
            // The first record's id and section ids are saved so the second save can be compared
            // with them.
            var record = new GroutingRecordAccessor().GetAllRecords().Single();
            var sectionIds = new DesignSectionAccessor().GetSectionsOfBorehole(record.ParentId).Select(s => s.Id).ToList();

            // The data is the same, except that the grouting Lu and the geophysical Value change
            // from 1 to 2.
            Assert.True(Data(2).Save());

            using var context = new TorvetoDbContext();
            // The adit and dam section are matched by name, not added again, and the boreholes
            // keep pointing at them.
            var adit = context.Adits.Single();
            Assert.Single(context.DamSections);
            Assert.Equal(2, context.TorvetoBoreholes.Count());
            Assert.Equal(adit.Id, context.TorvetoBoreholes.Single(b => b.Code == "ZK01").ParentId);
            Assert.Equal(context.DamSections.Single().Id, context.TorvetoBoreholes.Single(b => b.Code == "ZK02").ParentId);
            Assert.Equal(2, context.AditControlPoints.Count(p => p.AditId == adit.Id));
            // None of the old design-section ids remain, yet there are still 2 sections, so the
            // sections are replaced rather than matched.
            Assert.Empty(context.DeisngTorvetoSections.Select(s => s.Id).AsEnumerable().Intersect(sectionIds));
            Assert.Equal(2, context.DeisngTorvetoSections.Count());
            var updated = context.GroutingRecords.Single();
            // The grouting record keeps its id but takes the new Lu, so it was matched and
            // updated.
            Assert.Equal((record.Id, 2.0), (updated.Id, updated.Lu));
            // The geophysical row is still single and now holds the new value, 2.
            Assert.Equal(2, context.GeophysicalRecords.Single().Value);
            Assert.Single(context.InclinationRecords);
            Assert.Single(context.ConstructUnits);
            Assert.Single(context.ConstructBoreholes);
        }

        [Fact]
        public void FailedSaveLeavesNothing()
        {
            var data = Data(1);
            // ZK02 now points at a project id that no row has, which makes Save return false.
            data.BoreholeDict["B1"][0].ProjectId = _projectId + 100;

            Assert.False(data.Save());

            using var context = new TorvetoDbContext();
            // The adit, its control points and ZK01 are absent too, so Save keeps none of its
            // writes when one row fails.
            Assert.Empty(context.Adits);
            Assert.Empty(context.AditControlPoints);
            Assert.Empty(context.TorvetoBoreholes);
        }
    }
}
