using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using File = System.IO.File;
using IxdaVel.TeltaTor;
using IxdaVel.TeltaTor.Accessors;
using IxdaVel.TeltaTor.Models;
using Microsoft.Data.Sqlite;
using Xunit;

// TorvetoDbContext keeps its connection in static state, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxdaVel.TeltaTor.Tests
{
    /// <summary>
    /// Each test gets a fresh file made by CreateLocalDb, removed afterwards.
    /// </summary>
    public abstract class DbTest : IDisposable
    {
        /// <summary>
        /// The converters parse with the current culture; the tests write '.' decimals.
        /// </summary>
        [ModuleInitializer]
        internal static void UseInvariantCulture() => CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// A token that is cancelled already: the next async call that it reaches throws.
        /// </summary>
        protected static readonly CancellationToken Cancelled = new CancellationToken(true);

        protected readonly TorvetoDbController Controller = new TorvetoDbController();
        protected readonly string DbPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

        protected DbTest()
        {
            Assert.True(Controller.CreateLocalDb(DbPath).Success);
        }

        public void Dispose()
        {
            Controller.CloseDbConnection();
            SqliteConnection.ClearAllPools();
            File.Delete(DbPath);
        }

        protected static int AddProject(string name) => new ProjectAccessor().AddProject(new Project { Name = name });

        protected static int AddBorehole(int projectId, string code, BoreholeParentType parentType = BoreholeParentType.Adit, int parentId = 1)
            => new BoreholeAccessor().AddBorehole(new TorvetoBorehole
            {
                ProjectId = projectId,
                Code = code,
                Type = BoreholeType.Curtain,
                ParentType = parentType,
                ParentId = parentId,
            });
    }
}
