/*
 * Prepares a separate SQLite file, InspectionsForSync.s3db in the user's personal folder, by
 * removing rows flagged as synced, custom inventory actions and several tables, then compacting
 * the file with VACUUM. The class does not derive from DataConnector and builds its own connection
 * string pointing at that file. The statements run one after another on one connection with no
 * transaction. The whole sequence is retried up to four times, so a retry starts from whatever the
 * earlier statements already removed.
 */
using System;
using System.IO;
using System.Threading;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Connectors {
	public class DatabaseConnector {
		public static void StripDataForSync() {
			var connectionString = $"Data Source={Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "InspectionsForSync.s3db")}; Pooling=True;Max Pool Size=100;";

			for (var i = 0; i < 4; i++) {
				try {
					using (var sqliteConnection = new SqliteConnection(connectionString)) {
						sqliteConnection.Open();

						// Must precede the delete below, because the subquery finds custom action
						// ids in ActionInventoryItem: a task pointing at custom action 7 is reset
						// to 0 before that action row disappears. Reversed, tasks would keep the
						// ids of removed actions.
						using (var command = new SqliteCommand("UPDATE TASK SET InventoryItemActionId = 0 WHERE InventoryItemActionId IN (SELECT InventoryItemActionId FROM ActionInventoryItem WHERE IsCustomAction = '1')", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DELETE FROM ActionInventoryItem WHERE IsCustomAction = '1'", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						// Only rows flagged isSynced = 1 are removed from this and the later
						// tables; unsynced rows stay in the copy.
						using (var command = new SqliteCommand("DELETE FROM Charge WHERE isSynced = 1", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						// IF EXISTS lets a retry, or a second call on an already stripped copy, run
						// every step again.
						using (var command = new SqliteCommand("DROP TABLE IF EXISTS CommunalRoom", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DELETE FROM InventoryItemCondition WHERE isSynced = 1", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DELETE FROM InventoryItemConditionHistory WHERE isSynced = 1", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DROP TABLE IF EXISTS InventoryTemplate", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DROP TABLE IF EXISTS InventoryTemplateCommunalRoom", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DROP TABLE IF EXISTS InventoryTemplateItem", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DROP TABLE IF EXISTS InventoryTemplateResidentialRoom", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DELETE FROM Review WHERE isSynced = 1", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DELETE FROM Task WHERE isSynced = 1", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DROP TABLE IF EXISTS InspectionsToDo", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						using (var command = new SqliteCommand("DELETE FROM InventoryItemConditionNote WHERE IsSynced = 1", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						// Runs last to rebuild the file and release the space freed by the deletes
						// and drops above.
						using (var command = new SqliteCommand("VACUUM", sqliteConnection)) {
							command.ExecuteNonQuery();
						}

						sqliteConnection.Close();
					}
					break;
				}
				catch (Exception) {
					// The last failure is replaced by a SqliteException without message or inner
					// exception.
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
		}

		/// <summary>
		/// Only checks that a file exists at the path; it does not open it or check that it is a
		/// database.
		/// </summary>
		public static bool DoesDatabaseExist(string path) {
			return File.Exists(path);
		}
	}
}
