// A plain stand-in of the CRM application server, for running the library where there is no COM
// and no server: one SQLite database a file in the folder the caller names. Sign-in is not
// rebuilt (passwords are not checked) and there are no access rights (team filters are kept, not
// applied). Its classes carry the server's class ids, by which the library creates them.
using System;
using System.Collections.Concurrent;
using System.IO;
using Mono.Data.Sqlite;

namespace CrmServerStandIn
{
    /// <summary>
    /// The stand-in's databases and its live sessions.
    /// </summary>
    public static class CrmServer
    {
        internal class UserSession
        {
            public string Database;
            public string UserName;
            public byte[] UserGuid;
        }

        private static readonly ConcurrentDictionary<string, UserSession> _Sessions = new ConcurrentDictionary<string, UserSession>();
        private static readonly Random _Random = new Random();

        /// <summary>
        /// The folder holding the databases, one "name.db" file each.
        /// </summary>
        public static string Folder { get; set; }

        /// <summary>
        /// Points the stand-in at the folder and makes a fresh database there from the schema.
        /// </summary>
        public static void CreateDatabase(string folder, string database)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            File.Delete(DatabasePath(database));
            using (var reader = new StreamReader(typeof(CrmServer).Assembly.GetManifestResourceStream("schema.sql")))
            using (var connection = Connect(database))
            {
                Execute(connection, reader.ReadToEnd());
            }
        }

        internal static string DatabasePath(string database)
        {
            return Path.Combine(Folder, database + ".db");
        }

        internal static SqliteConnection Connect(string database)
        {
            var connection = new SqliteConnection("Data Source=" + DatabasePath(database));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a statement whose values are given as parameters @p0, @p1, ...
        /// </summary>
        internal static int Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = CreateCommand(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        internal static object Scalar(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = CreateCommand(connection, sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        internal static SqliteCommand CreateCommand(SqliteConnection connection, string sql, params object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        /// <summary>
        /// Opens a session for a user of an existing database and returns its ticket, else "".
        /// </summary>
        internal static string Login(string userName, string database)
        {
            if (String.IsNullOrEmpty(database) || !File.Exists(DatabasePath(database))) return "";

            var session = new UserSession { Database = database };
            using (var connection = Connect(database))
            using (var command = CreateCommand(connection, "SELECT GGUID, USERNAME FROM SYSUSER WHERE USERTYPE = 'U' AND USERNAME = @p0 COLLATE NOCASE", userName))
            using (var reader = command.ExecuteReader())
            {
                if (!reader.Read()) return "";
                session.UserGuid = (byte[])reader["GGUID"];
                session.UserName = (string)reader["USERNAME"];
            }

            string ticket;
            do
            {
                ticket = Environment.MachineName + "@" + _Random.Next(100000000).ToString("D8");
            }
            while (!_Sessions.TryAdd(ticket, session));
            return ticket;
        }

        internal static void Logout(string ticket)
        {
            UserSession session;
            _Sessions.TryRemove(ticket, out session);
        }

        internal static bool IsLoggedIn(string ticket)
        {
            return _Sessions.ContainsKey(ticket);
        }

        internal static UserSession GetSession(string ticket)
        {
            UserSession session;
            if (ticket == null || !_Sessions.TryGetValue(ticket, out session))
                throw new ArgumentException(string.Format("Unknown session ticket '{0}'.", ticket));
            return session;
        }
    }

    /// <summary>
    /// A service bound to a live session ticket, connected to that session's database.
    /// </summary>
    public abstract class SessionService
    {
        private string _SessionTicket;
        internal CrmServer.UserSession _Session;
        internal SqliteConnection _Connection;

        public string SessionTicket
        {
            get { return _SessionTicket; }
            set
            {
                _Session = CrmServer.GetSession(value);
                _SessionTicket = value;
                _Connection = CrmServer.Connect(_Session.Database);
            }
        }
    }
}
