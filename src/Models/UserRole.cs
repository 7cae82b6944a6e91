using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class UserRole : ADbBase
    {
        #region 主体性
        #endregion

        #region 自有属性
        /// <summary>
        /// UserId is a long while the other keys are int, and no user table is mapped in
        /// TorvetoDbContext.
        /// </summary>
        public long UserId { get; set; }
        public int RoleId { get; set; }
        public int ProjectId { get; set; }
        #endregion

        #region 关系性
        public Role Role { get; set; }
        public Project Project { get; set; }
        #endregion
    }
}
