/*
 * EF Core mapping for GeophysicalRecord: after the base configuration, ParentId is the foreign key
 * to the borehole, which lists the record in GeophysicalRecords.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class GeophysicsConfiguration : ADbBaseConfiguration<GeophysicalRecord>
    {
        public override void Configure(EntityTypeBuilder<GeophysicalRecord> builder)
        {
            base.Configure(builder);

            builder.HasOne(r => r.Borehole).WithMany(b => b.GeophysicalRecords).HasForeignKey(r => r.ParentId);
        }
    }
}
