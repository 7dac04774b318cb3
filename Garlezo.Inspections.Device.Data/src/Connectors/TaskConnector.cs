/*
 * Reads and writes task rows in the device's SQLite database, together with the link rows that tie
 * each task to a residential room (ResidentialRoomTask) or a communal room (CommunalRoomTask).
 * Every public method is static and opens its own short-lived SqliteConnection from
 * ConnectionString, except GetAllForSyncHash, which uses a connection string passed in by the
 * caller. Each database step runs inside the same retry loop: up to four attempts, 500 ms apart,
 * after which a new SqliteException is thrown. Creating a task takes two steps, the Task row first
 * and the room link second, and RemoveByTaskId undoes the first step when the second keeps
 * failing. Query results become Task objects through TaskFactory, which reads the column aliases
 * that each SELECT supplies.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Data.Scripts;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    /// <summary>
    /// Stateless data-access helpers for tasks. ConnectionString is not declared here, so it is
    /// inherited through DataConnector. No fields are kept, so calls share nothing except the
    /// database itself.
    /// </summary>
    public class TaskConnector : DataConnector
    {
        /// <summary>
        ///     Relates the specified Task to the specified Review.
        /// </summary>
        /// <param name="reviewId">Required. The ID for the review to which the task should be related.</param>
        /// <param name="inventoryItemActionId">Optional. The Inventory Item Action Id</param>
        /// <param name="title">Required. Title of the task</param>
        /// <param name="taskinventoryItemId">Optional. Task Inventory Item ID.</param>
        /// <param name="description">Required. Description of the task</param>
        /// <param name="residentialRoomId">Required. The ID for the residential room the task is for</param>
        /// <param name="createBackOfficeTask"></param>
        /// <returns>The Id of the newly created Task.</returns>
        public static Guid AddToResidentialReview(Guid reviewId, int? inventoryItemActionId, string title, int? taskinventoryItemId, string description, int residentialRoomId, bool createBackOfficeTask) {
            // The id is created before any database work. That way the same value is written to
            // Task and to the link table, is passed to RemoveByTaskId on failure, and is returned
            // to the caller.
            var taskId = Guid.NewGuid();
            // retryCount counts failed attempts. With maxRetries at 3 and the loop test retryCount
            // <= maxRetries, attempts run at counts 0, 1, 2 and 3. That is four tries in all, with
            // three 500 ms waits, or 1.5 s of sleeping before the method gives up.
            var retryCount = 0;
            const int maxRetries = 3;

            // First step: insert the Task row. Any exception on an attempt sends control to the
            // same catch, whether it comes from Open, from parameter binding or from the insert
            // itself.
            while (retryCount <= maxRetries) {
                try {
                    // Each attempt opens a fresh connection. The using blocks dispose the command
                    // and the connection even when an exception escapes, so a failed attempt
                    // leaves nothing open for the next one.
                    using (var conn = new SqliteConnection(ConnectionString)) {
                        conn.Open();
                        using (var command =
                               new SqliteCommand(
                                   "INSERT INTO Task (taskId, inventoryItemActionId, name, description, reviewID, createBackOfficeTask, isSynced, taskinventoryItemId) " +
                                   "VALUES (@taskId, @InventoryItemActionId, @title, @description, @reviewId, @createBackOfficeTask, 0, @TaskinventoryItemId);", conn)) {
                            // The Guid is stored in its default hyphenated text form. The other
                            // methods filter with taskId.ToString(), which yields the same text,
                            // so their lookups and deletes match this row.
                            command.Parameters.AddWithValue("TaskId", Convert.ToString(taskId));
                            command.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            command.Parameters.AddWithValue("Title", title);
                            command.Parameters.AddWithValue("Description", description);
                            command.Parameters.AddWithValue("ReviewId", Convert.ToString(reviewId));
                            // isSynced is written as the literal 0 in the SQL, so every new task
                            // starts out unsynced. EditForReview sets it back to 0 on each edit.
                            command.Parameters.AddWithValue("CreateBackOfficeTask", createBackOfficeTask);
                            command.Parameters.AddWithValue("TaskinventoryItemId", taskinventoryItemId);
                            // The affected-row count from ExecuteNonQuery is not checked. Reaching
                            // the break below is what counts as success.
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    break;
                }
                catch {
                    // On the fourth failure, when retryCount has reached 3, the caught exception
                    // is discarded and a new SqliteException is thrown. The link insert below is
                    // never attempted.
                    if (retryCount == maxRetries) {
                        throw new SqliteException();
                    }
                    // Thread.Sleep blocks the calling thread for half a second between attempts.
                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            // The counter is reset so that the link insert gets its own four attempts. The two
            // inserts are separate connections with no shared transaction. If this step fails, the
            // Task row from the first step is removed before the exception is thrown.
            retryCount = 0;

            // Second step: insert the room link. By now the Task row exists.
            while (retryCount <= maxRetries) {
                try {
                    using (var conn = new SqliteConnection(ConnectionString)) {
                        conn.Open();
                        // This link ties the new task to its residential room. The residential
                        // queries that join ResidentialRoomTask, such as
                        // GetAdhocByReviewIdAndResidentialRoomId and
                        // HasReviewResidentialRoomInventoryItemTask, only see the task once this
                        // row exists.
                        using (var command = new SqliteCommand("INSERT INTO ResidentialRoomTask (residentialRoomId, taskId) VALUES (@residentialRoomId, @taskId);", conn)) {
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            command.Parameters.AddWithValue("TaskId", Convert.ToString(taskId));
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                    // On success the method returns straight out of the loop with the id generated
                    // at the start.
                    return taskId;
                }
                catch {
                    if (retryCount == maxRetries) {
                        // RemoveByTaskId runs its own retry loops. If it also fails, it throws its
                        // own SqliteException and the throw below is not reached. Either way the
                        // caller receives a SqliteException.
                        RemoveByTaskId(taskId);
                        throw new SqliteException();
                    }
                    // The wait here is the same 500 ms as in the first step. In the worst case,
                    // where the first step succeeds on its fourth try and the link fails four
                    // times, the method sleeps six times, 3 s in all, before cleanup starts. That
                    // does not count any waits inside RemoveByTaskId.
                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        ///     Relates the specified Task to the specified Review.
        /// </summary>
        /// <param name="reviewId">Required. The ID for the review to which the task should be related.</param>
        /// <param name="inventoryItemActionId">Optional. The Inventory Item Action Id</param>
        /// <param name="title">Required. Title of the task</param>
        /// <param name="taskinventoryItemId">Optional. Task Inventory Item ID.</param>
        /// <param name="description">Required. Description of the task</param>
        /// <param name="communalRoomId">Required. The ID for the communal room the task is for</param>
        /// <param name="createBackOfficeTask"></param>
        /// <returns>The Id of the newly created Task.</returns>
        public static Guid AddToCommunalRoomReview(Guid reviewId, int? inventoryItemActionId, string title, int? taskinventoryItemId, string description, int communalRoomId, bool createBackOfficeTask)
        {
            // This follows the same two-step sequence as AddToResidentialReview. It differs only
            // in the link table, CommunalRoomTask, and in using taskId.ToString() rather than
            // Convert.ToString, which give the same text for a Guid.
            var taskId = Guid.NewGuid();

            var retryCount = 0;
            const int maxRetries = 3;

            // First step: insert the Task row with isSynced 0, with up to four attempts.
            while (retryCount <= maxRetries)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        using (var command =
                               new SqliteCommand(
                                   "INSERT INTO Task (taskId, inventoryItemActionId, name, description, reviewID, createBackOfficeTask, isSynced, taskinventoryItemId) " +
                                   "VALUES (@taskId, @InventoryItemActionId, @title, @description, @reviewId, @createBackOfficeTask, 0, @TaskinventoryItemId);", conn))
                        {
                            command.Parameters.AddWithValue("TaskId", taskId.ToString());
                            command.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            command.Parameters.AddWithValue("Title", title);
                            command.Parameters.AddWithValue("Description", description);
                            command.Parameters.AddWithValue("ReviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("CreateBackOfficeTask", createBackOfficeTask);
                            command.Parameters.AddWithValue("TaskinventoryItemId", taskinventoryItemId);
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    break;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        // After four failed inserts, no link insert is tried and a new
                        // SqliteException reaches the caller.
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            // The counter is reset to give the communal link insert its own four attempts. The
            // Task row from the first step is removed if this insert finally fails.
            retryCount = 0;

            // Second step, taken with the Task row already in place.
            while (retryCount <= maxRetries)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();
                        // The communal link makes the task visible to CommunalTaskExists,
                        // HasReviewCommunalRoomInventoryItemTask,
                        // GetAdhocByReviewIdAndCommunalRoomId and GetCustomActionByCommunalRoom.
                        // All four join CommunalRoomTask.
                        using (var command = new SqliteCommand("INSERT INTO CommunalRoomTask (communalRoomId, taskId) VALUES (@communalRoomId, @taskId);", conn))
                        {
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            command.Parameters.AddWithValue("TaskId", taskId.ToString());
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                    return taskId;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        // The Task row is removed before the throw, so a task without a room link
                        // is not left behind. RemoveByTaskId may throw first if its own deletes
                        // keep failing.
                        RemoveByTaskId(taskId);
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        ///     Updates a task against a review with new details
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="reviewId"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="taskInventoryItemID"></param>
        /// <param name="createBackOfficeTask"></param>
        public static void EditForReview(Guid taskId, Guid reviewId, String title, String description, int? taskInventoryItemID, bool createBackOfficeTask)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            // A single UPDATE is retried as a whole. Running it again after a failure writes the
            // same values, so a repeat changes nothing further.
            while (retryCount <= maxRetries)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // Only name, description, taskInventoryItemID, createBackOfficeTask and
                        // isSynced are set; inventoryItemActionId and reviewId keep their stored
                        // values. The WHERE clause needs both taskId and reviewId to match. An id
                        // pair that matches no row updates nothing, and this still counts as
                        // success because the affected-row count is not read.
                        using (var command =
                               new SqliteCommand(
                                   " UPDATE Task SET name = @title, description = @description, taskInventoryItemID = @taskInventoryItemID, createBackOfficeTask = @createBackOfficeTask, isSynced = 0 WHERE taskId = @taskId AND reviewId = @reviewId"
                                   , conn))
                        {
                            command.Parameters.AddWithValue("taskId", taskId.ToString());
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("title", title);
                            command.Parameters.AddWithValue("description", description);
                            command.Parameters.AddWithValue("taskInventoryItemID", taskInventoryItemID);
                            // The flag is bound as the string "1" or "0", whereas the add methods
                            // bind the bool value itself.
                            command.Parameters.AddWithValue("createBackOfficeTask", createBackOfficeTask ? "1" : "0");
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    break;
                }
                catch
                {
                    // After four failed attempts a new SqliteException is thrown in place of the
                    // caught one.
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
        }

        /// <summary>
        ///     Gets a Task for the specified Action ID, Review and inspection and communal room Id
        /// </summary>
        /// <param name="inventoryItemActionId"></param>
        /// <param name="reviewId"></param>
        /// <param name="communalRoomId"></param>
        /// <returns></returns>
        public static Task GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(int inventoryItemActionId, Guid reviewId, int communalRoomId)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    // task is declared inside the try, so each attempt starts with a new variable
                    // and only a value from a completed parse is returned.
                    Task task;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // The SQL text comes from ScriptResources. This method only binds
                        // inventoryItemActionId, reviewId (as Guid text) and CommunalRoomId, then
                        // hands the reader to TaskFactory.Parse.
                        using (var command =
                               new SqliteCommand(ScriptResources.GetTaskByActionIdReviewIdInventoryItemIdAndCommunalRoomId, conn))
                        {
                            command.Parameters.AddWithValue("inventoryItemActionId", inventoryItemActionId);
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                // Exceptions raised by TaskFactory.Parse are caught by the same
                                // handler as database errors. A parse failure is therefore also
                                // retried four times and then surfaces as a SqliteException.
                                task = TaskFactory.Parse(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    return task;
                }
                catch
                {
                    // An empty result set is not a failure at this level: whatever
                    // TaskFactory.Parse returns for it is passed back unchanged.
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Task();
        }

        /// <summary>
        ///     Gets a Task for the specified Action ID, Review and residential Room Id
        /// </summary>
        /// <param name="inventoryItemActionId"></param>
        /// <param name="reviewId"></param>
        /// <param name="residentialRoomId"></param>
        /// <returns></returns>
        public static Task GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(int inventoryItemActionId, Guid reviewId, int residentialRoomId)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    Task task;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // Residential counterpart of the communal lookup above. It uses the same
                        // retry and parse path and binds ResidentialRoomId to its own
                        // ScriptResources query.
                        using (var command =
                               new SqliteCommand(ScriptResources.GetTaskByActionIdReviewIdInventoryItemIdAndResidentialRoomId, conn))
                        {
                            command.Parameters.AddWithValue("inventoryItemActionId", inventoryItemActionId);
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                task = TaskFactory.Parse(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    return task;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Task();
        }

        /// <summary>
        /// Removes All Task Information
        /// </summary>
        /// <param name="taskId"></param>
        public static void RemoveByTaskId(Guid taskId)
        {
            // Three deletes run one after another, each on its own connection with its own four
            // attempts: Task first, then ResidentialRoomTask, then CommunalRoomTask. No
            // transaction spans them. If a later delete gives up, the earlier deletes stay done
            // and the method throws.
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();
                        // Deleting a taskId that has no row removes nothing and raises no error.
                        // This lets the method be called for a task that exists in only some of
                        // the three tables, as happens when the Add methods clean up after a
                        // failed link insert.
                        using (var command = new SqliteCommand("DELETE FROM Task WHERE taskId = @taskId", conn))
                        {
                            command.Parameters.AddWithValue("taskId", taskId.ToString());
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    break;
                }
                catch
                {
                    // If the Task delete never succeeds, neither link delete is attempted.
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            // The counter is reset so each delete gets its own four attempts. Without the reset, a
            // delete following a loop that succeeded on, say, its third try would start at 2 and
            // get only two tries.
            retryCount = 0;
            while (retryCount <= maxRetries)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();
                        // Both link tables are cleared because a task id may be linked through
                        // either one. The caller does not have to say which room type the task
                        // belonged to.
                        using (var command = new SqliteCommand("DELETE FROM ResidentialRoomTask WHERE taskId = @taskId", conn))
                        {
                            command.Parameters.AddWithValue("taskId", taskId.ToString());
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    break;
                }
                catch
                {
                    // A final failure here leaves the Task row already deleted and the communal
                    // link untouched.
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            // The last delete, for the communal link table, again gets four fresh attempts.
            retryCount = 0;
            while (retryCount <= maxRetries)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();
                        using (var command = new SqliteCommand("DELETE FROM CommunalRoomTask WHERE taskId = @taskId", conn))
                        {
                            command.Parameters.AddWithValue("taskId", taskId.ToString());
                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    break;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
        }

        /// <summary>
        ///     Gets a collection of the open ad-hoc tasks for a communal room from the other reviews of an inspection
        /// </summary>
        /// <param name="reviewId"></param>
        /// <param name="communalRoomId"></param>
        /// <param name="inspectionId"></param>
        /// <returns></returns>
        public static Collection<Task> GetCustomActionByCommunalRoom(Guid reviewId, int communalRoomId, int inspectionId)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    Collection<Task> tasks;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();
                        // This picks tasks with no inventory action (null or 0) that are linked to
                        // this communal room, come from other reviews of the same inspection, and
                        // have no completedDate. For example, with reviewId A and inspection 7, an
                        // open ad-hoc task from review B of inspection 7 in this room is returned,
                        // but one from review A is not.
                        using (var command = new SqliteCommand("SELECT t.taskId AS TaskID, t.name AS TaskName, t.description AS TaskDescription, t.inventoryItemActionId AS InventoryItemActionId, '' AS ActionName, 0 AS ActionMinCharge, 0 AS ActionMaxCharge, " +
                        "-1  AS ChargeAmount, -1 AS Quantity, 0 AS ActualAmount, t.TaskInventoryItemID FROM Task T " +
                        "INNER JOIN CommunalRoomTask CRT ON CRT.taskId = T.taskId " +
                        "INNER JOIN Review R ON R.reviewId = T.reviewId " +
                        "WHERE (T.InventoryItemActionId IS NULL OR T.InventoryItemActionId = 0) " +
                        "AND CRT.communalRoomId = @communalRoomId " +
                        "AND T.reviewId <> @reviewId " +
                        "AND R.inspectionId = @inspectionId " +
                        "AND T.completedDate IS NULL ", conn))
                        {
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("communalRoomId", communalRoomId);
                            command.Parameters.AddWithValue("inspectionId", inspectionId);
                            using (var reader = command.ExecuteReader())
                            {
                                // The constant columns ('' ActionName, 0 min and max charge, -1
                                // ChargeAmount and Quantity, 0 ActualAmount) give each row the
                                // same column names as the other queries read by ParseList,
                                // without joining Action or Charge.
                                tasks = TaskFactory.ParseList(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    return tasks;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Collection<Task>();
        }

        /// <summary>
        ///     Gets a collection of the ad-hoc tasks for a review
        /// </summary>
        /// <param name="reviewId"></param>
        /// <param name="communalRoomId"></param>
        /// <returns></returns>
        public static Collection<Task> GetAdhocByReviewIdAndCommunalRoomId(Guid reviewId, int communalRoomId)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    Collection<Task> tasks;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();
                        // ActionInventoryItem is left joined, but the WHERE test
                        // AITI.IsCustomAction = '1' drops any task whose action has no matching
                        // row. Only tasks tied to an action flagged '1' come back. Charge is left
                        // joined: a task with no charge gets ChargeAmount -1, Quantity 1 and
                        // ActualAmount 0, and a task with two charges appears as two rows. Rows
                        // are sorted by task name.
                        using (var command = new SqliteCommand("SELECT t.taskId AS TaskID, t.name AS TaskName, t.description AS TaskDescription, t.inventoryItemActionId AS InventoryItemActionId, '' AS ActionName, 0 AS ActionMinCharge, 0 AS ActionMaxCharge, " +
                        "IFNULL(c.amount, -1)  AS ChargeAmount, IFNULL(c.Quantity,1) AS Quantity, IFNULL(c.ActualAmount, 0) AS ActualAmount, t.TaskInventoryItemID FROM Task t " +
                        "LEFT JOIN Charge c ON t.taskId = c.taskId " +
                        "JOIN CommunalRoomTask crt ON crt.taskId = t.taskId " +
                        "LEFT JOIN ActionInventoryItem AITI on t.inventoryItemActionId = AITI.inventoryItemActionId " +
                        "WHERE AITI.IsCustomAction = '1' " +
                        "AND t.reviewId = @reviewId " +
                        "AND crt.communalRoomId = @communalRoomId " +
                        "ORDER BY t.name ASC ", conn))
                        {
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("communalRoomId", communalRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                tasks = TaskFactory.ParseList(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    return tasks;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Collection<Task>();
        }

        /// <summary>
        ///     Gets a collection of the ad-hoc tasks for a review
        /// </summary>
        /// <param name="reviewId"></param>
        /// <param name="residentialRoomId"></param>
        /// <returns></returns>
        public static Collection<Task> GetAdhocByReviewIdAndResidentialRoomId(Guid reviewId, int residentialRoomId)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    Collection<Task> tasks;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();
                        // Same query as the communal ad-hoc lookup, but joined through
                        // ResidentialRoomTask. It keeps the same IsCustomAction filter, the -1, 1
                        // and 0 defaults for tasks without a charge, one row per charge, and
                        // sorting by name.
                        using (var command = new SqliteCommand("SELECT t.taskId AS TaskID, t.name AS TaskName, t.description AS TaskDescription, t.inventoryItemActionId AS InventoryItemActionId, '' AS ActionName, 0 AS ActionMinCharge, 0 AS ActionMaxCharge, " +
                        "IFNULL(c.amount, -1)  AS ChargeAmount, IFNULL(c.Quantity,1) AS Quantity, IFNULL(c.ActualAmount, 0) AS ActualAmount, t.TaskInventoryItemID FROM Task t " +
                        "LEFT JOIN Charge c ON t.taskId = c.taskId " +
                        "JOIN ResidentialRoomTask rrt ON rrt.taskId = t.taskId " +
                        "LEFT JOIN ActionInventoryItem AITI on t.inventoryItemActionId = AITI.inventoryItemActionId " +
                        "WHERE AITI.IsCustomAction = '1' " +
                        "AND t.reviewId = @reviewId " +
                        "AND rrt.residentialRoomId = @residentialRoomId " +
                        "ORDER BY t.name ASC ", conn))
                        {
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                tasks = TaskFactory.ParseList(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    return tasks;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Collection<Task>();
        }

        /// <summary>
        /// Gets a Task for the specified Task Id
        /// </summary>
        /// <returns></returns>
        public static Task GetByTaskId(Guid taskId)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    Task task;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // Action is left joined like ActionInventoryItem, so a task with no
                        // inventory action is still found. LIMIT 1 keeps a single row when a task
                        // has several charges.
                        using (var command =
                               new SqliteCommand(
                                   "SELECT t.taskId AS TaskID, t.name AS TaskName, t.description AS TaskDescription, " +
                                   "t.inventoryItemActionId AS InventoryItemActionId, a.name AS ActionName, " +
                                   "aiti.defaultMinCharge AS ActionMinCharge, aiti.defaultMaxCharge AS ActionMaxCharge, " +
                                   "IFNULL(c.amount, -1)  AS ChargeAmount, t.createBackOfficeTask AS CreateBackOfficeTask, IFNULL(c.Quantity,1) AS Quantity, IFNULL(c.ActualAmount, 0) AS ActualAmount, " +
                                   "t.TaskInventoryItemID FROM Task t LEFT JOIN ActionInventoryItem aiti ON aiti.inventoryItemActionId = t.inventoryItemActionId LEFT JOIN Action a ON a.ActionId" +
                                   " = aiti.ActionId LEFT JOIN Charge c ON t.taskId = c.taskId WHERE t.taskId = @taskId LIMIT 1", conn))
                        {
                            // The id is compared as text, so it must have the form written by the
                            // Add methods. This query also selects CreateBackOfficeTask, which the
                            // ad-hoc and custom-action queries do not.
                            command.Parameters.AddWithValue("taskId", taskId.ToString());
                            using (var reader = command.ExecuteReader())
                            {
                                task = TaskFactory.Parse(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    //exit while loop after success
                    return task;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Task();
        }

        /// <summary>
        /// Checks if the specified Communal Task exists for the specified Review ID
        /// </summary>
        /// <param name="inventoryItemActionId"></param>
        /// <param name="reviewId"></param>
        /// <param name="communalRoomId"></param>
        /// <returns></returns>
        public static bool CommunalTaskExists(Guid reviewId, int communalRoomId, int inventoryItemActionId)
        {
            bool result = false;
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // IFNULL(T.InventoryItemActionId, -1) turns a missing action id into -1.
                        // Passing -1 therefore asks whether this review has a task with no action
                        // in the room, while passing 12 matches only tasks whose action id is 12.
                        // The Review join also requires the review row to exist.
                        using (var command =
                               new SqliteCommand(
                                   "SELECT T.taskId FROM Task T " +
                                   "JOIN CommunalRoomTask CRT ON T.taskId = CRT.taskId " +
                                   "JOIN Review R ON t.reviewId = R.reviewId " +
                                   "WHERE " +
                                   "(IFNULL (T.InventoryItemActionId,-1) = @InventoryItemActionId) " +
                                   "AND CRT.communalRoomId = @CommunalRoomID " +
                                   "AND R.reviewId = @ReviewID", conn))
                        {
                            command.Parameters.AddWithValue("CommunalRoomID", communalRoomId);
                            command.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            command.Parameters.AddWithValue("ReviewID", reviewId.ToString());

                            using (var reader = command.ExecuteReader())
                            {
                                // Only whether any row matched is read; the task ids themselves
                                // are ignored.
                                result = reader.HasRows;
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    return result;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Gets a list of the last task from each inventory action for the inspection.
        /// </summary>
        /// <param name="communalRoomId"></param>
        /// <param name="inspectionId"></param>
        /// <param name="lastReviewId"></param>
        /// <returns></returns>
        public static Collection<Task> GetMostRecentTasks(int communalRoomId, int inspectionId, Guid lastReviewId)
        {
            var retryCount = 0;
            const int maxRetries = 3;
            while (retryCount <= maxRetries)
            {
                try
                {
                    Collection<Task> tasks;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // The SQL comes from ScriptResources. This method binds the communal room
                        // id, the inspection id and lastReviewId as Guid text, then returns
                        // whatever TaskFactory.ParseList builds from the rows.
                        using (var command =
                               new SqliteCommand(ScriptResources.GetMostRecentTasks, conn))
                        {
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            command.Parameters.AddWithValue("InspectionId", inspectionId);
                            command.Parameters.AddWithValue("LastReviewId", lastReviewId.ToString());
                            using (var reader = command.ExecuteReader())
                            {
                                tasks = TaskFactory.ParseList(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    return tasks;
                }
                catch (System.Exception)
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Collection<Task>();
        }

        /// <summary>
        /// Checks if a task related to an inventory item already exists in a residential room review
        /// </summary>
        /// <param name="reviewId"></param>
        /// <param name="residentialRoomId"></param>
        /// <param name="inventoryItemID"></param>
        /// <returns></returns>
        public static bool HasReviewResidentialRoomInventoryItemTask(Guid reviewId, int residentialRoomId, int inventoryItemID)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            // result is declared per attempt, so a failed attempt leaves no stale value for the
            // next one.
            while (retryCount <= maxRetries)
            {
                try
                {
                    var result = false;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // The match is on the inventory item, not on one action. The inner join
                        // through ActionInventoryItem lets any action on item @InventoryItemID
                        // count, and a task with no inventoryItemActionId can never match. For
                        // example, tasks with actions 5 and 6 that both belong to item 40 each
                        // make the check true for inventoryItemID 40.
                        using (var command =
                               new SqliteCommand(
                                   "SELECT T.taskId FROM Task AS T " +
                                   "INNER JOIN ResidentialRoomTask AS RRT ON RRT.TaskId = T.TaskId " +
                                   "INNER JOIN ActionInventoryItem AITI ON AITI.inventoryItemActionId = T.inventoryItemActionId " +
                                   " WHERE AITI.inventoryItemID = @InventoryItemID " +
                                   "AND T.ReviewId = @ReviewID " +
                                   "AND RRT.ResidentialRoomId = @ResidentialRoomId", conn))
                        {
                            command.Parameters.AddWithValue("InventoryItemID", inventoryItemID);
                            command.Parameters.AddWithValue("ReviewID", reviewId.ToString());
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);

                            using (var reader = command.ExecuteReader())
                            {
                                result = reader.HasRows;
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    //exit while loop after success
                    return result;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if a task related to an inventory item already exists in a communal room review
        /// </summary>
        /// <param name="reviewId"></param>
        /// <param name="communalRoomId"></param>
        /// <param name="inventoryItemActionId"></param>
        /// <returns></returns>
        public static bool HasReviewCommunalRoomInventoryItemTask(Guid reviewId, int communalRoomId, int inventoryItemActionId)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    var result = false;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // This check compares T.InventoryItemActionId directly with the argument,
                        // so it answers for one specific action rather than any action on an item.
                        // A task whose action id is null never matches here, unlike in
                        // CommunalTaskExists, where -1 stands in for null.
                        using (var command =
                               new SqliteCommand(
                                   "SELECT T.taskId FROM Task AS T " +
                                   "INNER JOIN CommunalRoomTask AS CRT ON CRT.TaskId = T.TaskId " +
                                   "WHERE T.InventoryItemActionId = @InventoryItemActionId " +
                                   "AND T.ReviewId = @ReviewID " +
                                   "AND CRT.CommunalRoomId = @CommunalRoomId", conn))
                        {
                            command.Parameters.AddWithValue("InventoryItemActionId", inventoryItemActionId);
                            command.Parameters.AddWithValue("ReviewID", reviewId.ToString());
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);

                            using (var reader = command.ExecuteReader())
                            {
                                result = reader.HasRows;
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    //exit while loop after success
                    return result;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a collection of all Tasks in the database of the specified connection
        /// </summary>
        /// <returns></returns>
        public static Collection<Task> GetAllForSyncHash(string syncConnectionString)
        {
            var retryCount = 0;
            const int maxRetries = 3;

            while (retryCount <= maxRetries)
            {
                try
                {
                    Collection<Task> tasks;

                    // This opens the database named by the caller's connection string rather than
                    // ConnectionString, so the same query runs against whichever database the
                    // caller names.
                    using (var conn = new SqliteConnection(syncConnectionString))
                    {
                        conn.Open();
                        // Every Task row is read, with only four columns and no filter or ORDER
                        // BY, so row order is whatever SQLite returns. ParseListOfBasicTaskInfo is
                        // the parser used for this narrower column set.
                        using (var command = new SqliteCommand("SELECT t.taskId AS TaskID, t.name AS TaskName, t.description AS TaskDescription, t.inventoryItemActionId AS InventoryItemActionId FROM Task t", conn))
                        {
                            using (var reader = command.ExecuteReader())
                            {
                                tasks = TaskFactory.ParseListOfBasicTaskInfo(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }

                    //exit while loop after success
                    return tasks;
                }
                catch
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Collection<Task>();
        }

        /// <summary>
        /// Lists open outstanding tasks for a communal room: rows with outStandingTask = 1, a
        /// non-null TaskInventoryItemId and no completedDate. Tasks linked to this room are
        /// included. Tasks with no inventory action (null or -1) are included whatever room they
        /// are linked to, or none, because the WHERE accepts either condition. No review filter
        /// applies; the Review inner join only requires that the task's review row exists.
        /// </summary>
        public static Collection<Task> GetCommunalRoomOutStandingTasks(int communalRoomId)
        {
            var retryCount = 0;
            const int maxRetries = 3;
            while (retryCount <= maxRetries) {
                try {
                    Collection<Task> tasks;

                    using (var conn = new SqliteConnection(ConnectionString)) {
                        conn.Open();

                        // substr(name, instr(name,'-')+2) keeps the text after the first '-' and
                        // the space that follows it. For example, "Door - Repaint" becomes
                        // "Repaint". A name with no '-' is kept whole.
                        using (var command =
                               new SqliteCommand("SELECT T.taskId AS TaskID, CASE WHEN instr(T.name,'-') > 0 THEN substr(T.name,instr(T.name,'-')+2) ELSE T.name END AS TaskName, " +
                                                 "T.description AS TaskDescription, A.name AS ActionName, " +
                                                 "AII.defaultMinCharge AS ActionMinCharge, AII.defaultMaxCharge AS ActionMaxCharge, " +
                                                 "IFNULL(C.amount, -1)  AS ChargeAmount, T.inventoryItemActionId AS InventoryItemActionId, " +
                                                 "T.TaskInventoryItemId AS TaskInventoryItemID, T.createBackOfficeTask AS CreateBackOfficeTask, " +
                                                 "@CommunalRoomId AS communalRoomId, IFNULL(c.Quantity, 1) AS Quantity, IFNULL(c.ActualAmount, 0) AS ActualAmount " +
                                                 "FROM Task AS T " +
                                                 "INNER JOIN Review AS R ON R.ReviewId = T.ReviewId " +
                                                 "LEFT OUTER JOIN ActionInventoryItem AS AII ON AII.inventoryItemActionId = T.inventoryItemActionId " +
                                                 "LEFT OUTER JOIN Action AS A ON A.actionId = AII.actionId " +
                                                 "LEFT OUTER JOIN Charge AS C ON C.TaskId = T.TaskId " +
                                                 "LEFT OUTER JOIN CommunalRoomTask AS CRT ON CRT.TaskId = T.TaskId " +
                                                 "WHERE(CRT.CommunalRoomId = @CommunalRoomId OR(IFNULL(T.InventoryItemActionId, -1) = -1)) " +
                                                 "AND T.outStandingTask = 1 " +
                                                 "AND T.TaskInventoryItemId IS NOT NULL " +
                                                 "AND T.completedDate IS NULL ", conn)) {
                            // @CommunalRoomId is bound once and used twice: in the WHERE clause
                            // and as the constant communalRoomId column. Each returned row
                            // therefore carries the requested room id, even when it matched
                            // through the no-action branch.
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);

                            using (var reader = command.ExecuteReader()) {
                                // Charge and CommunalRoomTask are left joined, so a task with
                                // several charges, or a no-action task with several room links,
                                // can appear more than once in the list.
                                tasks = TaskFactory.ParseList(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    return tasks;
                }
                catch (Exception)
                {
                    if (retryCount == maxRetries)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Collection<Task>();
        }

        /// <summary>
        /// Residential counterpart of GetCommunalRoomOutStandingTasks. It applies the same
        /// outstanding, not-completed and TaskInventoryItemId filters and the same no-action
        /// branch, with ResidentialRoomTask left joined and the room id echoed as
        /// residentialRoomId.
        /// </summary>
        public static Collection<Task> GetResidentialRoomOutStandingTasks(int residentialRoomId)
        {
            var retryCount = 0;
            const int maxRetries = 3;
            while (retryCount <= maxRetries)
            {
                try
                {
                    Collection<Task> tasks;

                    using (var conn = new SqliteConnection(ConnectionString))
                    {
                        conn.Open();

                        // TaskName is cut to the text starting two characters after the first '-',
                        // as in the communal query. A name without '-' is used whole.
                        using (var command =
                               new SqliteCommand("SELECT T.taskId AS TaskID, CASE WHEN instr(T.name,'-') > 0 THEN substr(T.name,instr(T.name,'-')+2) ELSE T.name END AS TaskName, " +
                                                 "T.description AS TaskDescription, A.name AS ActionName, " +
                                                 "AII.defaultMinCharge AS ActionMinCharge, AII.defaultMaxCharge AS ActionMaxCharge, " +
                                                 "IFNULL(C.amount, -1)  AS ChargeAmount, T.inventoryItemActionId AS InventoryItemActionId, " +
                                                 "T.TaskInventoryItemId AS TaskInventoryItemID, T.createBackOfficeTask AS CreateBackOfficeTask, " +
                                                 "@ResidentialRoomId AS residentialRoomId, IFNULL(c.Quantity, 1) AS Quantity, IFNULL(c.ActualAmount, 0) AS ActualAmount " +
                                                 "FROM Task AS T " +
                                                 "INNER JOIN Review AS R ON R.ReviewId = T.ReviewId " +
                                                 "LEFT OUTER JOIN ActionInventoryItem AS AII ON AII.inventoryItemActionId = T.inventoryItemActionId " +
                                                 "LEFT OUTER JOIN Action AS A ON A.actionId = AII.actionId " +
                                                 "LEFT OUTER JOIN Charge AS C ON C.TaskId = T.TaskId " +
                                                 "LEFT OUTER JOIN ResidentialRoomTask AS RRT ON RRT.TaskId = T.TaskId " +
                                                 "WHERE (RRT.residentialRoomId = @ResidentialRoomId OR (IFNULL(T.InventoryItemActionId, -1) = -1)) " +
                                                 "AND T.outStandingTask = 1 " +
                                                 "AND T.TaskInventoryItemId IS NOT NULL " +
                                                 "AND T.completedDate IS NULL; ", conn))
                        {
                            // One parameter serves both the WHERE test and the echoed
                            // residentialRoomId column.
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);

                            using (var reader = command.ExecuteReader())
                            {
                                tasks = TaskFactory.ParseList(reader);
                                reader.Close();
                            }
                        }
                        conn.Close();
                    }
                    return tasks;
                }
                catch (Exception)
                {
                    if (retryCount == maxRetries)
                    {
                        // After four failed attempts the caller gets a new SqliteException, the
                        // same as in every other method here.
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    retryCount++;
                }
            }
            return new Collection<Task>();
        }
    }
}
