/*
 * Loads the areas of one site from the local SQLite database, using the same four-attempt retry as
 * the other connectors. GetAreas binds the site id as a query parameter and lets
 * AreaFactory.ParseList turn the rows into Area objects, then returns that list.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using Java.Lang;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    public class AreaConnector : DataConnector
    {
        public static List<Area> GetAreas(int siteId)
        {
            // Starts as an empty list and is replaced by ParseList's result once a read succeeds.
            List<Area> result = new List<Area>();

            int counter = 0;

            while (counter < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        const string sqlQuery = "SELECT areaId, siteId, name FROM Area WHERE siteId=@SiteId";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            sqlCommand.Parameters.AddWithValue("@SiteId", siteId);

                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                result = AreaFactory.ParseList(reader);
                                reader.Close();
                            }
                        }

                        connection.Close();
                    }
                    // Leaves the retry loop after the first successful read; without this the
                    // query would run again until the counter ran out.
                    break;
                }
                catch
                {
                    // After the fourth failure a new SqliteException is thrown; earlier failures
                    // wait 500 ms and try again.
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    counter++;
                }
            }

            return result;
        }
    }
}
