namespace IxdaVel.TeltaTor.Models
{
    /// <summary>
    /// 钻孔类型
    /// </summary>
    public enum BoreholeType
    {
        /// <summary>
        /// 帷幕灌浆孔
        /// </summary>
        Curtain = 1,

        /// <summary>
        /// 固结灌浆孔
        /// </summary>
        Consolidation = 2,

        /// <summary>
        /// 回填灌浆孔
        /// </summary>
        Filling = 3,

        /// <summary>
        /// Each member's number, not its name, is what Entity Framework Core stores for an enum
        /// property by default. Renumbering or reusing a value such as 4 would silently change the
        /// kind of borehole that existing rows in SQLite or SQL Server represent, so new kinds
        /// should take a fresh number. Numbering starts at 1, so default(BoreholeType), which is 0,
        /// matches no named member, and a field that was never set can be told apart from a real
        /// kind. CementType below starts at 0 instead, so its default reads as Silicate.
        /// </summary>
        Cement = 4,

        /// <summary>
        /// 接缝灌浆孔
        /// </summary>
        Joint = 5,

        /// <summary>
        /// 接触灌浆孔
        /// </summary>
        Contact = 6,

        /// <summary>
        /// 检查孔
        /// </summary>
        Check = 7,

        /// <summary>
        /// 声波检测孔
        /// </summary>
        SoundWave = 8,

        /// <summary>
        /// 领孔
        /// </summary>
        Pilot = 9,

        /// <summary>
        /// 膜下引出孔
        /// </summary>
        Carried = 10
    }

    /// <summary>
    /// 钻孔布置型式
    /// </summary>
    public enum BoreholeLayoutType
    {
        /// <summary>
        /// 有盖重
        /// </summary>
        Covered = 1,

        /// <summary>
        /// 无盖重
        /// </summary>
        Uncovered = 2
    }

    /// <summary>
    /// 钻孔父实体类型
    /// </summary>
    public enum BoreholeParentType
    {
        /// <summary>
        /// 廊道
        /// </summary>
        Adit = 1,

        /// <summary>
        /// 坝段
        /// </summary>
        DamSection = 2
    }

    /// <summary>
    /// 文件类型
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// 图片
        /// </summary>
        Photo = 1,

        /// <summary>
        /// 曲线图
        /// </summary>
        Graph = 2
    }

    /// <summary>
    /// 灌浆记录类型
    /// </summary>
    public enum GroutingRecordType
    {
        /// <summary>
        /// 帷幕灌浆
        /// </summary>
        Curtain = 1,

        /// <summary>
        /// 固结灌浆
        /// </summary>
        Consolidation = 2,

        /// <summary>
        /// 质量检查
        /// </summary>
        CheckResult = 3
    }

    /// <summary>
    /// 灌浆方式
    /// </summary>
    public enum GroutingMethod
    {
        /// <summary>
        /// 孔口封闭
        /// </summary>
        OrificeClosed = 1,

        /// <summary>
        /// 一次性
        /// </summary>
        OneTime = 2,

        /// <summary>
        /// 自上而下分段
        /// </summary>
        DescendingStage = 3,

        /// <summary>
        /// 自下而上分段
        /// </summary>
        AscendingStage = 4,

        /// <summary>
        /// 综合灌浆法
        /// </summary>
        Comprehensive = 5,

        /// <summary>
        /// 套管灌浆
        /// </summary>
        Sleeve = 6
    }

    /// <summary>
    /// 水泥类型
    /// </summary>
    public enum CementType
    {
        /// <summary>
        /// 硅酸盐
        /// </summary>
        Silicate = 0,

        /// <summary>
        /// 硫酸盐
        /// </summary>
        Sulfate = 1,

        /// <summary>
        /// 高硫酸盐
        /// </summary>
        HighSulface = 2
    }
}
