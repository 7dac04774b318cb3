/*
 * Reads and writes Charge rows in a local SQLite database, each charge tied to a task and a
 * review. Every public static method opens its own connection, runs one statement, maps any rows
 * with ChargeFactory and closes the connection, so no state is kept between calls. The connection
 * string comes from the inherited ConnectionString, except in GetAllForSyncHash, where the caller
 * passes it in. Every method uses the same retry loop: up to four attempts, half a second apart,
 * and then a new SqliteException is thrown. The insert and the update both set isSynced to 0 on
 * the rows they write.
 */
namespace Garlezo.Inspections.Device.Data.Connectors
{
    using System;
    using System.Collections.ObjectModel;
    using Base;
    using Garlezo.Inspections.Device.Domain.Entities;
    using Garlezo.Inspections.Device.Data.Factories;
    using Mono.Data.Sqlite;
    using System.Threading;

    /// <summary>
    /// The charge connector.
    /// </summary>
    public class ChargeConnector : DataConnector
    {
        /// <summary>
        /// Creates new entry
        /// </summary>
        public static void CreateChargeEntry(Guid taskId, string title, string description, decimal amount, int quantity, Guid reviewId)
        {
            // The id is generated once, before the retry loop, so every attempt inserts the same
            // chargeId rather than a fresh one.
            var chargeId = Guid.NewGuid();

            // Attempts run with i from 0 to 3. A success breaks out. A failure sleeps 500 ms and
            // retries, and the fourth failure (i == 3) throws. Every method below uses this same
            // loop.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    // A new connection is made on each attempt, and the using block disposes it
                    // even when the attempt throws, so a retry never reuses a connection left in a
                    // failed state.
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();
                        // isSynced and actualAmount start at 0 for a new row; the caller supplies
                        // neither.
                        using (var dbCommand = new SqliteCommand(" INSERT INTO Charge(chargeId, taskId, name, description, amount, reviewId, name, isSynced, Quantity, actualAmount) VALUES (@chargeId, @taskId, @name, @description, @amount, @reviewId, @name, 0, @Quantity, 0)", dbConnection))
                        {
                            // Guids are stored in their string form, and every other query in this
                            // class also binds them as strings so the text comparisons match.
                            dbCommand.Parameters.AddWithValue("ChargeId", Convert.ToString(chargeId));
                            dbCommand.Parameters.AddWithValue("TaskId", Convert.ToString(taskId));
                            dbCommand.Parameters.AddWithValue("Name", title);
                            // A null or empty description is written as an empty string, so this
                            // method never stores null in that column.
                            dbCommand.Parameters.AddWithValue("Description", string.IsNullOrEmpty(description) ? string.Empty : description);
                            dbCommand.Parameters.AddWithValue("Amount", amount);
                            dbCommand.Parameters.AddWithValue("ReviewId", Convert.ToString(reviewId));
                            dbCommand.Parameters.AddWithValue("Quantity", quantity);
                            dbCommand.ExecuteNonQuery();
                        }

                        dbConnection.Close();
                    }

                    // This line is reached only after the insert ran without throwing, and it ends
                    // the retry loop.
                    break;
                }
                catch
                {
                    if (i == 3)
                    {
                        // The caught exception is dropped here, so the caller sees only a fresh
                        // SqliteException with no inner error or message from the failed attempt.
                        throw new SqliteException();
                    }

                    // This blocks the calling thread for half a second. A call that fails every
                    // time waits three times, 1.5 s in total, before the throw on the fourth
                    // attempt.
                    Thread.Sleep(500);
                    continue;
                }
            }
        }

        /// <summary>
        /// Retrieve Charge Name and Description by action id and review id
        /// </summary>
        /// <param name="inventoryItemActionId">
        /// The inventory Item Action Id.
        /// </param>
        /// <param name="reviewId">
        /// The review id.
        /// </param>
        /// <returns>
        /// The <see cref="Charge"/>.
        /// </returns>
        public static Charge GetByActionIdAndReviewId(int inventoryItemActionId, Guid reviewId)
        {
            // This uses the same four-attempt retry as CreateChargeEntry, but returns from inside
            // the try on the first attempt that does not throw.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    // This starts as an empty Charge, but the value ChargeFactory.Parse returns
                    // always replaces it before the return.
                    var charge = new Charge();
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();
                        // Charge is joined to Task on both taskId and reviewId. The name comes
                        // from the Charge row and the description from the Task row, under the
                        // aliases handed to ChargeFactory.Parse.
                        using (var dbCommand = new SqliteCommand("SELECT C.chargeId AS ChargeId, C.Name AS TaskName, T.Description AS TaskDescription, C.amount AS ChargeAmount, C.quantity as ChargeQuantity, C.ActualAmount as ChargeActualAmount FROM Charge C INNER JOIN Task T ON T.taskId = C.taskId AND T.reviewId = C.reviewId WHERE T.inventoryItemActionId = @InventoryItemActionId AND T.reviewId = @ReviewId", dbConnection))
                        {
                            dbCommand.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            // The review id is bound as text, matching how CreateChargeEntry
                            // stores it; the action id stays an integer.
                            dbCommand.Parameters.AddWithValue("ReviewId", Convert.ToString(reviewId));
                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                // ChargeFactory.Parse decides which row is used when several match
                                // and what comes back when none do.
                                charge = ChargeFactory.Parse(dbResult);
                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    return charge;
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

            // This is not reached in practice: every pass either returns or, on the last failure,
            // throws. The line only meets C#'s rule that every code path returns a value.
            return new Charge();
        }

        /// <summary>
        /// The get by action id review id inventory item id and residential room id.
        /// </summary>
        /// <param name="inventoryItemActionId">
        /// The inventory item action id.
        /// </param>
        /// <param name="reviewId">
        /// The review id.
        /// </param>
        /// <param name="residentialRoomId">
        /// The residential room id.
        /// </param>
        /// <returns>
        /// The <see cref="Charge"/>.
        /// </returns>
        public static Charge GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(int inventoryItemActionId, Guid reviewId, int residentialRoomId)
        {
            // This has the same retry loop and return-on-success shape as
            // GetByActionIdAndReviewId.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    var charge = new Charge();
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();
                        // This narrows GetByActionIdAndReviewId to tasks linked to the given
                        // residential room through ResidentialRoomTask. A task with no such link
                        // yields no row, because the join is an inner join.
                        using (var dbCommand = 
                            new SqliteCommand("SELECT C.chargeId AS ChargeId, C.Name AS TaskName, T.Description AS TaskDescription, C.amount AS ChargeAmount, C.quantity AS ChargeQuantity, C.ActualAmount AS ChargeActualAmount FROM Charge AS C INNER JOIN Task AS T ON T.taskId = C.taskId AND T.reviewId = C.reviewId INNER JOIN ResidentialRoomTask AS RRT ON RRT.TaskId = T.TaskId WHERE T.inventoryItemActionId = @InventoryItemActionId AND T.reviewId = @ReviewId AND RRT.ResidentialRoomId = @ResidentialRoomId", dbConnection))
    {
                            dbCommand.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            dbCommand.Parameters.AddWithValue("ReviewId", Convert.ToString(reviewId));
                            // The room id is bound as an integer, unlike the review id, which is
                            // bound as text.
                            dbCommand.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                charge = ChargeFactory.Parse(dbResult);
                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    return charge;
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

            // This fallback is unreachable, for the same reason as in GetByActionIdAndReviewId.
            return new Charge();
        }

        /// <summary>
        /// The get by action id review id inventory item id and communal room id.
        /// </summary>
        /// <param name="inventoryItemActionId">
        /// The inventory item action id.
        /// </param>
        /// <param name="reviewId">
        /// The review id.
        /// </param>
        /// <param name="communalRoomId">
        /// The communal room id.
        /// </param>
        /// <returns>
        /// The <see cref="Charge"/>.
        /// </returns>
        public static Charge GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(int inventoryItemActionId, Guid reviewId, int communalRoomId)
        {
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    // The variable is declared without a value. Definite assignment still holds,
                    // because the only path to the return passes the assignment inside the reader
                    // block.
                    Charge charge;
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();
                        // This is the communal counterpart of the residential-room lookup: it
                        // joins CommunalRoomTask in place of ResidentialRoomTask and filters on
                        // CommunalRoomId.
                        using (var dbCommand = new SqliteCommand("SELECT C.chargeId AS ChargeId, C.Name AS TaskName, T.Description AS TaskDescription, C.amount AS ChargeAmount, C.quantity AS ChargeQuantity, C.ActualAmount AS ChargeActualAmount FROM Charge AS C INNER JOIN Task AS T ON T.taskId = C.taskId AND T.reviewId = C.reviewId INNER JOIN CommunalRoomTask AS CRT ON CRT.TaskId = T.TaskId WHERE T.inventoryItemActionId = @InventoryItemActionId AND T.reviewId = @ReviewId AND CRT.CommunalRoomId = @CommunalRoomId", dbConnection))
                        {
                            dbCommand.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            dbCommand.Parameters.AddWithValue("ReviewId", Convert.ToString(reviewId));
                            dbCommand.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                charge = ChargeFactory.Parse(dbResult);
                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    return charge;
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

            // This fallback is unreachable: every attempt returns or, on the fourth failure,
            // throws.
            return new Charge();
        }

        /// <summary>
        /// Updates Charge Entry
        /// </summary>
        public static void EditChargeEntry(Guid taskId, string title, string description, decimal amount, int quantity, Guid reviewId)
        {
            // This uses the same retry loop as CreateChargeEntry and breaks out after the first
            // successful update.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();

                        // This changes every Charge row for the task and review pair and resets
                        // isSynced to 0, while chargeId and actualAmount keep their values. When
                        // no row matches, nothing changes and no error is raised.
                        using (var dbCommand = new SqliteCommand("UPDATE Charge SET description = @description, amount = @amount, name = @name, Quantity = @Quantity, isSynced = 0 WHERE taskId = @taskId AND reviewId = @reviewId", dbConnection))
                        {
                            dbCommand.Parameters.AddWithValue("TaskId", Convert.ToString(taskId));
                            dbCommand.Parameters.AddWithValue("Name", title);
                            // The same rule as on insert applies: a null or empty description
                            // becomes an empty string.
                            dbCommand.Parameters.AddWithValue("Description", string.IsNullOrEmpty(description) ? string.Empty : description);
                            dbCommand.Parameters.AddWithValue("Amount", amount);
                            dbCommand.Parameters.AddWithValue("ReviewId", Convert.ToString(reviewId));
                            dbCommand.Parameters.AddWithValue("Quantity", quantity);
                            // The affected-row count is not read, so a call that matched no rows
                            // looks the same as one that updated; HasChargeEntry can test for a
                            // row first.
                            dbCommand.ExecuteNonQuery();
                        }

                        dbConnection.Close();
                    }

                    break;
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
        }

        /// <summary>
        /// The has charge entry.
        /// </summary>
        /// <param name="taskId">
        /// The task id.
        /// </param>
        /// <param name="reviewId">
        /// The review id.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool HasChargeEntry(Guid taskId, Guid reviewId)
        {
            // This stays false unless the query returns at least one row, and it is set only
            // inside a successful attempt.
            var retResult = false;

            for (var i = 0; i < 4; i++)
            {
                try
                {
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();

                        // Only whether a row exists matters: chargeId is selected but its value is
                        // never read.
                        using (var dbCommand = new SqliteCommand("SELECT chargeId FROM Charge WHERE taskId = @taskId AND reviewId = @reviewId", dbConnection))
                        {
                            dbCommand.Parameters.AddWithValue("taskId", taskId.ToString());
                            dbCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                // HasRows is true for one or more matching rows, so duplicate
                                // charges for the same pair also give true.
                                if (dbResult.HasRows)
                                {
                                    retResult = true;
                                }

                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    return retResult;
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

            // This is not reached: each pass returns or throws. It exists only to satisfy the
            // return-path rule.
            return retResult;
        }

        /// <summary>
        /// Removes charge entry
        /// </summary>
        public static void RemoveChargeEntry(Guid taskId)
        {
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        dbConnection.Open();

                        // delete the data in Charge
                        using (
                            var dbCommand = new SqliteCommand("DELETE FROM Charge WHERE taskId = @taskId", dbConnection))
                        {
                            // The delete matches on taskId alone, so it removes the task's charges
                            // under every review. Zero matches is not an error.
                            dbCommand.Parameters.AddWithValue("taskId", taskId.ToString());
                            dbCommand.ExecuteNonQuery();
                        }

                        dbConnection.Close();
                    }

                    // This line is reached only after the delete ran without throwing, and it ends
                    // the retry loop.
                    break;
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
        }

        /// <summary>
        /// The get charges by review id and residential room id.
        /// </summary>
        /// <param name="reviewId">
        /// The review id.
        /// </param>
        /// <param name="residentialRoomId">
        /// The residential Room id.
        /// </param>
        /// <param name="inspectionId">
        /// The inspection Id.
        /// </param>
        /// <param name="inspectionTypeId">
        /// The inspection type Id.
        /// </param>
        /// <returns>
        /// The <see cref="Collection"/>.
        /// </returns>
        public static Collection<Charge> GetChargesByReviewIdAndResidentialRoomID(Guid reviewId, int residentialRoomId, int inspectionId, int inspectionTypeId)
        {
            // This uses the same retry loop, returning the collection from the first attempt that
            // succeeds.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    Collection<Charge> chargesCollection;
                    using (var dbConnection = new SqliteConnection(ConnectionString))
                    {
                        var selectStatement = string.Empty;
                        dbConnection.Open();

                        // For any inspection type other than ad hoc, tasks from communal rooms are
                        // added to the review's own tasks.
                        if (inspectionTypeId != (int)Inspection.InspectionTypes.AdHoc)
                        {
                            // The first SELECT lists every task of this review, with its charge
                            // values and action name where present; its LEFT JOINs keep tasks that
                            // have no charge or action, with nulls in those columns. The UNION
                            // adds tasks with no inventory action (null or 0) from earlier reviews
                            // of the same inspection. These tasks sit in communal rooms whose ids
                            // appear as room groups for this residential room, and each is either
                            // open or completed after this review. If this review has no
                            // completedDate, those comparisons are null and the second half
                            // returns nothing.
                            selectStatement = " SELECT c.taskId AS ChargeId, T.Description AS TaskDescription, c.amount AS ChargeAmount, c.quantity as ChargeQuantity, c.actualAmount as ChargeActualAmount, T.name AS TaskName, A.Name AS ActionName "
                                              + " FROM Task t "
                                              + " LEFT JOIN Charge c ON c.taskId = t.taskId "
                                              + " LEFT JOIN ActionInventoryItem AITI ON AITI.inventoryItemActionId = t.inventoryItemActionId "
                                              + " LEFT JOIN  Action A ON AITI.actionId = A.actionId "
                                              + " WHERE t.reviewId = @reviewId "

                                              + " Union "

                                              + " SELECT Null AS ChargeId, T.Description AS TaskDescription, 0 AS ChargeAmount, 0 as ChargeQuantity, 0 as ChargeActualAmount, T.name AS TaskName, NULL AS ActionName "
                                              + " FROM  Task T "
                                              + " INNER JOIN CommunalRoomTask CRT ON CRT.taskId = T.taskId "
                                              + " INNER JOIN Review R ON R.reviewId = T.reviewId AND R.completedDate < (select completedDate from Review where reviewId = @reviewId) "
                                              + " WHERE (T.InventoryItemActionId IS NULL OR T.InventoryItemActionId = 0) AND CRT.communalRoomId in (select roomGroupId from RoomGroupResidentialRoom where residentialRoomId = @residentialRoomId) AND (T.completedDate IS NULL OR (select completedDate from Review where reviewId = @reviewId) < T.completedDate) AND T.reviewId <> @reviewId AND R.inspectionId = @inspectionId ";
                        }
                        else
                        {
                            // Ad hoc inspections get only the review's own tasks. In both branches
                            // the ChargeId column is read from c.taskId, so it holds the task id
                            // where a charge row exists and null where none does.
                            selectStatement = " SELECT c.taskId AS ChargeId, T.Description AS TaskDescription, c.amount AS ChargeAmount, c.quantity as ChargeQuantity, c.actualAmount as ChargeActualAmount, T.name AS TaskName, A.Name AS ActionName "
                                              + " FROM Task t "
                                              + " LEFT JOIN Charge c ON c.taskId = t.taskId "
                                              + " LEFT JOIN ActionInventoryItem AITI ON AITI.inventoryItemActionId = t.inventoryItemActionId "
                                              + " LEFT JOIN  Action A ON AITI.actionId = A.actionId "
                                              + " WHERE t.reviewId = @reviewId ";
                        }

                        using (var dbCommand = new SqliteCommand(selectStatement, dbConnection))
                        {
                            // All three parameters are bound whichever branch built the statement,
                            // although the ad hoc statement refers only to the review id.
                            dbCommand.Parameters.AddWithValue("reviewID", reviewId.ToString());
                            dbCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
                            dbCommand.Parameters.AddWithValue("inspectionId", inspectionId);
                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                // ChargeFactory.ParseList turns the rows into the collection. The
                                // rows from the second half of the UNION carry zero amounts and a
                                // null ChargeId and ActionName.
                                chargesCollection = ChargeFactory.ParseList(dbResult);
                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    return chargesCollection;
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

            // This fallback is unreachable, as in the other methods.
            return new Collection<Charge>();
        }

        /// <summary>
        /// The get all for sync hash.
        /// </summary>
        /// <param name="syncConnectionString">
        /// The sync Connection String.
        /// </param>
        /// <returns>
        /// The <see cref="Collection"/>.
        /// </returns>
        public static Collection<ChargeBasicDetails> GetAllForSyncHash(string syncConnectionString)
        {
            // This uses the same four-attempt retry, but against the caller's database rather than
            // the default one.
            for (var i = 0; i < 4; i++)
            {
                try
                {
                    Collection<ChargeBasicDetails> chargesCollection;
                    // This opens the database named by the caller's connection string instead of
                    // the inherited ConnectionString, so the same read can target another SQLite
                    // file.
                    using (var dbConnection = new SqliteConnection(syncConnectionString))
                    {
                        dbConnection.Open();

                        // This reads every Charge row with no filter and binds no parameters,
                        // including IsSynced and ReviewID, and hands all of them to
                        // ChargeFactory.ParseListBasicDetails.
                        using (
                            var dbCommand =
                                new SqliteCommand(
                                    "SELECT c.ChargeID AS ChargeId, c.TaskID, c.Description, c.amount AS ChargeAmount, c.quantity as ChargeQuantity, c.actualAmount as ChargeActualAmount, c.name AS ChargeName, c.IsSynced As IsSynced, c.ReviewID As ReviewID FROM Charge c", 
                                    dbConnection))
                        {
                            using (var dbResult = dbCommand.ExecuteReader())
                            {
                                chargesCollection = ChargeFactory.ParseListBasicDetails(dbResult);
                                dbResult.Close();
                            }
                        }

                        dbConnection.Close();
                    }

                    return chargesCollection;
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

            // This fallback is unreachable: every attempt returns or, on the fourth failure,
            // throws.
            return new Collection<ChargeBasicDetails>();
        }
    }
}
