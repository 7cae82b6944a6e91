/*
 * Links a construction unit to a borehole by two plain ids, UnitId and BoreholeId.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructBorehole : ADbBase
    {
        #region 关系性
        public int UnitId { get; set; }
        public int BoreholeId { get; set; }
        #endregion
    }
}
