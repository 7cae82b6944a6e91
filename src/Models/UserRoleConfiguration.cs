/*
 * Requires each UserRole to reference one Role through RoleId and one Project through ProjectId,
 * matching the UserRoles collections on both sides. Deleting a role or a project deletes its
 * UserRole rows in the database.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using IxdaVel.TeltaTor.Base;

namespace IxdaVel.TeltaTor.Models
{
    public class UserRoleConfiguration : ADbBaseConfiguration<UserRole>
    {
        public override void Configure(EntityTypeBuilder<UserRole> builder)
        {
            base.Configure(builder);
            builder.HasOne(u => u.Role)
                .WithMany(r => r.UserRoles)
                .HasForeignKey(u => u.RoleId)
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();

            builder.HasOne(u => u.Project)
                .WithMany(r => r.UserRoles)
                .HasForeignKey(u => u.ProjectId)
                .OnDelete(DeleteBehavior.Cascade)
                .IsRequired();
        }
    }
}
