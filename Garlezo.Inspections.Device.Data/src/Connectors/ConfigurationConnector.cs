/*
 * Stores named string settings as rows of a Configuration table in the database behind the
 * inherited ConnectionString. Each method opens a fresh connection on every attempt and makes up
 * to four attempts with half a second between them, so a call can block about 1.5 seconds before
 * its last failure reaches the caller. An update is a delete followed by an insert, run as two
 * separate operations, each with its own connection and retries.
 */
using System;
using System.Threading;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Connectors {
	public class ConfigurationConnector : DataConnector {
		public static string GetConfiguration(String settingName) {
			String settingValue = String.Empty;
			// Only the fourth failure (i == 3) is rethrown; earlier ones are swallowed and retried.
			// A missing setting is no failure: no row is read and String.Empty is returned.
			for (var i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();

						using (var command = new SqliteCommand("SELECT Value FROM Configuration WHERE name = @SettingName", connection)) {
							command.Parameters.AddWithValue("SettingName", settingName);
							using (var reader = command.ExecuteReader()) {
								if (reader.Read())
									settingValue = string.IsNullOrEmpty(reader["Value"].ToString()) ? string.Empty : reader["Value"].ToString();
								reader.Close();
							}
						}
						connection.Close();
					}
					return settingValue;
				}
				catch (Exception) {
					if (i == 3)
						throw;
					Thread.Sleep(500);
				}
			}
			return settingValue;
		}

		/// <summary>
		/// Adds a row without checking for an existing one of that name; UpdateConfigurationValue
		/// removes that row first.
		/// </summary>
		public static void InsertConfigurationValue(string name, string value) {
			for (var i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();
						using (var command = new SqliteCommand("INSERT INTO Configuration (Name, Value) VALUES (@Name, @Value)", connection)) {
							command.Parameters.AddWithValue("Name", name);
							command.Parameters.AddWithValue("Value", value);
							command.ExecuteNonQuery();
						}
						connection.Close();
					}
					break;
				}
				catch (Exception ex) {
					if (i == 3)
						throw new SqliteException(ex.Message, ex);
					Thread.Sleep(500);
				}
			}
		}

		public static void UpdateConfigurationValue(String name, string value) {
			// Deleting first leaves at most the newly inserted row for this name; if the insert
			// then fails on all its attempts, no row for the name remains.
			DeleteConfigurationValue(name);
			InsertConfigurationValue(name, value);
		}

		private static void DeleteConfigurationValue(string name) {
			for (var i = 0; i < 4; i++) {
				try {
					using (var connection = new SqliteConnection(ConnectionString)) {
						connection.Open();
						using (var command = new SqliteCommand("DELETE FROM Configuration WHERE Name = @Name", connection)) {
							command.Parameters.AddWithValue("Name", name);
							command.ExecuteNonQuery();
						}
						connection.Close();
					}
					break;
				}
				catch (Exception) {
					if (i == 3)
						throw new SqliteException();
					Thread.Sleep(500);
				}
			}
		}
	}
}
