/*
 * A named component under one ConstructProject through ConstructProjectId. It holds
 * ConstructDivisions, which in turn hold ConstructUnits.
 */
using IxdaVel.TeltaTor.Base;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructComponent : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        #endregion

        #region 关系性
        public int ConstructProjectId { get; set; }
        public ConstructProject ConstructProject { get; set; }
        public List<ConstructDivision> ConstructDivisions { get; set; }
        #endregion
    }
}
