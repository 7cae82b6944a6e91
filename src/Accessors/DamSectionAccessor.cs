/*
 * Reads, checks, adds, updates and removes dam sections through Entity Framework Core, opening a
 * fresh TorvetoDbContext from GetContext for each operation and disposing it before returning.
 * Callers chain WithProject and WithCancellationToken on the same instance before a call; these
 * options live on the instance, and every method that touches the database calls ResetQueryParams
 * on its way out, most also holding a ResetOnExit handle. Reads use AsNoTracking, so returned
 * entities are detached, while updates and removals load tracked entities with Find and persist
 * them with one save. Adding first checks that the pair of project id and name is not taken, and
 * removing a dam section also deletes the boreholes attached to it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using IxdaVel.TeltaTor.Models;
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// Passing its own type to Accessor lets the chained option methods, such as
    /// WithCancellationToken below, return DamSectionAccessor so calls can continue on the same
    /// object.
    /// </summary>
    public class DamSectionAccessor : Accessor<DamSectionAccessor, DamSection>
    {
        /// <summary>
        /// Stores the token that the async methods hand to EF Core when IsTokenNone is false;
        /// returning this allows chains such as
        /// accessor.WithProject().WithCancellationToken(t).GetDamSectionsAsync(...).
        /// </summary>
        public override DamSectionAccessor WithCancellationToken(CancellationToken token)
        {
            this.AsyncToken = token;
            return this;
        }

        /// <summary>
        /// Adds the Project navigation only when WithProject was called, otherwise passes the query
        /// through unchanged. It is applied to a query that is not yet executed, so the include
        /// becomes part of the same SQL statement.
        /// </summary>
        protected override IQueryable<DamSection> LoadQueryParams(IQueryable<DamSection> query)
        {
            if (this._loadProject)
            {
                query = query.Include(a => a.Project);
            }
            return query;
        }

        /// <summary>
        /// Clears the base options first, then the project flag, so the next call on this instance
        /// starts without the include.
        /// </summary>
        protected override void ResetQueryParams()
        {
            base.ResetQueryParams();
            this._loadProject = false;
        }

        /// <summary>
        /// Set by WithProject, read by LoadQueryParams and cleared by ResetQueryParams; because it
        /// lives on the instance, it carries over to the next query until a reset.
        /// </summary>
        bool _loadProject = false;

        public DamSectionAccessor WithProject()
        {
            this._loadProject = true;
            return this;
        }

        /// <summary>
        /// Returns every dam section matching the expression as detached entities, or an empty list
        /// when none match.
        /// </summary>
        public List<DamSection> GetDamSections(Expression<Func<DamSection, bool>> queryFunc)
        {
            if (queryFunc == null)
            {
                // Options are cleared before throwing so a rejected call does not leave
                // WithProject set for the next one.
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                // The filter goes on before LoadQueryParams, so the include is attached to the
                // already filtered query; with AsNoTracking the results are not tracked by this
                // context.
                IQueryable<DamSection> query = context.DamSections.AsNoTracking().Where(queryFunc);
                query = this.LoadQueryParams(query);
                // The reset comes after the include is built into the query but before ToList
                // runs, so a database exception still leaves the options cleared.
                this.ResetQueryParams();

                return query.ToList();
            }
        }

        public async Task<List<DamSection>> GetDamSectionsAsync(Expression<Func<DamSection, bool>> queryFunc)
        {
            // The using declaration disposes the ResetOnExit handle whenever the method leaves,
            // including when an await throws or is cancelled.
            using var reset = this.ResetOnExit();
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                IQueryable<DamSection> query = context.DamSections.AsNoTracking().Where(queryFunc);
                query = this.LoadQueryParams(query);
                // IsTokenNone picks the overload without a token; otherwise AsyncToken is passed
                // so the database call can be cancelled.
                List<DamSection> results = this.IsTokenNone ? await query.ToListAsync() : await query.ToListAsync(this.AsyncToken);
                this.ResetQueryParams();

                return results;
            }
        }

        public List<DamSection> GetAllDamSections()
        {
            // a => true matches every row, so this returns the whole table, with Project attached
            // if WithProject was called first.
            return this.GetDamSections(a => true);
        }

        public async Task<List<DamSection>> GetAllDamSectionsAsync()
        {
            return await this.GetDamSectionsAsync(a => true);
        }

        public List<DamSection> GetDamSectionsOfProject(int projectId)
        {
            // Filters on the project id only; a project with no dam sections gives an empty list
            // rather than null.
            return this.GetDamSections(a => a.ProjectId == projectId);
        }

        public async Task<List<DamSection>> GetDamSectionsOfProjectAsync(int projectId)
        {
            return await this.GetDamSectionsAsync(a => a.ProjectId == projectId);
        }

        /// <summary>
        /// Returns the first match or null. The filter is passed to FirstOrDefault instead of
        /// Where, but it still becomes part of the same query as the include.
        /// </summary>
        public DamSection GetDamSection(Expression<Func<DamSection, bool>> queryFunc)
        {
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                IQueryable<DamSection> query = context.DamSections.AsNoTracking().AsQueryable();
                query = this.LoadQueryParams(query);
                this.ResetQueryParams();

                return query.FirstOrDefault(queryFunc);
            }
        }

        public async Task<DamSection> GetDamSectionAsync(Expression<Func<DamSection, bool>> queryFunc)
        {
            using var reset = this.ResetOnExit();
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                IQueryable<DamSection> query = context.DamSections.AsNoTracking().AsQueryable();
                query = this.LoadQueryParams(query);
                // Nothing matching yields null, not an exception.
                DamSection result = this.IsTokenNone ? await query.FirstOrDefaultAsync(queryFunc) : await query.FirstOrDefaultAsync(queryFunc, this.AsyncToken);
                this.ResetQueryParams();

                return result;
            }
        }

        public DamSection GetDamSection(int damSectionId)
        {
            // Looks up by primary key through the expression path rather than Find, so WithProject
            // still applies here.
            return this.GetDamSection(a => a.Id == damSectionId);
        }

        public async Task<DamSection> GetDamSectionAsync(int damSectionId)
        {
            return await this.GetDamSectionAsync(a => a.Id == damSectionId);
        }

        public DamSection GetDamSection(int projectId, string damSectionName)
        {
            // Requires both project id and exact name; the same name under another project is a
            // separate dam section.
            return this.GetDamSection(a => a.ProjectId == projectId && a.Name == damSectionName);
        }

        public async Task<DamSection> GetDamSectionAsync(int projectId, string damSectionName)
        {
            return await this.GetDamSectionAsync(a => a.ProjectId == projectId && a.Name == damSectionName);
        }

        /// <summary>
        /// Tests existence by fetching the first matching entity and comparing it with null.
        /// LoadQueryParams is not called, so WithProject has no effect here apart from being
        /// cleared.
        /// </summary>
        public bool HasDamSection(Expression<Func<DamSection, bool>> queryFunc)
        {
            using var reset = this.ResetOnExit();
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                DamSection damSection = context.DamSections.AsNoTracking().FirstOrDefault(queryFunc);
                this.ResetQueryParams();

                return damSection != null;
            }
        }

        public async Task<bool> HasDamSectionAsync(Expression<Func<DamSection, bool>> queryFunc)
        {
            using var reset = this.ResetOnExit();
            if (queryFunc == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                IQueryable<DamSection> query = context.DamSections.AsNoTracking();
                // Same token choice as the other async reads: no token when IsTokenNone, otherwise
                // AsyncToken.
                DamSection damSection = this.IsTokenNone ? await query.FirstOrDefaultAsync(queryFunc) : await query.FirstOrDefaultAsync(queryFunc, this.AsyncToken);
                this.ResetQueryParams();

                return damSection != null;
            }
        }

        public bool HasDamSection(int damSectionId)
        {
            return this.HasDamSection(a => a.Id == damSectionId);
        }

        public async Task<bool> HasDamSectionAsync(int damSectionId)
        {
            return await this.HasDamSectionAsync(a => a.Id == damSectionId);
        }

        /// <summary>
        /// excludeNames is tested against the same Name that must equal damSectionName, so the
        /// result is false whenever damSectionName is listed: for project 5 and name "A",
        /// excludeNames {"A"} gives false even if that row exists, while {"B"} gives true if it
        /// does. With no extra arguments params passes an empty array and only the first two
        /// conditions matter.
        /// </summary>
        public bool HasDamSection(int projectId, string damSectionName, params string[] excludeNames)
        {
            return this.HasDamSection(a => a.ProjectId == projectId && a.Name == damSectionName && !excludeNames.Contains(a.Name));
        }

        public async Task<bool> HasDamSectionAsync(int projectId, string damSectionName, params string[] excludeNames)
        {
            return await this.HasDamSectionAsync(a => a.ProjectId == projectId && a.Name == damSectionName && !excludeNames.Contains(a.Name));
        }

        /// <summary>
        /// Inserts one dam section and returns its Id, refusing a name already used in the same
        /// project.
        /// </summary>
        public int AddDamSection(DamSection damSection)
        {
            using var reset = this.ResetOnExit();
            if (damSection == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加坝段对象为空");
            }

            // ClearRelatedProperties runs before the entity is attached, so the insert sees the
            // object as that call leaves it.
            damSection.ClearRelatedProperties();

            using (TorvetoDbContext context = this.GetContext())
            {
                // Uniqueness is per project: name X in project 1 blocks another X in project 1 but
                // not an X in project 2.
                DamSection _damSection = context.DamSections.AsNoTracking().FirstOrDefault(a => a.ProjectId == damSection.ProjectId && a.Name == damSection.Name);
                if (_damSection != null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"该项目中已经存在名称为[{damSection.Name}]的坝段");
                }

                context.Add(damSection);
                context.SaveChanges();
            }

            this.ResetQueryParams();
            // Id is read after SaveChanges, which writes a store-generated key back onto the added
            // entity.
            return damSection.Id;
        }

        /// <summary>
        /// Works like AddDamSection; the two branches differ only in whether AsyncToken is passed
        /// to AddAsync and SaveChangesAsync.
        /// </summary>
        public async Task<int> AddDamSectionAsync(DamSection damSection)
        {
            using var reset = this.ResetOnExit();
            if (damSection == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加钻孔对象为空");
            }

            damSection.ClearRelatedProperties();

            using (TorvetoDbContext context = this.GetContext())
            {
                if (this.IsTokenNone)
                {
                    DamSection _damSection = await context.DamSections.AsNoTracking().FirstOrDefaultAsync(d => d.ProjectId == damSection.ProjectId && d.Name == damSection.Name);
                    if (_damSection != null)
                    {
                        this.ResetQueryParams();
                        throw new Exception($"该项目中已经存在编号为[{damSection.Name}]的坝段");
                    }

                    await context.AddAsync(damSection);
                    await context.SaveChangesAsync();
                }
                else
                {
                    DamSection _damSection = await context.DamSections.AsNoTracking().FirstOrDefaultAsync(d => d.ProjectId == damSection.ProjectId && d.Name == damSection.Name);
                    if (_damSection != null)
                    {
                        this.ResetQueryParams();
                        throw new Exception($"该项目中已经存在编号为[{damSection.Name}]的坝段");
                    }

                    await context.AddAsync(damSection, this.AsyncToken);
                    await context.SaveChangesAsync(this.AsyncToken);
                }
            }

            this.ResetQueryParams();
            return damSection.Id;
        }

        /// <summary>
        /// Adds a batch in one SaveChanges and returns the new ids in input order.
        /// </summary>
        public List<int> AddDamSectionList(IEnumerable<DamSection> damSections)
        {
            using var reset = this.ResetOnExit();
            if (damSections == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加坝段列表为空");
            }
            // Materializes the input once, so a lazy sequence is not enumerated again by the
            // checks, the insert and the id loop.
            damSections = damSections.ToList();
            // Holds the (project id, name) pairs seen so far in this batch; HashSet.Add returns
            // false on a repeat. Example: (1, X) then (2, X) passes, while (1, X) then (1, X)
            // fails on the second.
            var names = new HashSet<(int, string)>();

            using (TorvetoDbContext context = this.GetContext())
            {
                // Every item is checked before anything is added. The first name that already
                // exists, or repeats one earlier in the list, throws and nothing is saved.
                foreach (DamSection damSection in damSections)
                {
                    damSection.ClearRelatedProperties();

                    DamSection _damSection = context.DamSections.AsNoTracking().FirstOrDefault(d => d.ProjectId == damSection.ProjectId && d.Name == damSection.Name);
                    if (_damSection != null || !names.Add((damSection.ProjectId, damSection.Name)))
                    {
                        this.ResetQueryParams();
                        throw new Exception($"数据库中已经存在编号为[{damSection.Name}]的坝段");
                    }
                }

                // The input was made a list above, so the ids collected below belong to the saved
                // entities.
                context.AddRange(damSections);
                context.SaveChanges();
            }

            // An empty input passes the check loop, saves nothing and returns an empty list.
            List<int> idList = new List<int>();
            foreach (DamSection damSection in damSections)
            {
                idList.Add(damSection.Id);
            }

            this.ResetQueryParams();
            return idList;
        }

        /// <summary>
        /// Runs the existence checks in parallel on thread-pool tasks, then adds the whole batch in
        /// one save only if every check passed; ids come back in input order.
        /// </summary>
        public async Task<List<int>> AddDamSectionListAsync(IEnumerable<DamSection> damSections)
        {
            using var reset = this.ResetOnExit();
            if (damSections == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待添加坝段列表为空");
            }

            damSections = damSections.ToList();
            var names = new HashSet<(int, string)>();
            List<Task> taskList = new List<Task>();
            foreach (DamSection damSection in damSections)
            {
                damSection.ClearRelatedProperties();
                // A name repeated within the list fails its check like one already stored.
                bool repeated = !names.Add((damSection.ProjectId, damSection.Name));

                // The repeat flag is computed on the calling thread before the task starts, so the
                // HashSet is never touched inside the tasks; each task opens its own context
                // because a DbContext cannot be used by several threads at once.
                Task task = Task.Factory.StartNew(() =>
                {
                    using (TorvetoDbContext context = this.GetContext())
                    {
                        // Each item costs one separate database query, so n items make n round
                        // trips spread over the pool.
                        DamSection _damSection = context.DamSections.AsNoTracking().FirstOrDefault(d => d.ProjectId == damSection.ProjectId && d.Name == damSection.Name);
                        if (_damSection != null || repeated)
                        {
                            this.ResetQueryParams();
                            throw new Exception($"数据库中已经存在编号为[{damSection.Name}]的坝段");
                        }
                    }
                });
                taskList.Add(task);
            }

            // WaitAll waits for every task and gathers their exceptions into one
            // AggregateException; with (1, X) and (1, X) the second task throws and nothing is
            // saved.
            try
            {
                if (this.IsTokenNone)
                {
                    Task.WaitAll(taskList.ToArray());
                }
                else
                {
                    // When a token is given, a cancelled wait throws OperationCanceledException
                    // rather than an AggregateException; ResetOnExit resets the options then.
                    Task.WaitAll(taskList.ToArray(), this.AsyncToken);
                }
            }
            catch (AggregateException e)
            {
                // Options are cleared before rethrowing so the accessor can be reused after a
                // failed batch.
                this.ResetQueryParams();
                throw e;
            }

            // A new context is opened for the insert because each checking context was disposed
            // inside its task.
            using (TorvetoDbContext context = this.GetContext())
            {
                if (this.IsTokenNone)
                {
                    await context.AddRangeAsync(damSections);
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.AddRangeAsync(damSections, this.AsyncToken);
                    await context.SaveChangesAsync(this.AsyncToken);
                }
            }

            List<int> idList = new List<int>();
            foreach (DamSection damSection in damSections)
            {
                idList.Add(damSection.Id);
            }

            this.ResetQueryParams();
            return idList;
        }

        /// <summary>
        /// Loads the tracked entity chosen by damSectionId, applies newDamSection to it and saves;
        /// throws when no row has that id.
        /// </summary>
        public void UpdateDamSection(int damSectionId, DamSection newDamSection)
        {
            using var reset = this.ResetOnExit();
            if (newDamSection == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待更新坝段为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                // Find returns a tracked entity, looking in the context first and then the
                // database, so SaveChanges writes only the properties that changed.
                DamSection damSection = context.DamSections.Find(damSectionId);
                if (damSection == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的坝段：id={damSectionId}");
                }

                damSection.UpdatePropertiesFrom(newDamSection);
                damSection.ClearRelatedProperties();

                context.SaveChanges();
                this.ResetQueryParams();
            }
        }

        public async Task UpdateDamSectionAsync(int damSectionId, DamSection newDamSection)
        {
            using var reset = this.ResetOnExit();
            if (newDamSection == null)
            {
                this.ResetQueryParams();
                throw new ArgumentNullException("输入的待更新坝段为空");
            }

            using (TorvetoDbContext context = this.GetContext())
            {
                DamSection damSection;
                if (this.IsTokenNone)
                {
                    damSection = await context.DamSections.FindAsync(damSectionId);
                }
                else
                {
                    // The token overload of FindAsync takes the key values as an object array.
                    damSection = await context.DamSections.FindAsync(new object[] { damSectionId }, this.AsyncToken);
                }

                if (damSection == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的坝段：id={damSectionId}");
                }

                damSection.UpdatePropertiesFrom(newDamSection);
                damSection.ClearRelatedProperties();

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

        /// <summary>
        /// Deletes the dam section and the boreholes whose parent is this dam section in one
        /// SaveChanges, which EF Core runs in a single transaction by default, so either both are
        /// removed or neither.
        /// </summary>
        public void RemoveDamSection(int damSectionId)
        {
            using var reset = this.ResetOnExit();
            using (TorvetoDbContext context = this.GetContext())
            {
                DamSection damSection = context.DamSections.Find(damSectionId);
                if (damSection == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的坝段：id={damSectionId}");
                }

                context.DamSections.Remove(damSection);

                // Boreholes are matched by ParentType and ParentId, so they are loaded and removed
                // explicitly here; boreholes of another parent type that share the same id are not
                // touched.
                TorvetoBorehole[] boreholes = context.TorvetoBoreholes.Where(b => b.ParentType == BoreholeParentType.DamSection && b.ParentId == damSectionId).ToArray();
                if (boreholes.Length > 0)
                {
                    context.TorvetoBoreholes.RemoveRange(boreholes);
                }

                context.SaveChanges();
                this.ResetQueryParams();
            }
        }

        public async Task RemoveDamSectionAsync(int damSectionId)
        {
            using var reset = this.ResetOnExit();
            using (TorvetoDbContext context = this.GetContext())
            {
                DamSection damSection;
                if (this.IsTokenNone)
                {
                    damSection = await context.DamSections.FindAsync(damSectionId);
                }
                else
                {
                    damSection = await context.DamSections.FindAsync(new object[] { damSectionId }, this.AsyncToken);
                }

                if (damSection == null)
                {
                    this.ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的坝段：id={damSectionId}");
                }

                context.DamSections.Remove(damSection);

                TorvetoBorehole[] boreholes;
                if (this.IsTokenNone)
                {
                    // Same query as the token branch below; only the ToArrayAsync overload
                    // differs.
                    boreholes = await context.TorvetoBoreholes.Where(b => b.ParentType == BoreholeParentType.DamSection && b.ParentId == damSectionId).ToArrayAsync();
                }
                else
                {
                    boreholes = await context.TorvetoBoreholes.Where(b => b.ParentType == BoreholeParentType.DamSection && b.ParentId == damSectionId).ToArrayAsync(this.AsyncToken);
                }
                if (boreholes != null && boreholes.Length > 0)
                {
                    context.TorvetoBoreholes.RemoveRange(boreholes);
                }

                if (this.IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(this.AsyncToken);
                }
                // Reached only when the save succeeds; on an exception the ResetOnExit handle is
                // still disposed.
                this.ResetQueryParams();
            }
        }
    }
}
