/*
 * Photo record tied to a borehole through ParentId. BoreholeCode reads through the Borehole
 * navigation and is null whenever Borehole is null.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class Photo : ADbBase
    {
        #region 补充信息
        public string BoreholeCode => this.Borehole?.Code;
        #endregion

        #region 关系性
        public int ParentId { get; set; }
        public TorvetoBorehole Borehole { get; set; }
        #endregion

        #region 自有属性
        public string Url { get; set; }
        #endregion
    }

}
