/*
 * EF Core mapping for ConstructUnit: after the base configuration, each unit gets one
 * ConstructDivision through ConstructDivisionId and is listed in its ConstructUnits.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructUnitConfiguration : ADbBaseConfiguration<ConstructUnit>
    {
        public override void Configure(EntityTypeBuilder<ConstructUnit> builder)
        {
            base.Configure(builder);

            builder.HasOne(u => u.ConstructDivision).WithMany(d => d.ConstructUnits).HasForeignKey(u => u.ConstructDivisionId);
        }
    }
}
