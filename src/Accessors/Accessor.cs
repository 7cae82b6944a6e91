using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxdaVel.TeltaTor.Accessors
{
    /// <summary>
    /// 检索器的超类
    /// </summary>
    /// <typeparam name="TAccessor"></typeparam>
    /// <typeparam name="TModel"></typeparam>
    public abstract class Accessor<TAccessor, TModel>
        where TAccessor : class
        where TModel : ADbBase
    {
        /// <summary>
        /// 异步请求标识
        /// </summary>
        protected CancellationToken AsyncToken { get; set; } = CancellationToken.None;
        /// <summary>
        /// 是否无异步请求标识
        /// </summary>
        protected bool IsTokenNone => AsyncToken == CancellationToken.None;
        /// <summary>
        /// 设置异步请求标识<br/>
        /// 需要注意的是，该方法会修改并返回发起调用的检索器
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public abstract TAccessor WithCancellationToken(CancellationToken token);

        /// <summary>
        /// 获取数据库操作上下文
        /// </summary>
        /// <returns></returns>
        protected virtual TorvetoDbContext GetContext()
        {
            // Each call returns a new context that the caller must dispose; it uses whatever
            // static connection is current.
            return new TorvetoDbContext();
        }

        /// <summary>
        /// Subclasses add their filters here; the base class applies none.
        /// </summary>
        protected virtual IQueryable<TModel> LoadQueryParams(IQueryable<TModel> query)
        {
            return query;
        }

        protected virtual void ResetQueryParams()
        {
            // After this the accessor has no cancellation token, and IsTokenNone is true.
            this.AsyncToken = CancellationToken.None;
        }

        /// <summary>
        /// Declared with using at the start of a public method, it resets the options however that
        /// method ends: by returning, by throwing or by being cancelled.
        /// </summary>
        protected IDisposable ResetOnExit()
        {
            return new QueryParamsReset(this);
        }

        private sealed class QueryParamsReset : IDisposable
        {
            private readonly Accessor<TAccessor, TModel> _accessor;

            public QueryParamsReset(Accessor<TAccessor, TModel> accessor)
            {
                _accessor = accessor;
            }

            public void Dispose()
            {
                _accessor.ResetQueryParams();
            }
        }

        /// <summary>
        /// Keeps input order and duplicates; a null models throws.
        /// </summary>
        protected virtual List<int> GetIdList(IEnumerable<ADbBase> models)
        {
            var idList = new List<int>();
            foreach (var model in models)
                idList.Add(model.Id);

            return idList;
        }
    }
}
