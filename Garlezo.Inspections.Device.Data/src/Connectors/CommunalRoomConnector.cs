/*
 * Looks up communal rooms in the local SQLite database, either all rooms sharing a room group with
 * a residential room or a single room by id. Both static methods open a connection from the
 * inherited ConnectionString and map rows with CommunalRoomFactory. They use the same retry loop
 * as ChargeConnector: four attempts, 500 ms apart, and then a new SqliteException.
 */
namespace Garlezo.Inspections.Device.Data.Connectors
{
    using System.Collections.ObjectModel;
    using Base;
    using Garlezo.Inspections.Device.Domain.Entities;
    using Garlezo.Inspections.Device.Data.Factories;
    using Mono.Data.Sqlite;
    using System.Threading;

    /// <summary>
    /// The communal room connector.
    /// </summary>
    public class CommunalRoomConnector : DataConnector
    {
        /// <summary>
        /// The get communal rooms by residential room id.
        /// </summary>
        /// <param name="residentialRoomId">
        /// The residential room id.
        /// </param>
        /// <returns>
        /// The <see cref="Collection"/>.
        /// </returns>
        public static Collection<CommunalRoom> GetByResidentialRoomId(int residentialRoomId)
        {
            // Attempts run with i from 0 to 3. A failure sleeps and retries, and the fourth
            // failure throws.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    Collection<CommunalRoom> communalRoomCollection;
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();
                        // A communal room matches when it and the residential room belong to the
                        // same room group, so a room shared through several groups appears once
                        // per group. The join to RoomGroup also requires the group row itself to
                        // exist. The residential room id is echoed back as an extra column with no
                        // alias.
                        using (
                            var dbCommand =
                                new SqliteCommand(
                                    "SELECT CR.CommunalRoomId AS CommunalRoomId, CR.Name AS Name, RGCR.RoomGroupId AS RoomGroupID, @ResidentialRoomId  FROM CommunalRoom CR INNER JOIN RoomGroupCommunalRoom RGCR ON RGCR.CommunalRoomId = CR.CommunalRoomId INNER JOIN RoomGroupResidentialRoom RGRR ON RGRR.RoomGroupId = RGCR.RoomGroupId INNER JOIN RoomGroup RG ON RG.RoomGroupId = RGCR.RoomGroupId WHERE RGRR.ResidentialRoomId = @ResidentialRoomId", 
                                    dbConnection))
                        {
                            dbCommand.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);

                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                communalRoomCollection = CommunalRoomFactory.ParseList(dbResult);
                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    // This returns from inside the try, which ends the loop on the first attempt
                    // that succeeds.
                    return communalRoomCollection;
                }
                catch
                {
                    if (i == 3)
                    {
                        // The caught error is replaced by a new SqliteException, as in every
                        // method here.
                        throw new SqliteException();
                    }

                    Thread.Sleep(500);
                    continue;
                }
            }

            return new Collection<CommunalRoom>();
        }

        /// <summary>
        /// Fetches one communal room by its id, with the same retry behaviour as
        /// GetByResidentialRoomId.
        /// </summary>
        public static CommunalRoom CommunalRoomGetById(int communalRoomId, int residentialRoomId)
        {
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    CommunalRoom communalRoomRet;
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();
                        // SELECT * passes every column of the row to
                        // CommunalRoomFactory.ParseBasic; which columns are used is up to the
                        // factory.
                        using (var dbCommand = new SqliteCommand("SELECT * FROM CommunalRoom WHERE CommunalRoomID = @communalRoomId", dbConnection))
                        {
                            dbCommand.Parameters.AddWithValue("CommunalRoomId", communalRoomId);

                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                communalRoomRet = CommunalRoomFactory.ParseBasic(dbResult);
                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    return communalRoomRet;
                }
                catch
                {
                    if (i == 3)
                    {
                        throw new SqliteException();
                    }

                    Thread.Sleep(500);
                    continue;
                }
            }

            // This is not reached: each pass either returns or throws.
            return default(CommunalRoom);
        }
    }
}
