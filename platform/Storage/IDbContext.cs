using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briraria.Platform.Storage
{
    /// <summary>
    /// The service interface of the data contexts; DbContext already implements its members.
    /// </summary>
    public interface IDbContext
    {
        DatabaseFacade Database { get; }

        int SaveChanges();
    }
}
