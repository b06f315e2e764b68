using Briraria.Platform.Metadata;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Oracle.ManagedDataAccess.Client;

namespace Briraria.Platform.Testing
{
    public partial class DataContextTest<TServiceType, TImplementationType>
    {
        protected void CreateDatabases()
        {
            foreach (var (providerType, serviceProvider) in ServiceProviders)
            {
                // The Oracle schema user has to exist before its tables can be made; every other
                // engine returns from CreateUser at once.
                providerType.CreateUser(serviceProvider.GetRequiredService<IConfiguration>(),
                    typeof(TImplementationType), null);
                var db = serviceProvider.GetRequiredService<TServiceType>();
                db.Database.EnsureCreated();
                Seed(db);
                db.SaveChanges();
            }
        }

        protected void DropDatabases()
        {
            foreach (var (providerType, serviceProvider) in ServiceProviders)
            {
                if (providerType != HbmProviderType.Oracle)
                {
                    // A database that is not there is no error.
                    serviceProvider.GetRequiredService<TServiceType>().Database.EnsureDeleted();
                    continue;
                }

                // On Oracle the database is the schema user, and dropping it with cascade drops all
                // its objects; a user that does not exist (ORA-01918) is no error.
                try
                {
                    providerType.DropUser(serviceProvider.GetRequiredService<IConfiguration>(),
                        typeof(TImplementationType));
                }
                catch (OracleException exception) when (exception.Number == 1918)
                {
                }
            }
        }
    }
}
