/*
 * One geophysical reading of a borehole, made of a test type name, a depth and a value, tied to
 * the borehole through ParentId.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class GeophysicalRecord : ADbBase
    {
        #region 关系性
        public int ParentId { get; set; }
        public TorvetoBorehole Borehole { get; set; }
        #endregion

        #region 自有属性
        public string TestTypeName { get; set; }
        public double Depth { get; set; }
        public double Value { get; set; }
        #endregion
    }
}
