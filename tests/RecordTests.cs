/*
 * Tests for the rows that hang on one borehole: grouting records, design sections, geophysical
 * records and photos. The constructor creates one project and one borehole, and each test adds its
 * rows under that borehole through an accessor. The tests then check depth filters, replace-on-add
 * rules, cascades and removal. They also check that `WithBorehole` loads the borehole for one call
 * only, and that a call made with the `Cancelled` token throws `OperationCanceledException`
 * without changing later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxdaVel.TeltaTor.Accessors;
using IxdaVel.TeltaTor.Models;
using IxdaVel.TeltaTor.Utils;
using Xunit;

namespace IxdaVel.TeltaTor.Tests
{
    /// <summary>
    /// Jobs 11 to 14: the rows that hang on one borehole.
    /// </summary>
    public class RecordTests : DbTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own project and
        /// borehole from the constructor.
        /// </summary>
        private readonly int _projectId;
        private readonly int _boreholeId;

        public RecordTests()
        {
            _projectId = AddProject("P");
            _boreholeId = AddBorehole(_projectId, "ZK01");
        }

        /// <summary>
        /// Builds a grouting record under the shared borehole unless another parent id is given;
        /// `BoreholeCode` is always "ZK01", even for the other borehole.
        /// </summary>
        private GroutingRecord Record(string section, double startDepth, double endDepth, int? boreholeId = null) => new GroutingRecord
        {
            ParentId = boreholeId ?? _boreholeId,
            BoreholeCode = "ZK01",
            SectionName = section,
            StartDepth = startDepth,
            EndDepth = endDepth,
        };

        [Fact]
        public async Task GroutingRecordsByDepth()
        {
            var accessor = new GroutingRecordAccessor();
            int other = AddBorehole(_projectId, "ZK02");
            // Record "O" lies inside 15 to 30 but hangs on ZK02, so no query below returns it;
            // this shows the depth filters also filter by borehole.
            accessor.AddRecord(Record("O", 16, 18, other));
            accessor.AddRecordList(new List<GroutingRecord> { Record("1", 2, 10), Record("2", 15, 20), Record("3", 25, 35) });

            // With `true`, only section "2" (15 to 20) is returned, since it lies fully inside 15
            // to 30; "3" (25 to 35) runs past 30 and "1" (2 to 10) ends before 15.
            Assert.Equal(new[] { "2" }, accessor.GetRecordsByDepth(_boreholeId, 15, 30, true).Select(r => r.SectionName));
            // With `false`, "3" joins "2" because it overlaps 25 to 30; the result is sorted
            // before comparing, so the test does not depend on return order.
            Assert.Equal(new[] { "2", "3" }, accessor.GetRecordsByDepth(_boreholeId, 15, 30, false).Select(r => r.SectionName).OrderBy(n => n));
            Assert.Equal(2, (await accessor.GetRecordsByDepthAsync(_boreholeId, 15, 30, false)).Count);
            Assert.True(accessor.HasRecord(_boreholeId, 15, 30));
            Assert.False(await accessor.HasRecordAsync(_boreholeId, 40, 50));
        }

        [Fact]
        public async Task GroutingRecordJobs()
        {
            var accessor = new GroutingRecordAccessor();
            int id = await accessor.AddRecordAsync(Record("封孔", 2.23, 76.58));
            Assert.Equal(id, accessor.GetRecord(_boreholeId, "封孔").Id);
            // `WithBorehole` fills the `Borehole` navigation for this call, and the next call
            // returns it null again.
            Assert.Equal("ZK01", accessor.WithBorehole().GetRecord(id).Borehole.Code);
            Assert.Null(accessor.GetRecord(id).Borehole);
            Assert.True(accessor.HasRecord(id));

            var changed = Record("封孔", 3, 70);
            changed.Remark = "改";
            accessor.UpdateRecord(id, changed);
            Assert.Equal("改", (await accessor.GetRecordAsync(id)).Remark);

            // The cancelled call also used `WithBorehole`; the next call gets neither the token
            // nor the borehole, so flags are cleared even when a call fails.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).WithBorehole().GetAllRecordsAsync());
            Assert.Null(Assert.Single(await accessor.GetAllRecordsAsync()).Borehole);

            // Same section name "封孔" as the stored record, with a loaded borehole attached.
            var replacing = Record("封孔", 1, 5);
            replacing.Borehole = new BoreholeAccessor().GetBorehole(_boreholeId);
            var ids = accessor.AddRecordList(new List<GroutingRecord> { replacing });
            // The list add replaced the stored "封孔" record rather than adding a second one: one
            // row is left, with the new id and start depth 1.
            var stored = Assert.Single(accessor.GetAllRecords());
            Assert.Equal(ids[0], stored.Id);
            Assert.Equal(1, stored.StartDepth);

            accessor.RemoveRecord(stored.Id);
            Assert.Empty(accessor.GetRecordsOfBorehole(_boreholeId));
            // `Assert.Throws` matches the exact type, so removing an id that is already gone must
            // throw a plain `Exception`.
            Assert.Throws<Exception>(() => accessor.RemoveRecord(stored.Id));
        }

        [Fact]
        public async Task DesignSectionJobs()
        {
            var accessor = new DesignSectionAccessor();
            // The first string gives the section lengths (2, 3, 5), as the check below shows after
            // the third one is changed to 6.
            var sections = DesignSectionConverter.ParseSection("2-3-5", "0.5-0.8-1.0");
            sections.ForEach(s => s.ParentId = _boreholeId);
            Assert.Equal(3, accessor.AddOrUpdateSectionList(sections).Distinct().Count());
            Assert.True(accessor.HasSection(_boreholeId));
            var loaded = accessor.GetSectionsOfBorehole(_boreholeId);
            loaded[2].SectionLength = 6;
            // Saving the loaded sections updates them in place, so there are still three rows and
            // not six.
            accessor.AddOrUpdateSectionList(loaded);
            Assert.Equal(new double[] { 2, 3, 6 }, accessor.GetSectionsOfBorehole(_boreholeId).Select(s => s.SectionLength).OrderBy(l => l));

            var replacement = DesignSectionConverter.ParseSection("4", "1.2");
            replacement[0].ParentId = _boreholeId;
            // A new list for the same borehole replaces all earlier sections, so only the length-4
            // section is left.
            await accessor.AddOrUpdateSectionListAsync(replacement);
            var stored = Assert.Single(accessor.WithBorehole().GetSectionsOfBorehole(_boreholeId));
            Assert.Equal(4, stored.SectionLength);
            Assert.Equal("ZK01", stored.Borehole.Code);

            int other = AddBorehole(_projectId, "ZK02");
            var mixed = new[] { new DesignTorvetoSection { ParentId = _boreholeId }, new DesignTorvetoSection { ParentId = other } };
            // A list that spans two boreholes is rejected as a whole, and the stored section is
            // left as it was.
            Assert.Throws<Exception>(() => accessor.AddOrUpdateSectionList(mixed));
            Assert.Single(accessor.GetSectionsOfBorehole(_boreholeId));

            accessor.RemoveSectionList(_boreholeId);
            Assert.False(await accessor.HasSectionAsync(_boreholeId));
        }

        [Fact]
        public async Task GeophysicalRecordJobs()
        {
            var accessor = new GeophysicalRecordAccessor();
            int id = accessor.AddRecord(new GeophysicalRecord { ParentId = _boreholeId, TestTypeName = "波速", Depth = 5.5, Value = 132 });
            await accessor.AddRecordListAsync(new List<GeophysicalRecord> { new GeophysicalRecord { ParentId = _boreholeId, TestTypeName = "声波", Depth = 6, Value = 1 } });
            Assert.Equal(2, accessor.GetRecordsOfBorehole(_boreholeId).Count);
            var borehole = new BoreholeAccessor().GetBorehole(_boreholeId);
            // Each record carries the loaded borehole object, yet the borehole count below stays
            // at one, so adding records does not insert their attached borehole again.
            var ids = accessor.AddRecordList(Enumerable.Range(0, 2).Select(i => new GeophysicalRecord { ParentId = _boreholeId, Borehole = borehole, TestTypeName = "钻孔", Depth = i }));
            // The returned ids come in the same order as the stored rows filtered by type "钻孔".
            Assert.Equal(accessor.GetRecordsOfBorehole(_boreholeId, "钻孔").Select(r => r.Id), ids);
            Assert.Single(new BoreholeAccessor().GetAllBoreholes());
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).GetRecordsOfBoreholeAsync(_boreholeId, "钻孔"));
            Assert.Equal(2, (await accessor.GetRecordsOfBoreholeAsync(_boreholeId, "钻孔")).Count);
            // `WithBorehole` is used up by this update, so the next `GetRecord` returns no
            // borehole.
            await accessor.WithBorehole().UpdateRecordAsync(ids[0], new GeophysicalRecord { ParentId = _boreholeId, TestTypeName = "钻孔", Depth = 7 });
            Assert.Null(accessor.GetRecord(ids[0]).Borehole);
            accessor.RemoveRecord(ids[0]);
            accessor.RemoveRecord(ids[1]);
            Assert.Equal(id, Assert.Single(await accessor.GetRecordsOfBoreholeAsync(_boreholeId, "波速")).Id);

            accessor.UpdateRecord(id, new GeophysicalRecord { ParentId = _boreholeId, TestTypeName = "波速", Depth = 5.5, Value = 140 });
            var record = accessor.WithBorehole().GetRecord(id);
            Assert.Equal(140, record.Value);
            Assert.Equal("ZK01", record.Borehole.Code);

            await accessor.RemoveRecordAsync(id);
            // After removing every other record, only the "声波" record added through the async list
            // call is left.
            Assert.Equal("声波", Assert.Single(accessor.GetAllRecords()).TestTypeName);
        }

#pragma warning disable CS0618 // PhotoAccessor is marked obsolete and still offered.
        [Fact]
        public async Task PhotoJobs()
        {
            var accessor = new PhotoAccessor();
            int id = await accessor.AddPhotoAsync(new Photo { ParentId = _boreholeId, Url = "a.jpg" });
            accessor.AddPhotoList(new List<Photo> { new Photo { ParentId = _boreholeId, Url = "b.jpg" } });

            accessor.UpdatePhoto(id, new Photo { ParentId = _boreholeId, Url = "c.jpg" });
            var photo = accessor.WithBorehole().GetPhoto(id);
            Assert.Equal("c.jpg", photo.Url);
            // No photo was given a borehole code, so "ZK01" here comes through the borehole that
            // `WithBorehole` loads.
            Assert.Equal("ZK01", photo.BoreholeCode);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).WithBorehole().GetAllPhotosAsync());
            Assert.Null((await accessor.GetPhotoAsync(id)).Borehole);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).WithBorehole().GetPhotoAsync(id));
            Assert.Equal(2, (await accessor.GetAllPhotosAsync()).Count);
            // The cancelled removal must leave the photo in place; the real removal follows, and
            // then only "b.jpg" is left.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => accessor.WithCancellationToken(Cancelled).RemovePhotoAsync(id));
            await accessor.RemovePhotoAsync(id);
            Assert.Equal("b.jpg", Assert.Single(await accessor.GetPhotosOfBoreholeAsync(_boreholeId)).Url);
        }
#pragma warning restore CS0618
    }
}
