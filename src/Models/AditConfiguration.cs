/*
 * EF Core mapping for Adit: after the base configuration, each adit gets one Project through
 * ProjectId and appears in that project's Adits list.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class AditConfiguration : ADbBaseConfiguration<Adit>
    {
        public override void Configure(EntityTypeBuilder<Adit> builder)
        {
            base.Configure(builder);

            builder.HasOne(a => a.Project).WithMany(p => p.Adits).HasForeignKey(a => a.ProjectId);
        }
    }
}
