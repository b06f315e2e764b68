/*
 * The one table-valued parameter format SQL Server's AddTvpOperationsSupport records.
 */
namespace Briraria.Platform.Storage.EntityFrameworkCore.SqlServer.TvpOperations
{
    public enum SqlServerTvpType
    {
        TypeObject
    }
}
