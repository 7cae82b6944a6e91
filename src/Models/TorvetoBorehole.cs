/*
 * The borehole entity, identified by Code within a project. ParentType and ParentId place it under
 * an adit or a dam section. Its design sections, grouting, geophysical and inclination records,
 * photos and files point back to it through their own ParentId. Most of its own measurements are
 * nullable, so a value that was never given stays null.
 */
using IxdaVel.TeltaTor.Base;
using System;
using System.Collections.Generic;

namespace IxdaVel.TeltaTor.Models
{
    public class TorvetoBorehole : ADbBase
    {
        #region 主体性
        public string Code { get; set; }
        public BoreholeType Type { get; set; }
        #endregion

        #region 关系性
        public int ProjectId { get; set; }
        public Project Project { get; set; }

        /// <summary>
        /// Names an adit or a dam section, as ParentType says; it is no foreign key.
        /// </summary>
        public BoreholeParentType ParentType { get; set; }
        public int ParentId { get; set; }

        /// <summary>
        /// The configurations shown map GroutingRecords, GeophysicalRecords, InclinationRecords,
        /// DesignSections and Files as the many side of a relation keyed by the child's ParentId.
        /// </summary>
        public List<GroutingRecord> GroutingRecords { get; set; }
        public List<GeophysicalRecord> GeophysicalRecords { get; set; }
        public List<InclinationRecord> InclinationRecords { get; set; }
        public List<DesignTorvetoSection> DesignSections { get; set; }
        public List<Photo> Photos { get; set; }
        public List<File> Files { get; set; }
        #endregion

        #region 自有属性
        public string HoleRowIndex { get; set; }
        public string HoleOrderIndex { get; set; }
        public string HoleIndex { get; set; }
        public double? Depth { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public double? Direction { get; set; }
        public double? Angle { get; set; }
        public double? RockLength { get; set; }
        public double? CementThickness { get; set; }
        public BoreholeLayoutType? LayoutType { get; set; }
        public double? StartDiameter { get; set; }
        public double? EndDiameter { get; set; }
        public double? Offset { get; set; }
        /// <summary>
        /// Stake is a number of metres. StakeConverter turns the text "1+250" into 1250 and turns
        /// 1250.5 back into "1+250.5".
        /// </summary>
        public double? Stake { get; set; }
        public GroutingMethod? GroutingMethod { get; set; }
        public CementType? CementType { get; set; }
        /// <summary>
        /// This ratio is kept as text here. RatioConverter reads such text, for example "2:4" as
        /// 0.5.
        /// </summary>
        public string StartWaterCementRatio { get; set; }
        public double? EndFlow { get; set; }
        public TimeSpan? Duration { get; set; }
        public TimeSpan? GroutingDuration { get; set; }
        public double? UpliftStandardValue { get; set; }
        /// <summary>
        /// A plain nullable id with no navigation property and no relation in
        /// TorvetoBoreholeConfiguration.
        /// </summary>
        public int? UpliftBoreholeId { get; set; }
        #endregion
    }
}
