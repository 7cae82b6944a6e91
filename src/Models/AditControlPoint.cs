/*
 * A control point that belongs to one adit through AditId.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class AditControlPoint : ADbBase
    {
        #region 关系性
        public int AditId { get; set; }
        public Adit Adit { get; set; }
        #endregion
    }
}
