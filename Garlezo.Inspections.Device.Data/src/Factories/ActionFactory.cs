/*
 * Maps action rows from a SQLite reader into InventoryItemAction objects. ParseList reads every
 * remaining row. Parse returns a new, empty action when the reader has no rows; otherwise it
 * returns the first parsed row, which consumes the rest.
 */
using System;

using System.Collections.ObjectModel;


using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;


namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Turns action rows into InventoryItemAction entities.
	/// </summary>
	class ActionFactory
	{


		public static InventoryItemAction Parse(SqliteDataReader dataReader)
		{
			if (dataReader.HasRows == false)
			{
				return new InventoryItemAction();
			}

			return ParseList(dataReader)[0];
		}


		public static Collection<InventoryItemAction> ParseList(SqliteDataReader dataReader)
		{
			var actions = new Collection<InventoryItemAction>();

			while (dataReader.Read())
			{
				// Null charges become -1 rather than 0, so a missing default stays distinct from a
				// zero charge. InventoryItemID is -1 when GetOrdinal gives -1 or the value is
				// empty.
				var action = new InventoryItemAction
				{
					InventoryItemActionId = Convert.ToInt32(dataReader["inventoryItemActionId"]),
					Name = Convert.ToString(dataReader["Name"]),
					DefaultMaxCharge = string.IsNullOrEmpty(dataReader["DefaultMaxCharge"].ToString()) ? -1 : Convert.ToDecimal(dataReader["DefaultMaxCharge"].ToString()),
					DefaultMinCharge = string.IsNullOrEmpty(dataReader["DefaultMinCharge"].ToString()) ? -1 : Convert.ToDecimal(dataReader["DefaultMinCharge"].ToString()),
					InventoryItemID = (dataReader.GetOrdinal("InventoryItemID") != -1) && (!string.IsNullOrEmpty(dataReader["InventoryItemID"].ToString())) ? Convert.ToInt32(dataReader["InventoryItemID"]) : -1
				};
				actions.Add(action);
			}

			return actions;
		}
	}
}
