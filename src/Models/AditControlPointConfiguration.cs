/*
 * EF Core mapping for AditControlPoint: after the base configuration, each point gets one Adit
 * through the AditId foreign key and is listed in Adit.ControlPoints.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class AditControlPointConfiguration : ADbBaseConfiguration<AditControlPoint>
    {
        public override void Configure(EntityTypeBuilder<AditControlPoint> builder)
        {
            base.Configure(builder);

            builder.HasOne(c => c.Adit).WithMany(a => a.ControlPoints).HasForeignKey(c => c.AditId);
        }
    }
}
