/*
 * Reads the academic year from the local SQLite database and tries the query up to four times. Get
 * opens a new connection on each attempt and runs an unfiltered SELECT on AcademicYear. It hands
 * the reader to AcademicYearFactory.Parse, which builds the returned entity. The using blocks
 * dispose the reader, command and connection even when an attempt throws.
 */
using Mono.Data.Sqlite;
using System.Threading;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    /// <summary>
    /// Data Connector for Academic Years
    /// </summary>
    public class AcademicYearConnector : DataConnector
    {
        /// <summary>
        /// Retrieves an AcademicYear from the DataAccessLayer
        /// </summary>
        /// <returns>AcademicYear</returns>
        public static AcademicYear Get()
        {
            // Counts failed attempts; the values 0 to 3 allow four tries in total.
            var counter = 0;
            while (counter < 4)
            {
                try
                {
                    AcademicYear academicYear;

                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        const string sqlQuery = "SELECT AcademicYearId, Name, StartDate, EndDate FROM AcademicYear;";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                academicYear = AcademicYearFactory.Parse(reader);
                                reader.Close();
                            }
                        }

                        connection.Close();
                    }

                    return academicYear;
                }
                catch
                {
                    // The fourth failure (counter 3) stops retrying and throws a new
                    // SqliteException. Before that there are three 500 ms pauses, about 1.5 s of
                    // waiting in all.
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }

                    Thread.Sleep(500);
                    counter++;
                }
            }

            return default(AcademicYear);
        }
    }
}
