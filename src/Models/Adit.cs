/*
 * Adit entity: a named tunnel record owned by one project through ProjectId, which also holds the
 * control points that belong to it.
 */
using IxdaVel.TeltaTor.Base;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class Adit : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        #endregion

        #region 关系性
        public int ProjectId { get; set; }
        public Project Project { get; set; }

        public List<AditControlPoint> ControlPoints { get; set; }
        #endregion
    }
}
