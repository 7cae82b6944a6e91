/*
 * Base mapping that gives each derived entity's Status column a database default of 1. Because EF
 * treats a byte Status of 0 as unset, a new row left at 0 is stored as 1.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Base
{
    public class ADbBaseConfiguration<TEntity> : IEntityTypeConfiguration<TEntity>
        where TEntity : ADbBase
    {
        public virtual void Configure(EntityTypeBuilder<TEntity> builder)
        {
            builder.Property(d => d.Status).HasDefaultValue(ADbBase.STATUS_ALIVE);
        }
    }
}
