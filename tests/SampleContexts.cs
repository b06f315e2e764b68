using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;

// Sample data contexts, shaped the way a test project's contexts are: a service interface deriving
// IDbContext and an implementation named DataContext in the same namespace.
namespace Sample.Data
{
    public class Item
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public interface IDataContext : IDbContext
    {
        DbSet<Item> Items { get; }
    }

    public class DataContext : DbContext, IDataContext
    {
        public DataContext(DbContextOptions<DataContext> options) : base(options)
        {
        }

        public DbSet<Item> Items { get; set; }
    }
}

// Its connection strings name MsSql and Oracle servers on localhost that are never opened.
namespace Sample.Offline
{
    public interface IDataContext : IDbContext
    {
    }

    public class DataContext : DbContext, IDataContext
    {
        public DataContext(DbContextOptions<DataContext> options) : base(options)
        {
        }

        public DbSet<Sample.Data.Item> Items { get; set; }
    }
}
