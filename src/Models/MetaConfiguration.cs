/*
 * Makes the release name and date required and seeds the Meta table from DatabaseMeta.AllMetas, so
 * EnsureCreated and migrations insert those rows.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class MetaConfiguration : IEntityTypeConfiguration<Meta>
    {
        public void Configure(EntityTypeBuilder<Meta> builder)
        {
            builder.Property(m => m.VersionReleaseName).IsRequired();
            builder.Property(m => m.VersionReleaseDate).IsRequired();
            builder.HasData(DatabaseMeta.AllMetas);
        }
    }
}
