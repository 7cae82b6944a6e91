/*
 * Reads the database metadata row with the highest Version, either synchronously or
 * asynchronously. Each call opens its own context from GetContext and disposes it when done.
 * WithCancellationToken stores a token that only the async read passes to EF Core.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using IxdaVel.TeltaTor.Models;
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Accessors
{
    public class MetaAccessor : Accessor<MetaAccessor, Meta>
    {
        /// <summary>
        /// Returns the same accessor so the token can be set in a chain just before GetMetaAsync.
        /// </summary>
        public override MetaAccessor WithCancellationToken(CancellationToken token)
        {
            AsyncToken = token;
            return this;
        }

        /// <summary>
        /// 获取数据库元数据
        /// </summary>
        /// <returns></returns>
        public Meta GetMeta()
        {
            using (TorvetoDbContext context = GetContext())
            {
                // Sorting by Version ascending and taking the last row yields the newest metadata;
                // an empty Meta table gives null.
                return context.Meta
                    .AsNoTracking()
                    .OrderBy(m => m.Version)
                    .LastOrDefault();
            }
        }

        /// <summary>
        /// 异步获取数据库元数据
        /// </summary>
        /// <returns></returns>
        public async Task<Meta> GetMetaAsync()
        {
            // Declared before the context, so it is disposed after the context on every exit path,
            // including an awaited cancellation.
            using var reset = ResetOnExit();
            using (TorvetoDbContext context = GetContext())
            {
                // Picks the overload without a token unless a token was set with
                // WithCancellationToken.
                if (IsTokenNone)
                {
                    return await context.Meta
                        .AsNoTracking()
                        .OrderBy(m => m.Version)
                        .LastOrDefaultAsync();
                }
                else
                {
                    return await context.Meta
                        .AsNoTracking()
                        .OrderBy(m => m.Version)
                        .LastOrDefaultAsync(AsyncToken);
                }
            }
        }
    }
}
