/*
 * EF Core mapping for ConstructProject. The class has no Project navigation, so HasOne<Project>()
 * sets the ProjectId foreign key and lists the row in Project.ConstructProjects.
 */
using IxdaVel.TeltaTor.Base;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace IxdaVel.TeltaTor.Models
{
    public class ConstructProjectConfiguration : ADbBaseConfiguration<ConstructProject>
    {
        public override void Configure(EntityTypeBuilder<ConstructProject> builder)
        {
            base.Configure(builder);

            builder.HasOne<Project>().WithMany(p => p.ConstructProjects).HasForeignKey(c => c.ProjectId);
        }
    }
}
