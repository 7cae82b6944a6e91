/*
 * Reads, adds, updates and deletes TorvetoBorehole rows through Entity Framework Core, with one
 * database context opened and disposed inside each call. The fluent With* methods set flags on the
 * instance, LoadQueryParams turns those flags into Include calls, and every query or write calls
 * ResetQueryParams afterwards, so options set before one call apply to that call only. Each
 * operation comes in a blocking form and an async form, and the async forms pick the token-taking
 * overloads whenever IsTokenNone is false. Inserts check for an existing row with the same
 * ProjectId and Code before adding anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using System.Threading;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// Holds per-call options as instance fields: the token and the include flags. A caller sets
    /// options on an instance and then makes one call, and those options stay on the instance until
    /// a reset.
    /// </summary>
    public class BoreholeAccessor : Accessor<BoreholeAccessor, TorvetoBorehole>
    {
        #region 设置其他属性的方法

        /// <summary>
        /// Stores the token that the async methods below pass to EF Core whenever IsTokenNone is
        /// false. It returns this, so it chains with the With* methods before a query.
        /// </summary>
        public override BoreholeAccessor WithCancellationToken(CancellationToken token)
        {
            AsyncToken = token;
            return this;
        }

        #endregion

        #region 关联属性及其控制

        // 查询时需要加载的项目属性
        private bool _loadProject = false;
        /// <summary>
        /// Each flag controls one Include in LoadQueryParams. With the default of false, a query
        /// returns the borehole columns only and leaves that navigation unloaded.
        /// </summary>
        private bool _loadRecords = false;
        private bool _loadGeophysics = false;
        private bool _loadInclination = false;
        private bool _loadSection = false;
        private bool _loadPhoto = false;
        private bool _loadFile = false;

        // 加载查询参数属性
        protected override IQueryable<TorvetoBorehole> LoadQueryParams(IQueryable<TorvetoBorehole> query)
        {
            // The flags are independent and add up. For example, WithProject().WithPhoto() adds
            // Include(Project) and Include(Photos), and no other navigation is loaded.
            if (this._loadProject)
            {
                // Include only changes the query being composed. Nothing runs against the database
                // until the caller runs the query, for example with ToList or FirstOrDefault.
                query = query.Include(b => b.Project);
            }

            if (this._loadRecords)
            {
                query = query.Include(b => b.GroutingRecords);
            }

            if (this._loadGeophysics)
            {
                query = query.Include(b => b.GeophysicalRecords);
            }

            if (this._loadInclination)
            {
                query = query.Include(b => b.InclinationRecords);
            }

            if (this._loadSection)
            {
                query = query.Include(b => b.DesignSections);
            }

            if (this._loadPhoto)
            {
                query = query.Include(b => b.Photos);
            }

            if (this._loadFile)
            {
                query = query.Include(b => b.Files);
            }

            return query;
        }

        /// <summary>
        /// The base options are cleared first, then this class's include flags, so the next call on
        /// this instance starts with nothing loaded.
        /// </summary>
        protected override void ResetQueryParams()
        {
            base.ResetQueryParams();

            // 关联属性
            this._loadProject = false;
            this._loadRecords = false;
            this._loadGeophysics = false;
            this._loadInclination = false;
            this._loadSection = false;
            this._loadPhoto = false;
            this._loadFile = false;
        }

        /// <summary>
        /// The With* methods only set a flag and return this, so no query runs here. The flag takes
        /// effect in the next Get call, as in accessor.WithProject().GetBorehole(5).
        /// </summary>
        public BoreholeAccessor WithProject()
        {
            this._loadProject = true;
            return this;
        }

        /// <summary>
        /// Asks for GroutingRecords to be loaded in the next query.
        /// </summary>
        public BoreholeAccessor WithRecords()
        {
            this._loadRecords = true;
            return this;
        }

        /// <summary>
        /// Asks for GeophysicalRecords to be loaded in the next query.
        /// </summary>
        public BoreholeAccessor WithGeophysics()
        {
            this._loadGeophysics = true;
            return this;
        }

        /// <summary>
        /// Asks for InclinationRecords to be loaded in the next query.
        /// </summary>
        public BoreholeAccessor WithInclinations()
        {
            this._loadInclination = true;
            return this;
        }

        /// <summary>
        /// Asks for DesignSections to be loaded in the next query.
        /// </summary>
        public BoreholeAccessor WithSections()
        {
            this._loadSection = true;
            return this;
        }

        /// <summary>
        /// Asks for Photos to be loaded in the next query.
        /// </summary>
        public BoreholeAccessor WithPhoto()
        {
            this._loadPhoto = true;
            return this;
        }

        /// <summary>
        /// Asks for Files to be loaded in the next query.
        /// </summary>
        public BoreholeAccessor WithFile()
        {
            this._loadFile = true;
            return this;
        }

        #endregion

        #region 查 - 查询数据

        // 根据条件查询钻孔
        public List<TorvetoBorehole> GetBoreholes(Expression<Func<TorvetoBorehole, bool>> queryFunc)
        {
            // 检查输入的查询表达式
            if (queryFunc == null)
            {
                // The options are reset before throwing, so flags set for a call that failed do
                // not leak into the next call on this instance.
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            // Each call gets its own context, and the using block disposes it once the results are
            // materialised.
            using (var context = this.GetContext())
            {
                // With AsNoTracking, the returned entities are detached from the context. Editing
                // them has no effect on the database unless they are passed to UpdateBorehole.
                var query = context.TorvetoBoreholes.AsNoTracking().Where(queryFunc);
                // The includes are composed after the filter, so the related data is loaded only
                // for rows that match.
                query = this.LoadQueryParams(query);
                // The reset comes after LoadQueryParams has read the flags. The query object
                // already carries its Include calls, so clearing the flags before it runs does not
                // change the result.
                this.ResetQueryParams();
                // The query runs here and returns an empty list when no row matches.
                return query.ToList();
            }
        }
        /// <summary>
        /// This is the async counterpart of GetBoreholes, with the same checks and include
        /// handling.
        /// </summary>
        public async Task<List<TorvetoBorehole>> GetBoreholesAsync(Expression<Func<TorvetoBorehole, bool>> queryFunc)
        {
            // The returned disposable is disposed on every exit path, including exceptions and
            // cancellation.
            using var reset = this.ResetOnExit();
            // 检查输入的查询表达式
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = this.GetContext())
            {
                var query = context.TorvetoBoreholes.AsNoTracking().Where(queryFunc);
                query = this.LoadQueryParams(query);
                // When a token is set, cancelling it makes the await throw
                // OperationCanceledException, and the following reset line is skipped.
                var results = this.IsTokenNone ? await query.ToListAsync() : await query.ToListAsync(this.AsyncToken);
                this.ResetQueryParams();
                return results;
            }
        }

        // 获取所有的灌浆孔信息
        public List<TorvetoBorehole> GetAllBoreholes()
        {
            // The predicate b => true matches every row, so the whole table is read, along with
            // any navigations that were requested.
            return this.GetBoreholes(b => true);
        }
        public async Task<List<TorvetoBorehole>> GetAllBoreholesAsync()
        {
            return await this.GetBoreholesAsync(b => true);
        }

        // 获取某个项目内的所有灌浆孔
        public List<TorvetoBorehole> GetBoreholesOfProject(int projectId)
        {
            // Filters on the ProjectId foreign key only, so boreholes under adits and under dam
            // sections are both returned.
            return this.GetBoreholes(b => b.ProjectId == projectId);
        }
        public async Task<List<TorvetoBorehole>> GetBoreholesOfProjectAsync(int projectId)
        {
            return await this.GetBoreholesAsync(b => b.ProjectId == projectId);
        }

        // 获取某个平硐内的所有灌浆孔
        public List<TorvetoBorehole> GetBoreholesOfAdit(int aditId)
        {
            // ParentId is read together with ParentType. The same number can refer to an adit in
            // one row and a dam section in another, and only rows with ParentType Adit match here.
            return this.GetBoreholes(b => b.ParentType == BoreholeParentType.Adit &&
                                          b.ParentId == aditId);
        }
        public async Task<List<TorvetoBorehole>> GetBoreholesOfAditAsync(int aditId)
        {
            return await this.GetBoreholesAsync(b => b.ParentType == BoreholeParentType.Adit &&
                                                     b.ParentId == aditId);
        }

        // 获取某个坝段内的所有灌浆孔
        public List<TorvetoBorehole> GetBoreholesOfDamSection(int damSectionId)
        {
            // This matches only rows whose ParentType is DamSection, so an adit with the same id
            // is not mixed in.
            return this.GetBoreholes(b => b.ParentType == BoreholeParentType.DamSection &&
                                          b.ParentId == damSectionId);
        }
        public async Task<List<TorvetoBorehole>> GetBoreholesOfDamSectionAsync(int damSectionId)
        {
            return await this.GetBoreholesAsync(b => b.ParentType == BoreholeParentType.DamSection &&
                                                     b.ParentId == damSectionId);
        }

        // 获取某个项目、XY范围内的所有灌浆孔
        public List<TorvetoBorehole> GetBoreholesWithinXY(int projectId, double xMin, double xMax,
                                                       double yMin, double yMax)
        {
            // Both bounds are inclusive, and the bounds are not swapped. If xMin is greater than
            // xMax, no X value can pass, and the result is empty.
            return this.GetBoreholes(b => (b.ProjectId == projectId) && 
                                          ((b.X >= xMin) && (b.X <= xMax)) && 
                                          ((b.Y >= yMin) && (b.Y <= yMax)));
        }
        public async Task<List<TorvetoBorehole>> GetBoreholesWithinXYAsync(int projectId, 
                                                                        double xMin, double xMax,
                                                                        double yMin, double yMax)
        {
            // This uses the same inclusive, unswapped bounds as the blocking form.
            return await this.GetBoreholesAsync(b => (b.ProjectId == projectId) &&
                                                     ((b.X >= xMin) && (b.X <= xMax)) &&
                                                     ((b.Y >= yMin) && (b.Y <= yMax)));
        }

        // 获取某个项目、Z范围内的所有灌浆孔
        public List<TorvetoBorehole> GetBoreholesWithinZ(int projectId, double zMin, double zMax)
        {
            // The Z range is inclusive and is not swapped. Called with zMin=10 and zMax=5, it
            // returns no rows.
            return this.GetBoreholes(b => (b.ProjectId == projectId) && 
                                          ((b.Z >= zMin) && (b.Z <= zMax)));
        }
        public async Task<List<TorvetoBorehole>> GetBoreholesWithinZAsync(int projectId, 
                                                                       double zMin, double zMax)
        {
            return await this.GetBoreholesAsync(b => (b.ProjectId == projectId) &&
                                                     ((b.Z >= zMin) && (b.Z <= zMax)));
        }
        
        // 获取某个项目、方位角范围内的所有灌浆孔
        public List<TorvetoBorehole> GetBoreholesWithinDirection(int projectId, 
                                                              double direction1, double direction2)
        {
            // The two bounds are ordered before the query, so the arguments may come in either
            // order. For example, (270, 90) becomes the range 90..270. The range never wraps, so
            // (350, 10) selects 10..350 rather than the values near either end.
            var minDir = Math.Min(direction1, direction2);
            var maxDir = Math.Max(direction1, direction2);
            return this.GetBoreholes(b => (b.ProjectId == projectId) && 
                                          (b.Direction >= minDir) && (b.Direction <= maxDir));
        }
        public async Task<List<TorvetoBorehole>> GetBoreholesWithinDirectionAsync(int projectId,
                                                                               double direction1, 
                                                                               double direction2)
        {
            // This orders the bounds the same way as the blocking form, and the comparison stays
            // inclusive.
            var minDir = Math.Min(direction1, direction2);
            var maxDir = Math.Max(direction1, direction2);
            return await this.GetBoreholesAsync(b => (b.ProjectId == projectId) &&
                                                     (b.Direction >= minDir) &&
                                                     (b.Direction <= maxDir));
        }

        // 获取某个项目、倾角范围内的所有灌浆孔
        public List<TorvetoBorehole> GetBoreholesWithinAngle(int projectId, double angle1, double angle2)
        {
            // The bounds are ordered the same way as for Direction. For example, (60, 30) searches
            // 30..60 inclusive.
            var minAng = Math.Min(angle1, angle2);
            var maxAng = Math.Max(angle1, angle2);
            return this.GetBoreholes(b => (b.ProjectId == projectId) &&
                                          (b.Angle >= minAng) && (b.Angle <= maxAng));
        }
        public async Task<List<TorvetoBorehole>> GetBoreholesWithinAngleAsync(int projectId,
                                                                            double angle1, double angle2)
        {
            // The bounds are ordered before the async query is built.
            var minAng = Math.Min(angle1, angle2);
            var maxAng = Math.Max(angle1, angle2);
            return await this.GetBoreholesAsync(b => (b.ProjectId == projectId) &&
                                                     (b.Angle >= minAng) &&
                                                     (b.Angle <= maxAng));
        }

        // 按条件检索单个钻孔信息
        public TorvetoBorehole GetBorehole(Expression<Func<TorvetoBorehole, bool>> queryFunc)
        {
            // 检查输入的查询表达式
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = this.GetContext())
            {
                // Nothing is filtered here. The predicate is applied by FirstOrDefault after the
                // includes are composed.
                var query = context.TorvetoBoreholes.AsNoTracking().AsQueryable();
                query = this.LoadQueryParams(query);
                this.ResetQueryParams();
                // This returns null when no row matches. No ordering is applied, so when several
                // rows match, which one comes back is not fixed.
                return query.FirstOrDefault(queryFunc);
            }
        }
        public async Task<TorvetoBorehole> GetBoreholeAsync(Expression<Func<TorvetoBorehole, bool>> queryFunc)
        {
            using var reset = this.ResetOnExit();
            // 检查输入的查询表达式
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = this.GetContext())
            {
                var query = context.TorvetoBoreholes.AsNoTracking().AsQueryable();
                query = this.LoadQueryParams(query);
                // Like the blocking form, this returns null when nothing matches. With a token
                // set, cancellation throws before the reset line runs.
                var result = this.IsTokenNone ? await query.FirstOrDefaultAsync(queryFunc) :
                                                await query.FirstOrDefaultAsync(queryFunc,
                                                                                this.AsyncToken);
                this.ResetQueryParams();
                return result;
            }
        }

        // 按钻孔Id查询某个钻孔
        public TorvetoBorehole GetBorehole(int boreholeId)
        {
            // The lookup uses a predicate rather than Find, so the include flags apply and the
            // result stays untracked.
            return this.GetBorehole(b => b.Id == boreholeId);
        }
        public async Task<TorvetoBorehole> GetBoreholeAsync(int boreholeId)
        {
            return await this.GetBoreholeAsync(b => b.Id == boreholeId);
        }

        // 查询某个项目下某个钻孔
        public TorvetoBorehole GetBorehole(int projectId, string boreholeCode)
        {
            // Code is compared for equality within one project. The same code in another project
            // does not match.
            return this.GetBorehole(b => (b.ProjectId == projectId) && (b.Code == boreholeCode));
        }
        public async Task<TorvetoBorehole> GetBoreholeAsync(int projectId, string boreholeCode)
        {
            // This uses the same project-and-code match as the blocking overload.
            return await this.GetBoreholeAsync(b => (b.ProjectId == projectId) && 
                                                    (b.Code == boreholeCode));
        }


        #endregion

        #region 查 - 查询数据是否存在

        // 指定条件的钻孔是否存在
        public bool HasBorehole(Expression<Func<TorvetoBorehole, bool>> queryFunc)
        {
            // This path checks existence only.
            using var reset = this.ResetOnExit();
            // 检查输入的查询表达式
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = this.GetContext())
            {
                // No includes are applied, because only null or not null matters. The flags are
                // still cleared on the next line.
                var borehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(queryFunc);
                this.ResetQueryParams();
                return borehole != null;
            }
        }
        public async Task<bool> HasBoreholeAsync(Expression<Func<TorvetoBorehole, bool>> queryFunc)
        {
            using var reset = this.ResetOnExit();
            // 检查输入的查询表达式
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (var context = this.GetContext())
            {
                var query = context.TorvetoBoreholes.AsNoTracking();
                // This selects the token overload in the same way as the query methods. No
                // includes are composed before it.
                var borehole = this.IsTokenNone ? await query.FirstOrDefaultAsync(queryFunc) : 
                                                  await query.FirstOrDefaultAsync(queryFunc,
                                                                                  this.AsyncToken);
                this.ResetQueryParams();
                return borehole != null;
            }
        }

        // Id为boreholeId的钻孔是否存在
        public bool HasBorehole(int boreholeId)
        {
            // Returns true exactly when a row with this Id exists.
            return this.HasBorehole(b => b.Id == boreholeId);
        }
        public async Task<bool> HasBoreholeAsync(int boreholeId)
        {
            return await this.HasBoreholeAsync(b => b.Id == boreholeId);
        }

        // 竖孔编码为boreholeCode，且不属于excludeCodes的竖孔是否存在
        public bool HasBorehole(int projectId, string boreholeCode, params string[] excludeCode)
        {
            return this.HasBorehole(b => (b.ProjectId == projectId) && 
                                         (b.Code == boreholeCode) && 
                                         (!excludeCode.Contains(boreholeCode)));
        }
        public async Task<bool> HasBoreholeAsync(int projectId, string boreholeCode, 
                                                 params string[] excludeCode)
        {
            return await this.HasBoreholeAsync(b => (b.ProjectId == projectId) && 
                                                    (b.Code == boreholeCode) && 
                                                    (!excludeCode.Contains(boreholeCode)));
        }

        #endregion

        #region 增 - 添加钻孔

        // 添加钻孔
        public int AddBorehole(TorvetoBorehole borehole)
        {
            // Adds one row after checking for a clash. On success it returns the Id that the
            // entity holds after saving.
            using var reset = this.ResetOnExit();
            // 检查输入
            if (borehole == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加钻孔对象为空");
            }

            // 防止重复
            borehole.ClearRelatedProperties();
            using (var context = this.GetContext())
            {
                // The clash key is the pair (ProjectId, Code). The same code in another project is
                // allowed.
                var existBorehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(c => 
                                                        (c.ProjectId == borehole.ProjectId) && 
                                                        (c.Code == borehole.Code));
                // When a match is found, the method throws before Add, so nothing is written.
                if (existBorehole != null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"该项目中已经存在编号为[{borehole.Code}]的灌浆孔");
                }

                // Add starts tracking the object passed in, and SaveChanges inserts it. That same
                // object is what is read back below.
                context.Add(borehole);
                context.SaveChanges();
            }

            this.ResetQueryParams();
            // The value is read after SaveChanges, so it reflects what EF Core set on the entity
            // while saving the new row.
            return borehole.Id;
        }
        /// <summary>
        /// This follows the same steps as AddBorehole. The two branches differ only in whether
        /// AsyncToken is passed.
        /// </summary>
        public async Task<int> AddBoreholeAsync(TorvetoBorehole borehole)
        {
            using var reset = this.ResetOnExit();
            // 检查输入
            if (borehole == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加钻孔对象为空");
            }

            // 防止重复
            borehole.ClearRelatedProperties();
            using (var context = this.GetContext())
            {
                if (this.IsTokenNone)
                {
                    // The duplicate check runs through FirstOrDefaultAsync without a token in this
                    // branch.
                    var _borehole = await context.TorvetoBoreholes.AsNoTracking().FirstOrDefaultAsync(
                                                b => (b.ProjectId == borehole.ProjectId) &&
                                                     (b.Code == borehole.Code));
                    if (_borehole != null)
                    {
                        this.ResetQueryParams();
                        throw new Exception($"该项目中已经存在编号为[{borehole.Code}]的灌浆孔");
                    }

                    await context.AddAsync(borehole);
                    await context.SaveChangesAsync();
                }
                else
                {
                    // In this branch the token is passed to the duplicate check, the add and the
                    // save, so cancellation can stop any of the three steps.
                    var _borehole = await context.TorvetoBoreholes.AsNoTracking().FirstOrDefaultAsync(
                        b => (b.ProjectId == borehole.ProjectId) &&
                             (b.Code == borehole.Code),
                        this.AsyncToken);
                    if (_borehole != null)
                    {
                        this.ResetQueryParams();
                        throw new Exception($"该项目中已经存在编号为[{borehole.Code}]的灌浆孔");
                    }

                    await context.AddAsync(borehole, this.AsyncToken);
                    await context.SaveChangesAsync(this.AsyncToken);
                }
            }

            this.ResetQueryParams();
            return borehole.Id;
        }

        // 一次性添加多个钻孔
        public List<int> AddBoreholeList(IEnumerable<TorvetoBorehole> boreholes)
        {
            // Inserts a batch only when no entry clashes with a stored row or with an earlier
            // entry in the same batch.
            using var reset = this.ResetOnExit();
            // 检查输入
            if (boreholes == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加钻孔列表为空");
            }
            // Materialising the sequence once means the checks, AddRange and the Id loop all work
            // on the same object instances.
            boreholes = boreholes.ToList();
            // Holds the (ProjectId, Code) pairs seen so far in the batch. For example, for a batch
            // of (1,"A"), (2,"A"), (1,"A"), the third Add returns false and the method throws.
            var codes = new HashSet<(int, string)>();

            // 防止孔号重复
            using (var context = this.GetContext())
            {
                // Every hole is checked before anything is added, against the database and against
                // the holes before it in the batch. One clash stops the whole batch, and no rows
                // are inserted.
                foreach (var borehole in boreholes)
                {
                    // Each entity has its related properties cleared before it is checked and
                    // later added.
                    borehole.ClearRelatedProperties();
                    var existBorehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(b => 
                                                               (b.ProjectId == borehole.ProjectId) && 
                                                               (b.Code == borehole.Code));
                    // A clash is either a stored row with the same key or a pair already added to
                    // codes earlier in this loop.
                    if (existBorehole != null || !codes.Add((borehole.ProjectId, borehole.Code)))
                    {
                        this.ResetQueryParams();
                        throw new Exception($"数据库中已经存在编号为[{borehole.Code}]的灌浆孔");
                    }
                }

                // The sequence was made a list above, so the Ids below are read from the added
                // entities.
                context.AddRange(boreholes);
                // A single SaveChanges writes the whole batch once the loop has finished without
                // throwing.
                context.SaveChanges();
            }
            var idList=new List<int>();
            // The Ids are collected in input order, so each index in the result matches the same
            // index in the input.
            foreach (var bh in boreholes)
            {
                idList.Add(bh.Id);
            }

            this.ResetQueryParams();

            return idList;
        }
        /// <summary>
        /// The duplicate checks run as separate tasks, each opening its own context, and the batch
        /// is then inserted with one more context.
        /// </summary>
        public async Task<List<int>> AddBoreholeListAsync(IEnumerable<TorvetoBorehole> boreholes)
        {
            using var reset = this.ResetOnExit();
            // 检查输入
            if (boreholes == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加钻孔列表为空");
            }

            // The list is shared by the tasks and by the insert, so each of them sees the same
            // entities.
            boreholes = boreholes.ToList();
            var codes = new HashSet<(int, string)>();
            // 防止孔号重复
            List<Task> taskList = new List<Task>();
            foreach (var borehole in boreholes)
            {
                borehole.ClearRelatedProperties();
                // A code repeated within the batch fails its check like one already stored.
                bool repeated = !codes.Add((borehole.ProjectId, borehole.Code));

                // repeated was computed above on the calling thread, so only that thread touches
                // the HashSet. Each task opens its own context rather than sharing one across
                // threads.
                Task task = Task.Factory.StartNew(() =>
                {
                    using (var context = this.GetContext())
                    {
                        // This checks the database for a stored row with the same ProjectId and
                        // Code as this entry.
                        var existBorehole = context.TorvetoBoreholes.AsNoTracking().FirstOrDefault(b =>
                                                                   (b.ProjectId == borehole.ProjectId) &&
                                                                   (b.Code == borehole.Code));
                        // This throws for either kind of clash, and the exception is stored in
                        // this task.
                        if (existBorehole != null || repeated)
                        {
                            this.ResetQueryParams();
                            throw new Exception($"数据库中已经存在编号为[{borehole.Code}]的灌浆孔");
                        }
                    }
                });

                taskList.Add(task);
            }

            // When any task threw, WaitAll raises an AggregateException that holds every failure.
            // It is rethrown below, so the insert is never reached.
            try
            {
                if (this.IsTokenNone)
                {
                    // This call blocks the calling thread until every check task has finished.
                    Task.WaitAll(taskList.ToArray());
                }
                else
                {
                    // This overload stops waiting when the token is cancelled. It does not stop
                    // tasks that are already running; ResetOnExit still resets the options.
                    Task.WaitAll(taskList.ToArray(), this.AsyncToken);
                }
            }
            catch (AggregateException e)
            {
                // The options are reset before the AggregateException is rethrown.
                this.ResetQueryParams();
                throw e;
            }

            // 执行添加操作
            using (var context = this.GetContext())
            {
                // The insert starts only after every check task has completed without an
                // exception.
                if (this.IsTokenNone)
                {
                    // All entities are added to the new context and saved together.
                    await context.AddRangeAsync(boreholes);
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.AddRangeAsync(boreholes, this.AsyncToken);
                    await context.SaveChangesAsync(this.AsyncToken);
                }
            }

            // These Ids are read from the entities that were just saved, in input order.
            var idList = new List<int>();
            foreach (var borehole in boreholes)
            {
                idList.Add(borehole.Id);
            }

            this.ResetQueryParams();

            return idList;
        }

        #endregion

        #region 改 - 修改钻孔

        // 修改钻孔信息
        public void UpdateBorehole(int boreholeId, TorvetoBorehole newBorehole)
        {
            // Copies new values onto the stored row with the given Id and saves it. It throws when
            // no row has that Id.
            using var reset = this.ResetOnExit();
            // 检查输入
            if (newBorehole == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待更新钻孔为空");
            }

            // 修改钻孔
            using (var context = this.GetContext())
            {
                // Find is used without AsNoTracking, so the entity is tracked and the changes
                // copied onto it are detected by SaveChanges.
                var borehole = context.TorvetoBoreholes.Find(boreholeId);
                if (borehole == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆孔：id={boreholeId}");
                }

                // Values are copied from newBorehole onto the tracked entity. newBorehole itself
                // is never attached to the context.
                borehole.UpdatePropertiesFrom(newBorehole);
                // This runs after the copy, so it acts on the tracked entity as it stands after
                // UpdatePropertiesFrom.
                borehole.ClearRelatedProperties();
                // SaveChanges writes whatever differences the context detects on the tracked
                // entity.
                context.SaveChanges();
                this.ResetQueryParams();
            }
        }
        /// <summary>
        /// This follows the same steps as UpdateBorehole, and AsyncToken is passed to both the
        /// lookup and the save when one is set.
        /// </summary>
        public async Task UpdateBoreholeAsync(int boreholeId, TorvetoBorehole newBorehole)
        {
            using var reset = this.ResetOnExit();
            // 检查输入
            if (newBorehole == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待更新钻孔为空");
            }

            // 修改钻孔
            using (var context = this.GetContext())
            {
                TorvetoBorehole borehole;
                if (this.IsTokenNone)
                {
                    borehole = await context.TorvetoBoreholes.FindAsync(boreholeId);
                }
                else
                {
                    // The token overload of FindAsync takes the key values as an object array, so
                    // the id is wrapped in one.
                    borehole = await context.TorvetoBoreholes.FindAsync(new object[] { boreholeId }, this.AsyncToken);
                }
                if (borehole == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆孔：id={boreholeId}");
                }

                borehole.UpdatePropertiesFrom(newBorehole);
                borehole.ClearRelatedProperties();
                if (this.IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(this.AsyncToken);
                }
                this.ResetQueryParams();
            }
        }

        #endregion

        #region 删 - 删除钻孔

        // 删除指定的boreholeId对应的钻孔
        public void RemoveBorehole(int boreholeId)
        {
            // Deletes the row with the given Id, and throws when no such row exists.
            using var reset = this.ResetOnExit();
            using (var context = this.GetContext())
            {
                // The entity is loaded tracked so that Remove can mark that instance as deleted.
                var borehole = context.TorvetoBoreholes.Find(boreholeId);
                if (borehole == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆孔：id={boreholeId}");
                }

                // Remove only marks the entity as deleted. The delete statement is issued by
                // SaveChanges.
                context.TorvetoBoreholes.Remove(borehole);
                context.SaveChanges();
                this.ResetQueryParams();
            }
        }
        /// <summary>
        /// This follows the same steps as RemoveBorehole, and the token is used for both the lookup
        /// and the save when one is set.
        /// </summary>
        public async Task RemoveBoreholeAsync(int boreholeId)
        {
            using var reset = this.ResetOnExit();
            using (var context = this.GetContext())
            {
                TorvetoBorehole borehole;
                if (this.IsTokenNone)
                {
                    borehole = await context.TorvetoBoreholes.FindAsync(boreholeId);
                }
                else
                {
                    // The key is wrapped in an object array for the token overload of FindAsync.
                    borehole = await context.TorvetoBoreholes.FindAsync(new object[] { boreholeId }, this.AsyncToken);
                }
                if (borehole == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆孔：id={boreholeId}");
                }

                // Remove marks the entity as deleted, and SaveChangesAsync on the next lines
                // carries out the deletion.
                context.TorvetoBoreholes.Remove(borehole);
                if (this.IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(this.AsyncToken);
                }
                this.ResetQueryParams();
            }
        }
        #endregion
    }
}
