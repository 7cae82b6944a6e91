/*
 * Gives every mapped entity an int key, a byte status and a UTC creation time, plus reflection
 * helpers. UpdatePropertiesFrom copies values between two instances of the same runtime type, and
 * ClearRelatedProperties sets navigation properties to null. SoftDelete only marks the entity by
 * changing Status; saving the change is left to the caller.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Linq;

namespace IxdaVel.TeltaTor.Base
{
    /// <summary>
    /// 数据库实体抽象基类
    /// </summary>
    public abstract class ADbBase
    {
        /// <summary>
        /// 有效状态
        /// </summary>
        public const int STATUS_ALIVE = 1;
        /// <summary>
        /// 失效状态
        /// </summary>
        public const int STATUS_DELETE = 0;
        /// <summary>
        /// 主键Id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public byte Status { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// 更新该模型的属性
        /// </summary>
        /// <param name="other"></param>
        /// <param name="excludeProperties"></param>
        public virtual void UpdatePropertiesFrom(ADbBase other, params string[] excludeProperties)
        {
            // Both objects must have exactly the same runtime type, or nothing is copied. A null
            // other throws on the GetType call.
            if (!GetType().Equals(other.GetType()))
                return;

            // Only public properties with both a getter and a setter are copied, so computed ones
            // such as Photo.BoreholeCode are skipped. Id, Status and CreateTime are never copied.
            // Navigation properties are copied as references.
            var properties = other.GetType().GetProperties()
                .Where(p => p.CanRead && p.CanWrite)
                .Where(p => p.Name != "Id")
                .Where(p => p.Name != "Status")
                .Where(p => p.Name != "CreateTime");

            foreach (var prop in properties)
            {
                // Example: photo.UpdatePropertiesFrom(other, "Url") copies ParentId and Borehole
                // but leaves Url unchanged.
                if (excludeProperties != null && excludeProperties.Contains(prop.Name))
                    continue;

                var theProp = GetType().GetProperty(prop.Name);
                if (theProp != null)
                    theProp.SetValue(this, prop.GetValue(other));
            }
        }
        /// <summary>
        /// 清除该模型关联的其他表数据
        /// </summary>
        public virtual void ClearRelatedProperties()
        {
            ClearRelatedProperty(typeof(ADbBase));
            ClearRelatedCollectionProperty(typeof(ADbBase));
        }
        /// <summary>
        /// 修改状态为失效 代表着软删除
        /// </summary>
        public void SoftDelete()
        {
            this.Status = STATUS_DELETE;
        }
        private void ClearRelatedProperty(Type propType)
        {
            // Matches properties whose declared type derives directly from ADbBase, that is, whose
            // BaseType is exactly ADbBase.
            var props = GetType().GetProperties()
                .Where(p => p.PropertyType.BaseType.Equals(propType));

            foreach (var prop in props)
            {
                prop.SetValue(this, null);
            }
        }
        private void ClearRelatedCollectionProperty(Type propType)
        {
            // Matches generic properties with any type argument that derives directly from
            // ADbBase, such as Project.UserRoles as List<UserRole>. The list is set to null, not
            // emptied.
            var props = GetType().GetProperties()
                .Where(p => p.PropertyType.IsGenericType)
                .Where(p => p.PropertyType.GetGenericArguments().Any(g => g.BaseType == propType));

            foreach (var prop in props)
            {
                prop.SetValue(this, null);
            }
        }
    }
}
