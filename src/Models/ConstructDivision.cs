/*
 * A named division under one ConstructComponent through ConstructComponentId, holding the
 * ConstructUnits in the project, component, division, unit chain.
 */
using IxdaVel.TeltaTor.Base;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructDivision : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        #endregion

        #region 关系性
        public int ConstructComponentId { get; set; }
        public ConstructComponent ConstructComponent { get; set; }
        public List<ConstructUnit> ConstructUnits { get; set; }
        #endregion
    }
}
