/*
 * Reads and writes GroutingRecord rows through a TorvetoDbContext that is created and disposed on
 * every call. Callers set one-shot options first: WithBorehole asks for the related Borehole to be
 * loaded, and WithCancellationToken supplies a token for the async calls. LoadQueryParams applies
 * those options to a query, and ResetQueryParams clears them, both after a call succeeds and
 * before it throws. Reads use AsNoTracking. Writes add, replace, update or delete rows and return
 * the generated Ids. The depth methods build their predicates through DepthQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;

namespace IxdaVel.TeltaTor.Accessors
{
    public class GroutingRecordAccessor
        : Accessor<GroutingRecordAccessor, GroutingRecord>
    {
        /// <summary>
        /// One-shot flag set by WithBorehole and read by LoadQueryParams. ResetQueryParams sets it
        /// back to false, so it applies only to the next query call.
        /// </summary>
        private bool _loadBorehole = false;

        /// <summary>
        /// Adds the Borehole Include only when the flag is set; otherwise the query is returned
        /// unchanged.
        /// </summary>
        protected override IQueryable<GroutingRecord> LoadQueryParams(IQueryable<GroutingRecord> query)
        {
            if (_loadBorehole)
                query = query.Include(c => c.Borehole);
            return query;
        }

        /// <summary>
        /// Runs the base reset first, then clears this class's own option.
        /// </summary>
        protected override void ResetQueryParams()
        {
            base.ResetQueryParams();
            _loadBorehole = false;
        }

        /// <summary>
        /// Each call gets a fresh context, and every method disposes it through using, so no entity
        /// tracking carries over from one call to the next.
        /// </summary>
        protected override TorvetoDbContext GetContext()
            => new TorvetoDbContext();

        /// <summary>
        /// Stores the token in AsyncToken and returns this for chaining. Only the async methods
        /// pass it on, and only when IsTokenNone is false.
        /// </summary>
        public override GroutingRecordAccessor WithCancellationToken(CancellationToken token)
        {
            AsyncToken = token;
            return this;
        }

        /// <summary>
        /// Chain before a read, as in WithBorehole().GetRecordsOfBorehole(5), so the returned
        /// records come back with Borehole filled in.
        /// </summary>
        public GroutingRecordAccessor WithBorehole()
        {
            _loadBorehole = true;
            return this;
        }

        public List<GroutingRecord> GetRecords(
            Expression<Func<GroutingRecord, bool>> queryFunc)
        {
            // The options are cleared before throwing, so a failed call does not leave
            // WithBorehole active for the next caller.
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using var context = GetContext();

            // AsNoTracking means the returned entities are detached, so editing them changes
            // nothing in the database; UpdateRecord is the way to save changes.
            var query = context.GroutingRecords
                .AsNoTracking()
                .Where(queryFunc);

            query = LoadQueryParams(query);

            // Resetting here, before ToList, is harmless because the Include is already part of
            // the query expression built above.
            ResetQueryParams();

            return query.ToList();
        }
        
        public async Task<List<GroutingRecord>> GetRecordsAsync(
            Expression<Func<GroutingRecord, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using var context = GetContext();

            var query = context.GroutingRecords
                .AsNoTracking()
                .Where(queryFunc);

            query = LoadQueryParams(query);

            // Both branches run the same query; the token overload is used only when a token was
            // supplied.
            var results = IsTokenNone
                ? await query.ToListAsync()
                : await query.ToListAsync(AsyncToken);

            // Here the reset waits until after the await, so the options stay set while the query
            // runs; if it throws, ResetOnExit resets them.
            ResetQueryParams();

            return results;
        }

        /// <summary>
        /// The predicate c =&gt; true matches every row, so this returns the whole table.
        /// </summary>
        public List<GroutingRecord> GetAllRecords()
            => GetRecords(c => true);

        public async Task<List<GroutingRecord>> GetAllRecordsAsync()
            => await GetRecordsAsync(c => true);

        public List<GroutingRecord> GetRecordsOfBorehole(int boreholeId)
            => GetRecords(c => c.ParentId == boreholeId);

        public async Task<List<GroutingRecord>> GetRecordsOfBoreholeAsync(int boreholeId)
            => await GetRecordsAsync(c => c.ParentId == boreholeId);

        /// <summary>
        /// By default only records lying entirely inside the range are returned; pass false to also
        /// get records that overlap the range.
        /// </summary>
        public List<GroutingRecord> GetRecordsByDepth(
            int boreholeId, double startDepth, double endDepth, bool fullCovered = true)
        {
            return GetRecords(DepthQuery(boreholeId, startDepth, endDepth, fullCovered));
        }

        public async Task<List<GroutingRecord>> GetRecordsByDepthAsync(
            int boreholeId, double startDepth, double endDepth, bool fullCovered = true)
        {
            return await GetRecordsAsync(DepthQuery(boreholeId, startDepth, endDepth, fullCovered));
        }

        /// <summary>
        /// Matches records of the given borehole either fully inside the range or overlapping it,
        /// depending on fullCovered. Full coverage: range 10–20 matches a record at 12–18 but not
        /// one at 8–12. Overlap uses strict bounds, so touching ends don't count: for range 10–20,
        /// a record at 15–25 matches, but one at 20–25 does not.
        /// </summary>
        private static Expression<Func<GroutingRecord, bool>> DepthQuery(
            int boreholeId, double startDepth, double endDepth, bool fullCovered)
        {
            // Both bounds are inclusive here, so for range 10–20 a record at exactly 10–20 also
            // matches.
            if (fullCovered)
                return g => g.ParentId == boreholeId && g.StartDepth >= startDepth && g.EndDepth <= endDepth;

            // The strict comparisons make this true only when the two intervals share some length,
            // not just an end point.
            return g => g.ParentId == boreholeId && g.StartDepth < endDepth && g.EndDepth > startDepth;
        }

        public GroutingRecord GetRecord(
            Expression<Func<GroutingRecord, bool>> queryFunc)
        {
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using var context = GetContext();

            // Unlike GetRecords, the predicate is not applied here; it goes into FirstOrDefault
            // after the Include has been added.
            var query = context.GroutingRecords
                .AsNoTracking().AsQueryable();

            query = LoadQueryParams(query);

            ResetQueryParams();

            // Returns null when nothing matches. There is no OrderBy, so when several rows match,
            // the database decides which one comes first.
            return query.FirstOrDefault(queryFunc);
        }

        public async Task<GroutingRecord> GetRecordAsync(
            Expression<Func<GroutingRecord, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using var context = GetContext();

            var query = context.GroutingRecords
                .AsNoTracking().AsQueryable();

            query = LoadQueryParams(query);

            // FirstOrDefaultAsync takes the predicate directly, as in the sync version; the token
            // is added only when one was set.
            var result = IsTokenNone
                ? await query.FirstOrDefaultAsync(queryFunc)
                : await query.FirstOrDefaultAsync(queryFunc,  AsyncToken);

            ResetQueryParams();

            return result;
        }

        public GroutingRecord GetRecord(int recordId)
            => GetRecord(c => c.Id == recordId);

        public async Task<GroutingRecord> GetRecordAsync(int recordId)
            => await GetRecordAsync(c => c.Id == recordId);

        /// <summary>
        /// If several records of one borehole share a section name, only one of them is returned.
        /// </summary>
        public GroutingRecord GetRecord(int boreholeId, string sectionName)
            => GetRecord(c => c.ParentId == boreholeId && c.SectionName == sectionName);

        public async Task<GroutingRecord> GetRecordAsync(
            int boreholeId, string sectionName)
            => await GetRecordAsync(c => c.ParentId == boreholeId && c.SectionName == sectionName);

        /// <summary>
        /// Counts the matches and never calls LoadQueryParams, so a pending WithBorehole has no
        /// effect here; it is only cleared.
        /// </summary>
        public bool HasRecord(
            Expression<Func<GroutingRecord, bool>> queryFunc,
            bool onlyOne = true)
        {
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using var context = GetContext();

            var query = context.GroutingRecords
                .AsNoTracking()
                .Where(queryFunc);

            // Count is sent to the database as a COUNT query, so no rows are loaded.
            var count = query.Count();

            ResetQueryParams();

            // With onlyOne, a count of 2 gives false; without it, any count from 1 up gives true,
            // and 0 always gives false.
            return onlyOne
                ? count == 1
                : count >= 1;
        }
        
        public async Task<bool> HasRecordAsync(
            Expression<Func<GroutingRecord, bool>> queryFunc,
            bool onlyOne = true)
        {
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using var context = GetContext();

            var query = context.GroutingRecords
                .AsNoTracking()
                .Where(queryFunc);

            var count = IsTokenNone
                ? await query.CountAsync()
                : await query.CountAsync(AsyncToken);

            ResetQueryParams();

            return onlyOne
                ? count == 1
                : count >= 1;
        }

        /// <summary>
        /// Requires exactly one row with this Id.
        /// </summary>
        public bool HasRecord(int recordId)
            => HasRecord(g => g.Id == recordId, true);

        public async Task<bool> HasRecordAsync(int recordId)
            => await HasRecordAsync(g => g.Id == recordId, true);

        /// <summary>
        /// Uses overlap mode with onlyOne false. For range 10–20, a stored record at 5–11 makes
        /// this true, because it shares the stretch 10–11.
        /// </summary>
        public bool HasRecord(int boreholeId, double startDepth, double endDepth)
        {
            return HasRecord(DepthQuery(boreholeId, startDepth, endDepth, false), false);
        }

        public async Task<bool> HasRecordAsync(
            int boreholeId, double startDepth, double endDepth)
        {
            return await HasRecordAsync(DepthQuery(boreholeId, startDepth, endDepth, false), false);
        }

        /// <summary>
        /// Returns the Id of the saved record, read from the same object after SaveChanges so that
        /// a key set during the save is included.
        /// </summary>
        public int AddRecord(GroutingRecord record)
        {
            using var reset = ResetOnExit();
            if (record is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加台账为空");
            }

            // Called on the incoming object before it is attached to the context.
            record.ClearRelatedProperties();

            using var context = GetContext();

            context.Add(record);
            context.SaveChanges();

            ResetQueryParams();

            return record.Id;
        }

        public async Task<int> AddRecordAsync(GroutingRecord record)
        {
            using var reset = ResetOnExit();
            if (record is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加台账为空");
            }

            record.ClearRelatedProperties();

            using var context = GetContext();

            // AddAsync and SaveChangesAsync both get the token when one is set, so cancellation
            // can stop either step.
            if (IsTokenNone)
            {
                await context.AddAsync(record);
                await context.SaveChangesAsync();
            }
            else
            {

                await context.AddAsync(record, AsyncToken);
                await context.SaveChangesAsync(AsyncToken);
            }

            ResetQueryParams();

            return record.Id;
        }

        /// <summary>
        /// Insert-or-replace: for each input record, a stored row with the same BoreholeCode and
        /// SectionName is deleted. All removals and inserts then go through a single SaveChanges.
        /// </summary>
        public List<int> AddRecordList(IEnumerable<GroutingRecord> records)
        {
            using var reset = ResetOnExit();
            if (records is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加台账列表为空");
            }
            // The sequence is materialized once, so the loop, AddRange and the Id collection below
            // all work on the same objects. A lazy sequence could yield new objects on each pass.
            records = records.ToList();

            using (var context = GetContext())
            {
                foreach (var record in records)
                {
                    // As in AddRecord, related properties are cleared before the context sees it.
                    record.ClearRelatedProperties();
                    // The lookup queries stored rows only, because the input records are not added
                    // to the context until after this loop.
                    var oldRecord = context.GroutingRecords
                        .FirstOrDefault(r => r.BoreholeCode == record.BoreholeCode &&
                                             r.SectionName == record.SectionName);

                    if (oldRecord != null)
                    {
                        context.GroutingRecords.Remove(oldRecord);
                    }
                }

                // Removed rows and new rows are saved together. If the save fails, none of them
                // are written.
                context.AddRange(records);
                context.SaveChanges();
            }

            // Ids are read from the objects that were saved, since records was made a list above.
            var idList = new List<int>();

            foreach (var record in records)
            {
                idList.Add(record.Id);
            }

            ResetQueryParams();

            return idList;
        }

        /// <summary>
        /// Unlike AddRecordList, this only inserts: existing rows with the same BoreholeCode and
        /// SectionName are not removed first.
        /// </summary>
        public async Task<List<int>> AddRecordListAsync(IEnumerable<GroutingRecord> records)
        {
            using var reset = ResetOnExit();
            if (records is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加台账列表为空");
            }
            // Materialized so that the Ids read after saving come from the objects that were
            // actually added.
            records = records.ToList();
            foreach (var record in records)
                record.ClearRelatedProperties();

            using var context = GetContext();

            if (IsTokenNone)
            {
                await context.AddRangeAsync(records);
                await context.SaveChangesAsync();
            }
            else
            {
                await context.AddRangeAsync(records, AsyncToken);
                await context.SaveChangesAsync(AsyncToken);
            }

            // Ids are available only after SaveChanges, on the objects of the list made above.
            var idList = new List<int>();

            foreach (var record in records)
            {
                idList.Add(record.Id);
            }

            ResetQueryParams();

            return idList;
        }

        /// <summary>
        /// Copies values from newRecord onto the stored entity with the given Id. newRecord itself
        /// is never attached to the context.
        /// </summary>
        public void UpdateRecord(int recordId, GroutingRecord newRecord)
        {
            using var reset = ResetOnExit();
            if (newRecord is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新台账为空");
            }

            using (var context = GetContext())
            {
                // Find returns a tracked entity. Because the context is new, this always queries
                // the database, and it gives null when the Id does not exist.
                var record = context.GroutingRecords.Find(recordId);

                if (record is null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆台账记录：id={recordId}");
                }

                // The values are copied first and related properties are cleared afterwards.
                // SaveChanges then writes whatever the change tracker finds changed on this
                // entity.
                record.UpdatePropertiesFrom(newRecord);             
                record.ClearRelatedProperties();             

                context.SaveChanges();
            }

            ResetQueryParams();
        }

        public async Task UpdateRecordAsync(int recordId, GroutingRecord newRecord)
        {
            using var reset = ResetOnExit();
            if (newRecord is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新台账为空");
            }

            using (var context = GetContext())
            {
                // FindAsync takes its key values as an object array in the overload that accepts a
                // token, which is why recordId is wrapped here.
                var record = IsTokenNone
                    ? await context.GroutingRecords.FindAsync(recordId)
                    : await context.GroutingRecords.FindAsync(new object[] { recordId }, AsyncToken);

                if (record is null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆台账记录：id={recordId}");
                }

                record.UpdatePropertiesFrom(newRecord);
                record.ClearRelatedProperties();

                if (IsTokenNone)
                    await context.SaveChangesAsync();
                else
                    await context.SaveChangesAsync(AsyncToken);
            }

            ResetQueryParams();
        }

        /// <summary>
        /// Throws when no row has this Id; otherwise deletes it. This takes two round trips: one
        /// for Find and one for SaveChanges.
        /// </summary>
        public void RemoveRecord(int recordId)
        {
            using var reset = ResetOnExit();
            using (var context = GetContext())
            {
                var record = context.GroutingRecords.Find(recordId);

                if (record is null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆台账记录：id={recordId}");
                }

                // Remove only marks the tracked entity for deletion. The DELETE is sent by
                // SaveChanges.
                context.GroutingRecords.Remove(record);
                context.SaveChanges();
            }

            ResetQueryParams();
        }

        public async Task RemoveRecordAsync(int recordId)
        {
            using var reset = ResetOnExit();
            using (var context = GetContext())
            {
                // Same key lookup as in UpdateRecordAsync; the token is passed only when one is
                // set.
                var record = IsTokenNone
                    ? await context.GroutingRecords.FindAsync(recordId)   
                    : await context.GroutingRecords.FindAsync(new object[] { recordId }, AsyncToken);

                if (record is null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆台账记录：id={recordId}");
                }

                context.GroutingRecords.Remove(record);

                if (IsTokenNone)
                    await context.SaveChangesAsync();
                else
                    await context.SaveChangesAsync(AsyncToken);
            }

            ResetQueryParams();
        }
    }
}
