/*
 * Reads, adds, updates and deletes grouting adit records through Entity Framework Core, with each
 * call opening its own context from GetContext and disposing it before returning. Callers can
 * chain WithProject, WithControlPoints or WithCancellationToken first, and the next query reads
 * the two include flags and then clears them through ResetQueryParams. The id, project and name
 * overloads wrap the expression-based methods. The add paths reject an adit whose project and name
 * pair already exists, and removing an adit also removes the boreholes that name it as parent.
 */
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// Sync and async versions share the same steps and differ only in awaiting and in passing
    /// AsyncToken when IsTokenNone is false.
    /// </summary>
    public class AditAccessor : Accessor<AditAccessor, Adit>
    {
        /// <summary>
        /// Stores the token on the instance and returns the same accessor so it can be chained
        /// before an async call such as GetAditsAsync.
        /// </summary>
        public override AditAccessor WithCancellationToken(System.Threading.CancellationToken token)
        {
            AsyncToken = token;
            return this;
        }

        /// <summary>
        /// Flags set by WithProject and WithControlPoints, read once by LoadQueryParams and cleared
        /// by ResetQueryParams. Because they live on the instance, they apply to whichever query
        /// runs next on this accessor.
        /// </summary>
        private bool _loadProject = false;
        private bool _loadControlPoints = false;

        /// <summary>
        /// Adds an Include for each set flag to the query it is given. With both flags set, the
        /// results carry Project and ControlPoints; with neither set, the query is returned
        /// unchanged.
        /// </summary>
        protected override IQueryable<Adit> LoadQueryParams(IQueryable<Adit> query)
        {
            if (_loadProject)
            {
                query = query.Include(a => a.Project);
            }

            if (_loadControlPoints)
            {
                query = query.Include(a => a.ControlPoints);
            }

            return query;
        }

        /// <summary>
        /// Calls the base reset first, then clears both include flags, so a later call starts
        /// without includes unless the With methods are called again.
        /// </summary>
        protected override void ResetQueryParams()
        {
            base.ResetQueryParams();
            _loadProject = false;
            _loadControlPoints = false;
        }

        /// <summary>
        /// Must be called before the Get method it is meant for, since that call clears the flag
        /// once its query is built.
        /// </summary>
        public AditAccessor WithProject()
        {
            _loadProject = true;
            return this;
        }

        /// <summary>
        /// Same chaining rule as WithProject, for the ControlPoints collection.
        /// </summary>
        public AditAccessor WithControlPoints()
        {
            _loadControlPoints = true;
            return this;
        }

        /// <summary>
        /// 根据条件查询对应的平硐列表
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>平硐列表</returns>
        public List<Adit> GetAdits(System.Linq.Expressions.Expression<Func<Adit, bool>> queryFunc)
        {
            // The flags are cleared before the throw, so a rejected call does not carry its
            // includes over to the next query.
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                // AsNoTracking returns entities the context does not watch, so editing them
                // changes nothing in the database. Where is applied before the Includes are added.
                var query = context.Adits.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);
                // The query already holds its Includes at this point, so clearing the flags here
                // does not change what ToList loads.
                ResetQueryParams();
                return query.ToList();
            }
        }
        /// <summary>
        /// 异步地选择符合条件的平硐列表
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>平硐列表</returns>
        public async Task<List<Adit>> GetAditsAsync(System.Linq.Expressions.Expression<Func<Adit, bool>> queryFunc)
        {
            // The using declaration disposes the ResetOnExit object when the method leaves,
            // whether it returns or throws.
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.Adits.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);
                List<Adit> results;
                // Picks the ToListAsync overload without a token when IsTokenNone is true and
                // otherwise passes AsyncToken, which lets the query be cancelled.
                if (IsTokenNone) results = await query.ToListAsync();
                else results = await query.ToListAsync(AsyncToken);
                // The flags are reset only after the await finishes, so the options stay in place
                // for the whole async query; ResetOnExit resets them if it throws.
                ResetQueryParams();
                return results;
            }
        }


        /// <summary>
        /// 获取所有的平硐列表
        /// </summary>
        /// <returns>平硐列表</returns>
        public List<Adit> GetAllAdits()
        {
            // A predicate that is always true, so every adit row is returned, with the includes
            // set before the call.
            return GetAdits(a => true);
        }

        /// <summary>
        /// 异步地获取所有的平硐列表
        /// </summary>
        /// <returns>平硐列表</returns>
        public async Task<List<Adit>> GetAllAditsAsync()
        {
            return await GetAditsAsync(a => true);
        }

        /// <summary>
        /// 获取属于指定项目的平硐列表
        /// </summary>
        /// <param name="projectId">项目唯一编码id</param>
        /// <returns>平硐列表</returns>
        public List<Adit> GetAditsOfProject(int projectId)
        {
            // Returns an empty list when the project has no adits.
            return GetAdits(a => a.ProjectId == projectId);
        }
        /// <summary>
        /// 异步地获取属于指定项目的平硐列表
        /// </summary>
        /// <param name="projectId">项目唯一编码id</param>
        /// <returns>平硐列表</returns>
        public async Task<List<Adit>> GetAditsOfProjectAsync(int projectId)
        {
            return await GetAditsAsync(a => a.ProjectId == projectId);
        }

        /// <summary>
        /// 获取指定条件的平硐对象
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>平硐对象</returns>
        public Adit GetAdit(System.Linq.Expressions.Expression<Func<Adit, bool>> queryFunc)
        {
            // Same null rule as GetAdits: flags cleared, then ArgumentNullException.
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                // The predicate is not applied here but in FirstOrDefault below, after the
                // Includes have been added.
                var query = context.Adits.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);
                ResetQueryParams();
                // Returns null when no adit matches. When several match, no ordering is given, so
                // which one comes back is up to the database.
                return query.FirstOrDefault(queryFunc);
            }
        }
        /// <summary>
        /// 异步地选择指定条件的平硐对象
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>平硐对象</returns>
        public async Task<Adit> GetAditAsync(
            System.Linq.Expressions.Expression<Func<Adit, bool>> queryFunc)
        {
            // Async version of GetAdit with the same include, reset and null rules.
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.Adits.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);
                Adit result;
                // Without a token, FirstOrDefaultAsync runs uncancellable; otherwise AsyncToken
                // can stop it.
                if (IsTokenNone)
                    result = await query.FirstOrDefaultAsync(queryFunc);
                else
                    result = await query.FirstOrDefaultAsync(queryFunc, AsyncToken);
                ResetQueryParams();
                return result;
            }
        }

        /// <summary>
        /// 选择指定id的平硐对象
        /// </summary>
        /// <param name="aditId">平硐唯一编码id</param>
        /// <returns>平硐对象</returns>
        public Adit GetAdit(int aditId)
        {
            // Looks up by primary key through the expression overload, so it returns null rather
            // than throwing when the id is absent.
            return GetAdit(a => a.Id == aditId);
        }
        /// <summary>
        /// 异步地选择指定id的平硐对象
        /// </summary>
        /// <param name="aditId">平硐唯一编码id</param>
        /// <returns>平硐对象</returns>
        public async Task<Adit> GetAditAsync(int aditId)
        {
            return await GetAditAsync(a => a.Id == aditId);
        }

        /// <summary>
        /// 选择指定项目中指定名称的平硐对象
        /// </summary>
        /// <param name="projectId">项目唯一编码id</param>
        /// <param name="aditName">平硐名称</param>
        /// <returns>平硐对象</returns>
        public Adit GetAdit(int projectId, string aditName)
        {
            // Project and name together pick one adit, the same pair the add methods keep unique.
            return GetAdit(a => a.ProjectId == projectId && a.Name == aditName);
        }
        /// <summary>
        /// 异步地选择指定项目中指定名称的平硐对象
        /// </summary>
        /// <param name="projectId">项目唯一编码id</param>
        /// <param name="aditName">平硐名称</param>
        /// <returns>平硐对象</returns>
        public async Task<Adit> GetAditAsync(int projectId, string aditName)
        {
            return await GetAditAsync(a => a.ProjectId == projectId && a.Name == aditName);
        }




        /// <summary>
        /// 是否存在符合指定条件的平硐对象
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>是否存在</returns>
        public bool HasAdit(System.Linq.Expressions.Expression<Func<Adit, bool>> queryFunc)
        {
            // Existence check. LoadQueryParams is not called, so the include flags are only
            // cleared, not applied.
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.Adits.AsNoTracking().AsQueryable();
                // Any matching row makes the result true; only null means absent.
                var _adit = query.FirstOrDefault(queryFunc);
                ResetQueryParams();
                return _adit != null;
            }
        }

        /// <summary>
        /// Async form of HasAdit; it also resets the flags without applying them.
        /// </summary>
        public async Task<bool> HasAditAsync(
            System.Linq.Expressions.Expression<Func<Adit, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.Adits.AsNoTracking().AsQueryable();
                Adit adit;
                if (IsTokenNone)
                    adit = await query.FirstOrDefaultAsync(queryFunc);
                else
                    adit = await query.FirstOrDefaultAsync(queryFunc, AsyncToken);
                ResetQueryParams();
                return adit != null;
            }
        }

        /// <summary>
        /// 是否存在指定id的平硐对象
        /// </summary>
        /// <param name="aditId">平硐唯一编码id</param>
        /// <returns>是否存在</returns>
        public bool HasAdit(int aditId)
        {
            // True only if a row with this primary key exists.
            return HasAdit(a => a.Id == aditId);
        }
        public async Task<bool> HasAditAsync(int aditId)
        {
            return await HasAditAsync(a => a.Id == aditId);
        }
        /// <summary>
        /// 是否存在指定项目中指定名称的平硐对象
        /// </summary>
        /// <param name="projectId">项目唯一编码id</param>
        /// <param name="aditName">平硐名称</param>
        /// <returns>是否存在</returns>
        public bool HasAdit(int projectId, string aditName, params string[] excludeNames)
        {
            // The name is compared to aditName and also tested against excludeNames. For example,
            // HasAdit(3, "A1", "A1") is always false, while HasAdit(3, "A1") with no exclusions is
            // true when project 3 has an adit named A1.
            return HasAdit(a => a.ProjectId == projectId && a.Name == aditName && !excludeNames.Contains(a.Name));
        }

        public async Task<bool> HasAditAsync(int projectId, string aditName, params string[] excludeNames)
        {
            // Same rule as the sync overload, including the effect of excludeNames.
            return await HasAditAsync(a => a.ProjectId == projectId && a.Name == aditName && !excludeNames.Contains(a.Name));
        }





        /// <summary>
        /// 添加一个平硐对象
        /// </summary>
        /// <param name="adit">平硐对象</param>
        /// <returns>添加成功的对象的id</returns>
        public int AddAdit(Adit adit)
        {
            // Adds one adit, then returns its key once the save has run.
            using var reset = ResetOnExit();
            if (adit is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加平硐对象为空");
            }
            // ClearRelatedProperties runs before the context sees the object, so whatever it
            // clears is not part of what Add tracks.
            adit.ClearRelatedProperties();

            using (var context = GetContext())
            {
                // Uniqueness rule: within one ProjectId, Name may appear once. A match throws
                // before anything is added.
                var _adit = context.Adits.AsNoTracking().FirstOrDefault(a => a.ProjectId == adit.ProjectId && a.Name == adit.Name);

                if (_adit is not null)
                {
                    ResetQueryParams();
                    throw new Exception($"该项目中已经存在名称为[{adit.Name}]的灌浆平硐");
                }

                // Add followed by SaveChanges writes the row. EF Core then writes the generated
                // key back into adit.Id, which is what the method returns.
                context.Add(adit);
                context.SaveChanges();
            }

            ResetQueryParams();
            return adit.Id;
        }

        /// <summary>
        /// 异步地添加一个平硐对象
        /// </summary>
        /// <param name="adit">平硐对象</param>
        /// <returns>添加成功的对象的id</returns>
        public async Task<int> AddAditAsync(Adit adit)
        {
            // Async form of AddAdit with the same duplicate rule; the two branches differ only in
            // passing AsyncToken.
            using var reset = ResetOnExit();
            if (adit is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加钻孔对象为空");
            }
            adit.ClearRelatedProperties();

            using (var context = GetContext())
            {
                // Each branch runs the check, AddAsync and SaveChangesAsync in the same order, so
                // a duplicate throws before anything is written.
                if (IsTokenNone)
                {
                    var _adit = await context.Adits.AsNoTracking().FirstOrDefaultAsync(a => a.ProjectId == adit.ProjectId && a.Name == adit.Name);

                    if (_adit is not null)
                    {
                        ResetQueryParams();
                        throw new Exception($"该项目中已经存在编号为[{adit.Name}]的灌浆平硐");
                    }

                    await context.AddAsync(adit);
                    await context.SaveChangesAsync();
                }
                else
                {
                    var _adit = await context.Adits.AsNoTracking().FirstOrDefaultAsync(a => a.ProjectId == adit.ProjectId && a.Name == adit.Name);

                    if (_adit is not null)
                    {
                        ResetQueryParams();
                        throw new Exception($"该项目中已经存在编号为[{adit.Name}]的灌浆平硐");
                    }

                    await context.AddAsync(adit, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }
            }

            ResetQueryParams();
            return adit.Id;
        }


        /// <summary>
        /// 新增一个平硐列表
        /// </summary>
        /// <param name="adits">平硐对象列表</param>
        /// <returns>添加成功的对象的id列表</returns>
        public List<int> AddAditList(IEnumerable<Adit> adits)
        {
            // Adds a batch in one save. Either every adit in it is written, or a duplicate throws
            // first and none are.
            using var reset = ResetOnExit();
            if (adits is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加平硐列表为空");
            }
            // Materialising once means the loops below and AddRange all see the same Adit
            // instances, so the ids read after the save belong to the added objects.
            adits = adits.ToList();
            // Holds each (ProjectId, Name) pair seen so far. Add returns false for a repeat, so a
            // batch with (1, "A") twice fails on its second entry.
            var names = new HashSet<(int, string)>();

            using (var context = GetContext())
            {
                // Every adit is checked before any is added, against the database and against the
                // adits before it in the batch. One clash throws, and nothing from the batch is
                // saved.
                foreach (var adit in adits)
                {
                    adit.ClearRelatedProperties();
                    // One database round trip per adit, made inside the same context that later
                    // saves the batch.
                    var _adit = context.Adits.AsNoTracking().FirstOrDefault(a => a.ProjectId == adit.ProjectId && a.Name == adit.Name);
                    if (_adit is not null || !names.Add((adit.ProjectId, adit.Name)))
                    {
                        ResetQueryParams();
                        throw new Exception($"数据库中已经存在编号为[{adit.Name}]的灌浆平硐");
                    }
                }

                // All adits are added and then saved in a single SaveChanges, so after it their Id
                // properties hold the generated keys.
                context.AddRange(adits);
                context.SaveChanges();
            }


            // The ids come out in the batch's own order.
            List<int> idList = new List<int>();
            foreach (var adit in adits)
            {
                idList.Add(adit.Id);
            }
            ResetQueryParams();
            return idList;
        }

        /// <summary>
        /// 异步地新增一个平硐对象的列表
        /// </summary>
        /// <param name="adits">平硐对象列表</param>
        /// <returns>添加成功的对象的id列表</returns>
        public async Task<List<int>> AddAditListAsync(IEnumerable<Adit> adits)
        {
            // Async batch add. Existence checks run as parallel tasks, and the insert waits until
            // all of them have passed.
            using var reset = ResetOnExit();
            if (adits is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加平硐列表为空");
            }

            // Materialised for the same reason as in AddAditList: the checks, AddRangeAsync and
            // the id loop must see the same instances.
            adits = adits.ToList();
            var names = new HashSet<(int, string)>();
            List<Task> taskList = new List<Task>();
            foreach (var adit in adits)
            {
                adit.ClearRelatedProperties();
                // A name repeated within the batch fails its check like one already stored.
                bool repeated = !names.Add((adit.ProjectId, adit.Name));
                // Each task opens its own context, since the contexts in this file are each used
                // within a single using block. The repeat flag was computed on the calling thread,
                // so the tasks never touch the HashSet.
                var task = Task.Factory.StartNew(() =>
                {
                    using (var context = GetContext())
                    {
                        var _adit = context.Adits.AsNoTracking().FirstOrDefault(a => a.ProjectId == adit.ProjectId && a.Name == adit.Name);
                        if (_adit is not null || repeated)
                        {
                            ResetQueryParams();
                            throw new Exception($"数据库中已经存在编号为[{adit.Name}]的灌浆平硐");
                        }
                    }
                });
                taskList.Add(task);
            }
            try
            {
                if (IsTokenNone)
                {
                    // WaitAll blocks the current thread until every check finishes. If any task
                    // threw, it rethrows those errors wrapped in an AggregateException.
                    Task.WaitAll(taskList.ToArray());
                }
                else
                {
                    // With a token, WaitAll can also end with an OperationCanceledException, which
                    // the catch below does not handle.
                    Task.WaitAll(taskList.ToArray(), AsyncToken);
                }
            }
            catch (AggregateException e)
            {
                ResetQueryParams();
                // The AggregateException that reaches the caller wraps the failing task's
                // exception.
                throw e;
            }

            // A new context adds and saves the whole batch once every check has passed.
            using (var context = GetContext())
            {
                if (IsTokenNone)
                {
                    await context.AddRangeAsync(adits);
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.AddRangeAsync(adits, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }
            }

            // Keys assigned by SaveChangesAsync are read back from the same instances, in batch
            // order.
            List<int> idList = new List<int>();
            foreach (var adit in adits)
            {
                idList.Add(adit.Id);
            }
            ResetQueryParams();
            return idList;
        }



        /// <summary>
        /// 替换掉数据库中指定id的平硐
        /// </summary>
        /// <param name="aditId">平硐id</param>
        /// <param name="newAdit">平硐对象</param>
        public void UpdateAdit(int aditId, Adit newAdit)
        {
            // Copies newAdit's properties onto the stored row with key aditId. The key comes from
            // aditId, not from newAdit.
            using var reset = ResetOnExit();
            if (newAdit is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新平硐为空");
            }

            using (var context = GetContext())
            {
                // Find without AsNoTracking returns a tracked entity, so the property changes
                // below are picked up by SaveChanges.
                var adit = context.Adits.Find(aditId);

                if (adit is null)
                {
                    ResetQueryParams();
                    throw new Exception(@$"数据库中找不到指定的灌浆平硐：id={aditId}");
                }
                else
                {
                    // Copying comes first and clearing second, so whatever ClearRelatedProperties
                    // clears on the stored adit also covers anything that was copied in from
                    // newAdit.
                    adit.UpdatePropertiesFrom(newAdit);
                    adit.ClearRelatedProperties();
                    // Writes only what changed on the tracked entity. No duplicate-name check runs
                    // here, unlike in the add methods.
                    context.SaveChanges();
                }
            }
            ResetQueryParams();
        }


        /// <summary>
        /// 异步地替换掉数据库中指定id的平硐
        /// </summary>
        /// <param name="aditId">平硐id</param>
        /// <param name="newAdit">平硐对象</param>
        public async Task UpdateAditAsync(int aditId, Adit newAdit)
        {
            using var reset = ResetOnExit();
            if (newAdit is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新平硐为空");
            }

            using (var context = GetContext())
            {
                Adit adit;
                if (IsTokenNone)
                {
                    // FindAsync looks for the key among entities the context already tracks before
                    // querying.
                    adit = await context.Adits.FindAsync(aditId);
                }
                else
                {
                    // The overload that takes a token needs the key values as an object array.
                    adit = await context.Adits.FindAsync(new object[] { aditId }, AsyncToken);
                }

                if (adit is null)
                {
                    ResetQueryParams();
                    throw new Exception(@$"数据库中找不到指定的灌浆平硐：id={aditId}");
                }
                else
                {
                    adit.UpdatePropertiesFrom(newAdit);
                    adit.ClearRelatedProperties();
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
            ResetQueryParams();
        }

        /// <summary>
        /// 删除指定id的平硐
        /// </summary>
        /// <param name="aditId">平硐id</param>
        public void RemoveAdit(int aditId)
        {
            // Deletes the adit and its boreholes in one save.
            using var reset = ResetOnExit();
            using (var context = GetContext())
            {
                // Throws below when the id is absent, unlike GetAdit(int), which returns null.
                var adit = context.Adits.Find(aditId);

                if (adit is null)
                {
                    ResetQueryParams();
                    throw new Exception(@$"数据库中找不到指定的灌浆平硐：id={aditId}");
                }
                else
                {
                    context.Adits.Remove(adit);
                    // 删除相关钻孔
                    var boreholes = context.TorvetoBoreholes.Where(b => b.ParentType == BoreholeParentType.Adit && b.ParentId == aditId).ToArray();
                    // Boreholes are matched on ParentType Adit and ParentId equal to aditId, so
                    // boreholes of other parent types that share the number stay in place.
                    if (boreholes.Length > 0) context.TorvetoBoreholes.RemoveRange(boreholes);

                    // A single SaveChanges deletes the adit and its boreholes together.
                    context.SaveChanges();
                }
            }
            ResetQueryParams();
        }


        /// <summary>
        /// 异步地删除指定id的平硐
        /// </summary>
        /// <param name="aditId">平硐id</param>
        public async Task RemoveAditAsync(int aditId)
        {
            // Async form of RemoveAdit with the same borehole rule.
            using var reset = ResetOnExit();
            using (var context = GetContext())
            {
                Adit adit;
                if (IsTokenNone)
                {
                    adit = await context.Adits.FindAsync(aditId);
                }
                else
                {
                    adit = await context.Adits.FindAsync(new object[] { aditId }, AsyncToken);
                }

                if (adit is null)
                {
                    ResetQueryParams();
                    throw new Exception(@$"数据库中找不到指定的灌浆平硐：id={aditId}");
                }
                else
                {
                    context.Adits.Remove(adit);
                    // 删除相关钻孔
                    TorvetoBorehole[] boreholes;
                    if (IsTokenNone)
                    {
                        boreholes = await context.TorvetoBoreholes.Where(b => b.ParentType == BoreholeParentType.Adit && b.ParentId == aditId).ToArrayAsync();

                    }
                    else
                    {
                        boreholes = await context.TorvetoBoreholes.Where(b => b.ParentType == BoreholeParentType.Adit && b.ParentId == aditId).ToArrayAsync(AsyncToken);
                    }
                    // ToArrayAsync gives an empty array when nothing matches, and the length test
                    // then skips RemoveRange.
                    if (boreholes is not null && boreholes.Length > 0)
                        context.TorvetoBoreholes.RemoveRange(boreholes);

                    // Both removals are written by one SaveChangesAsync, cancellable through
                    // AsyncToken when one was set.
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
            ResetQueryParams();
        }
    }
}
