using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Briraria.Platform.Storage
{
    /// <summary>
    /// Carries a registration's model action in its context options. The action runs after the
    /// context's own OnModelCreating, and the model is cached per context type and action, so two
    /// registrations of one context type with different actions get different models.
    /// </summary>
    public class ModelActionOptionsExtension : IDbContextOptionsExtension
    {
        private DbContextOptionsExtensionInfo _info;

        public ModelActionOptionsExtension(Action<ModelBuilder> modelAction)
        {
            ModelAction = modelAction;
        }

        public Action<ModelBuilder> ModelAction { get; }

        public DbContextOptionsExtensionInfo Info => _info ??= new ExtensionInfo(this);

        public void ApplyServices(IServiceCollection services)
        {
            services.Replace(ServiceDescriptor.Singleton<IModelCustomizer, ModelActionCustomizer>());
            services.Replace(ServiceDescriptor.Singleton<IModelCacheKeyFactory, ModelActionCacheKeyFactory>());
        }

        public void Validate(IDbContextOptions options)
        {
        }

        private static Action<ModelBuilder> FindModelAction(DbContext context)
        {
            return context.GetService<IDbContextOptions>().FindExtension<ModelActionOptionsExtension>()?.ModelAction;
        }

        private sealed class ModelActionCustomizer : RelationalModelCustomizer
        {
            public ModelActionCustomizer(ModelCustomizerDependencies dependencies) : base(dependencies)
            {
            }

            public override void Customize(ModelBuilder modelBuilder, DbContext context)
            {
                base.Customize(modelBuilder, context);
                FindModelAction(context)?.Invoke(modelBuilder);
            }
        }

        private sealed class ModelActionCacheKeyFactory : IModelCacheKeyFactory
        {
            public object Create(DbContext context, bool designTime)
            {
                return (context.GetType(), designTime, FindModelAction(context));
            }
        }

        private sealed class ExtensionInfo : DbContextOptionsExtensionInfo
        {
            public ExtensionInfo(ModelActionOptionsExtension extension) : base(extension)
            {
            }

            public override bool IsDatabaseProvider => false;

            public override string LogFragment => "ModelAction ";

            // The action is part of the model's cache key, not of the service provider, so contexts
            // with different actions still share one internal service provider.
            public override int GetServiceProviderHashCode() => 0;

            public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other) => other is ExtensionInfo;

            public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
            {
            }
        }
    }
}
