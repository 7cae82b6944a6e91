/*
 * Gives query, add, update and remove operations for Photo rows, each in a synchronous and an
 * asynchronous form. Options set through WithBorehole and WithCancellationToken are kept in
 * instance state. LoadQueryParams applies them to a query, and ResetQueryParams clears them, so an
 * option covers only the next call and must be set just before it. Every operation creates a fresh
 * context from GetContext and disposes it before returning. Because the options are fields,
 * overlapping calls on one accessor share them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using IxdaVel.TeltaTor.Models;
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Accessors
{
    [Obsolete("钻孔照片表单已被废弃")]
    public class PhotoAccessor : Accessor<PhotoAccessor, Photo>
    {
        #region Query Params
        /// <summary>
        /// Set by WithBorehole, read by LoadQueryParams and cleared by ResetQueryParams; false
        /// means photos load without their borehole.
        /// </summary>
        private bool _loadBorehole = false;
        #endregion Query Params
        /// <summary>
        /// Adds the Borehole include only when requested and otherwise returns the query unchanged.
        /// Callers apply it after their filter, so the filter and the include go out as one query.
        /// </summary>
        protected override IQueryable<Photo> LoadQueryParams(IQueryable<Photo> query)
        {
            if (_loadBorehole)
            {
                query = query.Include(p => p.Borehole);
            }

            return query;
        }

        /// <summary>
        /// The base options are cleared first, then this class's flag, so no option from one call
        /// carries into the next.
        /// </summary>
        protected override void ResetQueryParams()
        {
            base.ResetQueryParams();
            _loadBorehole = false;
        }

        /// <summary>
        /// A new context is built on each call and callers dispose it in using blocks, so no
        /// context or tracked entity outlives one operation.
        /// </summary>
        protected override TorvetoDbContext GetContext()
        {
            return new TorvetoDbContext();
        }

        /// <summary>
        /// Returns this so the token can be chained before an async call; synchronous methods
        /// ignore it.
        /// </summary>
        public override PhotoAccessor WithCancellationToken(CancellationToken token)
        {
            AsyncToken = token;
            return this;
        }

        /// <summary>
        /// 在查询中加载钻孔信息
        /// </summary>
        /// <returns></returns>
        public PhotoAccessor WithBorehole()
        {
            // Lasts only until the next operation finishes, because every operation calls
            // ResetQueryParams.
            _loadBorehole = true;
            return this;
        }

        /// <summary>
        /// 根据查询表达式获取满足条件的照片对象列表
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>满足条件的照片对象列表</returns>
        public List<Photo> GetPhotos(Expression<Func<Photo, bool>> queryFunc)
        {
            // Options are cleared before throwing, so a WithBorehole set for this call does not
            // leak into the next one.
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }
            using (TorvetoDbContext context = GetContext())
            {
                // Rows are read with AsNoTracking, so changing the returned photos saves nothing;
                // changes go through UpdatePhoto.
                var query = context.Photos.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);

                // The query is already built with its include, so clearing the options here does
                // not change it. Because this synchronous method has no reset guard, clearing
                // before ToList also leaves the state clean if ToList throws.
                ResetQueryParams();
                return query.ToList();
            }
        }
        
        /// <summary>
        /// 根据查询表达式异步获取满足条件的照片对象列表
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>满足条件的照片对象列表</returns>
        public async Task<List<Photo>> GetPhotosAsync(Expression<Func<Photo, bool>> queryFunc)
        {
            // Disposed when the method exits, so options are reset even if the null check throws
            // or the await fails.
            using var reset = ResetOnExit();
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }
            using (TorvetoDbContext context = GetContext())
            {
                var query = context.Photos.AsNoTracking().Where(queryFunc);
                query = LoadQueryParams(query);

                // Parameters are reset only after the await; after a cancellation or query failure
                // ResetOnExit resets them.
                var result = IsTokenNone ? await query.ToListAsync() : await query.ToListAsync(AsyncToken);

                ResetQueryParams();
                return result;
            }
        }
        
        /// <summary>
        /// 获取数据库中的所有照片对象
        /// </summary>
        /// <returns>满足条件的照片对象列表</returns>
        public List<Photo> GetAllPhotos() => GetPhotos(p => true);
        
        /// <summary>
        /// 异步获取数据库中的所有照片对象
        /// </summary>
        /// <returns>满足条件的照片对象列表</returns>
        public async Task<List<Photo>> GetAllPhotosAsync()
        {
            // The always-true predicate returns every photo row, with boreholes included if
            // WithBorehole was called first.
            return await GetPhotosAsync(p => true);
        }
        
        /// <summary>
        /// 获取指定钻孔的照片对象
        /// </summary>
        /// <param name="boreholeId">钻孔id值</param>
        /// <returns>满足条件的照片对象列表</returns>
        public List<Photo> GetPhotosOfBorehole(int boreholeId) => GetPhotos(p => p.ParentId == boreholeId);
        
        /// <summary>
        /// 异步获取指定钻孔的照片对象
        /// </summary>
        /// <param name="boreholeId">钻孔id值</param>
        /// <returns>满足条件的照片对象列表</returns>
        public async Task<List<Photo>> GetPhotosOfBoreholeAsync(int boreholeId)
        {
            // Matches on ParentId; a borehole id with no photos yields an empty list, not null.
            return await GetPhotosAsync(p => p.ParentId == boreholeId);
        }

        /// <summary>
        /// 根据查询表达式获取一个满足条件的照片对象
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>满足条件的照片对象</returns>
        public Photo GetPhoto(Expression<Func<Photo, bool>> queryFunc)
        {
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }
            using (TorvetoDbContext context = GetContext())
            {
                // Unlike GetPhotos, the predicate is applied inside FirstOrDefault after the
                // include instead of through Where. No ordering is set, so when several rows
                // match, the database decides which one is first; no match gives null.
                var query = context.Photos.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);

                // As in GetPhotos, the options are cleared before the query runs, so a failure in
                // FirstOrDefault leaves no option set.
                ResetQueryParams();
                return query.FirstOrDefault(queryFunc);
            }
        }
        
        /// <summary>
        /// 根据查询表达式异步获取一个满足条件的照片对象
        /// </summary>
        /// <param name="queryFunc">查询表达式</param>
        /// <returns>满足条件的照片对象</returns>
        public async Task<Photo> GetPhotoAsync(Expression<Func<Photo, bool>> queryFunc)
        {
            using var reset = ResetOnExit();
            if (queryFunc == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("查询表达式为空");
            }
            using (TorvetoDbContext context = GetContext())
            {
                var query = context.Photos.AsNoTracking().AsQueryable();
                query = LoadQueryParams(query);

                // As in the list query, a thrown exception here is reset by ResetOnExit.
                var result = IsTokenNone ? await query.FirstOrDefaultAsync(queryFunc) 
                                        : await query.FirstOrDefaultAsync(queryFunc, AsyncToken);

                ResetQueryParams();
                return result;
            }
        }
        
        /// <summary>
        /// 根据照片id值获取指定的照片对象
        /// </summary>
        /// <param name="photoId">照片id值</param>
        /// <returns>查询到的照片对象</returns>
        public Photo GetPhoto(int photoId) => GetPhoto(p => p.Id == photoId);
        
        /// <summary>
        /// 异步根据照片id值获取指定的照片对象
        /// </summary>
        /// <param name="photoId">照片id值</param>
        /// <returns>查询到的照片对象</returns>
        public async Task<Photo> GetPhotoAsync(int photoId)
        {
            // The id predicate matches at most the one row with that key, or returns null when the
            // id is absent.
            return await GetPhotoAsync(p => p.Id == photoId);
        }
        
        /// <summary>
        /// 向数据库中添加或插入新的照片对象
        /// </summary>
        /// <param name="photo">新的照片对象</param>
        /// <returns>插入的照片对象的id</returns>
        public int AddPhoto(Photo photo)
        {
            // Add and save run on a new context; the reset guard covers the paths that exit
            // through an exception.
            using var reset = ResetOnExit();
            if (photo == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加照片对象为空");
            }
            // 清空对象的关联属性
            photo.ClearRelatedProperties();
            
            using (TorvetoDbContext context = GetContext())
            {
                // Add marks the photo as Added, and SaveChanges inserts it; a store-generated key
                // is written back into photo.Id.
                context.Add(photo);
                context.SaveChanges();
            }

            ResetQueryParams();
            // Read after SaveChanges, so it is the key the database assigned, not the value passed
            // in.
            return photo.Id;
        }
        
        /// <summary>
        /// 异步向数据库中添加或插入新的照片对象
        /// </summary>
        /// <param name="photo">新的照片对象</param>
        /// <returns>插入的照片对象的id</returns>
        public async Task<int> AddPhotoAsync(Photo photo)
        {
            using var reset = ResetOnExit();
            if (photo == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加照片对象为空");
            }
            // 清空对象的关联属性
            photo.ClearRelatedProperties();
            
            using (TorvetoDbContext context = GetContext())
            {
                if (IsTokenNone)
                {
                    // Uses the token-free overloads unless a token was set; both branches add and
                    // then save.
                    await context.AddAsync(photo);
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.AddAsync(photo, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }
            }

            ResetQueryParams();
            return photo.Id;
        }

        /// <summary>
        /// 向数据库中添加或插入多个新的照片对象
        /// </summary>
        /// <param name="photos">照片对象列表</param>
        /// <returns>插入的照片对象id列表</returns>
        public List<int> AddPhotoList(IEnumerable<Photo> photos)
        {
            using var reset = ResetOnExit();
            if (photos == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加照片列表为空");
            }
            // Materialized once so the same Photo instances are cleared, added and then read for
            // their ids. An empty sequence adds nothing and returns an empty list.
            photos = photos.ToList();

            using (TorvetoDbContext context = GetContext())
            {
                // As in AddPhoto, related properties are cleared, so only the photos are added.
                foreach (var photo in photos)
                    photo.ClearRelatedProperties();
                // All photos are added to one context and written by a single SaveChanges call.
                context.AddRange(photos);
                context.SaveChanges();
            }

            ResetQueryParams();
            // Ids come from the list made above, so a lazily generated sequence gives the saved
            // ids.
            return photos.Select(p => p.Id).ToList();
        }

        /// <summary>
        /// 异步向数据库中添加或插入多个新的照片对象
        /// </summary>
        /// <param name="photos">照片对象列表</param>
        /// <returns>插入的照片对象id列表</returns>
        public async Task<List<int>> AddPhotoListAsync(IEnumerable<Photo> photos)
        {
            using var reset = ResetOnExit();
            if (photos == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待添加照片列表为空");
            }
            // Same single materialization as AddPhotoList, so the ids come from the objects EF
            // updated.
            photos = photos.ToList();

            using (TorvetoDbContext context = GetContext())
            {
                // Related properties are cleared before the photos are attached, as in
                // AddPhotoList.
                foreach (var photo in photos)
                    photo.ClearRelatedProperties();
                if (IsTokenNone)
                {
                    await context.AddRangeAsync(photos);
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.AddRangeAsync(photos, AsyncToken);
                    await context.SaveChangesAsync(AsyncToken);
                }
            }

            ResetQueryParams();
            // The same list is read again, so the saved ids come back.
            return photos.Select(p => p.Id).ToList();
        }
        
        /// <summary>
        /// 根据指定的照片id值更新照片对象信息（通过传入的新对象）
        /// </summary>
        public void UpdatePhoto(int photoId, Photo newPhoto)
        {
            using var reset = ResetOnExit();
            if (newPhoto == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新照片对象为空");
            }

            using (TorvetoDbContext context = GetContext())
            {
                // Find returns a tracked entity, unlike the AsNoTracking reads, so SaveChanges
                // detects the property changes made below.
                var photo = context.Photos.Find(photoId);
                if (photo == null)
                {
                    ResetQueryParams();
                    // A missing id throws a general Exception carrying the id in its message;
                    // options are cleared first.
                    throw new Exception(string.Format("数据库中找不到指定的照片对象：id={0}", photoId));
                }
                
                // 用新数据覆写照片对象
                photo.UpdatePropertiesFrom(newPhoto);
                // Runs after the copy, so whatever the copy put into related properties is cleared
                // before saving.
                photo.ClearRelatedProperties();
                
                // Writes the changes tracked on the found entity; newPhoto itself is never
                // attached to the context.
                context.SaveChanges();
            }
            
            ResetQueryParams();
        }
        
        /// <summary>
        /// 异步根据指定的照片id值更新照片对象信息（通过传入的新对象）
        /// </summary>
        public async Task UpdatePhotoAsync(int photoId, Photo newPhoto)
        {
            using var reset = ResetOnExit();
            if (newPhoto == null)
            {
                ResetQueryParams();
                throw new ArgumentNullException("输入的待更新照片对象为空");
            }

            using (TorvetoDbContext context = GetContext())
            {
                Photo photo;
                if (IsTokenNone)
                {
                    photo = await context.Photos.FindAsync(photoId);
                }
                else
                {
                    // The token overload of FindAsync takes the key values as an object array.
                    photo = await context.Photos.FindAsync(new object[] { photoId }, AsyncToken);
                }

                if (photo == null)
                {
                    ResetQueryParams();
                    throw new Exception(string.Format("数据库中找不到指定的照片对象：id={0}", photoId));
                }
                
                // 用新数据覆写照片对象
                photo.UpdatePropertiesFrom(newPhoto);
                photo.ClearRelatedProperties();
                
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
        
        /// <summary>
        /// 根据指定的照片id移除数据库中的照片对象
        /// </summary>
        /// <param name="photoId">照片id值</param>
        public void RemovePhoto(int photoId)
        {
            using var reset = ResetOnExit();
            using (TorvetoDbContext context = GetContext())
            {
                // Loads the row by key first; a missing id throws instead of being ignored.
                var photo = context.Photos.Find(photoId);
                if (photo == null)
                {
                    ResetQueryParams();
                    throw new Exception(string.Format("数据库中找不到指定的照片对象，id={0}", photoId));
                }
                
                // Remove marks the tracked entity as Deleted; SaveChanges issues the delete.
                context.Photos.Remove(photo);
                context.SaveChanges();
            }
            
            ResetQueryParams();
        }

        /// <summary>
        /// 根据指定的照片id异步移除数据库中的照片对象
        /// </summary>
        /// <param name="photoId">照片id值</param>
        public async Task RemovePhotoAsync(int photoId)
        {
            using var reset = ResetOnExit();
            using (TorvetoDbContext context = GetContext())
            {
                Photo photo;
                if (IsTokenNone)
                {
                    photo = await context.Photos.FindAsync(photoId);
                }
                else
                {
                    // Uses the same key-array overload as UpdatePhotoAsync when a token is set.
                    photo = await context.Photos.FindAsync(new object[] { photoId }, AsyncToken);
                }

                if (photo == null)
                {
                    ResetQueryParams();
                    throw new Exception(string.Format("数据库中找不到指定的照片对象，id={0}", photoId));
                }

                // Deletion is only marked here; it happens in whichever SaveChangesAsync branch
                // runs next.
                context.Photos.Remove(photo);
                if (IsTokenNone)
                {
                    await context.SaveChangesAsync();
                }
                else
                {
                    await context.SaveChangesAsync(AsyncToken);
                }
            }
            
            // Reached only after a successful save; failures are reset by the guard declared at
            // the top.
            ResetQueryParams();
        }
    }
}
