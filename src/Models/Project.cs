/*
 * Project with a name and one-to-many lists of adits, dam sections, boreholes, construct projects
 * and user roles. Each list stays null until it is loaded or assigned.
 */
using IxdaVel.TeltaTor.Base;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class Project : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        #endregion

        #region 关系性
        public List<Adit> Adits { get; set; }
        public List<DamSection> DamSections { get; set; }
        public List<TorvetoBorehole> Boreholes { get; set; }

        public List<ConstructProject> ConstructProjects { get; set; }

        public List<UserRole> UserRoles { get; set; }
        #endregion

        #region 补充属性

        #endregion
    }
}
