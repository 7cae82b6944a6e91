/*
 * Reads, adds and removes adit control point records, opening a new database context for each
 * operation. Query options are set on the accessor by fluent calls such as WithAdit and
 * WithCancellationToken before an operation. LoadQueryParams applies them, and ResetQueryParams
 * clears them afterwards, so each set of options serves one call. Adds first confirm that every
 * point's AditId names an existing adit, then insert them all in one save and return their ids.
 * Removals confirm the adit exists and then delete its points.
 */
using System;
using System.Threading;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using IxdaVel.TeltaTor.Models;
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// Options live on the instance until an operation resets them, so calls running at the same
    /// time on one instance share them.
    /// </summary>
    public class AditControlPointAccessor : Accessor<AditControlPointAccessor, AditControlPoint>
    {
        /// <summary>
        /// Set by WithAdit, read by LoadQueryParams and cleared by ResetQueryParams.
        /// </summary>
        private bool _loadAdit = false;

        /// <summary>
        /// Returns this so it chains with the other options, for example
        /// accessor.WithAdit().WithCancellationToken(t).GetControlPointsAsync(f).
        /// </summary>
        public override AditControlPointAccessor WithCancellationToken(CancellationToken token)
        {
            AsyncToken = token;
            return this;
        }

        /// <summary>
        /// Without WithAdit, the Adit navigation of the returned points is not loaded.
        /// </summary>
        protected override IQueryable<AditControlPoint> LoadQueryParams(IQueryable<AditControlPoint> query)
        {
            if (_loadAdit) {
                query = query.Include(p => p.Adit);
            }
            return query;
        }

        protected override void ResetQueryParams()
        {
            // The base reset runs first, then the flag kept by this class is cleared.
            base.ResetQueryParams();
            _loadAdit = false;
        }

        public AditControlPointAccessor WithAdit()
        {
            _loadAdit = true;
            return this;
        }

        /// <summary>
        /// The filter runs in the database. AsNoTracking returns detached entities, so later edits
        /// to them are not saved by this context.
        /// </summary>
        public List<AditControlPoint> GetControlPoints(Expression<Func<AditControlPoint, bool>> queryFunc)
        {
            if (queryFunc == null) {
                ResetQueryParams();
                throw new ArgumentNullException(nameof(queryFunc));
            }

            using (TorvetoDbContext context = GetContext()) {
                IQueryable<AditControlPoint> query = context.AditControlPoints.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);
                // Resetting before ToList is harmless because the Include is already part of the
                // query expression.
                ResetQueryParams();
                return query.ToList();
            }
        }

        public async Task<List<AditControlPoint>> GetControlPointsAsync(Expression<Func<AditControlPoint, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc == null) {
                ResetQueryParams();
                throw new ArgumentNullException(nameof(queryFunc));
            }

            using (TorvetoDbContext context = GetContext()) {
                IQueryable<AditControlPoint> query = context.AditControlPoints.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);
                List<AditControlPoint> results = IsTokenNone ? await query.ToListAsync() : await query.ToListAsync(AsyncToken);
                // The async form resets only after the results arrive, so the options stay set
                // while the query is awaited; ResetOnExit resets them if it throws.
                ResetQueryParams();
                return results;
            }
        }

        /// <summary>
        /// For example, aditId 3 returns every point whose AditId is 3, or an empty list if it has
        /// none.
        /// </summary>
        public List<AditControlPoint> GetControlPointsOfAdit(int aditId)
            => GetControlPoints(p => p.AditId == aditId);

        public async Task<List<AditControlPoint>> GetControlPointsOfAditAsync(int aditId)
        {
            return await GetControlPointsAsync(p => p.AditId == aditId);
        }

        /// <summary>
        /// Adits are checked one query per point. If any is missing, the method throws before
        /// AddRange, so none of the points are inserted.
        /// </summary>
        public List<int> AddControlPointList(IEnumerable<AditControlPoint> controlPoints)
        {
            using var reset = ResetOnExit();
            if (controlPoints == null) {
                ResetQueryParams();
                throw new ArgumentNullException(nameof(controlPoints));
            }
            // Materializing the list makes the loop, AddRange and the final Select see the same
            // objects. A lazy sequence could yield new objects, and their ids would not be the
            // saved ones.
            controlPoints = controlPoints.ToList();

            using (TorvetoDbContext context = GetContext()) {
                foreach (AditControlPoint p in controlPoints) {
                    p.ClearRelatedProperties();
                    Adit adit = context.Adits.AsNoTracking().FirstOrDefault(a => a.Id == p.AditId);
                    if (adit == null) {
                        ResetQueryParams();
                        throw new Exception($"该项目中不存在Id={p.AditId}的灌浆平硐");
                    }
                }
                context.AddRange(controlPoints);
                context.SaveChanges();
            }

            ResetQueryParams();
            // The ids are read after SaveChanges, from the same instances that were added.
            return controlPoints.Select(p => p.Id).ToList();
        }

        public async Task<List<int>> AddControlPointListAsync(IEnumerable<AditControlPoint> controlPoints)
        {
            using var reset = ResetOnExit();
            if (controlPoints == null) {
                ResetQueryParams();
                throw new ArgumentNullException(nameof(controlPoints));
            }
            controlPoints = controlPoints.ToList();
            // Each check runs in its own task with its own context, because a context is not meant
            // for concurrent use.
            List<Task> taskList = new List<Task>();

            foreach (AditControlPoint p in controlPoints) {
                p.ClearRelatedProperties();
                Task t = Task.Factory.StartNew(() => {
                    using (TorvetoDbContext context = GetContext()) {
                        Adit adit = context.Adits.AsNoTracking().FirstOrDefault(a => a.Id == p.AditId);
                        if (adit == null) {
                            ResetQueryParams();
                            // An exception thrown here reaches the caller wrapped in the
                            // AggregateException from WaitAll.
                            throw new Exception($"该项目中不存在Id={p.AditId}的灌浆平硐");
                        }
                    }
                });
                taskList.Add(t);
            }

            try {
                if (IsTokenNone) {
                    Task.WaitAll(taskList.ToArray());
                } else {
                    // When cancelled, this wait throws OperationCanceledException, which the
                    // AggregateException handler below does not catch; ResetOnExit resets then.
                    Task.WaitAll(taskList.ToArray(), AsyncToken);
                }
            } catch (AggregateException e) {
                ResetQueryParams();
                // Rethrows the AggregateException, which holds one inner exception per missing
                // adit.
                throw e;
            }

            // Insertion starts only after every check has finished without error.
            using (TorvetoDbContext context = GetContext()) {
                if (IsTokenNone) {
                    await context.AddRangeAsync(controlPoints);
                    await context.SaveChangesAsync();
                } else {
                    await context.AddRangeAsync(controlPoints, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }
            }

            ResetQueryParams();
            return controlPoints.Select(p => p.Id).ToList();
        }

        public void RemoveControlPointsOfAdit(int aditId)
        {
            using var reset = ResetOnExit();
            using (TorvetoDbContext context = GetContext()) {
                // Find looks at entities the context already tracks before it queries the
                // database.
                Adit adit = context.Adits.Find(aditId);
                if (adit == null) {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆平硐：Id={aditId}");
                }
                // These points are tracked, which RemoveRange needs to mark them deleted. If there
                // are none, SaveChanges has nothing to write.
                IQueryable<AditControlPoint> points = context.AditControlPoints.Where(p => p.AditId == aditId);
                context.RemoveRange(points);
                context.SaveChanges();
                ResetQueryParams();
            }
        }

        public async Task RemoveControlPointsOfAditAsync(int aditId)
        {
            using var reset = ResetOnExit();
            using (TorvetoDbContext context = GetContext()) {
                Adit adit = IsTokenNone ? await context.Adits.FindAsync(aditId) : await context.Adits.FindAsync(new object[] { aditId }, AsyncToken);
                if (adit == null) {
                    ResetQueryParams();
                    throw new Exception($"数据库中找不到指定的灌浆平硐：Id={aditId}");
                }
                AditControlPoint[] points = IsTokenNone ? await context.AditControlPoints.Where(p => p.AditId == aditId).ToArrayAsync() : await context.AditControlPoints.Where(p => p.AditId == aditId).ToArrayAsync(AsyncToken);
                // Skips RemoveRange when the adit has no points. SaveChanges still runs, with
                // nothing to save.
                if (points != null && points.Length > 0) {
                    context.AditControlPoints.RemoveRange(points);
                }
                if (IsTokenNone) {
                    await context.SaveChangesAsync();
                } else {
                    await context.SaveChangesAsync(AsyncToken);
                }
                ResetQueryParams();
            }
        }
    }
}
