/*
 * Lets an Oracle provider action record the table-valued parameter format in the context options
 * as a TvpOptionsExtension; a second call replaces the first, and the builder is returned for
 * chaining.
 */
using Briraria.Platform.Storage.EntityFrameworkCore.Oracle.TvpOperations;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Oracle.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Storage.EntityFrameworkCore.Oracle.Extensions
{
    public static class OracleDbContextOptionsBuilderExtensions
    {
        public static OracleDbContextOptionsBuilder AddTvpOperationsSupport(
            this OracleDbContextOptionsBuilder builder, OracleTvpType tvpType)
        {
            TvpOptionsExtension<OracleTvpType>.AddTo(builder, tvpType);
            return builder;
        }
    }
}
