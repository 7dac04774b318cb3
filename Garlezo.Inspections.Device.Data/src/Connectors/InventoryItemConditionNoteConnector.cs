/*
 * Stores and reads inventory item condition notes in a local SQLite database. Each public method
 * opens its own connection, runs one parameterised statement and wraps it in the same retry loop:
 * up to four attempts 500 ms apart, then a new SqliteException. Insert and update leave rows with
 * IsSynced = 0. The read skips rows flagged IsDeleted and returns the newest first. Delete removes
 * the row outright, and ArchiveNotes flags a batch of ids in one statement. Guids are bound as
 * their ToString text, so the update, delete and archive lookups match only ids stored in that
 * same form.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Data.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Mono.Data.Sqlite;
using System.Text;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    public class InventoryItemConditionNoteConnector : DataConnector, IInventoryItemConditionNoteConnector
    {
        public void InsertConditionNote(InventoryItemConditionNote conditionNote)
        {
            // IsSynced is written as the literal 0, so every new note starts unsynced.
            // CreationDate is not in the column list, so its value comes from the table itself.
            const string sql = "INSERT INTO InventoryItemConditionNote " +
                                    "(ConditionNoteId, " +
                                    "InventoryItemId, ResidentialRoomId, CommunalRoomId, Note, Published, CreationUser, ReviewId, IsSynced) " +
                                    "VALUES " +
                                    "(@ConditionNoteId, " +
                                    "@InventoryItemId, @ResidentialRoomId, @CommunalRoomId, @Note, @Published, @CreationUser, @ReviewId, 0)";

            // Assigning the Id on the caller's object, before the retry loop, keeps the same Guid
            // across every attempt and lets the caller read it after the call.
            if (conditionNote.Id == Guid.Empty)
            {
                conditionNote.Id = Guid.NewGuid();
            }
            // Attempts 0 to 2 that fail sleep 500 ms and go round again; a failure on attempt 3
            // throws. The worst case is therefore four tries and about 1.5 s of waiting.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                {
                    try
                    {
                        using (var connection = new SqliteConnection(ConnectionString))
                        {
                            connection.Open();
                            // The command and connection are disposed by the using blocks even
                            // when ExecuteNonQuery throws, so a failed attempt leaves no open
                            // handle before the retry.
                            using (var command = new SqliteCommand(sql, connection))
                            {
                                // A note without an Id was given a fresh Guid above, written
                                // back to it.
                                command.Parameters.AddWithValue("ConditionNoteId", conditionNote.Id.ToString());
                                command.Parameters.AddWithValue("InventoryItemId", conditionNote.InventoryItemId);
                                command.Parameters.AddWithValue("ResidentialRoomId", conditionNote.ResidentialRoomId);
                                command.Parameters.AddWithValue("CommunalRoomId", conditionNote.CommunalRoomId);
                                command.Parameters.AddWithValue("Note", conditionNote.Note);
                                command.Parameters.AddWithValue("Published", conditionNote.Published);
                                command.Parameters.AddWithValue("CreationUser", conditionNote.CreationUser);
                                // ReviewId is bound as text, while the room and item ids are bound
                                // as their raw values.
                                command.Parameters.AddWithValue("ReviewId", conditionNote.ReviewId.ToString());

                                command.ExecuteNonQuery();
                            }
                            connection.Close();
                        }
                    }
                    catch
                    {
                        // The exception thrown here is newly built, so the caught exception and
                        // its message are not carried out of the method.
                        if (attempt == 3)
                        {
                            throw new SqliteException();
                        }
                        Thread.Sleep(500);
                        // The continue skips the break below, which is reached only after a
                        // successful attempt.
                        continue;
                    }
                }
                break;
            }
        }

        public void UpdateConditionNote(InventoryItemConditionNote conditionNote)
        {
            // Only Note, Published and CreationUser change. Item, room and ReviewId are fixed once
            // inserted. Resetting IsSynced to 0 marks the edited row as needing sync again. If no
            // row has this id, zero rows change and no error is raised.
            const string sql = "UPDATE InventoryItemConditionNote " +
                               "SET Note = @Note, " +
                               "Published = @Published, " +
                               "CreationUser = @CreationUser, " +
                               "IsSynced = 0 " +
                               "WHERE ConditionNoteId = @ConditionNoteId";

            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();
                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // The id must be in the same string form used by InsertConditionNote,
                            // or the WHERE clause matches nothing.
                            command.Parameters.AddWithValue("ConditionNoteId", conditionNote.Id.ToString());
                            command.Parameters.AddWithValue("Note", conditionNote.Note);
                            command.Parameters.AddWithValue("Published", conditionNote.Published);
                            command.Parameters.AddWithValue("CreationUser", conditionNote.CreationUser);

                            command.ExecuteNonQuery();
                        }
                        connection.Close();
                    }
                }
                catch
                {
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
        }

        public List<InventoryItemConditionNote> GetByRoomRoomTypeAndInventoryItemId(int roomId, RoomType roomType, int inventoryItemId)
        {
            // Any roomType other than Communal filters on ResidentialRoomId. The column name is
            // spliced into the SQL text because it is one of these two fixed names, while the id
            // values stay as parameters.
            var roomColumn = roomType == RoomType.Communal ? "CommunalRoomId" : "ResidentialRoomId";
            // Rows flagged IsDeleted are left out, and results are ordered by CreationDate
            // descending, so index 0 is the newest note.
            var sql = "SELECT ConditionNoteId, " +
                              "InventoryItemId, ResidentialRoomId, CommunalRoomId, Note, Published, CreationDate, CreationUser, ReviewId " +
                      "FROM InventoryItemConditionNote " +
                      $"WHERE InventoryItemId = @InventoryItemId AND {roomColumn} = @RoomId AND IsDeleted = 0 ORDER BY CreationDate DESC";

            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        using (var command = new SqliteCommand(sql, connection))
                        {
                            command.Parameters.AddWithValue("RoomId", roomId);
                            command.Parameters.AddWithValue("InventoryItemId", inventoryItemId);

                            using (var reader = command.ExecuteReader())
                            {
                                // The factory reads every row from the open reader, so the list
                                // must be built before the using blocks dispose the reader and
                                // connection.
                                var conditionNotes = InventoryItemConditionNoteFactory.ParseList(reader);
                                reader.Close();
                                // Returning inside the using blocks still disposes the reader,
                                // command and connection. A successful attempt leaves the loop
                                // here rather than through a break.
                                return conditionNotes;
                            }
                        }
                    }
                }
                catch
                {
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    continue;
                }
            }
            // The loop either returns a list or throws on its fourth failure, so this empty list
            // is the fallback after the loop.
            return new List<InventoryItemConditionNote>();
        }

        public void Delete(Guid conditionNoteId)
        {
            // This removes the row outright rather than setting IsDeleted, which is the flag that
            // GetByRoomRoomTypeAndInventoryItemId filters on.
            const string sql = "DELETE FROM InventoryItemConditionNote WHERE ConditionNoteId = @ConditionNoteId";

            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // The parameter name here carries the @ prefix, while the other
                            // methods pass names without it.
                            command.Parameters.AddWithValue("@ConditionNoteId", conditionNoteId.ToString());
                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                    }
                }
                catch
                {
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
        }

        public void ArchiveNotes(List<InventoryItemConditionNote> conditionNotes)
        {
            // {0} is filled with one numbered placeholder per note, so all the notes are archived
            // in a single statement.
            const string sql = "UPDATE InventoryItemConditionNote " +
                                "SET Archived = 1 WHERE ConditionNoteId IN ({0})";

            // The placeholder list depends only on the count, so it is built once outside the
            // retry loop. For three notes it becomes
            // @ConditionNoteId0,@ConditionNoteId1,@ConditionNoteId2. For an empty list it stays
            // empty and no parameters are bound.
            var inventoryItemConditionNoteIdList = new StringBuilder();
            for (var index = 0; index < conditionNotes.Count; index++)
            {
                // A comma is written before every entry except the first, so the list has no
                // leading or trailing separator.
                if (inventoryItemConditionNoteIdList.Length > 0)
                {
                    inventoryItemConditionNoteIdList.Append(",");
                }
                inventoryItemConditionNoteIdList.Append("@ConditionNoteId" + index);
            }

            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        using (var command = new SqliteCommand(string.Format(sql, inventoryItemConditionNoteIdList), connection))
                        {
                            for (var index = 0; index < conditionNotes.Count; index++)
                            {
                                // Each index here must match the suffix used when the placeholder
                                // text was built, so both loops walk the list in the same order.
                                command.Parameters.AddWithValue("ConditionNoteId" + index, conditionNotes[index].Id.ToString());
                            }
                            command.ExecuteNonQuery();
                        }

                        connection.Close();
                    }
                }
                catch
                {
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    continue;
                }
                break;
            }
        }
    }
    
}
