/*
 * Builds one generic host for each database provider that has a connection string, and drives the
 * database lifecycle for NUnit fixtures and BenchmarkDotNet runs. Each host registers the context
 * under test along with the blob services. The constructor decides which providers take part and
 * stores their service providers for derived tests. OneTimeSetUp drops and then creates the
 * databases, OneTimeTearDown drops them again when DropDatabaseOnExit is set, and Dispose releases
 * the hosts. The context options delegate reads LogLevel and the TVP types each time it runs, so
 * derived classes can change them after construction.
 */
using System.Collections.Generic;
using BenchmarkDotNet.Attributes;
using Briraria.Platform.Metadata;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.Blob.BlobApiProcessors;
using Briraria.Platform.Storage.EntityFrameworkCore.Oracle.Extensions;
using Briraria.Platform.Storage.EntityFrameworkCore.Oracle.TvpOperations;
using Briraria.Platform.Storage.EntityFrameworkCore.SqlServer.Extensions;
using Briraria.Platform.Storage.EntityFrameworkCore.SqlServer.TvpOperations;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NUnit.Framework;
using Oracle.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Testing
{
    public partial class DataContextTest<TServiceType, TImplementationType> : IDisposable
        where TServiceType : IDbContext
        where TImplementationType : DbContext
    {
        protected readonly Dictionary<HbmProviderType, IServiceProvider> ServiceProviders =
            new Dictionary<HbmProviderType, IServiceProvider>();

        private readonly List<IHost> _hosts = new List<IHost>();

        /// <summary>
        /// Passed to EF Core's LogTo, which writes events at this level or above to the console.
        /// </summary>
        protected LogLevel LogLevel = LogLevel.Information;

        protected bool DropDatabaseOnExit = true;

        public SqlServerTvpType SqlServerTvpType = SqlServerTvpType.TypeObject;

        /// <summary>
        /// BenchmarkDotNet assigns each listed value in turn, so the benchmarks run once per Oracle
        /// TVP encoding.
        /// </summary>
        [Params(OracleTvpType.Json, OracleTvpType.Xml, OracleTvpType.TypeObject)]
        public OracleTvpType OracleTvpType = OracleTvpType.TypeObject;

        public DataContextTest()
        {
            var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").AddJsonFile("appsettings.Development.json", optional: true).Build();
            // A host is built only for providers with a non-blank connection string. The name is
            // the context namespace plus the provider: namespace Shop.Data with Oracle gives
            // ConnectionStrings:Shop.Data:Oracle, because the colon nests configuration keys.
            foreach (var providerType in Enum.GetValues<HbmProviderType>())
            {
                if (!string.IsNullOrWhiteSpace(configuration.GetConnectionString(
                    $"{typeof(TImplementationType).Namespace}:{providerType}")))
                {
                    var host = CreateHost(providerType, typeof(TServiceType), typeof(TImplementationType));
                    _hosts.Add(host);
                    ServiceProviders.Add(providerType, host.Services);
                }
            }
        }

        [OneTimeSetUp]
        [GlobalSetup]
        public virtual void OneTimeSetUp()
        {
            Console.WriteLine(GetType().Name + " OneTimeSetUp");
            // Drop runs before create, so each setup rebuilds the databases instead of reusing
            // ones an earlier run kept, for example when DropDatabaseOnExit was false.
            DropDatabases();
            CreateDatabases();
        }

        protected virtual void Seed(TServiceType db)
        {
            // to be implemented in derived classes
        }

        [OneTimeTearDown]
        public virtual void OneTimeTearDown()
        {
            Console.WriteLine(GetType().Name + " OneTimeTearDown");
            if (DropDatabaseOnExit)
                DropDatabases();
        }

        /// <summary>
        /// Disposes the hosts and their containers; NUnit calls it after OneTimeTearDown.
        /// </summary>
        public void Dispose()
        {
            foreach (var host in _hosts)
                host.Dispose();
        }

        private IHost CreateHost(HbmProviderType providerType, Type serviceType, Type implementationType)
        {
            return Host.CreateDefaultBuilder().ConfigureAppConfiguration(configurationBuilder =>
            {
                // These files are added after the default builder's sources, so their values take
                // precedence over environment variables and command-line arguments.
                configurationBuilder.AddJsonFile("appsettings.json")
                    .AddJsonFile("appsettings.Development.json", optional: true);
            }).ConfigureServices((context, collection) =>
            {
                // Read again from this host's own configuration, using the same key the
                // constructor checked.
                var connectionString =
                    context.Configuration.GetConnectionString(
                        $"{implementationType.Namespace}:{providerType}");
                collection.AddLocalization().AddDbContext(
                    providerType,
                    connectionString,
                    serviceType,
                    implementationType,
                    (serviceProvider, optionsBuilder) =>
                    {
                        optionsBuilder.LogTo(Console.WriteLine, LogLevel);
                        optionsBuilder.UseProviderNaming(true);
                        // Only MsSql and Oracle get a provider call with table-valued parameter
                        // support here. Any other provider type passes through with only logging
                        // and naming set.
                        if (providerType == HbmProviderType.MsSql)
                        {
                            optionsBuilder.UseSqlServer(connectionString, builder =>
                            {
                                builder.AddTvpOperationsSupport(SqlServerTvpType);
                            });
                        }

                        if (providerType == HbmProviderType.Oracle)
                        {
                            optionsBuilder.UseOracle(connectionString, builder =>
                            {
                                builder.AddTvpOperationsSupport(OracleTvpType);
                            });
                        }
                    },
                    modelBuilder =>
                    {
                        // Registers a table-valued parameter shape for each listed scalar type and
                        // each listed type combination.
                        modelBuilder
                            .ConfigureTvp<int>()
                            .ConfigureTvp<string>()
                            .ConfigureTvp<Guid>()
                            .ConfigureTvp<int, int>()
                            .ConfigureTvp<int, int, string>()
                            .ConfigureTvp<long, string>()
                            .ConfigureTvp<DateTime>()
                            .ConfigureTvp<short>()
                            .ConfigureTvp<double>();
                    },
                    ServiceLifetime.Transient,
                    ServiceLifetime.Transient)
                    .AddScoped<IBlobApiProcessorFactory, BlobApiProcessorFactory>()
                    .Configure<BlobDbOptions>(options =>
                    {
                        // Points the blob API at the same provider and connection string as the
                        // context.
                        options.ProviderType = providerType;
                        options.ConnectionString = connectionString;
                    })
                    .AddScoped<IBlobApi, BlobApi>();
            }).Build();
        }
    }
}
