using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    /// <summary>
    /// UnitId and BoreholeId are plain ids; the alive status default is all this table needs.
    /// </summary>
    public class ConstructBoreholeConfiguration : ADbBaseConfiguration<ConstructBorehole>
    {
    }
}
