/*
 * Creates or drops, on Oracle, the database user named in a test connection string, while
 * connecting as an admin account when one is configured. Both methods return at once for any other
 * provider. Admin credentials come from the "Admin" and "AdminPassword" sections keyed by the
 * provider name; a blank value leaves the connection string's own user or password in place. The
 * connection is opened, used for one call and disposed when the method ends.
 */
using System;
using System.Data;
using Briraria.Platform.Metadata;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Testing
{
    using Microsoft.EntityFrameworkCore;
    using Oracle.ManagedDataAccess.Client;
    using Storage;
    using Storage.Blob;

    public static class ProviderTypeOracleUserExtensions
    {
        public static void CreateUser(this HbmProviderType providerType,
            IConfiguration configuration, Type instanceType, string schema)
        {
            if (providerType != HbmProviderType.Oracle) return;
            // 데이터베이스 연결 문자열
            var oracleConnectionStringBuilder = new OracleConnectionStringBuilder(
                configuration.GetConnectionString($"{instanceType.Namespace}:{providerType}"));

            // The target user's name and password must be read here, before the builder's
            // credentials are overwritten with the admin's below.
            var userName = oracleConnectionStringBuilder.UserID;
            var password = oracleConnectionStringBuilder.Password;

            var adminUserSection = configuration.GetSection("Admin");
            var adminPasswordSection = configuration.GetSection("AdminPassword");

            // For Oracle these read the keys Admin:Oracle and AdminPassword:Oracle.
            var adminUser = adminUserSection.GetValue<string>($"{providerType}");
            var adminPassword = adminPasswordSection.GetValue<string>($"{providerType}");

            // Replaces only the user entry, so an admin user with no admin password still connects
            // with the target user's password.
            if (!string.IsNullOrWhiteSpace(adminUser))
                oracleConnectionStringBuilder[providerType.GetUserKeyword()] = adminUser;

            if (!string.IsNullOrWhiteSpace(adminPassword))
                oracleConnectionStringBuilder["Password"] = adminPassword;

            using var connection = new OracleConnection(oracleConnectionStringBuilder.ConnectionString);
            connection.Open();
            // Receives the credentials captured before the admin swap, so the created account
            // matches the connection string tests will use.
            connection.CreateUser(userName, password, schema);
        }

        public static void DropUser(this HbmProviderType providerType,
            IConfiguration configuration, Type instanceType)
        {
            if (providerType != HbmProviderType.Oracle) return;

            var oracleConnectionStringBuilder = new OracleConnectionStringBuilder(
                configuration.GetConnectionString($"{instanceType.Namespace}:{providerType}"));

            var userName = oracleConnectionStringBuilder.UserID;

            var adminUserSection = configuration.GetSection("Admin");
            var adminPasswordSection = configuration.GetSection("AdminPassword");

            var adminUser = adminUserSection.GetValue<string>($"{providerType}");
            var adminPassword = adminPasswordSection.GetValue<string>($"{providerType}");

            if (!string.IsNullOrWhiteSpace(adminUser))
                oracleConnectionStringBuilder[providerType.GetUserKeyword()] = adminUser;

            if (!string.IsNullOrWhiteSpace(adminPassword))
                oracleConnectionStringBuilder["Password"] = adminPassword;

            using var connection = new OracleConnection(oracleConnectionStringBuilder.ConnectionString);
            connection.Open();
            // Only the user name is needed to drop the account; the password from the connection
            // string is not read here.
            connection.DeleteUser(userName);
        }
    }
}
