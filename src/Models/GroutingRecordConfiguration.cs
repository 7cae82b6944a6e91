/*
 * EF Core mapping for GroutingRecord: after the base configuration, ParentId is the foreign key to
 * the borehole, which lists the record in GroutingRecords.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class GroutingRecordConfiguration : ADbBaseConfiguration<GroutingRecord>
    {
        public override void Configure(EntityTypeBuilder<GroutingRecord> builder)
        {
            base.Configure(builder);

            builder.HasOne(r => r.Borehole).WithMany(b => b.GroutingRecords).HasForeignKey(r => r.ParentId);
        }
    }
}
