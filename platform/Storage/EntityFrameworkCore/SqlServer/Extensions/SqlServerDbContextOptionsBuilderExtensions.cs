/*
 * Lets a SQL Server provider action record the table-valued parameter format in the context
 * options as a TvpOptionsExtension; a second call replaces the first, and the builder is returned
 * for chaining.
 */
using Briraria.Platform.Storage.EntityFrameworkCore.SqlServer.TvpOperations;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Storage.EntityFrameworkCore.SqlServer.Extensions
{
    public static class SqlServerDbContextOptionsBuilderExtensions
    {
        public static SqlServerDbContextOptionsBuilder AddTvpOperationsSupport(
            this SqlServerDbContextOptionsBuilder builder, SqlServerTvpType tvpType)
        {
            TvpOptionsExtension<SqlServerTvpType>.AddTo(builder, tvpType);
            return builder;
        }
    }
}
