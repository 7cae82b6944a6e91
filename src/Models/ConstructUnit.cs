/*
 * Leaf of the construction tree: a unit with a name and a code under one ConstructDivision through
 * ConstructDivisionId.
 */
using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructUnit : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        public string Code { get; set; }
        #endregion

        #region 关系性
        public int ConstructDivisionId { get; set; }
        public ConstructDivision ConstructDivision { get; set; }
        #endregion
    }
}
