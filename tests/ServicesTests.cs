/*
 * Checks the HbmProviderType host and service helpers against appsettings.json. The tests cover
 * CreateHostBuilder wiring a context and the blob API to one engine, table naming per engine, and
 * GetTestServices and AddTestServices registering a context with pooling, lifetimes, model
 * actions, extra service types and blob options. They also check how the type arguments pick the
 * context and connection string. PostgreSql cases open the PostgreSQL server; Oracle and MsSql
 * cases use Sample.Offline and only build models.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using NUnit.Framework;
using Sample.Data;

namespace Briraria.Platform.Testing.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// DataContext's own model does not have Extra, so finding it proves the model action ran.
        /// </summary>
        private class Extra
        {
            public int Id { get; set; }
        }

        private readonly IConfiguration _configuration =
            new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();

        /// <summary>
        /// Each call resolves from a fresh scope, so scoped contexts from two calls are separate
        /// instances unless a pool hands back one it kept.
        /// </summary>
        private static DataContext Resolve(IServiceProvider serviceProvider, Type serviceType = null)
        {
            return (DataContext)serviceProvider.CreateScope().ServiceProvider
                .GetRequiredService(serviceType ?? typeof(IDataContext));
        }

        [Test]
        public void CreateHostBuilderWiresContextAndBlobApiToOneEngine()
        {
            using var host = HbmProviderType.PostgreSql
                .CreateHostBuilder("Sample.Data", typeof(IDataContext), typeof(DataContext)).Build();
            using var scope = host.Services.CreateScope();
            var db = (DataContext)scope.ServiceProvider.GetRequiredService<IDataContext>();
            var blobOptions = scope.ServiceProvider.GetRequiredService<IOptions<BlobDbOptions>>().Value;

            Assert.That(db.Database.IsNpgsql());
            Assert.That(db.Database.GetConnectionString(),
                Is.EqualTo(_configuration.GetConnectionString("Sample.Data:PostgreSql")));
            // Lower case items shows that this overload applies provider naming on PostgreSql.
            Assert.That(db.Model.FindEntityType(typeof(Item)).GetTableName(), Is.EqualTo("items"));
            // The blob options carry the same engine and connection string as the context.
            Assert.That((blobOptions.ProviderType, blobOptions.ConnectionString),
                Is.EqualTo((HbmProviderType.PostgreSql, db.Database.GetConnectionString())));
            Assert.That(scope.ServiceProvider.GetRequiredService<IBlobApi>(), Is.InstanceOf<BlobApi>());
        }

        /// <summary>
        /// PostgreSql with naming off keeps the model's Items, Oracle with naming on gives upper
        /// snake case ITEMS, and MsSql keeps Items even with naming on.
        /// </summary>
        [TestCase(HbmProviderType.PostgreSql, "Sample.Data", false, "Items")]
        [TestCase(HbmProviderType.Oracle, "Sample.Offline", true, "ITEMS")]
        [TestCase(HbmProviderType.MsSql, "Sample.Offline", true, "Items")]
        public void ProviderNamingFollowsTheEngine(HbmProviderType providerType, string @namespace,
            bool useProviderNaming, string tableName)
        {
            using var host = providerType.CreateHostBuilder(@namespace, typeof(Sample.Offline.IDataContext),
                typeof(Sample.Offline.DataContext), useProviderNaming).Build();
            var db = (DbContext)host.Services.GetRequiredService<Sample.Offline.IDataContext>();
            Assert.That(db.Model.FindEntityType(typeof(Item)).GetTableName(), Is.EqualTo(tableName));
        }

        [Test]
        public void GetTestServicesRegistersTheNamedContextWithItsModelAction()
        {
            // Pooling is on by default here, and the reuse check below depends on it.
            var pooled = HbmProviderType.PostgreSql.GetTestServices(_configuration, typeof(Item),
                typeof(IDataContext), modelAction: modelBuilder => modelBuilder.Entity<Extra>()).BuildServiceProvider();
            var scope = pooled.CreateScope();
            var first = (DataContext)scope.ServiceProvider.GetRequiredService<IDataContext>();

            Assert.That(first.Model.FindEntityType(typeof(Extra)), Is.Not.Null);
            Assert.That(pooled.GetRequiredService<IOptions<BlobDbOptions>>().Value.ConnectionString,
                Is.EqualTo(first.Database.GetConnectionString()));

            // A live run on the PostgreSQL server: the row saved is read back through the pool.
            first.Database.EnsureDeleted();
            first.Database.EnsureCreated();
            first.Items.Add(new Item { Name = "pooled" });
            first.SaveChanges();
            // Disposing the scope returns the context to the pool, so the next resolution gets the
            // same instance, reset, while the saved row stays in the database.
            scope.Dispose();
            var reused = Resolve(pooled);
            Assert.That(reused, Is.SameAs(first), "a pooled context is reused");
            Assert.That(reused.Items.Single().Name, Is.EqualTo("pooled"));
            // Removes the database the live run created.
            reused.Database.EnsureDeleted();

            // With pooling off and a Transient lifetime, every resolution builds a new context.
            // IDbContext is registered as an extra service type, blob options are left out, and no
            // model action is given.
            var unpooled = HbmProviderType.PostgreSql.AddTestServices(new ServiceCollection(), _configuration,
                typeof(Item), typeof(IDataContext), contextLifetime: ServiceLifetime.Transient,
                useDbContextPooling: false, addBlobDbOptions: false, additionalServiceTypes: new[] { typeof(IDbContext) },
                optionBuilderAction: optionsBuilder => optionsBuilder.EnableSensitiveDataLogging()).BuildServiceProvider();
            var second = Resolve(unpooled, typeof(IDbContext));

            Assert.That(Resolve(unpooled, typeof(IDbContext)), Is.Not.SameAs(second));
            Assert.That(second.Model.FindEntityType(typeof(Extra)), Is.Null, "each model action has its own model");
            Assert.That(second.GetService<IDbContextOptions>().FindExtension<CoreOptionsExtension>()
                .IsSensitiveDataLoggingEnabled);
            // GetService gives null for a service that was never registered, unlike
            // GetRequiredService.
            Assert.That(unpooled.GetService<IOptions<BlobDbOptions>>(), Is.Null);
        }

        [Test]
        public void CodeGenerationOverloadFindsTheContextInThatAssembly()
        {
            // StorageTest's assembly holds no DataContext, but its namespace names the connection string.
            Assert.That(() => HbmProviderType.PostgreSql.GetTestServices(_configuration, typeof(StorageTest),
                typeof(IDataContext)), Throws.InvalidOperationException);

            // Given Item as well, this overload succeeds where the three-type call above throws.
            var services = HbmProviderType.PostgreSql.AddTestServices(new ServiceCollection(), _configuration,
                typeof(StorageTest), typeof(Item), typeof(IDataContext)).BuildServiceProvider();

            // The connection string named by StorageTest's namespace contains briraria_generated.
            Assert.That(Resolve(services).Database.GetConnectionString(), Does.Contain("briraria_generated"));
        }
    }
}
