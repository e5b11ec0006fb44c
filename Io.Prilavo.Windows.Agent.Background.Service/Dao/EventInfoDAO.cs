using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Io.Prilavo.Windows.Agent.Background.Service.DatabaseMgt;
using Io.Prilavo.Windows.Agent.Background.Service.Model;
using Io.Prilavo.Windows.Agent.Background.Service.Util;

namespace Io.Prilavo.Windows.Agent.Background.Service.Dao
{
    /// <summary>
    /// Data access for the app open and close events, on the connection DatabaseConnector shares.
    /// </summary>
    internal class EventInfoDAO
    {
        private DatabaseConnector databaseConnector;
        private SQLiteConnection dbConnection;

        /// <summary>
        /// Every DAO shares the connection DatabaseConnector holds; the database is initialised
        /// only when there is no connection yet.
        /// </summary>
        public EventInfoDAO()
        {
            databaseConnector = new DatabaseConnector();
            if (databaseConnector.getDbConnection() == null)
            {
                DatabaseConnector.initDb();
            }

            dbConnection = databaseConnector.getDbConnection();
        }

        /// <summary>
        /// The first two lines of Sqlite.sql are the count query for the events table and its
        /// CREATE statement; an existing table is left as it is.
        /// </summary>
        public void CreateEventTable()
        {
            try
            {
                // Sqlite.sql is read from the service's own folder, not the working directory, so
                // it must ship beside the executable. A missing file, fewer than two lines or a
                // failing statement is only logged, and no table is made.
                string[] lines = File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + @"//Sqlite.sql");
                SQLiteCommand command = new SQLiteCommand(lines[0], dbConnection);
                DatabaseConnector.OpenConnection();
                // A count of 0 means the table is absent.
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                {
                    command.CommandText = lines[1];
                    command.ExecuteNonQuery();
                }
                DatabaseConnector.CloseConnection();
            }
            catch (Exception e)
            {
                LogUtil.WriteLog(e.Message);
            }
        }

        public void InsertEventData(AppEvent appEvent)
        {
            // Values go in as parameters, so quotes in an app name need no escaping. eventDateTime
            // is stored as the string it arrives as.
            SQLiteCommand command = new SQLiteCommand(dbConnection);
            command.CommandText = "INSERT INTO eventInfo(EVENT_TYPE, RELATED_APP, EVENT_DATE_TIME) " +
                                  "VALUES(@eventType, @relatedApp, @eventDateTime)";
            command.Parameters.AddWithValue("@eventType", appEvent.eventType);
            command.Parameters.AddWithValue("@relatedApp", appEvent.relatedApp);
            command.Parameters.AddWithValue("@eventDateTime", appEvent.eventDateTime);
            // Each call opens the shared connection and closes it once the command is done.
            DatabaseConnector.OpenConnection();

            command.ExecuteNonQuery();

            DatabaseConnector.CloseConnection();
        }

        public List<AppEvent> ReadEventData()
        {
            // All rows come back, in no set order; an empty table gives an empty list.
            SQLiteCommand command = new SQLiteCommand("SELECT ID, EVENT_TYPE, RELATED_APP, EVENT_DATE_TIME FROM eventInfo", dbConnection);
            DatabaseConnector.OpenConnection();

            List<AppEvent> events = new List<AppEvent>();
            using (SQLiteDataReader dataReader = command.ExecuteReader())
            {
                while (dataReader.Read())
                {
                    events.Add(new AppEvent()
                    {
                        eventID = dataReader.GetInt32(0),
                        eventType = dataReader.GetString(1),
                        relatedApp = dataReader.GetString(2),
                        eventDateTime = dataReader.GetString(3)
                    });
                }
            }

            DatabaseConnector.CloseConnection();

            return events;
        }
    }
}
