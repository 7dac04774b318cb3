/*
 * Reader extension treating a GetOrdinal result of -1 as an absent column.
 */
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data
{
	public static class Extensions
	{
		public static bool HasColumn(this SqliteDataReader dataReader, string columnName)
		{
			return dataReader.GetOrdinal(columnName) != -1;
		}
	}
}
