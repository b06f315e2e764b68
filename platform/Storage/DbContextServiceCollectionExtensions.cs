/*
 * Registers an Entity Framework Core data context whose service and implementation types are known
 * only as Type values. AddDbContext and AddDbContextPool first build one options action with
 * WithProvider, which selects the engine, attaches the model action and then runs the caller's
 * action. Register then uses reflection to close a private generic core method over the two types
 * and invoke it, and that method calls the library's generic registration. UseProviderNaming works
 * only after the engine is configured, and WithProvider's order ensures this when it is called
 * from the caller's action.
 */
using Briraria.Platform.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure.Internal;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;

namespace Briraria.Platform.Storage
{
    /// <summary>
    /// Registers data contexts whose service and implementation types are known only at run time,
    /// on the engine that a HbmProviderType names.
    /// </summary>
    public static class DbContextServiceCollectionExtensions
    {
        /// <summary>
        /// The arguments after services must match AddDbContextCore's parameters in order and type,
        /// because Register passes them as an object array to reflection; a mismatch fails at run
        /// time, not at compile time.
        /// </summary>
        public static IServiceCollection AddDbContext(this IServiceCollection services,
            HbmProviderType providerType, string connectionString, Type serviceType, Type implementationType,
            Action<IServiceProvider, DbContextOptionsBuilder> optionsAction, Action<ModelBuilder> modelAction,
            ServiceLifetime contextLifetime, ServiceLifetime optionsLifetime)
        {
            // Register returns object, so the result is cast back to the collection that the
            // library's AddDbContext returned.
            return (IServiceCollection)Register(nameof(AddDbContextCore), serviceType, implementationType,
                services, WithProvider(providerType, connectionString, optionsAction, modelAction),
                contextLifetime, optionsLifetime);
        }

        /// <summary>
        /// Pooled contexts are reset and reused when their scope ends, so poolSize limits how many
        /// instances the pool keeps, not how many can be created.
        /// </summary>
        public static IServiceCollection AddDbContextPool(this IServiceCollection services,
            HbmProviderType providerType, string connectionString, Type serviceType, Type implementationType,
            Action<IServiceProvider, DbContextOptionsBuilder> optionsAction, Action<ModelBuilder> modelAction,
            int poolSize)
        {
            return (IServiceCollection)Register(nameof(AddDbContextPoolCore), serviceType, implementationType,
                services, WithProvider(providerType, connectionString, optionsAction, modelAction), poolSize);
        }

        /// <summary>
        /// Gives tables and columns the naming of the configured engine: lower snake case on
        /// PostgreSql, upper snake case on Oracle; other engines and false keep the model's names.
        /// </summary>
        public static DbContextOptionsBuilder UseProviderNaming(this DbContextOptionsBuilder optionsBuilder,
            bool useProviderNaming)
        {
            if (!useProviderNaming)
                return optionsBuilder;
            // The engine's options extension, added by UseNpgsql or UseOracle, tells which engine
            // is configured.
#pragma warning disable EF1001
            if (optionsBuilder.Options.FindExtension<NpgsqlOptionsExtension>() != null)
                return optionsBuilder.UseSnakeCaseNamingConvention();
            // A builder with neither extension, for example one on SqlServer or one with no engine
            // set yet, falls through and keeps the model's names.
            if (optionsBuilder.Options.FindExtension<OracleOptionsExtension>() != null)
                return optionsBuilder.UseUpperSnakeCaseNamingConvention();
#pragma warning restore EF1001
            return optionsBuilder;
        }

        /// <summary>
        /// Returns a closure over the four arguments, so the engine is chosen each time the library
        /// builds options, not at registration; an out-of-range providerType throws only then.
        /// </summary>
        private static Action<IServiceProvider, DbContextOptionsBuilder> WithProvider(HbmProviderType providerType,
            string connectionString, Action<IServiceProvider, DbContextOptionsBuilder> optionsAction,
            Action<ModelBuilder> modelAction)
        {
            // AddOrUpdateExtension replaces any earlier ModelActionOptionsExtension on the
            // builder, so each registration's options carry exactly its own model action, even
            // when it is null.
            return (serviceProvider, optionsBuilder) =>
            {
                // The engine comes first, so the caller's action can refine its settings.
                _ = providerType switch
                {
                    HbmProviderType.MsSql => optionsBuilder.UseSqlServer(connectionString),
                    HbmProviderType.PostgreSql => optionsBuilder.UseNpgsql(connectionString),
                    HbmProviderType.Oracle => optionsBuilder.UseOracle(connectionString),
                    _ => throw new ArgumentOutOfRangeException(nameof(providerType), providerType, null)
                };
                ((IDbContextOptionsBuilderInfrastructure)optionsBuilder)
                    .AddOrUpdateExtension(new ModelActionOptionsExtension(modelAction));
                // A null optionsAction is allowed, and the builder then keeps only the engine and
                // the model action.
                optionsAction?.Invoke(serviceProvider, optionsBuilder);
            };
        }

        /// <summary>
        /// Looks up a private static method by name; callers pass nameof, so renaming a core method
        /// keeps the lookup working.
        /// </summary>
        private static object Register(string methodName, Type serviceType, Type implementationType,
            params object[] arguments)
        {
            // MakeGenericMethod enforces the where clauses, so an implementationType that is not a
            // DbContext assignable to serviceType throws ArgumentException here, and an exception
            // thrown by the invoked method arrives wrapped in TargetInvocationException.
            return typeof(DbContextServiceCollectionExtensions)
                .GetMethod(methodName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .MakeGenericMethod(serviceType, implementationType)
                .Invoke(null, arguments);
        }

        /// <summary>
        /// Its type parameters are filled only through Register, which turns the runtime types into
        /// the library's generic call.
        /// </summary>
        private static IServiceCollection AddDbContextCore<TService, TImplementation>(IServiceCollection services,
            Action<IServiceProvider, DbContextOptionsBuilder> optionsAction,
            ServiceLifetime contextLifetime, ServiceLifetime optionsLifetime)
            where TService : class
            where TImplementation : DbContext, TService
        {
            return services.AddDbContext<TService, TImplementation>(optionsAction, contextLifetime, optionsLifetime);
        }

        /// <summary>
        /// Like AddDbContextCore but pooled; reached through Register with the pool size as the
        /// last argument.
        /// </summary>
        private static IServiceCollection AddDbContextPoolCore<TService, TImplementation>(IServiceCollection services,
            Action<IServiceProvider, DbContextOptionsBuilder> optionsAction, int poolSize)
            where TService : class
            where TImplementation : DbContext, TService
        {
            return services.AddDbContextPool<TService, TImplementation>(optionsAction, poolSize);
        }
    }
}
