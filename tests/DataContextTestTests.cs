/*
 * Exercises the DataContextTest base fixture in two ways. SampleDataContextTest is a live fixture
 * on Sample.Data: it seeds two items, reads them back and checks that only one table exists.
 * DataContextTestTests drives that fixture's OneTimeSetUp and OneTimeTearDown by hand to see when
 * the database is dropped. It also uses the Sample.Offline context, whose servers are never
 * opened, to check which engines get a service provider and which table-valued parameter format
 * each one carries.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Storage.EntityFrameworkCore.Oracle.TvpOperations;
using Briraria.Platform.Storage.EntityFrameworkCore.SqlServer.TvpOperations;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using NUnit.Framework;
using Sample.Data;

namespace Briraria.Platform.Testing.Tests
{
    /// <summary>
    /// Runs its whole lifecycle on the PostgreSQL server that .ci/run starts.
    /// </summary>
    public class SampleDataContextTest : DataContextTest<IDataContext, DataContext>
    {
        /// <summary>
        /// Leaves DropDatabaseOnExit as the base sets it; the teardown test expects that setting to
        /// drop the database.
        /// </summary>
        public SampleDataContextTest()
        {
        }

        public SampleDataContextTest(bool dropDatabaseOnExit)
        {
            DropDatabaseOnExit = dropDatabaseOnExit;
        }

        /// <summary>
        /// Resolves through the PostgreSql provider only, and the cast holds because the registered
        /// implementation is DataContext.
        /// </summary>
        public DataContext Context =>
            (DataContext)ServiceProviders[HbmProviderType.PostgreSql].GetRequiredService<IDataContext>();

        protected override void Seed(IDataContext db)
        {
            // Two rows, so the names read back in order are first and second, and the teardown
            // test counts 2 after setup and 3 after adding one row.
            db.Items.AddRange(new Item { Name = "first" }, new Item { Name = "second" });
        }

        [Test]
        public void SeededRowsAreReadBackFromSnakeCaseTables()
        {
            var db = Context;
            Assert.That(db.Items.OrderBy(item => item.Name).Select(item => item.Name),
                Is.EqualTo(new[] { "first", "second" }));

            // The table-valued parameter shapes are in the model but made no tables.
            var tables = db.Database.SqlQuery<string>(
                $"select table_name::text as \"Value\" from information_schema.tables where table_schema = {"public"}")
                .ToList();
            // Only items is expected: lower snake case from provider naming, and no table for the
            // TvpRow shapes.
            Assert.That(tables, Is.EqualTo(new[] { "items" }));
            // DataContext itself declares only Items, so this row shape comes from the fixture's
            // setup.
            Assert.That(db.Model.FindEntityType(typeof(TvpRow<int, int, string>)), Is.Not.Null);
        }
    }

    public class DataContextTestTests
    {
        private class OfflineDataContextTest : DataContextTest<Sample.Offline.IDataContext, Sample.Offline.DataContext>
        {
            public IReadOnlyDictionary<HbmProviderType, IServiceProvider> Providers => ServiceProviders;
        }

        [Test]
        public void TeardownDropsTheDatabaseOnlyWhileDropDatabaseOnExit()
        {
            // With dropping off, the row added below survives teardown: two seeded rows plus one
            // make the expected 3.
            var kept = new SampleDataContextTest(dropDatabaseOnExit: false);
            kept.OneTimeSetUp();
            var db = kept.Context;
            db.Items.Add(new Item { Name = "left behind" });
            db.SaveChanges();
            kept.OneTimeTearDown();
            Assert.That(kept.Context.Items.Count(), Is.EqualTo(3));

            // Setup drops what the earlier run left, so it starts from the seed alone.
            var fixture = new SampleDataContextTest();
            fixture.OneTimeSetUp();
            Assert.That(fixture.Context.Items.Count(), Is.EqualTo(2));
            fixture.OneTimeTearDown();
            // After a dropping teardown the database no longer exists, so CanConnect reports
            // false.
            Assert.That(fixture.Context.Database.CanConnect(), Is.False);
        }

        [Test]
        public void EachConfiguredEngineGetsAHostCarryingItsTvpFormat()
        {
            // Object initializers run after the constructor, so for the Xml assertion below to
            // hold, the providers are built after this point.
            var fixture = new OfflineDataContextTest { OracleTvpType = OracleTvpType.Xml };
            // Only the engines that Sample.Offline's connection strings name are expected.
            Assert.That(fixture.Providers.Keys, Is.EquivalentTo(new[] { HbmProviderType.MsSql, HbmProviderType.Oracle }));

            var msSql = (DbContext)fixture.Providers[HbmProviderType.MsSql].GetRequiredService<Sample.Offline.IDataContext>();
            var oracle = (DbContext)fixture.Providers[HbmProviderType.Oracle].GetRequiredService<Sample.Offline.IDataContext>();
            // SQL Server has only TypeObject, and it is expected without being set.
            Assert.That(msSql.GetService<IDbContextOptions>().FindExtension<TvpOptionsExtension<SqlServerTvpType>>().TvpType,
                Is.EqualTo(SqlServerTvpType.TypeObject));
            Assert.That(oracle.GetService<IDbContextOptions>().FindExtension<TvpOptionsExtension<OracleTvpType>>().TvpType,
                Is.EqualTo(OracleTvpType.Xml));

            foreach (var db in new[] { msSql, oracle })
            {
                // GenerateCreateScript needs no connection, so both offline engines can show that
                // the row shape is keyless and tableless and is left out of the script, while
                // ITEMS is in it.
                var row = db.Model.FindEntityType(typeof(TvpRow<int, int, string>));
                Assert.That(row.FindPrimaryKey(), Is.Null);
                Assert.That(row.GetTableName(), Is.Null);
                Assert.That(db.Database.GenerateCreateScript(), Does.Contain("ITEMS").IgnoreCase.And.Not.Contain("TvpRow"));
            }
        }
    }
}
