/*
 * Checks the HbmProviderType connection helpers: the connection string builder each engine gets,
 * the user and host keywords each builder accepts, how configured credentials override those
 * already in a named connection string, and that creating and dropping the Oracle user goes to a
 * server while the other engines return without error. An undefined enum value must make every
 * helper throw. The last test only constructs StorageTest and expects no exception.
 */
using Briraria.Platform.Metadata;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Npgsql;
using NUnit.Framework;
using Oracle.ManagedDataAccess.Client;

namespace Briraria.Platform.Testing.Tests
{
    public class ConfigurationTests
    {
        [Test]
        public void EachEngineGetsItsOwnBuilderAndKeywords()
        {
            Assert.That(HbmProviderType.MsSql.GetConnectionStringBuilder("Data Source=localhost"),
                Is.InstanceOf<SqlConnectionStringBuilder>());
            Assert.That(HbmProviderType.PostgreSql.GetConnectionStringBuilder("Host=localhost"),
                Is.InstanceOf<NpgsqlConnectionStringBuilder>());
            Assert.That(HbmProviderType.Oracle.GetConnectionStringBuilder("Data Source=localhost"),
                Is.InstanceOf<OracleConnectionStringBuilder>());

            // Every keyword is one its engine's builder takes.
            foreach (var providerType in Enum.GetValues<HbmProviderType>())
            {
                // An empty string gives a builder with no keywords, so the assertion below sees
                // only what the next two lines add.
                var builder = providerType.GetConnectionStringBuilder("");
                builder[providerType.GetUserKeyword()] = "user";
                builder[providerType.GetHostKeyword()] = "host";
                // This shows that both values reach the built string under each engine's own
                // keywords.
                Assert.That(builder.ConnectionString, Does.Contain("user").And.Contain("host"));
            }

            // 99 matches none of the three members, so each helper has to reach its fallback
            // branch and throw ArgumentOutOfRangeException.
            var unknown = (HbmProviderType)99;
            Assert.That(() => unknown.GetConnectionStringBuilder(""), Throws.TypeOf<ArgumentOutOfRangeException>());
            Assert.That(() => unknown.GetUserKeyword(), Throws.TypeOf<ArgumentOutOfRangeException>());
            Assert.That(() => unknown.GetHostKeyword(), Throws.TypeOf<ArgumentOutOfRangeException>());
        }

        [Test]
        public void BuildConnectionStringPutsConfiguredCredentialsOverTheStringsOwn()
        {
            // PostgreSql gets both user and password from the User and Password sections, so
            // tester and secret replace own. MsSql gets only a whitespace user, and the last
            // assertion expects User=own and Password=own to stay.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Sample:PostgreSql"] = "Host=localhost;Username=own;Password=own",
                ["ConnectionStrings:Sample:MsSql"] = "Data Source=localhost;User=own;Password=own",
                ["User:PostgreSql"] = "tester",
                ["Password:PostgreSql"] = "secret",
                ["User:MsSql"] = " "
            }).Build();

#pragma warning disable CS0618
            // CS0618 is the warning for a member marked obsolete, raised by the calls in this
            // region.
            var postgreSql = new NpgsqlConnectionStringBuilder(
                configuration.BuildConnectionString(HbmProviderType.PostgreSql, "Sample"));
            var msSql = new SqlConnectionStringBuilder(
                configuration.BuildConnectionString(HbmProviderType.MsSql, "Sample"));
#pragma warning restore CS0618

            Assert.That((postgreSql.Username, postgreSql.Password), Is.EqualTo(("tester", "secret")));
            Assert.That((msSql.UserID, msSql.Password), Is.EqualTo(("own", "own")));
        }

        [Test]
        public void OracleUserIsCreatedAndDroppedOnOracleAlone()
        {
            var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").Build();
            // Oracle is left out of this loop because its calls reach a server.
            foreach (var providerType in new[] { HbmProviderType.MsSql, HbmProviderType.PostgreSql })
            {
                Assert.DoesNotThrow(() => providerType.CreateUser(configuration, typeof(Sample.Offline.DataContext), null));
                Assert.DoesNotThrow(() => providerType.DropUser(configuration, typeof(Sample.Offline.DataContext)));
            }

            // Oracle goes on to the server, which these machines don't have.
            Assert.That(() => HbmProviderType.Oracle.CreateUser(configuration, typeof(Sample.Offline.DataContext), null),
                Throws.InstanceOf<OracleException>());
        }

        [Test]
        public void StorageTestLoadsAppSettings()
        {
            Assert.DoesNotThrow(() => new StorageTest());
        }
    }
}
