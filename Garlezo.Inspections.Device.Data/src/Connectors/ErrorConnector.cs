/*
 * Appends an error message as a new row in the Errors table, using one connection per call and no
 * retry, so any failure goes straight to the caller.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Connectors {
	public class ErrorConnector : DataConnector {
		public static void WriteErrorToDb(string error) {
			using (var connection = new SqliteConnection(ConnectionString)) {
				connection.Open();

				using (var command = new SqliteCommand("INSERT INTO Errors (errorMessage) VALUES (@ErrorMessage)", connection)) {
					command.Parameters.AddWithValue("ErrorMessage", error);
					command.ExecuteNonQuery();
				}
				connection.Close();
			}
		}
	}
}
