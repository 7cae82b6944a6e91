/*
 * EF Core mapping for DamSection: after the base configuration, each section gets one Project
 * through ProjectId and is listed in Project.DamSections.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class DamSectionConfiguration : ADbBaseConfiguration<DamSection>
    {
        public override void Configure(EntityTypeBuilder<DamSection> builder)
        {
            base.Configure(builder);

            builder.HasOne(d => d.Project).WithMany(p => p.DamSections).HasForeignKey(d => d.ProjectId);
        }
    }
}
