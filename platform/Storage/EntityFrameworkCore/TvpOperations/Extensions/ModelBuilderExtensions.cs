using Microsoft.EntityFrameworkCore;

namespace Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations.Extensions
{
    public static class ModelBuilderExtensions
    {
        public static ModelBuilder ConfigureTvp<T1>(this ModelBuilder modelBuilder)
        {
            return modelBuilder.ConfigureTvpRow<TvpRow<T1>>();
        }

        public static ModelBuilder ConfigureTvp<T1, T2>(this ModelBuilder modelBuilder)
        {
            return modelBuilder.ConfigureTvpRow<TvpRow<T1, T2>>();
        }

        public static ModelBuilder ConfigureTvp<T1, T2, T3>(this ModelBuilder modelBuilder)
        {
            return modelBuilder.ConfigureTvpRow<TvpRow<T1, T2, T3>>();
        }

        private static ModelBuilder ConfigureTvpRow<TRow>(this ModelBuilder modelBuilder) where TRow : class
        {
            // Keyless and mapped to no table, so the shape is known to the model but EnsureCreated
            // makes no table for it.
            modelBuilder.Entity<TRow>().HasNoKey().ToTable((string)null);
            return modelBuilder;
        }
    }
}
