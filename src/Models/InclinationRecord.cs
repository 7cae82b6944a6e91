/*
 * An inclination record attached to one borehole through ParentId.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class InclinationRecord : ADbBase
    {
        #region 关系性
        public int ParentId { get; set; }
        public TorvetoBorehole Borehole { get; set; }
        #endregion
    }
}
