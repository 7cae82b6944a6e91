using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class TorvetoBoreholeConfiguration : ADbBaseConfiguration<TorvetoBorehole>
    {
        public override void Configure(EntityTypeBuilder<TorvetoBorehole> builder)
        {
            base.Configure(builder);

            // ParentId names an adit or a dam section, as ParentType says, and is no foreign key.
            builder.HasOne(b => b.Project).WithMany(p => p.Boreholes).HasForeignKey(b => b.ProjectId);
        }
    }
}
