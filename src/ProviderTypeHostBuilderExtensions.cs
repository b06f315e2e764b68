/*
 * Builds a generic host for tests whose configuration comes from the JSON settings files and whose
 * services hold a database context for the given provider plus the blob storage API. The
 * connection string is looked up once by namespace and provider type, then handed both to the
 * context registration and to BlobDbOptions, so the blob API and the context use the same
 * database. Nothing is registered or opened until the caller builds the returned builder.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Testing
{
    using Briraria.Platform.Metadata;
    using Storage;
    using Storage.Blob;

    public static class ProviderTypeHostBuilderExtensions
    {
        public static IHostBuilder CreateHostBuilder(this HbmProviderType providerType,
            string @namespace, Type serviceType, Type implementationType, bool useProviderNaming = true)
        {
            return Host.CreateDefaultBuilder()
                .ConfigureAppConfiguration(configurationBuilder => {
                    // appsettings.json is required, so building the host fails if it is missing;
                    // the development file is optional and, being added later, overrides matching
                    // keys.
                    configurationBuilder.AddJsonFile("appsettings.json")
                        .AddJsonFile("appsettings.Development.json", optional: true);
                })
                .ConfigureServices((context, collection) =>
                {
                    // With a namespace of "App.Data" and provider Oracle this reads
                    // ConnectionStrings:App.Data:Oracle; a missing entry yields null, and that
                    // null is passed on unchanged.
                    var connectionString = context.Configuration
                        .GetConnectionString($"{@namespace}:{providerType}");

                    // The context and its options are both registered as transient, so each
                    // resolution builds a new instance, and the model callback adds nothing.
                    collection.AddLocalization()
                        .AddDbContext(providerType, connectionString, serviceType, implementationType,
                            (serviceProvider, optionsBuilder) => {
                                // Logs EF Core information-level events to the console and
                                // silences the two listed warnings for every context this host
                                // creates.
                                optionsBuilder
                                    .LogTo(Console.WriteLine, LogLevel.Information)
                                    .UseProviderNaming(useProviderNaming)
                                    .ConfigureWarnings(warningsBuilder => {
                                        warningsBuilder
                                            .Ignore(CoreEventId.CollectionWithoutComparer)
                                            .Ignore(RelationalEventId.OptionalDependentWithoutIdentifyingPropertyWarning)
                                            ;
                                    });
                            }, modelBuilder => { }, ServiceLifetime.Transient,
                            ServiceLifetime.Transient)
                        .AddScoped<Storage.Blob.BlobApiProcessors.IBlobApiProcessorFactory, Storage.Blob.BlobApiProcessors.BlobApiProcessorFactory>()
                        .Configure<BlobDbOptions>(options => {
                            // Copies the same provider type and connection string used for the
                            // context, keeping blob storage on that database.
                            options.ProviderType = providerType;
                            options.ConnectionString = connectionString;
                        })
                        .AddScoped<IBlobApi, BlobApi>();
                });
        }
    }
}
