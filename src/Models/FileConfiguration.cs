/*
 * EF Core mapping for File: after the base configuration, ParentId is the foreign key to the
 * borehole, which lists the file in Files.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class FileConfiguration : ADbBaseConfiguration<File>
    {
        public override void Configure(EntityTypeBuilder<File> builder)
        {
            base.Configure(builder);

            builder.HasOne(f => f.Borehole).WithMany(b => b.Files).HasForeignKey(f => f.ParentId);
        }
    }
}
