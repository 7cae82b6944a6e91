/*
 * EF Core mapping for InclinationRecord: after the base configuration, ParentId is the foreign key
 * to the borehole, which lists the record in InclinationRecords.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class InclinationRecordConfiguration : ADbBaseConfiguration<InclinationRecord>
    {
        public override void Configure(EntityTypeBuilder<InclinationRecord> builder)
        {
            base.Configure(builder);

            builder.HasOne(r => r.Borehole).WithMany(b => b.InclinationRecords).HasForeignKey(r => r.ParentId);
        }
    }
}
