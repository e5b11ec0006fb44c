/*
 * Keeps one enrollment record in a SQLite table, using the connection handed out by
 * DatabaseConnector. The constructor makes sure that connection exists. CreateEnrollmentTable then
 * creates the table from a script file, but only if a count query says it is missing. After that,
 * rows can be inserted, read back and updated. Each data method opens the shared connection before
 * its command and closes it afterwards, and reading and updating only touch the row whose ID is 1.
 */
using System;
using System.Data.SQLite;
using Io.Prilavo.Windows.Agent.Background.Service.DatabaseMgt;
using Io.Prilavo.Windows.Agent.Background.Service.Model;
using Io.Prilavo.Windows.Agent.Background.Service.Util;
using System.IO;

namespace Io.Prilavo.Windows.Agent.Background.Service.Dao
{
    internal class EnrollmentDAO
    {
        private DatabaseConnector databaseConnector;
        private SQLiteConnection dbConnection;

        /// <summary>
        /// When the new connector has no connection yet, the static initDb runs first, so the
        /// connection stored here is the initialized one.
        /// </summary>
        public EnrollmentDAO()
        {
            databaseConnector = new DatabaseConnector();
            if (databaseConnector.getDbConnection() == null)
            {
                DatabaseConnector.initDb();
            }

            dbConnection = databaseConnector.getDbConnection();
        }

        public void CreateEnrollmentTable()
        {
            try
            {
                // The script must sit in the application's base directory, next to the executable.
                string code = AppDomain.CurrentDomain.BaseDirectory + @"//Sqlite.sql";
                string[] lines;
                SQLiteCommand command = new SQLiteCommand(dbConnection);
                DatabaseConnector.OpenConnection();

                lines = File.ReadAllLines(code);
                // The script's third line must be a query that returns a count: 0 means the table
                // is missing, so the fourth line runs to create it, while 1 skips creation. A
                // script with fewer than four lines throws here.
                command.CommandText = lines[2];
                object count = command.ExecuteScalar();
                if (Convert.ToInt32(count) == 0)
                {
                    command.CommandText = lines[3];
                    command.ExecuteNonQuery();
                }
                else
                {
                    // table already exists
                }

                DatabaseConnector.CloseConnection();
            }
            catch (Exception e)
            {
                // Failures such as a missing script or bad SQL are only logged, so the caller
                // cannot tell whether the table exists afterwards.
                LogUtil.WriteLog(e.Message);
            }
        }

        /// <summary>
        /// Adds one row, binding the values as parameters rather than splicing them into the SQL
        /// text. The status is stored as its ToString text.
        /// </summary>
        public void InsertEnrollmentData(EnrollmentInfo enrollmentInfo)
        {
            SQLiteCommand command = new SQLiteCommand(dbConnection);
            DatabaseConnector.OpenConnection();

            //SQL command to insert information of an enrollment
            command.CommandText = "INSERT INTO " +
                                  "enrollmentInfo(DEVICE_ID, ENROLLMENT_STATUS, CERT_THUMBPRINT, GATEWAY_BASE_URI) " +
                                  "VALUES(@deviceId, @enrollmentStatus, @certThumbprint, @gatewayBaseUri)";

            command.Parameters.AddWithValue("@deviceId", enrollmentInfo.DeviceId);
            command.Parameters.AddWithValue("@enrollmentStatus", enrollmentInfo.EnrollmentStatus.ToString());
            command.Parameters.AddWithValue("@certThumbprint", enrollmentInfo.CertThumbprint);
            command.Parameters.AddWithValue("@gatewayBaseUri", enrollmentInfo.GatewayBaseUri);

            command.ExecuteNonQuery();

            DatabaseConnector.CloseConnection();
        }

        /// <summary>
        /// Returns the row with ID 1, or null when it does not exist. Columns are read by position
        /// (1 device id, 2 status, 3 thumbprint, 4 gateway URI), so the table's column order
        /// matters.
        /// </summary>
        public EnrollmentInfo ReadEnrollmentData()
        {
            SQLiteCommand command = new SQLiteCommand(dbConnection);
            command.CommandText = "SELECT * FROM enrollmentInfo WHERE ID=@Id";
            command.Parameters.AddWithValue("@Id", 1); // want the first row
            DatabaseConnector.OpenConnection();

            SQLiteDataReader dataReader = command.ExecuteReader();
            EnrollmentInfo enrollmentInfo = null;

            try
            {
                //Create information object from row info
                if (dataReader.HasRows)
                {
                    while (dataReader.Read())
                    {
                        enrollmentInfo = new EnrollmentInfo()
                        {
                            DeviceId = dataReader.GetString(1),
                            EnrollmentStatus = dataReader.GetInt32(2),
                            CertThumbprint = dataReader.GetString(3),
                            GatewayBaseUri = dataReader.GetString(4)
                        };
                        break; //first row
                    }
                }
            }
            finally
            {
                // The reader is closed before the connection, and both are released even when
                // reading a column throws.
                dataReader.Close();
                DatabaseConnector.CloseConnection();
            }

            return enrollmentInfo;
        }

        /// <summary>
        /// Only the certificate thumbprint of row 1 changes, and the object's other fields are
        /// ignored. If there is no row 1, nothing is updated.
        /// </summary>
        public void UpdateEnrollmentData(EnrollmentInfo enrollmentInfo)
        {
            SQLiteCommand command = new SQLiteCommand(dbConnection);
            DatabaseConnector.OpenConnection();

            //SQL command to update information about an enrollment
            command.CommandText = "UPDATE enrollmentInfo " +
                                  "SET CERT_THUMBPRINT=@certThumbprint WHERE ID=@Id";

            command.Parameters.AddWithValue("@Id", 1); // updating the first row
            command.Parameters.AddWithValue("@certThumbprint", enrollmentInfo.CertThumbprint);

            command.ExecuteNonQuery();

            DatabaseConnector.CloseConnection();
        }
    }
}
