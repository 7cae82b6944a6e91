/*
 * One design section of a borehole, holding its length and grouting pressure, tied to the borehole
 * through ParentId.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class DesignTorvetoSection : ADbBase
    {
        #region 关系性
        public int ParentId { get; set; }
        public TorvetoBorehole Borehole { get; set; }
        #endregion

        #region 自有属性
        public double SectionLength { get; set; }
        public double Pressure { get; set; }
        #endregion
    }
}
