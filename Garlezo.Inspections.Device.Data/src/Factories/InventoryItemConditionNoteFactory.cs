/*
 * Maps rows of a SQLite query on condition notes into InventoryItemConditionNote objects.
 * ParseList walks the reader forward once and builds one note per row. Parse wraps it for
 * single-row lookups: it returns an empty note when the reader has no rows, and otherwise the
 * first note of the list. Because ParseList consumes the reader, a reader passed to either method
 * can't be read again afterwards.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Data.Factories
{
    internal class InventoryItemConditionNoteFactory
    {
        public static InventoryItemConditionNote Parse(SqliteDataReader dataReader)
        {
            // HasRows is checked first so the [0] index below never runs on an empty list; an
            // empty result gives a default note rather than null or an exception.
            if (!dataReader.HasRows)
            {
                return new InventoryItemConditionNote();
            }

            // All rows are still read and converted, so a bad value in any later row throws even
            // though only the first note is returned.
            return ParseList(dataReader)[0];
        }

        public static List<InventoryItemConditionNote> ParseList(SqliteDataReader dataReader)
        {
            var conditionNotes = new List<InventoryItemConditionNote>();
            while (dataReader.Read())
            {
                // A null room id, as the room of the other type has, gives 0. The other columns
                // are converted without a DBNull check, so a null ConditionNoteId or ReviewId
                // makes Guid.Parse throw and ends the whole list.
                var conditionNote = new InventoryItemConditionNote()
                                                 {
                                                     Id = System.Guid.Parse(System.Convert.ToString(dataReader["ConditionNoteId"])),
                                                     InventoryItemId = System.Convert.ToInt32(dataReader["InventoryItemId"]),
                                                     ResidentialRoomId = dataReader.IsDBNull(dataReader.GetOrdinal("ResidentialRoomId")) ? 0 : System.Convert.ToInt32(dataReader["ResidentialRoomId"]),
                                                     CommunalRoomId = dataReader.IsDBNull(dataReader.GetOrdinal("CommunalRoomId")) ? 0 : System.Convert.ToInt32(dataReader["CommunalRoomId"]),
                                                     Note = System.Convert.ToString(dataReader["Note"]),
                                                     Published = System.Convert.ToBoolean(dataReader["Published"]),
                                                     CreationDate = System.Convert.ToDateTime(dataReader["CreationDate"]),
                                                     CreationUser = System.Convert.ToInt32(dataReader["CreationUser"]),
                                                     ReviewId = System.Guid.Parse(System.Convert.ToString(dataReader["ReviewId"])),
                                                 };
                conditionNotes.Add(conditionNote);
            }

            return conditionNotes;
        }
    }
}
