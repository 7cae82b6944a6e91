/*
 * Defines the schema versions the program knows as fixed Meta records, and names the one the
 * running code expects. TorvetoDbController reads the Meta stored in a database and compares it
 * against Current to decide whether that database can be opened. Each entry pairs a version number
 * with a release name, a release date and a change note. In every entry Id matches Version, and
 * all entries are marked alive.
 */
using IxdaVel.TeltaTor.Base;
using IxdaVel.TeltaTor.Models;
using System;

namespace IxdaVel.TeltaTor
{
    public static class DatabaseMeta
    {
        /// <summary>
        /// Builds a new array on every read, in ascending version order, so callers can change it
        /// without touching the properties. A new version has to be appended here as well as
        /// declared below.
        /// </summary>
        public static Meta[] AllMetas
        {
            get
            {
                return new Meta[] { Version1, Version2, Version3, Version4, Version5, Version6, Version7, Version8, Version9 };
            }
        }

        /// <summary>
        /// Always returns the newest entry. CheckVersion treats anything equal to it as openable
        /// and anything below it as older, so adding a version means pointing this at the new
        /// property.
        /// </summary>
        public static Meta Current
        {
            get
            {
                return Version9;
            }
        }

        /// <summary>
        /// Versions 1 to 4 are get-only, so each keeps the instance created when the type is
        /// initialised.
        /// </summary>
        public static Meta Version1 { get; } = new Meta
        {
            Id = 1,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2019, 4, 26),
            Version = 1,
            VersionReleaseName = "V0.1.0",
            VersionReleaseDate = new DateTime(2019, 4, 26),
            VersionUpdateMessage = "测试版数据库",
        };
        public static Meta Version2 { get; } = new Meta
        {
            Id = 2,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2019, 6, 26),
            Version = 2,
            VersionReleaseName = "V0.1.1",
            VersionReleaseDate = new DateTime(2019, 6, 26),
            VersionUpdateMessage = "增加灌浆平硐控制点表",
        };
        public static Meta Version3 { get; } = new Meta
        {
            Id = 3,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2019, 11, 21),
            Version = 3,
            VersionReleaseName = "V0.1.2",
            VersionReleaseDate = new DateTime(2019, 11, 21),
            VersionUpdateMessage = "增加钻孔声波表",
        };
        public static Meta Version4 { get; } = new Meta
        {
            Id = 4,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2019, 12, 13),
            Version = 4,
            VersionReleaseName = "V0.1.3",
            VersionReleaseDate = new DateTime(2019, 12, 13),
            VersionUpdateMessage = "增加钻孔照片表单、钻孔表单中增加照片文件夹路径字段",
        };
        /// <summary>
        /// From here on the properties have public setters, so code elsewhere can replace these
        /// entries. Because Current reads Version9, replacing Version9 changes what CheckVersion
        /// compares against.
        /// </summary>
        public static Meta Version5 { get; set; } = new Meta
        {
            Id = 5,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2020, 9, 2),
            Version = 5,
            VersionReleaseName = "V0.1.4",
            VersionReleaseDate = new DateTime(2020, 9, 2),
            VersionUpdateMessage = "增加施工信息表单、钻孔多个字段可空",
        };
        public static Meta Version6 { get; set; } = new Meta
        {
            Id = 6,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2020, 10, 29),
            Version = 6,
            VersionReleaseName = "V1.0.0",
            VersionReleaseDate = new DateTime(2020, 10, 29),
            VersionUpdateMessage = "增加用户权限表单，增加多个字段",
        };
        public static Meta Version7 { get; set; } = new Meta
        {
            Id = 7,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2020, 11, 30),
            Version = 7,
            VersionReleaseName = "V1.0.1",
            VersionReleaseDate = new DateTime(2020, 11, 30),
            VersionUpdateMessage = "增加钻孔测斜表单",
        };

        public static Meta Version8 { get; set; } = new Meta
        {
            Id = 8,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2020, 12, 8),
            Version = 8,
            VersionReleaseName = "V1.1.0",
            VersionReleaseDate = new DateTime(2020, 12, 8),
            VersionUpdateMessage = "增加钻孔文件表单",
        };
        public static Meta Version9 { get; set; } = new Meta
        {
            Id = 9,
            Status = ADbBase.STATUS_ALIVE,
            CreateTime = new DateTime(2020, 12, 15),
            Version = 9,
            VersionReleaseName = "V1.1.1",
            VersionReleaseDate = new DateTime(2020, 12, 15),
            VersionUpdateMessage = "扩充钻孔文件表单字段",
        };
    }
}
