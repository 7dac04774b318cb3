using System.Collections.Generic;
using Mono.Data.Sqlite;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Data.Factories
{
    internal class InventoryItemConditionNoteFactory
    {
        /// <summary>
        /// Returns a blank note when the reader has no rows, so callers always get an object rather
        /// than null. Otherwise it reads every row through ParseList and keeps only the first.
        /// </summary>
        public static InventoryItemConditionNote Parse(SqliteDataReader dataReader)
        {
            if (!dataReader.HasRows)
            {
                return new InventoryItemConditionNote();
            }

            return ParseList(dataReader)[0];
        }

        public static List<InventoryItemConditionNote> ParseList(SqliteDataReader dataReader)
        {
            var conditionNotes = new List<InventoryItemConditionNote>();
            while (dataReader.Read())
            {
                // Every column is converted without a DBNull check. A null ConditionNoteId,
                // ReviewId or room id makes Guid.Parse or Convert throw and ends the whole list.
                var inventoryItemCondition = new InventoryItemConditionNote()
                                                 {
                                                     Id = System.Guid.Parse(System.Convert.ToString(dataReader["ConditionNoteId"])),
                                                     InventoryItemId = System.Convert.ToInt32(dataReader["InventoryItemId"]),
                                                     ResidentialRoomId = System.Convert.ToInt32(dataReader["ResidentialRoomId"]),
                                                     CommunalRoomId = System.Convert.ToInt32(dataReader["CommunalRoomId"]),
                                                     Note = System.Convert.ToString(dataReader["Note"]),
                                                     Published = System.Convert.ToBoolean(dataReader["Published"]),
                                                     CreationDate = System.Convert.ToDateTime(dataReader["CreationDate"]),
                                                     CreationUser = System.Convert.ToInt32(dataReader["CreationUser"]),
                                                     ReviewId = System.Guid.Parse(System.Convert.ToString(dataReader["ReviewId"])),
                                                 };
                conditionNotes.Add(inventoryItemCondition);
            }

            return conditionNotes;
        }
    }
}
