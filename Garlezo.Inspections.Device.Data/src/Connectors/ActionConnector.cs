/*
 * Reads the built-in actions linked to inventory items from the local SQLite database, and adds
 * custom actions. Each public static method opens its own connection with the ConnectionString it
 * inherits from DataConnector and runs one parameterized statement. The read methods pass the open
 * reader to ActionFactory for mapping, and every connection is closed before the method returns.
 * All six methods use the same retry loop, so a caller gets either a result or a SqliteException
 * after the last attempt. The four lookup queries keep only rows whose IsCustomAction is NULL.
 * CreateCustomAction writes an Action row and then a linking ActionInventoryItem row, each on its
 * own connection.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    /// <summary>
    /// Every member is static and no fields are declared, so calls share nothing but the database
    /// and the inherited connection string.
    /// </summary>
    public class ActionConnector : DataConnector
    {
        /// <summary>
        /// Retrieve an inventory item action by Id
        /// </summary>
        /// <param name="inventoryItemActionId"></param>
        /// <returns></returns>
        public static InventoryItemAction GetById(int inventoryItemActionId)
        {
            // Every method in this class makes four attempts 500 ms apart; the last failure throws
            // a bare SqliteException without the cause.
            var counter = 0;
            // Attempts run with counter values 0 to 3. A failure on counter 3 throws instead of
            // sleeping, so the worst case waits three times 500 ms, or 1.5 s, before the exception
            // reaches the caller.
            while (counter < 4)
            {
                try
                {
                    InventoryItemAction result;
                    // Each attempt gets a fresh connection. The using block disposes a failed
                    // attempt's connection before the catch sleeps and the loop tries again.
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();
                        // The join to Action supplies the display name. The IsCustomAction filter
                        // means an id that belongs to a custom link matches no row, and the caller
                        // gets whatever ActionFactory.Parse makes of an empty reader.
                        const string sqlQuery = "SELECT AITI.inventoryItemActionId AS InventoryItemActionId, " +
                                                "A.name AS Name, " +
                                                "AITI.defaultMinCharge AS DefaultMinCharge, " +
                                                "AITI.defaultMaxCharge AS DefaultMaxCharge, " +
                                                "AITI.inventoryItemId AS InventoryItemID " +
                                                "FROM  ActionInventoryItem AITI " +
                                                "INNER JOIN  Action A ON AITI.actionId = A.actionId " +
                                                "WHERE AITI.inventoryItemActionId = @InventoryItemActionId AND AITI.IsCustomAction IS NULL " +
                                                "ORDER BY A.name ASC";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            // The id is bound as a parameter, not concatenated into the SQL text,
                            // so the query string stays constant.
                            sqlCommand.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                // ActionFactory.Parse does the row reading on the open reader, so
                                // the reader must stay open until it returns. The enclosing using
                                // blocks keep it open until that point.
                                result = ActionFactory.Parse(reader);
                                reader.Close();
                            }
                        }

                        connection.Close();
                    }
                    // The result is returned only after the using block has disposed the
                    // connection, so the returned entity holds no live database resources.
                    return result;
                }
                catch
                {
                    // The bare catch takes any exception, including one raised while ActionFactory
                    // maps a row. A mapping error is therefore retried and reported the same way
                    // as a database error.
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    counter++;
                }
            }
            return new InventoryItemAction();
        }

        /// <summary>
        /// Gives the built-in actions of every item in the templates linked to the communal room,
        /// sorted by action name. An item reached through more than one template shows up more than
        /// once.
        /// </summary>
        public static Collection<InventoryItemAction> GetByCommunalRoomId(int communalRoomId)
        {
            var counter = 0;
            while (counter < 4)
            {
                try
                {
                    Collection<InventoryItemAction> result;

                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // The joins run from the communal room through
                        // InventoryTemplateCommunalRoom and InventoryTemplateItem to
                        // ActionInventoryItem and Action. The same five aliased columns as GetById
                        // are selected in a different order, so the factory must read them by
                        // name.
                        const string sqlQuery = "SELECT AITI.inventoryItemID AS InventoryItemID, AITI.inventoryItemActionId AS InventoryItemActionId, " +
                                                " ACT.name AS Name, " +
                                                " AITI.defaultMinCharge AS DefaultMinCharge, " +
                                                " AITI.defaultMaxCharge AS DefaultMaxCharge" +
                                                " FROM InventoryTemplateCommunalRoom ITCR" +
                                                " INNER JOIN InventoryTemplateItem ITI ON ITI.inventoryTemplateId = ITCR.inventoryTemplateId" +
                                                " INNER JOIN ActionInventoryItem AITI ON AITI.inventoryItemID = ITI.inventoryItemID" +
                                                " INNER JOIN Action ACT ON ACT.ActionId = AITI.ActionId" +
                                                " WHERE ITCR.communalRoomId = @CommunalRoomId" +
                                                " AND AITI.IsCustomAction IS NULL" +
                                                " ORDER BY ACT.name ASC";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            // Only the room id is bound. Template and item ids come from the
                            // joins, so a room with no linked template gives an empty reader.
                            sqlCommand.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                // ParseList consumes every row of the reader into one collection,
                                // keeping the name order set by ORDER BY.
                                result = ActionFactory.ParseList(reader);
                                reader.Close();
                            }
                        }

                        connection.Close();
                    }

                    return result;
                }
                catch
                {
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    counter++;
                }
            }
            return new Collection<InventoryItemAction>();
        }

        /// <summary>
        /// Same as GetByCommunalRoomId, but reached through the residential room's templates.
        /// </summary>
        public static Collection<InventoryItemAction> GetByResidentialRoomId(int residentialRoomId)
        {
            var counter = 0;
            while (counter < 4)
            {
                try
                {
                    Collection<InventoryItemAction> result;

                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // This query differs from the communal one only in its starting table,
                        // InventoryTemplateResidentialRoom, and the id it filters on. Both produce
                        // the same column set for ActionFactory.ParseList.
                        const string sqlQuery = "SELECT AITI.inventoryItemID AS InventoryItemID, AITI.InventoryItemActionId AS InventoryItemActionId, " +
                                                " ACT.name AS Name, " +
                                                " AITI.defaultMinCharge AS DefaultMinCharge, " +
                                                " AITI.defaultMaxCharge AS DefaultMaxCharge" +
                                                " FROM InventoryTemplateResidentialRoom ITRR" +
                                                " INNER JOIN InventoryTemplateItem ITI ON ITI.inventoryTemplateId = ITRR.inventoryTemplateId" +
                                                " INNER JOIN ActionInventoryItem AITI ON AITI.inventoryItemID = ITI.inventoryItemID" +
                                                " INNER JOIN Action ACT ON ACT.ActionId = AITI.ActionId" +
                                                " WHERE ITRR.residentialRoomId = @ResidentialRoomId" +
                                                " AND AITI.IsCustomAction IS NULL" +
                                                " ORDER BY ACT.name ASC";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            // The parameter name matches @ResidentialRoomId in the query text
                            // above.
                            sqlCommand.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                result = ActionFactory.ParseList(reader);
                                reader.Close();
                            }
                        }

                        connection.Close();
                    }

                    return result;
                }
                catch
                {
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    counter++;
                }
            }
            return new Collection<InventoryItemAction>();
        }

        /// <summary>
        /// Retrieve all actions for an inventory item
        /// </summary>
        /// <param name="inventoryItemId"></param>
        /// <returns></returns>
        public static Collection<InventoryItemAction> GetByInventoryItemId(int inventoryItemId)
        {
            var counter = 0;
            while (counter < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // The query reads ActionInventoryItem directly by item id with no template
                        // join, so template membership plays no part in which actions come back.
                        const string sqlQuery = "SELECT AITI.inventoryItemActionId AS InventoryItemActionId, " +
                                                "A.name AS Name, " +
                                                "AITI.defaultMinCharge AS DefaultMinCharge, " +
                                                "AITI.defaultMaxCharge AS DefaultMaxCharge, " +
                                                "AITI.inventoryItemId AS InventoryItemID " +
                                                "FROM ActionInventoryItem AITI " +
                                                "INNER JOIN Action A ON A.actionId = AITI.actionId " +
                                                "WHERE AITI.inventoryItemId = @InventoryItemId AND AITI.IsCustomAction IS NULL " +
                                                "ORDER BY A.name ASC";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            // A bad item id gives no rows, and the method returns whatever
                            // ParseList makes of an empty reader rather than throwing.
                            sqlCommand.Parameters.AddWithValue("InventoryItemId", inventoryItemId);
                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                // The return inside the using blocks still disposes the reader,
                                // command and connection.
                                var result = ActionFactory.ParseList(reader);

                                reader.Close();
                                connection.Close();

                                return result;
                            }
                        }
                    }
                }
                catch
                {
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    counter++;
                }
            }
            return new Collection<InventoryItemAction>();
        }

        /// <summary>
        /// Inserts a custom action to the inventoryItem
        /// </summary>
        /// <param name="actionName"></param>
        /// <param name="inventoryItemId"></param>
        /// <param name="inventoryItemActionId"></param>
        public static void CreateCustomAction(string actionName, int inventoryItemId, int inventoryItemActionId)
        {
            var counter = 0;
            // actionId starts at -1, but the link insert below only runs after the first loop has
            // broken out with a value read from the database. A fourth failure throws before the
            // second loop is reached.
            var actionId = -1;
            while (counter < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // The new id is max + 1, read back as the max in the same batch. On an
                        // empty Action table max is NULL, so the inserted id is NULL too.
                        const string actionQuery = "INSERT INTO Action(actionId, name) VALUES ((select max(actionId) + 1 from Action), @Name); select max(actionId) as ActionCount from Action";

                        // The INSERT and the SELECT run as one command. ExecuteReader returns the
                        // SELECT's result set, so a single round trip both creates the row and
                        // reads back its id.
                        using (var command = new SqliteCommand(actionQuery, connection))
                        {
                            command.Parameters.AddWithValue("Name", actionName);

                            using (var reader = command.ExecuteReader())
                            {
                                // Read moves onto the single row produced by the max query, and
                                // the HasRows check that follows decides between that value and 0.
                                reader.Read();

                                // The database gives the new actionId; if the select returns no
                                // row, 0 is used and the link points at action 0.
                                actionId = (reader.HasRows) ? Convert.ToInt32(reader["ActionCount"]) : 0;

                                reader.Close();
                            }
                        }

                        connection.Close();
                    }

                    // The loop exits after the first successful attempt so the Action insert is
                    // not repeated.
                    break;
                }
                catch
                {
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }

                    Thread.Sleep(500);
                    counter++;
                }
            }

            // The counter is reset so the link insert gets its own four attempts.
            counter = 0;

            // The link insert opens a new connection and is not in a transaction with the Action
            // insert. If all four link attempts fail, the exception is thrown and the new Action
            // row remains without a link.
            while (counter < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // IsCustomAction is set to '1', which keeps these rows out of every IS
                        // NULL query in this class.
                        const string inventoryActionQuery = "INSERT INTO ActionInventoryItem(actionId, inventoryItemId, InventoryItemActionId, IsCustomAction) VALUES (@ActionId, @TaskInventoryItemId, @InventoryItemActionId, '1')";

                        // The three values come from the caller or from the first step. Nothing
                        // here checks that inventoryItemActionId is unused; the caller chooses it.
                        using (var command = new SqliteCommand(inventoryActionQuery, connection))
                        {
                            // Values are passed as strings; the column type affinity in SQLite
                            // decides how they are stored.
                            command.Parameters.AddWithValue("ActionId", Convert.ToString(actionId));
                            command.Parameters.AddWithValue("TaskInventoryItemId", Convert.ToString(inventoryItemId));
                            command.Parameters.AddWithValue("InventoryItemActionId", Convert.ToString(inventoryItemActionId));

                            // The affected-row count from ExecuteNonQuery is not checked. Success
                            // means only that no exception was thrown.
                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                    }

                    // The loop exits after the first successful link insert, so the method returns
                    // normally only when both inserts have completed.
                    break;
                }
                catch (Exception)
                {
                    // Only a failure on the fourth link attempt escapes, and it does so as a new
                    // SqliteException without the original error.
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }

                    Thread.Sleep(500);
                    counter++;
                }
            }
        }

        /// <summary>
        /// Returns the highest inventoryItemActionId plus 3000, for example 120 gives 3120. On an
        /// empty table MAX is NULL and 0 is returned.
        /// </summary>
        public static int GetMaxId()
        {
            var counter = 0;
            var maxId = 0;
            while (counter < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // MAX runs over every ActionInventoryItem row, custom links included. The
                        // 3000 offset is added in SQL, so the NULL from an empty table stays NULL
                        // and is handled below.
                        const string sqlQuery = "SELECT MAX(inventoryItemActionId) + 3000 AS InventoryItemActionId FROM  ActionInventoryItem";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                // The aggregate query always produces one row. Read positions on
                                // it, and a NULL in that row shows the table was empty.
                                reader.Read();

                                // The DBNull check must come before Convert.ToInt32, because the
                                // NULL from an empty table would otherwise throw and be retried
                                // three more times before surfacing as a SqliteException.
                                maxId = reader.HasRows && reader["InventoryItemActionId"] != DBNull.Value ? Convert.ToInt32(reader["InventoryItemActionId"]) : 0;

                                reader.Close();
                            }
                        }

                        connection.Close();
                    }

                    // Like the reads above, the value is returned after the connection has been
                    // disposed, and the first successful attempt ends the loop.
                    return maxId;
                }
                catch
                {
                    // Any failure reaching here is retried until counter reaches 3. That last
                    // failure throws instead of returning the default of 0, so a caller never
                    // mistakes a database error for an empty table.
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }

                    Thread.Sleep(500);
                    counter++;
                }
            }

            return maxId;
        }
    }
}
