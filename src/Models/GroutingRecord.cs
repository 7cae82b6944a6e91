/*
 * One grouting record of a borehole section: its depth range, pressure, injection rates,
 * water-cement ratios, amounts, times and remark, tied to the borehole through ParentId.
 */
using IxdaVel.TeltaTor.Base;
using System;

namespace IxdaVel.TeltaTor.Models
{
    public class GroutingRecord : ADbBase
    {
        #region 补充信息
        /// <summary>
        /// Stored with the record; AddRecordList matches stored records on it.
        /// </summary>
        public string BoreholeCode { get; set; }
        #endregion

        #region 关系性
        /// <summary>
        /// ParentId is the foreign key mapped to the borehole's GroutingRecords list.
        /// </summary>
        public int ParentId { get; set; }
        public TorvetoBorehole Borehole { get; set; }
        #endregion

        #region 自有属性
        /// <summary>
        /// SectionName is free text, such as "1" in the example, and is not a number.
        /// </summary>
        public string SectionName { get; set; }
        /// <summary>
        /// StartDepth and EndDepth are the depth range of the section. The example stores 0 to 2
        /// and prints it in metres.
        /// </summary>
        public double StartDepth { get; set; }
        public double EndDepth { get; set; }
        public double Diameter { get; set; }
        public double Lu { get; set; }
        public double Pressure { get; set; }
        public double StartInjectionRate { get; set; }
        public double EndInjectionRate { get; set; }
        /// <summary>
        /// The water-cement ratios are stored as doubles, while TorvetoBorehole keeps its
        /// StartWaterCementRatio as text.
        /// </summary>
        public double StartWaterCementRatio { get; set; }
        public double EndWaterCementRatio { get; set; }
        public double GroutAmount { get; set; }
        public double CementAmout { get; set; }
        public double PipeWeight { get; set; }
        public double AbandonCementAmount { get; set; }
        public double UnitInjectionAmout { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// GroutTimeSpan is set on its own; this class does not derive it from StartTime and
        /// EndTime.
        /// </summary>
        public TimeSpan GroutTimeSpan { get; set; }
        public string Remark { get; set; }
        #endregion
    }
}
