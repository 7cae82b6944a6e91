/*
 * Tests the construction accessors. It adds a full project, component, division and unit tree in
 * one call and reads it back by owning Project, adds a list and checks the returned id, checks
 * that null arguments are rejected, and lists the boreholes linked to one unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdaVel.TeltaTor.Accessors;
using IxdaVel.TeltaTor.Models;
using Xunit;

namespace IxdaVel.TeltaTor.Tests
{
    /// <summary>
    /// Jobs 15 and 16: construction projects and their unit-borehole links.
    /// </summary>
    public class ConstructTests : DbTest
    {
        [Fact]
        public void ConstructProjectJobs()
        {
            // Two projects let the test show that GetProjects returns only the rows whose
            // ProjectId matches.
            int p = AddProject("P"), q = AddProject("Q");
            var accessor = new ConstructProjectAccessor();
            // The nested component, division and unit are saved with the project in this one call,
            // as the reads below confirm.
            accessor.AddConstructProject(new ConstructProject
            {
                ProjectId = p, Name = "C1", ContractCode = "HT1",
                ConstructComponents = new List<ConstructComponent> { new ConstructComponent { Name = "U1",
                    ConstructDivisions = new List<ConstructDivision> { new ConstructDivision { Name = "D1",
                        ConstructUnits = new List<ConstructUnit> { new ConstructUnit { Name = "N1", Code = "001" } } } } } },
            });
            // The returned list holds the new ids in input order, so ids[0] is C2's id, which
            // GetProjects(q) must return.
            var ids = accessor.AddConstructProjects(new List<ConstructProject> { new ConstructProject { ProjectId = q, Name = "C2" } });

            var project = Assert.Single(accessor.GetProjects(p));
            var unit = project.ConstructComponents.Single().ConstructDivisions.Single().ConstructUnits.Single();
            Assert.Equal(("HT1", "001"), (project.ContractCode, unit.Code));
            Assert.Equal(ids[0], Assert.Single(accessor.GetProjects(q)).Id);

            // Both add methods reject null with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => accessor.AddConstructProject(null));
            Assert.Throws<ArgumentNullException>(() => accessor.AddConstructProjects(null));
        }

        [Fact]
        public void ConstructBoreholeJobs()
        {
            var accessor = new ConstructBoreholeAccessor();
            // The link table holds plain ids, so the ids 1, 2 and 3 need no matching unit or
            // borehole rows.
            accessor.AddConstructBoreholes(new List<ConstructBorehole>
            {
                new ConstructBorehole { UnitId = 1, BoreholeId = 2 },
                new ConstructBorehole { UnitId = 1, BoreholeId = 3 },
                new ConstructBorehole { UnitId = 2, BoreholeId = 2 },
            });

            // Unit 1 has boreholes 2 and 3, and the row for unit 2 must not appear. The ids are
            // sorted because the result order is not checked.
            Assert.Equal(new[] { 2, 3 }, accessor.GetBoreholesOfUnit(1).Select(b => b.BoreholeId).OrderBy(id => id));
        }
    }
}
