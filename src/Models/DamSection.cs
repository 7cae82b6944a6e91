/*
 * A named dam section owned by one project through ProjectId. A borehole can name it as its
 * parent.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class DamSection : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        #endregion

        #region 关系性
        public int ProjectId { get; set; }
        public Project Project { get; set; }
        #endregion
    }
}
