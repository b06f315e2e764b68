/*
 * Builds and inspects connection strings for the three supported database providers.
 * BuildConnectionString reads a named base string and overlays a user and password from
 * configuration. It uses the switches below to pick the right builder class and user keyword. Any
 * other provider type throws ArgumentOutOfRangeException.
 */
using System;
using System.Data.Common;
using Briraria.Platform.Metadata;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace Briraria.Platform.Testing
{
    public static class ProviderTypeConnectionStringBuilderExtensions
    {
        [Obsolete("Use optional file \"appsettings.Development.json\" instead of user secrets.")]
        public static string BuildConnectionString(this IConfiguration configuration, HbmProviderType providerType, string @namespace)
        {
            // Credentials are keyed by provider name. For example, User:Oracle = app sets the
            // Oracle builder's User Id to app, while a blank or missing value keeps whatever the
            // base string had.
            var connectionString = configuration.GetConnectionString($"{@namespace}:{providerType}");
            var userSection = configuration.GetSection("User");
            var passwordSection = configuration.GetSection("Password");
            var user = userSection.GetValue<string>(providerType.ToString());
            var password = passwordSection.GetValue<string>(providerType.ToString());
            var cb = providerType.GetConnectionStringBuilder(connectionString);
            if (!string.IsNullOrWhiteSpace(user))
            {
                cb[providerType.GetUserKeyword()] = user;
            }

            if (!string.IsNullOrWhiteSpace(password))
            {
                cb["Password"] = password;
            }
            return cb.ConnectionString;
        }
        public static DbConnectionStringBuilder GetConnectionStringBuilder(this HbmProviderType providerType, string connectionString)
        {
            // A typed builder parses the base string and accepts the provider's keyword synonyms.
            // Its constructor throws on a malformed string.
            return providerType switch
            {
                HbmProviderType.MsSql => new SqlConnectionStringBuilder(connectionString),
                HbmProviderType.PostgreSql => new NpgsqlConnectionStringBuilder(connectionString),
                HbmProviderType.Oracle => new OracleConnectionStringBuilder(connectionString),
                _ => throw new ArgumentOutOfRangeException(nameof(providerType), providerType, null)
            };
        }

        public static string GetUserKeyword(this HbmProviderType providerType)
        {
            // Each keyword is one the matching typed builder accepts for the login name, so the
            // indexer set in BuildConnectionString reaches the right property.
            return providerType switch
            {
                HbmProviderType.MsSql => "User",
                HbmProviderType.PostgreSql => "Username",
                HbmProviderType.Oracle => "User Id",
                _ => throw new ArgumentOutOfRangeException(nameof(providerType), providerType, null)
            };
        }

        public static string GetHostKeyword(this HbmProviderType providerType)
        {
            return providerType switch
            {
                HbmProviderType.MsSql => "Data Source",
                HbmProviderType.PostgreSql => "Host",
                HbmProviderType.Oracle => "Data Source",
                _ => throw new ArgumentOutOfRangeException(nameof(providerType), providerType, null)
            };
        }
    }
}
