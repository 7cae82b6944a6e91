/*
 * Reads, checks for and replaces the design grouting sections (DesignTorvetoSection rows) stored
 * under a borehole, using short-lived contexts from GetContext. Per-call options are set by fluent
 * calls such as WithBorehole and WithCancellationToken, applied to the query in LoadQueryParams,
 * and cleared by ResetQueryParams, so each option is consumed by one accessor call. Read methods
 * use no-tracking queries, so returned entities are detached once their context is disposed.
 * Writes treat a borehole's sections as one list: the rows under that parent id are removed and
 * the new list is added in a single save.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// 类型名 ：<see cref="DesignSectionAccessor"/>
    /// 摘要 ：DesignTorvetoSection (设计灌浆阶段)表的访问者类
    /// </summary>
    public class DesignSectionAccessor: Accessor<DesignSectionAccessor, DesignTorvetoSection>
    {
        /// <summary>
        /// 异步方法的 <see cref="CancellationToken"/> 支持，用于取消操作。
        /// </summary>
        public override DesignSectionAccessor WithCancellationToken(CancellationToken token)
        {
            // ResetQueryParams in the base class clears the token after the next call.
            AsyncToken = token;
            return this;
        }
        /// <summary>
        /// 添加特定的查询参数
        /// </summary>
        protected override IQueryable<DesignTorvetoSection> LoadQueryParams(IQueryable<DesignTorvetoSection> query)
        {
            // Borehole is included only when WithBorehole was called before this query. For
            // example, WithBorehole().GetSections(f) loads it, but a following GetSections(f) does
            // not, because the flag has been reset in between.
            if(_loadBorehole) query = query.Include(s => s.Borehole);
            return query;
        }
        /// <summary>
        /// The base reset runs first, then the borehole flag is cleared, so a WithBorehole setting
        /// lasts for exactly one accessor call.
        /// </summary>
        protected override void ResetQueryParams()
        {
            base.ResetQueryParams();
            _loadBorehole = false;
        }
        /// <summary>
        /// 设置加载钻孔信息
        /// </summary>
        public DesignSectionAccessor WithBorehole()
        {
            // Returns this so it can be chained in front of a query method. LoadQueryParams reads
            // the flag, and the next ResetQueryParams clears it.
            _loadBorehole = true;
            return this;
        }
        /// <summary>
        /// 从数据库中获取目标表 (<see cref="DesignTorvetoSection"/>) 的数据
        /// </summary>
        /// <param name="queryFunc">用于筛选数据的表达式</param>
        /// <returns></returns>
        public List<DesignTorvetoSection> GetSections(Expression<Func<DesignTorvetoSection, bool>> queryFunc)
        {
            if (queryFunc == null)
            {
                // Clearing before the throw keeps options such as WithBorehole from carrying over
                // into the next call on this accessor.
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            // 获取在数据库上下文内进行数据库访问
            using (var context = GetContext())
            {
                // 查询特定类型的实体
                var query = context.DeisngTorvetoSections.AsNoTracking().Where(queryFunc);
                // LoadQueryParams adds whatever Include the current flags ask for to the already
                // filtered query.
                query = LoadQueryParams(query);

                // The reset comes before ToList, but the Include is already part of the query, so
                // clearing the flag here does not change what this call loads.
                ResetQueryParams();
                return query.ToList();
            }
        }
        /// <summary>
        /// 异步方法
        /// <para>
        /// 从数据库中获取目标表 (<see cref="DesignTorvetoSection"/>) 的数据
        /// </para>
        /// </summary>
        /// <param name="queryFunc">用于筛选数据的表达式</param>
        /// <returns></returns>
        public async Task<List<DesignTorvetoSection>> GetSectionsAsync(Expression<Func<DesignTorvetoSection, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            // 获取在数据库上下文内进行数据库访问
            using (var context = GetContext())
            {
                // 查询特定类型的实体
                var query = context.DeisngTorvetoSections.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);

                // Reset runs only after the awaited query finishes, so WithBorehole still applies
                // here; if the query throws, ResetOnExit resets the flags.
                var results = await (IsTokenNone? query.ToListAsync() : query.ToListAsync(AsyncToken));
                ResetQueryParams();
                return results;
            }
        }
        #region ==============设计灌浆段查询功能==================
        /// <summary>
        /// 获取属于特定灌浆孔的所有设计子段
        /// </summary>
        /// <returns></returns>
        public List<DesignTorvetoSection> GetSectionsOfBorehole(int boreholeId)
        {
            // Matches on ParentId, so a borehole id with no sections gives an empty list rather
            // than null.
            return GetSections(s => s.ParentId == boreholeId);
        }

        /// <summary>
        /// [异步方法]获取属于特定灌浆孔的所有设计子段
        /// </summary>
        /// <returns></returns>
        public async Task<List<DesignTorvetoSection>> GetSectionsOfBoreholeAsync(int boreholeId)
        {
            return await GetSectionsAsync(s => s.ParentId == boreholeId);
        }
        #endregion

        #region ================检查设计子段是否存在================
        /// <summary>
        /// (重载) 检查表达式中指向的设计子段是否存在
        /// </summary>
        /// <param name="queryFunc">用于查询数据的表达式</param>
        /// <returns></returns>
        public bool HasSection(Expression<Func<DesignTorvetoSection, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            // 获取在数据库上下文内进行数据库访问
            using (var context = GetContext())
            {
                // 查询特定类型的实体
                var query = context.DeisngTorvetoSections.AsNoTracking();
                // LoadQueryParams is not applied here, so WithBorehole has no effect on this
                // check, although the flag is still cleared afterwards. FirstOrDefault returns
                // null when nothing matches, and that null becomes false.
                var section = query.FirstOrDefault(queryFunc);
                ResetQueryParams();
                return (section != null);
            }
        }
        /// <summary>
        /// [异步方法]
        /// <para>(重载) 检查表达式中指向的设计子段是否存在</para>
        /// </summary>
        /// <param name="queryFunc">用于查询数据的表达式</param>
        /// <returns></returns>
        public async Task<bool> HasSectionAsync(Expression<Func<DesignTorvetoSection, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            // 获取在数据库上下文内进行数据库访问
            using (var context = GetContext())
            {
                // 查询特定类型的实体
                var query = context.DeisngTorvetoSections.AsNoTracking();
                // The token is chosen the same way as in GetSectionsAsync: no token when
                // IsTokenNone is true, AsyncToken otherwise.
                var section = await (IsTokenNone ?
                    query.FirstOrDefaultAsync(queryFunc)
                    : query.FirstOrDefaultAsync(queryFunc, AsyncToken));

                ResetQueryParams();
                return (section != null);
            }
        }

        /// <summary>
        /// (重载) 检查属于特定钻孔的设计子段是否存在
        /// </summary>
        /// <returns></returns>
        public bool HasSection(int boreholeId)
        {
            // True when at least one design section has this borehole as its ParentId.
            return HasSection(s => s.ParentId == boreholeId);
        }

        /// <summary>
        /// [异步方法]
        /// <para>检查属于特定钻孔的设计子段是否存在</para>
        /// </summary>
        /// <returns></returns>
        public async Task<bool> HasSectionAsync(int boreholeId)
        {
            return await HasSectionAsync(s => s.ParentId == boreholeId);
        }
        #endregion

        #region =============全局存储方法=============
        /// <summary>
        /// 存储设计灌浆段信息
        /// </summary>
        /// <param name="sections">准备存储的列表</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">若输入的列表为null或不可用，则会触发异常</exception>
        /// <exception cref="Exception">列表中的数据必须具备相同的钻孔类型</exception>
        public List<int> AddOrUpdateSectionList(IEnumerable<DesignTorvetoSection> sections)
        {
            using var reset = ResetOnExit();
            if (sections == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新设计灌浆段列表为空");
            }
            // Materialising the input once means the later Count, First, AddRange and GetIdList
            // all see the same entity instances instead of enumerating the caller's sequence
            // again.
            sections = sections.ToList();
            // This check runs before the empty check, and an empty list passes it because it has
            // at most one distinct parent id.
            if (!CheckSectionList(sections))
            {
                ResetQueryParams();
                throw new Exception("输入的待更新设计灌浆段列表中的成员不属于同一个灌浆孔");
            }
            if (sections.Count() == 0)
            {
                ResetQueryParams();
                // Empty input returns an empty list without opening a context, so no borehole's
                // existing sections are removed.
                return new List<int>();
            }

            // 获取钻孔id
            int parentId = sections.First().ParentId;
            using (TorvetoDbContext context = GetContext())
            {
                // 寻找目标钻孔中的所有灌浆段
                IEnumerable<DesignTorvetoSection> existedSections = context.DeisngTorvetoSections.Where(s => s.ParentId == parentId).AsEnumerable();
                if (existedSections != null && existedSections.Count() > 0)
                {
                    // 清除现有列表信息
                    context.DeisngTorvetoSections.RemoveRange(existedSections);
                }

                // 添加新的列表
                context.AddRange(sections);
                // 保存更新
                context.SaveChanges();
            }

            ResetQueryParams();
            // GetIdList receives the same instances that were just added and saved.
            return GetIdList(sections);
        }

        /// <summary>
        /// [异步方法]
        /// <para>存储设计灌浆段信息</para>
        /// </summary>
        /// <param name="sections">准备存储的列表</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">若输入的列表为null或不可用，则会触发异常</exception>
        /// <exception cref="Exception">列表中的数据必须具备相同的钻孔类型</exception>
        public async Task<List<int>> AddOrUpdateSectionListAsync(IEnumerable<DesignTorvetoSection> sections)
        {
            using var reset = ResetOnExit();
            if (sections == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新设计灌浆段列表为空");
            }
            sections = sections.ToList();
            if (!CheckSectionList(sections))
            {
                ResetQueryParams();
                throw new Exception("输入的待更新设计灌浆段列表中的成员不属于同一个灌浆孔");
            }
            if (sections.Count() == 0)
            {
                ResetQueryParams();
                return new List<int>();
            }

            // 获取钻孔id
            int parentId = sections.First().ParentId;
            using (TorvetoDbContext context = GetContext())
            {
                // 寻找目标钻孔中的所有灌浆段
                IEnumerable<DesignTorvetoSection> existedSections = context.DeisngTorvetoSections.Where(s => s.ParentId == parentId).AsEnumerable();
                if (existedSections != null && existedSections.Count() > 0)
                {
                    // 清除现有列表信息
                    context.DeisngTorvetoSections.RemoveRange(existedSections);
                }

                // 添加新的列表
                if (IsTokenNone)
                {
                    await context.AddRangeAsync(sections);
                    // 保存更新
                    await context.SaveChangesAsync();
                }
                else
                {
                    // With a token, both the add and the save can be cancelled. Cancelling during
                    // the save leaves the deletes and inserts unsaved together, since they are
                    // pending in the same context.
                    await context.AddRangeAsync(sections, AsyncToken);
                    // 保存更新
                    await context.SaveChangesAsync(AsyncToken);
                }
            }

            ResetQueryParams();
            return GetIdList(sections);
        }

        /// <summary>
        /// 删除属于特定钻孔的设计灌浆子段记录
        /// </summary>
        /// <param name="boreholeId"></param>
        public void RemoveSectionList(int boreholeId)
        {
            using var reset = ResetOnExit();
            using (TorvetoDbContext context = GetContext())
            {
                // The rows are tracked so that RemoveRange can mark them as deleted.
                IEnumerable<DesignTorvetoSection> existedSections = context.DeisngTorvetoSections.Where(s => s.ParentId == boreholeId).AsEnumerable();
                // When the borehole has no sections, nothing is removed or saved, so an unknown id
                // makes the call a no-op.
                if (existedSections != null && existedSections.Count() > 0)
                {
                    // 清除现有列表信息
                    context.DeisngTorvetoSections.RemoveRange(existedSections);
                    // 保存更新
                    context.SaveChanges();
                }
            }

            ResetQueryParams();
        }

        /// <summary>
        /// 删除属于特定钻孔的设计灌浆子段记录
        /// </summary>
        /// <param name="boreholeId"></param>
        public async Task RemoveSectionListAsync(int boreholeId)
        {
            using var reset = ResetOnExit();
            using (TorvetoDbContext context = GetContext())
            {
                // The lookup and Count() run synchronously; only the save is awaited, with
                // AsyncToken when a token is set.
                IEnumerable<DesignTorvetoSection> existedSections = context.DeisngTorvetoSections.Where(s => s.ParentId == boreholeId).AsEnumerable();
                if (existedSections != null && existedSections.Count() > 0)
                {
                    // 清除现有列表信息
                    context.DeisngTorvetoSections.RemoveRange(existedSections);
                    if (IsTokenNone)
                    {
                        // 保存更新
                        await context.SaveChangesAsync();
                    }
                    else
                    {
                        // 保存更新
                        await context.SaveChangesAsync(AsyncToken);
                    }
                }
            }

            ResetQueryParams();
        }
        #endregion

        #region ==================数据检查方法==================
        // 检查设计灌浆段列表中的设计灌浆段是否都属于同一个孔
        private bool CheckSectionList(IEnumerable<DesignTorvetoSection> sections)
        {
            if (sections == null)
            {
                throw new ArgumentNullException("输入的设计灌浆段列表为空");
            }

            // 记录
            List<int> ids = new List<int>();
            // Collects the distinct ParentId values of the list, keeping each value once in the
            // order it first appears.
            foreach (var s in sections)
            {
                if (!ids.Contains(s.ParentId))
                {
                    ids.Add(s.ParentId);
                }
            }
            // For example, parent ids 5, 5, 7 collect to [5, 7], whose count of 2 gives false; 5,
            // 5 collects to [5] and gives true; an empty list collects to [] and also gives true.
            return ids.Count <= 1;
        }
        #endregion

        #region ===================字段===================
        // 加载设置
        private bool _loadBorehole = false;
        #endregion
    }
}
