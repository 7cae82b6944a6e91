/*
 * EF Core mapping for ConstructComponent: after the base configuration, each component gets one
 * ConstructProject through ConstructProjectId, and that project lists it in ConstructComponents.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructComponentConfiguration : ADbBaseConfiguration<ConstructComponent>
    {
        public override void Configure(EntityTypeBuilder<ConstructComponent> builder)
        {
            base.Configure(builder);

            builder.HasOne(c => c.ConstructProject).WithMany(p => p.ConstructComponents).HasForeignKey(c => c.ConstructProjectId);
        }
    }
}
