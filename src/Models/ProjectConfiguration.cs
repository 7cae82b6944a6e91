/*
 * Requires a Name and declares each collection as one-to-many with no navigation back to the
 * project.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class ProjectConfiguration : ADbBaseConfiguration<Project>
    {
        public override void Configure(EntityTypeBuilder<Project> builder)
        {
            base.Configure(builder);

            builder.Property(p => p.Name).IsRequired();

            builder.HasMany(p => p.Adits).WithOne();
            builder.HasMany(p => p.DamSections).WithOne();
            builder.HasMany(p => p.Boreholes).WithOne();
            builder.HasMany(p => p.ConstructProjects).WithOne();
            // UserRoleConfiguration configures this collection again, naming UserRole.Project, the
            // ProjectId key and cascade delete.
            builder.HasMany(p => p.UserRoles).WithOne();
        }
    }
}
