/*
 * Top of the construction tree: a named contract with a ContractCode, tied to a Project by
 * ProjectId and holding its ConstructComponents.
 */
using IxdaVel.TeltaTor.Base;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructProject : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        public string ContractCode { get; set; }
        #endregion

        #region 关系性
        public int ProjectId { get; set; }
        public List<ConstructComponent> ConstructComponents { get; set; }
        #endregion
    }
}
