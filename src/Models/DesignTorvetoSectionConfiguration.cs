/*
 * EF Core mapping for DesignTorvetoSection: after the base configuration, ParentId serves as the
 * foreign key to the borehole, whose DesignSections list holds the section.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class DesignTorvetoSectionConfiguration : ADbBaseConfiguration<DesignTorvetoSection>
    {
        public override void Configure(EntityTypeBuilder<DesignTorvetoSection> builder)
        {
            base.Configure(builder);

            builder.HasOne(s => s.Borehole).WithMany(b => b.DesignSections).HasForeignKey(s => s.ParentId);
        }
    }
}
