using System.Data.SQLite;
using System.IO;

namespace Io.Prilavo.Windows.Agent.Background.Service.DatabaseMgt
{
    /// <summary>
    /// Holds the one connection to the agent database that every DAO shares. The sync timer and
    /// the event watchers use it from their own threads, so it is opened by the first
    /// OpenConnection and closed by the CloseConnection that matches the last one still open.
    /// </summary>
    internal class DatabaseConnector
    {
        private static readonly object connectionLock = new object();
        private static SQLiteConnection dbConnection;
        private static int openCount;

        /// <summary>
        /// Null until initDb has run.
        /// </summary>
        public SQLiteConnection getDbConnection()
        {
            return dbConnection;
        }

        public static void initDb()
        {
            lock (connectionLock)
            {
                string databaseFile = ServiceConstants.EVENT_DIRECTORY + ServiceConstants.AGENT_DATABASE_NAME;
                Directory.CreateDirectory(ServiceConstants.EVENT_DIRECTORY);
                if (!File.Exists(databaseFile))
                {
                    SQLiteConnection.CreateFile(databaseFile);
                }
                if (dbConnection == null)
                {
                    dbConnection = new SQLiteConnection("Data Source=" + databaseFile);
                }
            }
        }

        public static void OpenConnection()
        {
            lock (connectionLock)
            {
                if (openCount++ == 0)
                {
                    dbConnection.Open();
                }
            }
        }

        public static void CloseConnection()
        {
            lock (connectionLock)
            {
                if (--openCount == 0)
                {
                    dbConnection.Close();
                }
            }
        }
    }
}
