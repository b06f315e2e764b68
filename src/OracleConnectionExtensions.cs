/*
 * Manages Oracle test users over an open connection. CreateUser creates the account and then
 * grants it roles and privileges. DeleteUser first kills every session the user has open and then
 * drops the user with its objects. Each private helper runs one statement through a command that
 * is disposed afterwards. The two lookup helpers are lazy iterators, so their query runs only when
 * they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace Briraria.Platform.Testing
{
    public static class OracleConnectionExtensions
    {
        /// <summary>
        /// Returns the directory of the first data file of the SYSTEM tablespace. The condition
        /// rownum &lt; 2 limits the query to one row.
        /// </summary>
        private static string GetDataDirectory(this OracleConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "select file_name from dba_data_files where tablespace_name='SYSTEM' and rownum < 2";
                return Path.GetDirectoryName((string)cmd.ExecuteScalar());
            }
        }

        private static void CreateTablespace(this OracleConnection connection, string schema, string directory)
        {
            using (var cmd = connection.CreateCommand())
            {
                // The schema name serves as both the tablespace name and the data file name. Reuse
                // lets an existing file with that name be taken over, and the file starts at 2 MB
                // and grows in 32 MB steps.
                cmd.CommandText = $"create tablespace {schema} datafile '{directory}/{schema}.dbf' size 2M reuse autoextend on next 32m";
                cmd.ExecuteNonQuery();
            }
        }

        private static void CreateTemporaryTablespace(this OracleConnection connection, string schema, string directory)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = $"create temporary tablespace {schema} tempfile '{directory}/{schema}.dbf' size 2M reuse autoextend on";
                cmd.ExecuteNonQuery();
            }
        }

        private static void DropTablespace(this OracleConnection connection, string tablespace)
        {
            using (var cmd = connection.CreateCommand())
            {
                // Including contents and datafiles removes the tablespace's objects and deletes
                // its files from disk. Cascade constraints drops foreign keys in other tablespaces
                // that point into it.
                cmd.CommandText = "drop tablespace " + tablespace + " including contents and datafiles cascade constraint";
                cmd.ExecuteNonQuery();
            }
        }

        private static void DropUser(this OracleConnection connection, string user)
        {
            using (var cmd = connection.CreateCommand())
            {
                // Oracle stores unquoted names in upper case, so the name is upper-cased. Cascade
                // also drops every object the user owns.
                cmd.CommandText = "drop user " + user.ToUpper() + " cascade";
                cmd.ExecuteNonQuery();
            }
        }

        private static void AlterSession(this OracleConnection connection)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "alter session set \"_ORACLE_SCRIPT\"=true;";
                cmd.ExecuteNonQuery();
            }
        }

        private static void AddUser(this OracleConnection connection, string user, string password, string schema)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "create user " + user + " identified by " + password;
                cmd.ExecuteNonQuery();
            }
        }

        private static void CreateGrants(this OracleConnection connection, string user)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "grant dba, create session, create table, create view, create procedure, create indextype to " + user;
                cmd.ExecuteNonQuery();
            }
        }

        public static void CreateUser(this OracleConnection connection, string user, string password, string schema)
        {
            // The account must exist before privileges can be granted to it.
            connection.AddUser(user, password, schema);
            connection.CreateGrants(user);
        }

        public static void DeleteUser(this OracleConnection connection, string user)
        {
            // ToList reads all sessions and closes the reader before any kill runs, so the kills
            // do not interleave with the open query on the same connection. Oracle refuses to drop
            // a user who is still connected.
            foreach (var s in connection.GetUserSessions(user).ToList())
            {
                connection.KillSession(s.sid, s.serial);
            }

            connection.DropUser(user);
        }

        private static void KillSession(this OracleConnection connection, string sid, string serial)
        {
            using (var cmd = connection.CreateCommand())
            {
                // Identifies the session by the sid and serial# pair as read from v$session.
                cmd.CommandText = $"alter system kill session '{sid}, {serial}'";
                cmd.ExecuteNonQuery();
            }
        }

        private static IEnumerable<string> GetUserTablespaces(this OracleConnection connection, string user)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "select default_tablespace, temporary_tablespace from dba_users where username = :username";
                cmd.Parameters.Add(new OracleParameter("username", user.ToUpper()));
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each user row yields two items, the default tablespace and then the
                        // temporary one. A database null comes back as null.
                        yield return reader[0] as string;
                        yield return reader[1] as string;
                    }
                }
            }
        }

        private static IEnumerable<(string sid, string serial)> GetUserSessions(this OracleConnection connection, string user)
        {
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "select sid, serial# from v$session where username = :username";
                cmd.Parameters.Add(new OracleParameter("username", user.ToUpper()));
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        yield return (reader[0].ToString(), reader[1].ToString());
                    }
                }
            }
        }
    }
}
