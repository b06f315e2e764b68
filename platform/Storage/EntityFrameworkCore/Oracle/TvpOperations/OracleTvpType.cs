/*
 * Table-valued parameter formats that Oracle's AddTvpOperationsSupport can record.
 */
namespace Briraria.Platform.Storage.EntityFrameworkCore.Oracle.TvpOperations
{
    public enum OracleTvpType
    {
        Json,
        Xml,
        TypeObject
    }
}
