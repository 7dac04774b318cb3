/*
 * Builds InventoryItem and InventoryTemplateItem objects, and a count label, from SQLite readers.
 * ParseList reads every row and falls back to -1 or an empty string for missing or empty id and
 * text columns. Parse returns only the first item, or an empty one when there are no rows.
 * ParseString and ParseInventoryTemplateItemId each return a single value rather than a list.
 */
using System;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Inventory item factory.
	/// </summary>
	internal class InventoryItemFactory
	{
		/// <summary>
		/// Parse the specified dataReader.
		/// </summary>
		/// <param name="dataReader">Data reader.</param>
		public static InventoryItem Parse(SqliteDataReader dataReader)
		{
			// Checked before ParseList so an empty result gives a new item instead of indexing an
			// empty collection.
			if(!dataReader.HasRows){
				return new InventoryItem();
			}

			return ParseList(dataReader)[0];
		}

		/// <summary>
		/// Parses a List of InventoryItems from the Database
		/// </summary>
		/// <returns>The list.</returns>
		/// <param name="dataReader">Data reader.</param>
		public static Collection<InventoryItem> ParseList(SqliteDataReader dataReader)
		{
            var inventoryItemList = new Collection<InventoryItem>();
			while(dataReader.Read()){
				// Each id falls back to -1 and each text to an empty string when the value is
				// empty; a DBNull value prints as an empty string, so NULL takes the same
				// fallback. ConditionID and OriginalConditionID are read from the same column, so
				// each item starts with both equal, or both 1 when the column check fails. They
				// have no empty check, so a NULL condition makes Convert.ToInt32 throw.
				inventoryItemList.Add(new InventoryItem()
				                      {
					InventoryItemID = dataReader.GetOrdinal("InventoryItemID") != -1 && !string.IsNullOrEmpty(dataReader["InventoryItemID"].ToString()) ? System.Convert.ToInt32(dataReader["InventoryItemID"]) : -1,
					InventoryTemplateItemID = dataReader.GetOrdinal("InventoryTemplateItemID") != -1 && !string.IsNullOrEmpty(dataReader["InventoryTemplateItemID"].ToString()) ? System.Convert.ToInt32(dataReader["InventoryTemplateItemID"]) : -1,
					Name = dataReader.GetOrdinal("InventoryItemName") != -1 && !string.IsNullOrEmpty(dataReader["InventoryItemName"].ToString()) ? dataReader["InventoryItemName"].ToString() : string.Empty,
					Description = dataReader.GetOrdinal("InventoryItemDescription") != -1 && !string.IsNullOrEmpty(dataReader["InventoryItemDescription"].ToString()) ? dataReader["InventoryItemDescription"].ToString() : string.Empty,
                    ConditionID =  dataReader.GetOrdinal("InventoryItemConditionId") != -1 ? System.Convert.ToInt32(dataReader["InventoryItemConditionId"]) : 1,
                    OriginalConditionID =  dataReader.GetOrdinal("InventoryItemConditionId") != -1 ? System.Convert.ToInt32(dataReader["InventoryItemConditionId"]) : 1
				});
			}

			return inventoryItemList;
		}

        public static string ParseString(SqliteDataReader dataReader)
        {
            if (dataReader.HasRows && dataReader.HasColumn("NumberInRoom"))
            {
                int numberInRoom = System.Convert.ToInt32(dataReader["NumberInRoom"]);
                // A count of 1 or less gives an empty string, so only repeated items get a number;
                // for example 3 gives "3" and 1 gives "".
                if (numberInRoom <= 1)
                {
                    return string.Empty;
                }
                else
                {
                    return numberInRoom.ToString(new CultureInfo("en-GB",false));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Parses the inventory template item id.
        /// </summary>
        /// <returns>The inventory template item id.</returns>
        /// <param name="dataReader">Data reader.</param>
        public static InventoryTemplateItem ParseInventoryTemplateItemId(SqliteDataReader dataReader)
        {
            InventoryTemplateItem templateItem = new InventoryTemplateItem();
			if(!dataReader.HasRows){
				return templateItem;
			}

            // Only the first row is read; any further rows are left unread in the reader.
            dataReader.Read();

            templateItem.TemplateItemId = System.Convert.ToInt32(dataReader["InventoryTemplateItemId"]);
			templateItem.InventoryItemName = System.Convert.ToString(dataReader["Name"]);

            return templateItem;
        }
	}
}
