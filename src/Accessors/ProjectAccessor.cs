/*
 * Fetches, adds, updates and removes Project rows through EF Core, one short-lived context per
 * operation. A caller chains the With… methods, and optionally WithCancellationToken, before a
 * query. Each With… method sets a private flag, and LoadQueryParams turns those flags into
 * Include/ThenInclude calls. Every public query or write ends by calling ResetQueryParams, so the
 * flags and options apply to one call only. The async methods pass AsyncToken to EF only when
 * IsTokenNone is false, and otherwise use the overloads without a token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// Builder-style accessor whose With… methods return the same instance. The flags it keeps are
    /// per-instance state shared by all its methods, so chained options and the query they
    /// configure must be called in sequence on one instance.
    /// </summary>
    public class ProjectAccessor : Accessor<ProjectAccessor, Project>
    {
        // 默认不加载任何通过外键关联的子对象
        private bool _loadAditAndDamSections = false;

        /// <summary>
        /// Requests Project.Boreholes; it is also the gate for the five borehole child flags below,
        /// which have no effect while this is false.
        /// </summary>
        private bool _loadBoreholes = false;

        /// <summary>
        /// Requests Boreholes.GroutingRecords; effective only together with _loadBoreholes.
        /// </summary>
        private bool _loadRecords = false;

        private bool _loadGeophysics = false;

        private bool _loadDesignSections = false;

        private bool _loadPhoto = false;

        private bool _loadFile = false;

        /// <summary>
        /// Adds eager loading to a query the caller has already built from the current flags, and
        /// leaves the query unchanged when all flags are false. Calling WithRecords() without
        /// WithBoreholes() loads nothing extra, because every borehole child include sits inside
        /// the _loadBoreholes branch.
        /// </summary>
        protected override IQueryable<Project> LoadQueryParams(IQueryable<Project> query)
        {
            if(_loadAditAndDamSections)
            {
                // Adits are loaded with their ControlPoints; DamSections are loaded on their own,
                // since the chain restarts at Project with Include.
                query = query.Include(p => p.Adits)
                    .ThenInclude(a => a.ControlPoints)
                    .Include(p => p.DamSections);
            }

            if(_loadBoreholes)
            {
                // The plain borehole include is used only when none of these five child flags is
                // set; otherwise every branch below re-includes Boreholes before its ThenInclude,
                // so the boreholes are still loaded along with the chosen child collections.
                if(new bool[] { _loadRecords, _loadGeophysics, _loadDesignSections, _loadPhoto, _loadFile }.All(l => l == false))
                {
                    query = query.Include(p => p.Boreholes);
                }
                else
                {
                    if (_loadRecords)
                    {
                        query = query.Include(p => p.Boreholes)
                            .ThenInclude(b => b.GroutingRecords);
                    }
                    if (_loadGeophysics)
                    {
                        query = query.Include(p => p.Boreholes)
                            .ThenInclude(b => b.GeophysicalRecords);
                    }
                    if (_loadDesignSections)
                    {
                        query = query.Include(p => p.Boreholes)
                            .ThenInclude(b => b.DesignSections);
                    }
                    if (_loadPhoto)
                    {
                        query = query.Include(p => p.Boreholes)
                            .ThenInclude(b => b.Photos);
                    }
                    if (_loadFile)
                    {
                        query = query.Include(p => p.Boreholes)
                            .ThenInclude(b => b.Files);
                    }
                }
            }

            return query;
        }

        /// <summary>
        /// Runs the base reset first, then clears every include flag this class adds. Any new flag
        /// must also be cleared here, or it would carry over into the next unrelated query on the
        /// same instance.
        /// </summary>
        protected override void ResetQueryParams()
        {
            base.ResetQueryParams();

            _loadAditAndDamSections = false;
            _loadBoreholes = false;
            _loadRecords = false;
            _loadGeophysics = false;
            _loadDesignSections = false;
            _loadPhoto = false;
            _loadFile = false;
        }

        /// <summary>
        /// Only stores the token; nothing is checked here. The async methods read AsyncToken later
        /// and pass it to EF.
        /// </summary>
        public override ProjectAccessor WithCancellationToken(CancellationToken token)
        {
            AsyncToken = token;
            return this;
        }

        /// <summary>
        /// 异步查询后台加载项目相关的平洞和大坝坝段信息，与<see cref="GetProject(Expression{Func{Project, bool}})"/>, <see cref="GetProject(int)"/>, <see cref="GetProject(string)"/>等函数调用前使用，否则查询返回的结果中相关子对象属性为默认状态
        /// </summary>
        /// <returns></returns>
        public ProjectAccessor WithAditsAndDamSections()
        {
            // Sets the flag read by the first branch of LoadQueryParams.
            _loadAditAndDamSections = true;
            return this;
        }

        /// <summary>
        /// 异步查询后台加载项目相关的钻孔，但不加载钻孔包含的子对象信息，与<see cref="GetProject(Expression{Func{Project, bool}})"/>, <see cref="GetProject(int)"/>, <see cref="GetProject(string)"/>等函数调用前使用，否则查询返回的结果中相关子对象属性为默认状态
        /// </summary>
        /// <returns></returns>
        public ProjectAccessor WithBoreholes()
        {
            // Without any of the borehole child flags, LoadQueryParams emits a single Include(p =>
            // p.Boreholes).
            _loadBoreholes = true;
            return this;
        }

        /// <summary>
        /// 异步查询后台加载钻孔灌浆记录，需与<see cref="WithBoreholes"/>同时使用，与<see cref="GetProject(Expression{Func{Project, bool}})"/>, <see cref="GetProject(int)"/>, <see cref="GetProject(string)"/>等函数调用前使用，否则查询返回的结果中相关子对象属性为默认状态
        /// </summary>
        /// <returns></returns>
        public ProjectAccessor WithRecords()
        {
            // Has no effect unless WithBoreholes is also called before the query.
            _loadRecords = true;
            return this;
        }

        /// <summary>
        /// 异步查询后台加载钻孔物探信息，需与<see cref="WithBoreholes"/>同时使用，与<see cref="GetProject(Expression{Func{Project, bool}})"/>, <see cref="GetProject(int)"/>, <see cref="GetProject(string)"/>等函数调用前使用，否则查询返回的结果中相关子对象属性为默认状态
        /// </summary>
        /// <returns></returns>
        public ProjectAccessor WithGeophysics()
        {
            _loadGeophysics = true;
            return this;
        }

        /// <summary>
        /// 异步查询后台加载钻孔孔段信息，需与<see cref="WithBoreholes"/>同时使用，与<see cref="GetProject(Expression{Func{Project, bool}})"/>, <see cref="GetProject(int)"/>, <see cref="GetProject(string)"/>等函数调用前使用，否则查询返回的结果中相关子对象属性为默认状态
        /// </summary>
        /// <returns></returns>
        public ProjectAccessor WithDesignSections()
        {
            _loadDesignSections = true;
            return this;
        }

        /// <summary>
        /// 异步查询后台加载钻孔照片信息，需与<see cref="WithBoreholes"/>同时使用，与<see cref="GetProject(Expression{Func{Project, bool}})"/>, <see cref="GetProject(int)"/>, <see cref="GetProject(string)"/>等函数调用前使用，否则查询返回的结果中相关子对象属性为默认状态
        /// </summary>
        /// <returns></returns>
        public ProjectAccessor WithPhoto()
        {
            _loadPhoto = true;
            return this;
        }

        /// <summary>
        /// Like WithPhoto, loads Boreholes.Files only when WithBoreholes is also set.
        /// </summary>
        public ProjectAccessor WithFile()
        {
            _loadFile = true;
            return this;
        }

        // 为防止出现逻辑错误引起死锁，不调用其它GetProject(s)形式的查询功能，直接操作数据库

        /// <summary>
        /// 根据查询表达式获取数据库中项目对象。如果未找到项目对象则EF Core框架返回将null。
        /// <para>示例：获取地层名称为“粉砂岩”的项目列表</para>
        /// <para>dataAccessor.GetProjects(r => 
        ///     r.Name == 粉砂岩 
        ///     )</para>
        /// 示例：获取名称中包含“水电站”的项目列表
        /// <para>dataAccessor.GetProjects(r => 
        ///     r.Name.Contains(“水电站”) 
        ///     )</para>
        /// </summary>
        /// <param name="queryFunc">项目表查询表达式。</param>
        /// <returns>项目对象，未找到则为空。</returns>
        /// <exception cref="ArgumentNullException">输入的查询表达式为空异常。</exception>
        public List<Project> GetProjects(Expression<Func<Project, bool>> queryFunc)
        {
            // A null expression still clears the flags before throwing, so a failed call does not
            // leave options behind for the next one.
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                // AsNoTracking returns detached entities; changing them and saving through another
                // context will not update the database unless a method such as UpdateProject is
                // used.
                var query = context.Projects.AsNoTracking().Where(queryFunc);
                // The filter is applied before the includes; both are composed into one query that
                // EF translates when ToList runs.
                query = LoadQueryParams(query);

                // The flags are cleared after the query object is built but before it executes;
                // the includes are already part of the expression, so clearing here does not
                // remove them.
                ResetQueryParams();

                // An empty result gives an empty list, not null.
                return query.ToList();
            }
        }

        /// <summary>
        /// Async counterpart of GetProjects with the same filter and include order; only the
        /// execution step differs.
        /// </summary>
        public async Task<List<Project>> GetProjectsAsync(Expression<Func<Project, bool>> queryFunc)
        {
            // Disposal of this value runs when the method exits, including by an exception or
            // cancellation after an await.
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.Projects.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);

                List<Project> results;
                // When IsTokenNone is true the token-free overload is used; otherwise AsyncToken
                // can cancel the query.
                if (IsTokenNone)
                    results = await query.ToListAsync();
                else
                    results = await query.ToListAsync(AsyncToken);

                // Unlike the sync version, this reset runs only after the await completes; if the
                // query throws or is cancelled, ResetOnExit resets the flags.
                ResetQueryParams();

                return results;
            }
        }

        /// <summary>
        ///  获取数据库中所有项目对象
        /// </summary>
        /// <returns>项目对象，未找到则为空。</returns>
        public List<Project> GetAllProjects()
        {
            // The always-true predicate returns every row; include flags set before this call
            // still apply, because GetProjects reads them.
            return GetProjects(p => true);
        }

        public async Task<List<Project>> GetAllProjectsAsync()
        {
            // Same as GetAllProjects but through GetProjectsAsync.
            return await GetProjectsAsync(p => true);
        }

        /// <summary>
        /// 根据查询表达式获取数据库中项目对象。如果未找到项目对象则EF Core框架返回将null。
        /// <para>示例：获取地层名称为“粉砂岩”的项目对象</para>
        /// <para>dataAccessor.GetProject(r => 
        ///     r.Name == 粉砂岩 
        ///     )</para>
        /// 示例：获取名称中包含“水电站”的第一个项目对象
        /// <para>dataAccessor.GetProject(r => 
        ///     r.Name.Contains(“水电站”) 
        ///     )</para>
        /// </summary>
        /// <param name="queryFunc">项目表查询表达式。</param>
        /// <returns>项目对象，未找到则为空。</returns>
        /// <exception cref="ArgumentNullException">输入的查询表达式为空异常。</exception>
        public Project GetProject(Expression<Func<Project, bool>> queryFunc)
        {
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            // Unlike GetProjects, the filter is not applied with Where; it is passed to
            // FirstOrDefault after the includes are added.
            using (var context = GetContext())
            {
                var query = context.Projects.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);

                ResetQueryParams();

                // Returns the first match or null; with no ordering, which row comes first among
                // several matches is left to the database.
                return query.FirstOrDefault(queryFunc);
            }
        }

        /// <summary>
        /// Async form of GetProject(Expression): includes first, then FirstOrDefaultAsync with the
        /// predicate, with or without the token.
        /// </summary>
        public async Task<Project> GetProjectAsync(Expression<Func<Project, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.Projects.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);

                Project result;
                if (IsTokenNone)
                    result = await query.FirstOrDefaultAsync(queryFunc);
                else
                    result = await query.FirstOrDefaultAsync(queryFunc, AsyncToken);

                ResetQueryParams();

                return result;
            }
        }

        /// <summary>
        /// 根据主键id获取数据库中项目对象。如果未找到项目对象则EF Core框架返回将null。
        /// <para>示例：获取id为1的项目对象</para>
        /// <para>dataAccessor.GetProject(1)</para>
        /// </summary>
        /// <param name="projectId">主键id。</param>
        /// <returns>项目对象，未找到则为空。</returns>
        public Project GetProject(int projectId)
        {
            // Lookup by primary key through the expression overload, so include flags set before
            // this call apply.
            return GetProject(p => p.Id == projectId);
        }

        public async Task<Project> GetProjectAsync(int projectId)
        {
            // Async key lookup through GetProjectAsync(Expression); the include flags set before
            // the call apply.
            return await GetProjectAsync(p=>p.Id == projectId);
        }

        /// <summary>
        /// 根据查询表达式获取数据库中项目对象。如果未找到项目对象则EF Core框架返回将null。
        /// <para>示例：获取名称为“山东省铁矿综合考察技术报告”的项目对象</para>
        /// <para>dataAccessor.GetProject(r => 
        ///     r.Name == 山东省铁矿综合考察技术报告 
        ///     )</para>
        /// 示例：获取名称包含“山东省铁矿”的第一个项目对象
        /// <para>dataAccessor.GetProject(r => 
        ///     r.Name.Contains(“山东省铁矿”) 
        ///     )</para>
        /// </summary>
        /// <param name="projectName">项目名称。</param>
        /// <returns>项目对象，未找到则为空。</returns>
        public Project GetProject(string projectName)
        {
            // Exact match on Name; with a null projectName the comparison is translated by EF
            // Core's null semantics.
            return GetProject(p => p.Name == projectName);
        }

        public async Task<Project> GetProjectAsync(string projectName)
        {
            // Async name lookup through GetProjectAsync(Expression).
            return await GetProjectAsync(p => p.Name == projectName);
        }

        /// <summary>
        /// 根据查询表达式判断数据库中是否存在该项目。
        /// </summary>
        /// <param name="queryFunc">项目表查询表达式。</param>
        /// <returns>如果存在则返回true，如果不存在则返回false。</returns>
        /// <exception cref="ArgumentNullException">输入的查询表达式为空异常。</exception>
        public bool HasProject(Expression<Func<Project, bool>> queryFunc)
        {
            // This call never uses LoadQueryParams, so include flags have no effect on the
            // existence check, but they are still cleared.
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                // Loads the first matching entity and compares it to null; the returned value is
                // true exactly when at least one row matches.
                var result = context.Projects.AsNoTracking().FirstOrDefault(queryFunc);
                ResetQueryParams();
                return result != null;
            }
        }

        /// <summary>
        /// Async existence check; as in HasProject, no includes are added and only the null test on
        /// the first match is used.
        /// </summary>
        public async Task<bool> HasProjectAsync(Expression<Func<Project, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = GetContext())
            {
                var query = context.Projects.AsNoTracking();

                Project project;
                if (IsTokenNone)
                    project = await query.FirstOrDefaultAsync(queryFunc);
                else
                    project = await query.FirstOrDefaultAsync(queryFunc, AsyncToken);

                ResetQueryParams();

                return project != null;
            }
        }

        /// <summary>
        /// 根据项目id判断数据库中是否存在该项目。
        /// </summary>
        /// <param name="projectId">项目id。</param>
        /// <returns>如果存在则返回true，如果不存在则返回false。</returns>
        public bool HasProject(int projectId)
        {
            // Existence by primary key.
            return HasProject(p => p.Id == projectId);
        }

        public async Task<bool> HasProjectAsync(int projectId)
        {
            // Async existence check by primary key.
            return await HasProjectAsync(p => p.Id == projectId);
        }

        /// <summary>
        /// 根据指定的项目名和需要排除的项目名，判断数据库中是否存在该项目。
        /// </summary>
        /// <param name="projectName">项目名。</param>
        /// <param name="excludeName">排除的项目名。</param>
        /// <returns>如果存在则返回true，如果不存在或项目名满足排除条件则返回false。</returns>
        public bool HasProject(string projectName, params string[] excludeName)
        {
            // The name must equal projectName and must not be in excludeName. Example:
            // HasProject("A", "A") is always false, while HasProject("A", "B") is true when a
            // project named A exists. With no excludes, the params array is empty and only the
            // name test remains.
            return HasProject(p => p.Name == projectName && !excludeName.Contains(p.Name));
        }

        public async Task<bool> HasProjectAsync(string projectName, params string[] excludeName)
        {
            // Same predicate as the sync overload, checked through HasProjectAsync.
            return await HasProjectAsync(p => p.Name == projectName && !excludeName.Contains(p.Name));
        }

        // 增删改

        /// <summary>
        /// 往数据库中添加一个项目对象，该函数同时检查数据中是否已经存在同名称的项目，如果存在则抛出异常。
        /// </summary>
        /// <param name="project">项目对象。</param>
        /// <returns>数据库中该项目的主键id。</returns>
        public int AddProject(Project project)
        {
            // Covers the early exits below, including the duplicate-name throw and any SaveChanges
            // failure.
            using var reset = ResetOnExit();
            if (project is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的项目对象为空");
            }

            // 将相关属性清空，防止出现Catching异常
            project.ClearRelatedProperties();

            using (var context = GetContext())
            {
                // Name uniqueness is checked with a separate query before inserting; nothing in
                // the shown code makes this check and the insert one atomic step.
                var _project = context.Projects.AsNoTracking().FirstOrDefault(p => p.Name == project.Name);
                if (_project != null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中已经存在名称为[{project.Name}]的项目");
                }
                    
                // The project's related collections were cleared above, so only the Project row
                // itself is inserted here.
                context.Add(project);
                context.SaveChanges();
            }

            ResetQueryParams();

            // Read after SaveChanges, which writes a store-generated key back to the entity.
            return project.Id;
        }

        /// <summary>
        /// Async form of AddProject; both branches run the same check, add and save, and differ
        /// only in whether AsyncToken is passed.
        /// </summary>
        public async Task<int> AddProjectAsync(Project project)
        {
            using var reset = ResetOnExit();
            if (project is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的项目对象为空");
            }

            // 将相关属性清空，防止出现Catching异常
            project.ClearRelatedProperties();

            using (var context = GetContext())
            {
                if(IsTokenNone)
                {
                    // On the token-free path the duplicate check, AddAsync and SaveChangesAsync
                    // are all called without a token.
                    var _project = await context.Projects.AsNoTracking().FirstOrDefaultAsync(p => p.Name == project.Name);
                    if (_project != null)
                    {
                        ResetQueryParams();
                        throw new Exception($"数据库中已经存在名称为[{project.Name}]的项目");
                    }

                    await context.AddAsync(project);
                    await context.SaveChangesAsync();
                }
                else // 需要检查取消令牌
                {
                    // From here each awaited EF call receives AsyncToken, so cancellation can stop
                    // the work before or during the save.
                    var _project = await context.Projects.AsNoTracking().FirstOrDefaultAsync(p => p.Name == project.Name, AsyncToken);
                    if (_project != null)
                    {
                        ResetQueryParams();
                        throw new Exception($"数据库中已经存在名称为[{project.Name}]的项目");
                    }

                    await context.AddAsync(project, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }

                
            }

            ResetQueryParams();

            // The key is filled in by SaveChangesAsync.
            return project.Id;
        }

        /// <summary>
        /// 往数据库中添加项目列表，该函数同时检查数据中是否已经存在同名称的项目，如果存在则抛出异常。
        /// </summary>
        /// <param name="projects">项目列表。</param>
        /// <returns>数据库中该项目的主键id列表。</returns>
        public List<int> AddProjectList(IEnumerable<Project> projects)
        {
            // Covers every exit from the method, including a duplicate-name throw from the loop.
            using var reset = ResetOnExit();
            if(projects is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的项目列表为空");
            }
            // Materialises the input once, so the loops below and AddRange all work on the same
            // Project instances. A lazy sequence enumerated again would yield new objects without
            // saved ids.
            projects = projects.ToList();
            // Names seen so far in this batch; HashSet.Add returns false for a repeat. Example:
            // for names A, B, A the third Add fails even if A is not in the database yet.
            var names = new HashSet<string>();

            using (var context = GetContext())
            {
                // Every project is checked against the database and the projects before it in the
                // batch before any of them is added, so one duplicate name rejects the whole batch
                // with nothing saved.
                foreach (var project in projects)
                {
                    project.ClearRelatedProperties();

                    var _project = context.Projects.AsNoTracking().FirstOrDefault(p => p.Name == project.Name);
                    if (_project != null || !names.Add(project.Name))
                    {
                        ResetQueryParams();
                        throw new Exception($"数据库中已经存在名称为[{project.Name}]的项目");
                    }
                }
                // Reached only if every name passed, and all projects are inserted in one
                // SaveChanges call.
                context.AddRange(projects);
                context.SaveChanges();
            }

            var ids = new List<int>();
            // projects was made a list above, so the ids are read from the instances that were
            // saved.
            foreach (var project in projects)
            {
                // Ids follow the input order, one per project.
                ids.Add(project.Id);
            }

            ResetQueryParams();

            return ids;
        }

        /// <summary>
        /// Async form of AddProjectList. The database checks run as parallel tasks, each with its
        /// own context; WaitAll waits for all of them before anything is added.
        /// </summary>
        public async Task<List<int>> AddProjectListAsync(IEnumerable<Project> projects)
        {
            using var reset = ResetOnExit();
            if(projects is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的项目列表为空");
            }

            // Materialised for the same reason as in AddProjectList: the ids are read from the
            // same instances that were added.
            projects = projects.ToList();
            // Used only on the calling thread in the loop below, before each task starts; the
            // tasks read the precomputed result and do not touch the set.
            var names = new HashSet<string>();
            var taskList = new List<Task>();

            foreach (var project in projects)
            {
                project.ClearRelatedProperties();
                // A name repeated within the batch fails its check like one already stored.
                bool repeated = !names.Add(project.Name);

                // Each task captures the current loop's project and repeated; foreach gives a
                // fresh variable per iteration, so the tasks do not share one value.
                var task = Task.Factory.StartNew(() =>
                {
                    using (var context = GetContext())
                    {
                        var _project = context.Projects.AsNoTracking().FirstOrDefault(p => p.Name == project.Name);
                        if (_project != null || repeated)
                        {
                            // Runs on a pool thread and clears the instance's flags while other
                            // checks may still be running.
                            ResetQueryParams();
                            throw new Exception($"数据库中已经存在名称为[{project.Name}]的项目");
                        }
                    }
                });
                // All check tasks are started before any of them is waited on.
                taskList.Add(task);
            }

            try
            {
                if(IsTokenNone)
                {
                    // Blocks the calling thread until every check finishes. If any task threw,
                    // WaitAll throws an AggregateException that holds each failure.
                    Task.WaitAll(taskList.ToArray());
                }
                else
                {
                    // With a token, WaitAll can stop waiting with an OperationCanceledException,
                    // which the AggregateException handler below does not catch; ResetOnExit
                    // resets the flags then.
                    Task.WaitAll(taskList.ToArray(), AsyncToken);
                }
            }
            catch (AggregateException e)
            {
                // Clears the flags before the AggregateException is rethrown; no project has been
                // added at this point.
                ResetQueryParams();
                throw e;
            }


            // A new context is used for the insert, separate from the per-task contexts used for
            // the checks.
            using (var context = GetContext())
            {
                if(IsTokenNone)
                {
                    // All projects go into one save, so they are committed together or not at all.
                    await context.AddRangeAsync(projects);
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.AddRangeAsync(projects, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }
                
            }

            var idList = new List<int>();
            foreach (var project in projects)
            {
                // Keys written back by SaveChangesAsync, in input order.
                idList.Add(project.Id);
            }

            ResetQueryParams();

            return idList;
        }

        /// <summary>
        /// 对数据库中对应id的项目对象进行修改。
        /// </summary>
        /// <param name="projectId">待修改项目对象id。</param>
        /// <param name="newProject">提供修改参数的项目对象。</param>
        /// <exception cref="ArgumentNullException">输入的项目对象为空</exception>
        public void UpdateProject(int projectId, Project newProject)
        {
            // Covers the not-found throw and any failure in SaveChanges.
            using var reset = ResetOnExit();
            if (newProject is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的项目对象为空");
            }

            using (var context = GetContext())
            {
                // Find returns a tracked entity, so changes made to it below are detected by
                // SaveChanges; it may be served from the context's cache before the database.
                var project = context.Projects.Find(projectId);
                if (project is null)
                {
                    ResetQueryParams();
                    // An unknown id is reported as a plain Exception, not ArgumentNullException.
                    throw new Exception($"数据库中找不到指定的项目：id={projectId}");
                }
                    

                // Copies values from newProject onto the tracked entity; newProject itself is
                // never attached to the context.
                project.UpdatePropertiesFrom(newProject);

                // 根据需求设计确定是否可以更新
                project.ClearRelatedProperties();

                // Saves only the changes the tracker sees on the loaded project.
                context.SaveChanges();
            }

            ResetQueryParams();
        }

        /// <summary>
        /// 对数据库中对应id的项目对象进行修改。
        /// </summary>
        /// <param name="projectId">待修改项目对象id。</param>
        /// <param name="newProject">提供修改参数的项目对象。</param>
        /// <exception cref="ArgumentNullException">输入的项目对象为空</exception>
        public async Task UpdateProjectAsync(int projectId, Project newProject)
        {
            // Async form of UpdateProject with the same find, copy, clear and save order.
            using var reset = ResetOnExit();
            if (newProject is null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的项目对象为空");
            }

            using (var context = GetContext())
            {
                Project project;
                if(IsTokenNone)
                {
                    project = await context.Projects.FindAsync(projectId);
                }
                else
                {
                    // The token overload of FindAsync takes the key values as an object array.
                    project = await context.Projects.FindAsync(new object[] { projectId }, AsyncToken);
                }

                if (project is null)
                {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的项目：id={projectId}");
                }
                    

                // Copying happens only after the null check above, so a missing id never reaches
                // this line.
                project.UpdatePropertiesFrom(newProject);
                project.ClearRelatedProperties();
                if(IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(AsyncToken);
                }

                // In this method the reset runs inside the context's using block, before the
                // context is disposed.
                ResetQueryParams();
            }
        }

        /// <summary>
        /// 从数据中移除指定的项目，包括级联删除其包含的子对象：地层记录、原生完整性岩体和钻孔信息。
        /// </summary>
        /// <param name="projectId">待移除项目对象主键。</param>
        public void RemoveProject(int projectId)
        {
            // Covers the not-found throw and any failure in SaveChanges.
            using var reset = ResetOnExit();
            using (var context = GetContext())
            {
                // The entity must be loaded and tracked before Remove can mark it deleted.
                var project = context.Projects.Find(projectId);
                if (project is null)
                {
                    ResetQueryParams();
                    // A missing id is reported as ArgumentNullException, although the input here
                    // is an int.
                    throw new ArgumentNullException("输入的项目对象为空");
                }

                // Deletion of dependent rows depends on how the relationships are configured in
                // the model and database, not on code in this method.
                context.Projects.Remove(project);
                context.SaveChanges();
            }

            ResetQueryParams();
        }

        /// <summary>
        /// 从数据中异步移除指定的项目，包括级联删除其包含的子对象：地层记录、原生完整性岩体和钻孔信息。
        /// </summary>
        /// <param name="projectId">待移除项目对象主键。</param>
        public async Task RemoveProjectAsync(int projectId)
        {
            // Async form of RemoveProject: find by key, throw if missing, remove and save, with
            // AsyncToken passed when one is set.
            using var reset = ResetOnExit();
            using (var context = GetContext())
            {
                Project project;
                if(IsTokenNone)
                {
                    project = await context.Projects.FindAsync(projectId);
                }
                else
                {
                    project = await context.Projects.FindAsync(new object[] { projectId }, AsyncToken);
                }


                // Same exception type and message as the sync version when no row has this key.
                if (project is null)
                {
                    ResetQueryParams();
                    throw new ArgumentNullException("输入的项目对象为空");
                }

                context.Projects.Remove(project);
                if (IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(AsyncToken);
                }
            }

            // Reached only after a successful save; other exits are covered by ResetOnExit.
            ResetQueryParams();
        }
    }
}
