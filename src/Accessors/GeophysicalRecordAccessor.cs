/*
 * Reads, adds, updates and deletes geophysical records through Entity Framework Core, opening a
 * new TorvetoDbContext for each call and disposing it before the method returns. Callers set up
 * the next operation fluently: WithBorehole sets a flag that LoadQueryParams turns into an Include
 * of the Borehole navigation, and WithCancellationToken stores a token that the async methods pass
 * on unless IsTokenNone is true. The flag and token are instance state shared by every call on the
 * object, and each method clears them with ResetQueryParams, so they must be set just before the
 * call meant to use them. Reads use AsNoTracking, so returned records are detached from any
 * context.
 */
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// 物探数据集仓储
    /// </summary>
    public class GeophysicalRecordAccessor:Accessor<GeophysicalRecordAccessor, GeophysicalRecord>
    {

        #region 查询相关属性
        /// <summary>
        /// 获取查询参数
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        protected override IQueryable<GeophysicalRecord> LoadQueryParams(IQueryable<GeophysicalRecord> query)
        {
            // The flag starts false and is true only if WithBorehole was called since the last
            // reset, so by default records come back without their Borehole.
            if (_loadBorehole)
            {
                // Include makes the same query also load the related Borehole, so the returned
                // entity has Borehole set when a matching row exists.
                query = query.Include(c => c.Borehole);

            }
            return query;
        }
        /// <summary>
        /// 加载各类布尔值参数
        /// </summary>
        private bool _loadBorehole= false;
        /// <summary>
        /// 重置所有参数
        /// </summary>
        protected override void ResetQueryParams()
        {
            // The base reset runs first, then the flag this class adds is cleared, so one call
            // restores both the inherited options and Borehole loading to their defaults.
            base.ResetQueryParams();
            _loadBorehole = false;
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// Each call gets a fresh context, which the calling method disposes in its using block, so
        /// no context outlives a single operation.
        /// </summary>
        protected override TorvetoDbContext GetContext() => new TorvetoDbContext();
        public override GeophysicalRecordAccessor WithCancellationToken(CancellationToken token)
        {
            // Stored for the next async operation; returning this allows chaining, e.g.
            // accessor.WithCancellationToken(t).WithBorehole().GetRecordsAsync(...).
            AsyncToken = token;
            return this;
        }
        /// <summary>
        /// 加载钻孔信息
        /// </summary>
        /// <returns></returns>
        public GeophysicalRecordAccessor WithBorehole()
        {
            // Only sets the flag; nothing is queried until a Get method runs, which reads the flag
            // in LoadQueryParams and then clears it.
            _loadBorehole = true;
            return this;
        }
        #endregion

        #region 物探记录查询

        /// <summary>
        /// 获取一组物探记录
        /// </summary>
        /// <param name="queryFunc"></param>
        /// <returns></returns>
        public List<GeophysicalRecord> GetRecords(Expression<Func<GeophysicalRecord, bool>> queryFunc)
        {

            // A null predicate is rejected before any context is opened, and the options are
            // cleared first so a failed call does not carry WithBorehole into the next one.
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var db =GetContext())
            {
                // The predicate is an expression tree, so it is translated into the SQL WHERE
                // clause rather than run in memory; AsNoTracking skips change tracking because the
                // context is disposed right after the query.
                var query = db.GeophysicalRecords.AsNoTracking()
                        .Where(queryFunc);
                query = LoadQueryParams(query);

                // Resetting before ToList runs is harmless: the Include is already part of the
                // query object, so the flag is no longer needed.
                ResetQueryParams();
                return query.ToList();
            }
        }
        /// <summary>
        /// 异步获取一组物探记录
        /// </summary>
        /// <param name="queryFunc"></param>
        /// <returns></returns>
        public async Task<List<GeophysicalRecord>> GetRecordsAsync(Expression<Func<GeophysicalRecord, bool>> queryFunc)
        {
            // The using declaration disposes what ResetOnExit returns when the method leaves, by
            // return or by exception.
            using var reset = ResetOnExit();

            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.GeophysicalRecords.AsNoTracking()
                        .Where(queryFunc);
                query = LoadQueryParams(query);

                // When IsTokenNone is true the overload without a token is used; otherwise
                // AsyncToken is passed so the query can be cancelled.
                var result = IsTokenNone ? 
                    await query.ToListAsync() : 
                    await query.ToListAsync(AsyncToken);
                // Options are reset only after the await completes. If the query throws or is
                // cancelled, ResetOnExit resets them.
                ResetQueryParams();
                return result;
            }
        }
        /// <summary>
        /// 获取全部物探记录
        /// </summary>
        /// <returns></returns>
        public List<GeophysicalRecord> GetAllRecords() => GetRecords(g => true);
        /// <summary>
        /// 异步获取全部物探记录
        /// </summary>
        /// <returns></returns>
        public async Task<List<GeophysicalRecord>> GetAllRecordsAsync()
        {
            // The predicate g => true matches every row, so this loads the whole table, with
            // Borehole only if it was requested.
            return await GetRecordsAsync(g => true);
        }
        /// <summary>
        /// 获取某个钻孔的全部物探记录
        /// </summary>
        /// <param name="boreholeId">钻孔Id</param>
        /// <returns></returns>
        public List<GeophysicalRecord> GetRecordsOfBorehole(int boreholeId) => GetRecords(g => g.ParentId == boreholeId);
        /// <summary>
        /// 异步获取某个钻孔的全部物探记录
        /// </summary>
        /// <param name="boreholeId"></param>
        /// <returns></returns>
        public async Task<List<GeophysicalRecord>> GetRecordsOfBoreholeAsync(int boreholeId)
        {
            // Records belong to a borehole through ParentId; boreholeId 7 returns every record
            // whose ParentId is 7, or an empty list if there is none.
            return await GetRecordsAsync(g => g.ParentId == boreholeId);
        }
        /// <summary>
        /// 获取某个钻孔的某类型全部物探记录
        /// </summary>
        /// <param name="boreholeId">钻孔Id</param>
        /// <param name="testType">原位测试名称</param>
        /// <returns></returns>
        public List<GeophysicalRecord> GetRecordsOfBorehole(int boreholeId, string testType)
            =>GetRecords(g => g.ParentId == boreholeId && g.TestTypeName == testType);
        /// <summary>
        /// 获取某个钻孔的某类型全部物探记录
        /// </summary>
        /// <param name="boreholeId"></param>
        /// <param name="testType"></param>
        /// <returns></returns>
        public async Task<List<GeophysicalRecord>> GetRecordsOfBoreholeAsync(int boreholeId, string testType)
        {
            // Both conditions must hold; the TestTypeName equality is translated to SQL, so case
            // handling follows the database collation.
            return await GetRecordsAsync(g => g.ParentId == boreholeId && g.TestTypeName == testType);
        }
        /// <summary>
        /// 按照查询指标查询物探记录，返回第一个结果
        /// </summary>
        /// <param name="queryFunc"></param>
        /// <returns></returns>
        public GeophysicalRecord GetRecord(Expression<Func<GeophysicalRecord, bool>> queryFunc)
        {
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var db =GetContext())
            {
                // The predicate is not applied with Where here; FirstOrDefault below takes it and
                // still translates it to SQL with a one-row limit.
                var query = db.GeophysicalRecords.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);
                ResetQueryParams();
                // Returns null when no row matches; with no ordering, the database decides which
                // matching row comes first.
                return query.FirstOrDefault(queryFunc);
            }
        }
        /// <summary>
        /// 按照查询指标异步查询物探记录，返回第一个结果
        /// </summary>
        /// <param name="queryFunc"></param>
        /// <returns></returns>
        public async Task<GeophysicalRecord> GetRecordAsync(Expression<Func<GeophysicalRecord, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.GeophysicalRecords.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);
                var result = IsTokenNone ? 
                    await query.FirstOrDefaultAsync(queryFunc) : 
                    await query.FirstOrDefaultAsync(queryFunc, AsyncToken);
                ResetQueryParams();
                return result;
            }
        }
        /// <summary>
        /// 通过物探记录的Id查询物探记录
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public GeophysicalRecord GetRecord(int recordId) => GetRecord(g => g.Id == recordId);
        /// <summary>
        /// 异步通过物探记录Id查询物探记录
        /// </summary>
        /// <param name="recordId"></param>
        /// <returns></returns>
        public async Task<GeophysicalRecord> GetRecordAsync(int recordId)
        {
            // Matches on Id, so at most one record is expected; the result is null if the Id does
            // not exist.
            return await GetRecordAsync(g => g.Id == recordId);
        }
        #endregion

        #region 添加
        /// <summary>
        /// 将某个物探记录添加到数据库
        /// </summary>
        /// <param name="record"></param>
        public int AddRecord(GeophysicalRecord record)
        {
            using var reset = ResetOnExit();
            if (record == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加物探记录为空");
            }

            // Navigation objects are cleared so that Add inserts only this record; Add otherwise
            // also marks untracked related objects reachable from it as new.
            record.ClearRelatedProperties();
            using (var db =GetContext())
            {
                db.Add(record);
                db.SaveChanges();
            }
            ResetQueryParams();
            // During SaveChanges, EF Core writes a store-generated key back onto the entity, so Id
            // is read from the same object after the save.
            return record.Id;
        }
        /// <summary>
        /// 异步将某个物探记录添加到数据库
        /// </summary>
        /// <param name="record"></param>
        public async Task<int> AddRecordAsync(GeophysicalRecord record)
        {
            using var reset = ResetOnExit();
            if (record == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加物探记录为空");
            }

            record.ClearRelatedProperties();
            using (var context = GetContext())
            {
                if (IsTokenNone)
                {
                    // AddAsync only starts tracking; the row is written by SaveChangesAsync, which
                    // is where cancellation can stop the insert.
                    await context.AddAsync(record);
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.AddAsync(record, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }

            }
            ResetQueryParams();
            return record.Id;
        }
        /// <summary>
        /// 将多个物探记录添加到数据库中，并返回这些记录的Id列表
        /// </summary>
        /// <param name="records"></param>
        /// <returns></returns>
        public List<int> AddRecordList(IEnumerable<GeophysicalRecord> records)
        {
            using var reset = ResetOnExit();
            if (records == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加台账列表为空");
            }
            // The sequence is enumerated once, so the clearing loop, AddRange and the Id list all
            // see the same objects; an empty input adds nothing and returns an empty list.
            records = records.ToList();
            using (var db =GetContext())
            {
                // As in AddRecord, navigation objects still attached are cleared, so only the
                // records are added.
                foreach (var record in records)
                    record.ClearRelatedProperties();
                db.AddRange(records);
                // All records go through one SaveChanges call, which relational providers wrap in
                // a transaction, so a failure saves none of them.
                db.SaveChanges();
            }
            ResetQueryParams();
            // records was made a list above, so a deferred sequence, for example an unmaterialised
            // Select, gives the Ids of the objects that were saved.
            return records.Select(r => r.Id).ToList();
        }
        /// <summary>
        /// 异步将多个物探记录添加到数据库中，并返回这些记录的Id列表
        /// </summary>
        /// <param name="records"></param>
        /// <returns></returns>
        public async Task<List<int>> AddRecordListAsync(IEnumerable<GeophysicalRecord> records)
        {
            using var reset = ResetOnExit();
            if (records == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加台账列表为空");
            }
            records = records.ToList();
            using (var context = GetContext())
            {
                foreach (var record in records)
                    record.ClearRelatedProperties();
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

            }
            ResetQueryParams();
            return records.Select(r => r.Id).ToList();
        }
        #endregion

        #region 更新
        /// <summary>
        /// 更新数据库中某一个物探记录信息
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="newRecord"></param>
        public void UpdateRecord(int recordId, GeophysicalRecord newRecord)
        {
            using var reset = ResetOnExit();
            if (newRecord == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新物探记录为空");
            }
            using (var db =GetContext())
            {
                // Find looks the record up by primary key and returns a tracked entity, so the
                // changes made to it below are what SaveChanges writes.
                var info = db.GeophysicalRecords.Find(recordId);
                if (info == null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的物探记录：id={recordId}");
                }
                // Values are copied onto the loaded entity instead of attaching newRecord, so
                // recordId selects the row that changes.
                info.UpdatePropertiesFrom(newRecord);
                // Navigation objects are cleared after the copy, so the save writes only this
                // record's own columns.
                info.ClearRelatedProperties();
                db.SaveChanges();
            }
            ResetQueryParams();
        }
        /// <summary>
        /// 更新数据库中某一个物探记录信息
        /// </summary>
        /// <param name="recordId"></param>
        /// <param name="newRecord"></param>
        public async Task UpdateRecordAsync(int recordId, GeophysicalRecord newRecord)
        {
            using var reset = ResetOnExit();
            if (newRecord == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新物探记录为空");
            }
            using (var context = GetContext())
            {
                GeophysicalRecord record;
                if (IsTokenNone)
                {
                    record = await context.GeophysicalRecords.FindAsync(recordId);
                }
                else
                {
                    // The key must be wrapped in an object array for the overload that takes a
                    // token; passing recordId and the token directly would bind to the params
                    // overload and treat the token as a second key value.
                    record = await context.GeophysicalRecords.FindAsync(new object[] { recordId }, AsyncToken);
                } 
                
                if (record == null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的物探记录：id={recordId}");
                }
                record.UpdatePropertiesFrom(newRecord);
                record.ClearRelatedProperties();
                // Only properties whose values changed since the entity was loaded go into the
                // UPDATE; if nothing changed, no statement is sent.
                if (IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(AsyncToken);
                }

            }
        }
        #endregion

        #region 删除
        /// <summary>
        /// 移除数据库中指定的物探记录
        /// </summary>
        /// <param name="recordId"></param>
        public void RemoveRecord(int recordId)
        {
            using var reset = ResetOnExit();
            using (var db =GetContext())
            {
                // The entity is loaded first, so a missing Id raises an exception instead of
                // silently deleting nothing; removal costs one SELECT and one DELETE.
                var record = db.GeophysicalRecords.Find(recordId);
                if (record == null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的物探记录，id={recordId}");
                }

                // Remove only marks the entity as deleted; the DELETE is sent by SaveChanges.
                db.GeophysicalRecords.Remove(record);
                db.SaveChanges();
            }
            ResetQueryParams();
        }
        /// <summary>
        /// 异步移除数据库中指定的物探记录
        /// </summary>
        /// <param name="recordId"></param>
        public async Task RemoveRecordAsync(int recordId)
        {
            using var reset = ResetOnExit();
            using (var context = GetContext())
            {
                GeophysicalRecord record;
                if (IsTokenNone)
                {
                    record = await context.GeophysicalRecords.FindAsync(recordId);
                }
                else
                {
                    // As in UpdateRecordAsync, the object-array form is needed to pass the token.
                    record = await context.GeophysicalRecords.FindAsync(new object[] { recordId }, AsyncToken);
                }
                if (record == null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的物探记录：id={recordId}");
                }

                context.GeophysicalRecords.Remove(record);
                if (IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(AsyncToken);
                }

            }
            ResetQueryParams();
        }
        #endregion
    }
}
