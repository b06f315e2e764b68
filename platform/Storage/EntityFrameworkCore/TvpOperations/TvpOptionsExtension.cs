/*
 * Stores one enum value in a context's options, so any code that holds the options can read the
 * format back with FindExtension. AddTo is the path the engine-specific builder extensions use.
 * The extension adds no services and validates nothing, and its ExtensionInfo reports the value in
 * logs and debug info.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations
{
    /// <summary>
    /// Records in a context's options the format its engine passes table-valued parameters in.
    /// </summary>
    public class TvpOptionsExtension<TTvpType> : IDbContextOptionsExtension where TTvpType : struct, Enum
    {
        private DbContextOptionsExtensionInfo _info;

        public TvpOptionsExtension(TTvpType tvpType)
        {
            TvpType = tvpType;
        }

        public TTvpType TvpType { get; }

        /// <summary>
        /// Created on first use and cached; the info reads TvpType back from this extension.
        /// </summary>
        public DbContextOptionsExtensionInfo Info => _info ??= new ExtensionInfo(this);

        public void ApplyServices(IServiceCollection services)
        {
        }

        public void Validate(IDbContextOptions options)
        {
        }

        /// <summary>
        /// Adds through the relational builder's underlying OptionsBuilder, and only one extension
        /// per enum type is kept, so a later call overwrites the format.
        /// </summary>
        internal static void AddTo(IRelationalDbContextOptionsBuilderInfrastructure builder, TTvpType tvpType)
        {
            ((IDbContextOptionsBuilderInfrastructure)builder.OptionsBuilder)
                .AddOrUpdateExtension(new TvpOptionsExtension<TTvpType>(tvpType));
        }

        private sealed class ExtensionInfo : DbContextOptionsExtensionInfo
        {
            public ExtensionInfo(TvpOptionsExtension<TTvpType> extension) : base(extension)
            {
            }

            private TTvpType TvpType => ((TvpOptionsExtension<TTvpType>)Extension).TvpType;

            public override bool IsDatabaseProvider => false;

            /// <summary>
            /// OracleTvpType.Xml, for example, logs as "OracleTvpType=Xml " with a trailing space
            /// that separates it from the next fragment.
            /// </summary>
            public override string LogFragment => $"{typeof(TTvpType).Name}={TvpType} ";

            // The format changes no internal service, so every format shares one service provider.
            public override int GetServiceProviderHashCode() => 0;

            public override bool ShouldUseSameServiceProvider(DbContextOptionsExtensionInfo other) => other is ExtensionInfo;

            public override void PopulateDebugInfo(IDictionary<string, string> debugInfo)
            {
                // The key is the enum type's name, so Oracle and SQL Server formats get separate
                // entries.
                debugInfo[typeof(TTvpType).Name] = TvpType.ToString();
            }
        }
    }
}
