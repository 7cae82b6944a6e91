/*
 * Requires a Name and maps UserRoles as one-to-many. UserRoleConfiguration also configures this
 * collection, adding the RoleId key and cascade delete.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class RoleConfiguration : ADbBaseConfiguration<Role>
    {
        public override void Configure(EntityTypeBuilder<Role> builder)
        {
            base.Configure(builder);

            builder.Property(r => r.Name).IsRequired();

            builder.HasMany(r => r.UserRoles).WithOne();
        }
    }
}
