/*
 * Maps the domain entities to either a SQLite file or a SQL Server database. The choice depends on
 * two static settings that every new context reads in OnConfiguring. Callers set the target
 * through EnsureInitLocalDb, ConnectToServerDb or GetMeta before constructing contexts, because
 * the settings are read when each context is configured. Since the settings are static, switching
 * the target affects every context created afterwards.
 */
using IxdaVel.TeltaTor.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace IxdaVel.TeltaTor.Base
{
    /// <summary>
    /// 数据库操作上下文
    /// </summary>
    public class TorvetoDbContext : DbContext
    {
        #region info

        /// <summary>
        /// Version metadata rows; their seed data comes from MetaConfiguration.
        /// </summary>
        public DbSet<Meta> Meta { get; set; }

        public DbSet<Project> Projects { get; set; }
        public DbSet<TorvetoBorehole> TorvetoBoreholes { get; set; }
        public DbSet<GroutingRecord> GroutingRecords { get; set; }
        public DbSet<GeophysicalRecord> GeophysicalRecords { get; set; }
        public DbSet<InclinationRecord> InclinationRecords { get; set; }
        public DbSet<Adit> Adits { get; set; }
        public DbSet<DamSection> DamSections { get; set; }
        public DbSet<DesignTorvetoSection> DeisngTorvetoSections { get; set; }
        public DbSet<AditControlPoint> AditControlPoints { get; set; }

        public DbSet<Photo> Photos { get; set; }
        public DbSet<File> Files { get; set; }


        public DbSet<ConstructProject> ConstructProjects { get; set; }
        public DbSet<ConstructComponent> ConstructComponents { get; set; }
        public DbSet<ConstructDivision> ConstructDivisions { get; set; }
        public DbSet<ConstructUnit> ConstructUnits { get; set; }
        public DbSet<ConstructBorehole> ConstructBoreholes { get; set; }


        /// <summary>
        /// 角色
        /// </summary>
        public DbSet<Role> Roles { get; set; }
        /// <summary>
        /// 用户-角色
        /// </summary>
        public DbSet<UserRole> UserRoles { get; set; }
        #endregion

        /// <summary>
        /// 数据库链接字符串
        /// </summary>
        internal static string CurrentConnectionString { get; set; }
        /// <summary>
        /// 当前方式为文件操作
        /// </summary>
        public static bool Local { get; set; }
        /// <summary>
        /// 是否在进行数据库配置
        /// </summary>
        public static bool Available => !string.IsNullOrWhiteSpace(CurrentConnectionString);
        /// <summary>
        /// 清空本地数据的文件路径
        /// </summary>
        public static void ClearDbPath() => CurrentConnectionString = null;

        /// <summary>
        /// 链接文件数据库，指定数据库路径，且当该文件数据库不存在时放回到该路径创建该文件数据库
        /// </summary>
        /// <param name="dbPath">当前链接的数据库路径</param>
        /// <returns></returns>
        public static bool EnsureInitLocalDb(string dbPath)
        {
            // Rejects null, empty or whitespace paths before any static state is changed.
            if (string.IsNullOrWhiteSpace(dbPath))
                throw new Exception("未输入正确的数据库文件路径：" + dbPath);

            CurrentConnectionString = dbPath;
            Local = true;

            // EnsureCreated returns true only when it had to create the database and its schema,
            // and false when the database already existed.
            using (var context = new TorvetoDbContext())
                return context.Database.EnsureCreated();
        }

        public static void ConnectToServerDb(string connectString)
        {
            // Only stores the string and opens no connection here, so a bad string shows up on the
            // first use of a context.
            if (string.IsNullOrWhiteSpace(connectString))
                throw new ArgumentException("未输入正确的链接字符串", nameof(connectString));

            CurrentConnectionString = connectString;
            Local = false;
        }

        public static Meta GetMeta(string dbPath, bool isLocal)
        {
            if (string.IsNullOrWhiteSpace(dbPath))
                throw new Exception("未输入正确的数据库文件路径：" + dbPath);

            // Points the shared settings at the given database just for this read. Afterwards the
            // path is cleared, so Available becomes false again while Local keeps the isLocal
            // value.
            CurrentConnectionString = dbPath;
            Local = isLocal;

            using (var context = new TorvetoDbContext())
            {
                // Sorting by Version and taking the last row yields the highest version, or null
                // when the table is empty.
                var meta = context
                    .Meta.AsNoTracking()
                    .OrderBy(m => m.Version)
                    .LastOrDefault();

                ClearDbPath();
                return meta;
            }
        }


        /// <summary>
        /// A SQLite path is used as "Data Source=&lt;path&gt;". For SQL Server, a null connection
        /// string is replaced by the literal "Migration".
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (Local)
                optionsBuilder.UseSqlite($"Data Source={CurrentConnectionString}");
            else
                optionsBuilder.UseSqlServer(CurrentConnectionString ?? "Migration");
        }

        /// <summary>
        /// Each entity's mapping lives in its own configuration class. The Photo, Project, Role and
        /// UserRole configurations derive from ADbBaseConfiguration, so their tables get the Status
        /// default, while MetaConfiguration does not.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new Models.MetaConfiguration());
            modelBuilder.ApplyConfiguration(new Models.ProjectConfiguration());
            modelBuilder.ApplyConfiguration(new Models.TorvetoBoreholeConfiguration());
            modelBuilder.ApplyConfiguration(new Models.GroutingRecordConfiguration());
            modelBuilder.ApplyConfiguration(new Models.GeophysicsConfiguration());
            modelBuilder.ApplyConfiguration(new Models.InclinationRecordConfiguration());
            modelBuilder.ApplyConfiguration(new Models.AditConfiguration());
            modelBuilder.ApplyConfiguration(new Models.DamSectionConfiguration());
            modelBuilder.ApplyConfiguration(new Models.DesignTorvetoSectionConfiguration());
            modelBuilder.ApplyConfiguration(new Models.AditControlPointConfiguration());
            modelBuilder.ApplyConfiguration(new Models.PhotoConfiguration());
            modelBuilder.ApplyConfiguration(new Models.FileConfiguration());
            modelBuilder.ApplyConfiguration(new Models.ConstructProjectConfiguration());
            modelBuilder.ApplyConfiguration(new Models.ConstructComponentConfiguration());
            modelBuilder.ApplyConfiguration(new Models.ConstructDivisionConfiguration());
            modelBuilder.ApplyConfiguration(new Models.ConstructUnitConfiguration());
            modelBuilder.ApplyConfiguration(new Models.ConstructBoreholeConfiguration());
            modelBuilder.ApplyConfiguration(new Models.RoleConfiguration());
            modelBuilder.ApplyConfiguration(new Models.UserRoleConfiguration());
        }
    }
}
