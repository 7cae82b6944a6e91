/*
 * Requires a Url and a borehole, with ParentId as the foreign key into the borehole's Photos
 * collection. Deleting a borehole cascades to its photos.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class PhotoConfiguration : ADbBaseConfiguration<Photo>
    {
        public override void Configure(EntityTypeBuilder<Photo> builder)
        {
            base.Configure(builder);

            builder.Property(p => p.Url).IsRequired();

            builder.HasOne(p => p.Borehole)
                .WithMany(b => b.Photos)
                .HasForeignKey(p => p.ParentId)
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();
        }
    }
}
