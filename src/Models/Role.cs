/*
 * Named role carrying boolean flags named for viewing, downloading and updating kinds of data;
 * each flag defaults to false. The UserRoles list joins the role to user ids and projects.
 */
using IxdaVel.TeltaTor.Base;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class Role : ADbBase
    {
        #region 主体性
        public string Name { get; set; }
        public bool ViewData { get; set; }

        public bool DownloadModel { get; set; }
        public bool DownloadPhoto { get; set; }
        public bool DownloadFile { get; set; }

        public bool UpdateCheckBoreholeDesign { get; set; }
        public bool UpdateCheckBoreholeResult { get; set; }
        public bool UpdateGroutingRecord { get; set; }
        public bool UpdateConstruct { get; set; }
        public bool UpdateGeophysicalData { get; set; }

        public bool UpdateData { get; set; }
        #endregion

        #region 关系性
        public List<UserRole> UserRoles { get; set; }
        #endregion

        #region 补充属性

        #endregion
    }
}
