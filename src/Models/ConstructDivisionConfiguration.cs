/*
 * EF Core mapping for ConstructDivision: after the base configuration, each division gets one
 * ConstructComponent through ConstructComponentId and is listed in its ConstructDivisions.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructDivisionConfiguration : ADbBaseConfiguration<ConstructDivision>
    {
        public override void Configure(EntityTypeBuilder<ConstructDivision> builder)
        {
            base.Configure(builder);

            builder.HasOne(d => d.ConstructComponent).WithMany(c => c.ConstructDivisions).HasForeignKey(d => d.ConstructComponentId);
        }
    }
}
