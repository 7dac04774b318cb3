// Stand-in for the back-office sync web service: the back-office store (SQLite, device schema)
// and the work behind the sync methods.
namespace Garlezo.Inspections.SyncServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;
    using Mono.Data.Sqlite;

    public class BackOffice
    {
        private const int Busy = 0;
        private const int Done = 1;
        private const int Failure = -1;
        private const int DeviceNotNamed = -8;

        /// <summary>
        /// The tables the device writes, with the columns that identify a row and the rows taken.
        /// An uploaded row replaces the store's rows with the same key.
        /// </summary>
        private static readonly string[][] MergedTables =
        {
            new[] { "Review", "reviewId", "1" },
            new[] { "Task", "taskId", "1" },
            new[] { "Charge", "chargeId", "1" },
            new[] { "InventoryItemConditionNote", "ConditionNoteId", "1" },
            new[] { "InventoryItemCondition", "inventoryItemId,residentialRoomId,communalRoomId", "1" },
            new[] { "InventoryItemConditionHistory", "reviewId,inventoryItemId,residentialRoomId,communalRoomId", "1" },
            new[] { "ResidentialRoomTask", "residentialRoomId,taskId", "1" },
            new[] { "CommunalRoomTask", "communalRoomId,taskId", "1" },
            new[] { "AllocationInspection", "AllocationId,InspectionId", "1" },
            new[] { "Action", "actionId", "1" },
            new[] { "ActionInventoryItem", "inventoryItemActionId", "IsCustomAction = 1" },
            new[] { "Errors", "errorMessage", "1" },
        };

        /// <summary>
        /// Cuts a download copy down to the rooms in the temporary table Kept.
        /// </summary>
        private static readonly string[] CutToKeptRooms =
        {
            "DELETE FROM ResidentialRoom WHERE residentialRoomId NOT IN (SELECT residentialRoomId FROM Kept)",
            "DELETE FROM Application WHERE residentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom)",
            "DELETE FROM AllocationInspection WHERE AllocationId NOT IN (SELECT allocationId FROM Application)",
            "DELETE FROM InspectionsToDo WHERE ResidentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom)",
            "DELETE FROM Review WHERE residentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom) AND allocationId NOT IN (SELECT allocationId FROM Application)",
            "DELETE FROM Task WHERE reviewId NOT IN (SELECT reviewId FROM Review)",
            "DELETE FROM Charge WHERE reviewId NOT IN (SELECT reviewId FROM Review)",
            "DELETE FROM ResidentialRoomTask WHERE taskId NOT IN (SELECT taskId FROM Task)",
            "DELETE FROM CommunalRoomTask WHERE taskId NOT IN (SELECT taskId FROM Task)",
            "DELETE FROM RoomGroupResidentialRoom WHERE residentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom)",
            "DELETE FROM RoomGroupCommunalRoom WHERE roomGroupId NOT IN (SELECT roomGroupId FROM RoomGroupResidentialRoom)",
            "DELETE FROM RoomGroup WHERE roomGroupId NOT IN (SELECT roomGroupId FROM RoomGroupResidentialRoom)",
            "DELETE FROM CommunalRoom WHERE CommunalRoomId NOT IN (SELECT communalRoomId FROM RoomGroupCommunalRoom)",
            "DELETE FROM InventoryTemplateResidentialRoom WHERE residentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom)",
            "DELETE FROM InventoryTemplateCommunalRoom WHERE communalRoomId NOT IN (SELECT CommunalRoomId FROM CommunalRoom)",
            "DELETE FROM InventoryItemCondition WHERE residentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom) OR communalRoomId NOT IN (SELECT CommunalRoomId FROM CommunalRoom)",
            "DELETE FROM InventoryItemConditionHistory WHERE residentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom) OR communalRoomId NOT IN (SELECT CommunalRoomId FROM CommunalRoom)",
            "DELETE FROM InventoryItemConditionNote WHERE (ResidentialRoomId > 0 AND ResidentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom)) OR (CommunalRoomId > 0 AND CommunalRoomId NOT IN (SELECT CommunalRoomId FROM CommunalRoom))",
            "DELETE FROM RoomInventoryItemException WHERE (ResidentialRoomId > 0 AND ResidentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom)) OR (CommunalRoomId > 0 AND CommunalRoomId NOT IN (SELECT CommunalRoomId FROM CommunalRoom))",
            "DELETE FROM StudentComment WHERE (ResidentialRoomId > 0 AND ResidentialRoomId NOT IN (SELECT residentialRoomId FROM ResidentialRoom)) OR (CommunalRoomId > 0 AND CommunalRoomId NOT IN (SELECT CommunalRoomId FROM CommunalRoom))",
            "UPDATE Block SET Selected = CASE WHEN blockId IN (SELECT blockId FROM Chosen UNION SELECT blockId FROM ResidentialRoom UNION SELECT SubBlockId FROM ResidentialRoom) THEN 1 ELSE 0 END",
        };

        private readonly object storeLock = new object();
        private readonly ConcurrentDictionary<int, int> sessionStates = new ConcurrentDictionary<int, int>();
        private readonly string dataFolder;
        private readonly string storePath;
        private int lastSessionId;

        public BackOffice(string dataFolder)
        {
            this.dataFolder = dataFolder;
            this.storePath = Path.Combine(dataFolder, "BackOffice.s3db");
            Directory.CreateDirectory(dataFolder);

            if (!File.Exists(this.storePath))
            {
                using (var connection = Open(this.storePath))
                {
                    foreach (var script in new[] { "Inspections.sql", "SampleData.sql" })
                    {
                        Execute(connection, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, script)));
                    }

                    // Device names and the hash of the last merged upload, per device id.
                    Execute(connection, "CREATE TABLE SyncDevice (deviceId TEXT PRIMARY KEY, name TEXT, lastHash BLOB)");
                }

                Console.WriteLine($"Created the store {this.storePath}");
            }
        }

        /// <summary>
        /// -8 when the device has no name and none is given; 0 when there is nothing to take (no
        /// hash, or the same database as the last merged upload from this device); else a session id.
        /// </summary>
        public int StartSessionUpload(string deviceId, string deviceName, byte[] hash, out string message)
        {
            if (!this.IsNamed(deviceId, deviceName, out message))
            {
                return DeviceNotNamed;
            }

            byte[] lastHash;
            lock (this.storeLock)
            using (var connection = Open(this.storePath))
            {
                lastHash = Scalar(connection, "SELECT lastHash FROM SyncDevice WHERE deviceId = @p0", deviceId ?? string.Empty) as byte[];
            }

            if (hash == null || hash.Length == 0 || (lastHash != null && lastHash.SequenceEqual(hash)))
            {
                message = "Nothing to upload.";
                return 0;
            }

            return Interlocked.Increment(ref this.lastSessionId);
        }

        /// <summary>
        /// -8 when the device has no name and none is given; else a session id (above 0).
        /// </summary>
        public int StartSessionDownload(string deviceId, string deviceName, out string message)
        {
            return this.IsNamed(deviceId, deviceName, out message) ? Interlocked.Increment(ref this.lastSessionId) : DeviceNotNamed;
        }

        /// <summary>
        /// 0 while the session's upload or download database is being worked on, 1 when done, -1 on
        /// failure or for a session that is not known.
        /// </summary>
        public int GetSessionState(int sessionId)
        {
            int state;
            return this.sessionStates.TryGetValue(sessionId, out state) ? state : Failure;
        }

        public void StartReceive(string base64Database, string deviceId, int sessionId, byte[] hash)
        {
            this.RunInBackground(sessionId, () => this.Merge(base64Database, deviceId, sessionId, hash));
        }

        public void CompileNewDatabase(int sessionId, string deviceId, int[] blockIds)
        {
            this.RunInBackground(sessionId, () => this.Compile(sessionId, blockIds));
        }

        public string SendNewDatabase(int sessionId, out byte[] hash)
        {
            if (this.GetSessionState(sessionId) != Done)
            {
                throw new InvalidOperationException($"The database of session {sessionId} is not ready.");
            }

            var bytes = File.ReadAllBytes(this.SessionFile(sessionId));
            using (var md5 = MD5.Create())
            {
                hash = md5.ComputeHash(bytes);
            }

            return Convert.ToBase64String(bytes);
        }

        public void EndSession(int sessionId)
        {
            int state;
            this.sessionStates.TryRemove(sessionId, out state);
            File.Delete(this.SessionFile(sessionId));
        }

        public void WriteSyncError(string deviceId, string message)
        {
            Console.Error.WriteLine($"Sync error from device {deviceId}: {message}");
            lock (this.storeLock)
            using (var connection = Open(this.storePath))
            {
                Execute(connection, "INSERT INTO Errors (errorMessage) VALUES (@p0)", $"{deviceId}: {message}");
            }
        }

        public string GetDeviceName(string deviceId)
        {
            lock (this.storeLock)
            using (var connection = Open(this.storePath))
            {
                return Scalar(connection, "SELECT name FROM SyncDevice WHERE deviceId = @p0", deviceId ?? string.Empty) as string ?? string.Empty;
            }
        }

        private static SqliteConnection Open(string path)
        {
            var connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = new SqliteCommand(sql, connection);
            for (var i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("p" + i, values[i]);
            }

            return command;
        }

        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
            {
                command.ExecuteNonQuery();
            }
        }

        private static object Scalar(SqliteConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteScalar();
            }
        }

        private static List<string> Columns(SqliteConnection connection, string schema, string table)
        {
            var columns = new List<string>();
            using (var command = new SqliteCommand($"PRAGMA {schema}.table_info({table})", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader["name"].ToString());
                }
            }

            return columns;
        }

        private string SessionFile(int sessionId)
        {
            return Path.Combine(this.dataFolder, $"session-{sessionId}.s3db");
        }

        /// <summary>
        /// Stores a name when one is given; otherwise the device must already have one.
        /// </summary>
        private bool IsNamed(string deviceId, string deviceName, out string message)
        {
            message = string.Empty;
            lock (this.storeLock)
            using (var connection = Open(this.storePath))
            {
                if (!string.IsNullOrEmpty(deviceName))
                {
                    Execute(connection, "INSERT INTO SyncDevice (deviceId, name) VALUES (@p0, @p1) ON CONFLICT (deviceId) DO UPDATE SET name = excluded.name", deviceId ?? string.Empty, deviceName);
                    return true;
                }

                if (!string.IsNullOrEmpty(Scalar(connection, "SELECT name FROM SyncDevice WHERE deviceId = @p0", deviceId ?? string.Empty) as string))
                {
                    return true;
                }
            }

            message = "This device has not been named.";
            return false;
        }

        private void RunInBackground(int sessionId, Action work)
        {
            this.sessionStates[sessionId] = Busy;
            new Thread(() =>
            {
                try
                {
                    work();
                    this.sessionStates[sessionId] = Done;
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine($"Session {sessionId} failed: {exception}");
                    this.sessionStates[sessionId] = Failure;
                }
            }).Start();
        }

        /// <summary>
        /// Checks the upload against its MD5, merges the device's rows into the store (all of them
        /// then count as synced) and brings the store's to-dos in line with the uploaded reviews.
        /// </summary>
        private void Merge(string base64Database, string deviceId, int sessionId, byte[] hash)
        {
            var bytes = Convert.FromBase64String(base64Database);
            using (var md5 = MD5.Create())
            {
                if (hash == null || !md5.ComputeHash(bytes).SequenceEqual(hash))
                {
                    throw new InvalidDataException("The uploaded database does not match its hash.");
                }
            }

            var path = this.SessionFile(sessionId);
            File.WriteAllBytes(path, bytes);

            lock (this.storeLock)
            using (var connection = Open(this.storePath))
            {
                Execute(connection, "ATTACH DATABASE @p0 AS up", path);
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var merged in MergedTables)
                    {
                        var table = merged[0];
                        var stored = Columns(connection, "main", table);
                        var columns = string.Join(", ", Columns(connection, "up", table).Where(c => stored.Contains(c, StringComparer.OrdinalIgnoreCase)));
                        if (columns.Length == 0)
                        {
                            continue;
                        }

                        var rows = $"(SELECT * FROM up.{table} WHERE {merged[2]})";
                        var sameKey = string.Join(" AND ", merged[1].Split(',').Select(k => $"u.{k} IS main.{table}.{k}"));
                        Execute(connection, $"DELETE FROM main.{table} WHERE EXISTS (SELECT 1 FROM {rows} u WHERE {sameKey})");
                        Execute(connection, $"INSERT INTO main.{table} ({columns}) SELECT {columns} FROM {rows}");
                        if (stored.Contains("isSynced", StringComparer.OrdinalIgnoreCase))
                        {
                            Execute(connection, $"UPDATE main.{table} SET isSynced = 1");
                        }
                    }

                    if (Columns(connection, "up", "Review").Count > 0)
                    {
                        const string Reviewed = "FROM up.Review r WHERE r.inspectionId = InspectionsToDo.InspectionId AND r.allocationId = InspectionsToDo.AllocationId";
                        Execute(connection, $"UPDATE InspectionsToDo SET IsCompleted = 1, IsOpen = 0, ReviewId = (SELECT r.reviewId {Reviewed} AND r.isCompleted = 1) WHERE EXISTS (SELECT 1 {Reviewed} AND r.isCompleted = 1)");
                        Execute(connection, $"UPDATE InspectionsToDo SET IsOpen = 1, ReviewId = (SELECT r.reviewId {Reviewed} AND r.isOpen = 1), StartDate = (SELECT r.startDate {Reviewed} AND r.isOpen = 1) WHERE IsCompleted = 0 AND EXISTS (SELECT 1 {Reviewed} AND r.isOpen = 1)");
                        Execute(connection, "UPDATE InspectionsToDo SET IsOpen = 0, ReviewId = @p0, StartDate = @p1 WHERE IsCompleted = 0 AND EXISTS (SELECT 1 FROM up.Review r WHERE r.isDeleted = 1 AND r.reviewId = InspectionsToDo.ReviewId)", Guid.Empty.ToByteArray(), "1899-12-30 00:00:00");

                        // A completed review's condition history moves its items' current conditions.
                        const string Changed = "FROM InventoryItemConditionHistory h JOIN up.Review r ON r.reviewId = h.reviewId AND r.isCompleted = 1 WHERE h.inventoryItemId = InventoryItemCondition.inventoryItemId " +
                                               "AND (h.residentialRoomId = InventoryItemCondition.residentialRoomId OR h.communalRoomId = InventoryItemCondition.communalRoomId)";
                        Execute(connection, $"UPDATE InventoryItemCondition SET conditionId = (SELECT h.newConditionId {Changed}) WHERE EXISTS (SELECT 1 {Changed})");
                    }

                    // The device uploads its custom tasks with action 0 and without their custom actions:
                    // each gets a custom action row again, on its item or (item 0) on the room.
                    object task;
                    while ((task = Scalar(connection, "SELECT rowid FROM Task WHERE inventoryItemActionId = 0 LIMIT 1")) != null)
                    {
                        Execute(connection, "INSERT INTO ActionInventoryItem (actionId, inventoryItemId, IsCustomAction) SELECT (SELECT MAX(actionId) FROM Action WHERE name = t.name), IFNULL(t.taskInventoryItemId, 0), '1' FROM Task t WHERE t.rowid = @p0", task);
                        Execute(connection, "UPDATE Task SET inventoryItemActionId = last_insert_rowid() WHERE rowid = @p0", task);
                    }

                    Execute(connection, "DELETE FROM ActionInventoryItem WHERE IsCustomAction = '1' AND inventoryItemActionId NOT IN (SELECT inventoryItemActionId FROM Task)");

                    Execute(connection, "INSERT INTO SyncDevice (deviceId, lastHash) VALUES (@p0, @p1) ON CONFLICT (deviceId) DO UPDATE SET lastHash = excluded.lastHash", deviceId ?? string.Empty, hash);
                    transaction.Commit();
                }

                Execute(connection, "DETACH DATABASE up");
            }

            Console.WriteLine($"Session {sessionId}: merged the upload from device {deviceId}");
        }

        /// <summary>
        /// Copies the store and, when blocks are chosen, keeps only their rooms: a room is kept when
        /// its sub-block is chosen, or its block is chosen and none of that block's sub-blocks are.
        /// Blocks stay for the selection screen; Selected = 1 marks the ones that were kept.
        /// </summary>
        private void Compile(int sessionId, int[] blockIds)
        {
            var path = this.SessionFile(sessionId);
            lock (this.storeLock)
            {
                File.Copy(this.storePath, path, true);
            }

            using (var connection = Open(path))
            {
                Execute(connection, "DROP TABLE SyncDevice");
                if (blockIds.Length == 0)
                {
                    Execute(connection, "UPDATE Block SET Selected = 1");
                }
                else
                {
                    Execute(connection, "CREATE TEMP TABLE Chosen (blockId INTEGER)");
                    foreach (var blockId in blockIds)
                    {
                        Execute(connection, "INSERT INTO Chosen (blockId) VALUES (@p0)", blockId);
                    }

                    Execute(connection, "CREATE TEMP TABLE Kept AS SELECT residentialRoomId FROM ResidentialRoom r WHERE r.SubBlockId IN (SELECT blockId FROM Chosen) " +
                                        "OR (r.blockId IN (SELECT blockId FROM Chosen) AND NOT EXISTS (SELECT 1 FROM Block c JOIN Chosen k ON k.blockId = c.blockId WHERE c.parentId = r.blockId))");
                    foreach (var sql in CutToKeptRooms)
                    {
                        Execute(connection, sql);
                    }
                }

                Execute(connection, "VACUUM");
            }

            Console.WriteLine($"Session {sessionId}: compiled a database for blocks [{string.Join(",", blockIds)}]");
        }
    }
}
