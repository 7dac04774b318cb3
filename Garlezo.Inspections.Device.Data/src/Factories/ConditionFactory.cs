/*
 * Maps item-condition rows from a SQLite reader into Condition objects. ParseList reads every
 * remaining row and checks each column before reading it, so a query may leave out any column.
 * Parse returns a new Condition when the reader has no rows, otherwise the first parsed row.
 */
using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;

using System;

using System.Collections.ObjectModel;
using System.Data.Common;

namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Turns item-condition rows into entities. Each field is optional, so one factory can serve
	/// queries that select different columns.
	/// </summary>
	class ConditionFactory
	{
		public static Condition Parse(SqliteDataReader dataReader)
		{
			if (dataReader.HasRows == false)
			{
				return new Condition();
			}

			return ParseList(dataReader)[0];
		}

		public static Collection<Condition> ParseList(SqliteDataReader dataReader)
		{
			// Each call builds a new collection, and an exhausted reader gives an empty one.
			var conditions = new Collection<Condition>();

			while (dataReader.Read())
			{
				// A missing column gives -1 for IDs and an empty string for text. Only
				// CommunalRoomID and ResidentialRoomID also turn an empty value into -1; the other
				// ID columns, when present, must hold a value. For example, a row with
				// CommunalRoomID null and ResidentialRoomID 7 gives -1 and 7. ConditionNote uses
				// HasColumn and IsDBNull instead and maps null to an empty string.
				var condition = new Condition
				{
					OldConditionID = (dataReader.GetOrdinal("OldConditionID") != -1) ? Convert.ToInt32(dataReader["OldConditionID"]) : -1,
					NewConditionID = (dataReader.GetOrdinal("NewConditionID") != -1) ? Convert.ToInt32(dataReader["NewConditionID"]) : -1,
					OldConditionName = (dataReader.GetOrdinal("OldConditionName") != -1) ? dataReader["OldConditionName"].ToString() : string.Empty,
					NewConditionName = (dataReader.GetOrdinal("NewConditionName") != -1) ? dataReader["NewConditionName"].ToString() : string.Empty,
					InventoryItemDescription = (dataReader.GetOrdinal("InventoryItemDescription") != -1) ? dataReader["InventoryItemDescription"].ToString() : string.Empty,
					InventoryItemName = (dataReader.GetOrdinal("InventoryItemName") != -1) ? dataReader["InventoryItemName"].ToString() : string.Empty,
					InventoryItemID = (dataReader.GetOrdinal("InventoryItemID") != -1) ? Convert.ToInt32(dataReader["InventoryItemID"]) : -1,
					CurrentConditionID = (dataReader.GetOrdinal("CurrentConditionID") != -1) ? Convert.ToInt32(dataReader["CurrentConditionID"]) : -1,
					CurrentConditionName = (dataReader.GetOrdinal("CurrentConditionName") != -1) ? dataReader["CurrentConditionName"].ToString() : string.Empty,
					CommunalRoomID = (dataReader.GetOrdinal("CommunalRoomID") != -1 && !string.IsNullOrEmpty(dataReader["CommunalRoomID"].ToString())) ? Convert.ToInt32(dataReader["CommunalRoomID"]) : -1,
					ResidentialRoomID = (dataReader.GetOrdinal("ResidentialRoomID") != -1 && !string.IsNullOrEmpty(dataReader["ResidentialRoomID"].ToString())) ? Convert.ToInt32(dataReader["ResidentialRoomID"]) : -1,
					ConditionNote = dataReader.HasColumn("ConditionNote") 
										? (dataReader.IsDBNull(dataReader.GetOrdinal("ConditionNote")) ? string.Empty : dataReader["ConditionNote"].ToString())
										: string.Empty
				};
				conditions.Add(condition);
			}

			return conditions;
		}
	}
}
