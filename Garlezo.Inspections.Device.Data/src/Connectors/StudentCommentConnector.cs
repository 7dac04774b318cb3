/*
 * Fetches the comments left against one inventory item in one room from the local SQLite database,
 * newest first. The RoomType decides whether the room id is matched against CommunalRoomId or
 * ResidentialRoomId, and StudentCommentFactory turns the rows into StudentComment objects. As in
 * the other connectors, a failed read is retried up to four times, half a second apart, before a
 * new SqliteException is thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Connectors
{
	public class StudentCommentConnector : DataConnector
	{
		/// <summary>
		/// Gets all of the Student Comments at a site by inventoryItemId.
		/// </summary>
		/// <returns>All Student Comments.</returns>
		/// <param name="roomId">The Room/CommunalRoom Id.</param>
		/// <param name="roomType">The Room Type. based on ResidentialRoom or CommunalRoom enum.</param>
		/// <param name="inventoryItemId">Inventory Item identifier.</param>
		public static List<StudentComment> GetStudentCommentByRoomAndInventoryItemId(int roomId, RoomType roomType, int inventoryItemId)
		{
			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					string selectStatement;
					// Only RoomType.Communal selects the communal column; every other RoomType
					// value falls through to the residential query.
					if (roomType == RoomType.Communal)
					{
						selectStatement = @"SELECT InventoryItemId, ResidentialRoomId, CommunalRoomId, Comment, CommentDateTime, CreatedByUserID, CreatedByKxStudentID, CommentBy " +
							"FROM StudentComment " +
								"WHERE InventoryItemId = @InventoryItemId AND CommunalRoomId = @RoomId " +
									"ORDER BY CommentDateTime DESC";
					}
					else
					{
						selectStatement = @"SELECT InventoryItemId, ResidentialRoomId, CommunalRoomId, Comment, CommentDateTime, CreatedByUserID, CreatedByKxStudentID, CommentBy " +
							"FROM StudentComment " +
								"WHERE InventoryItemId = @InventoryItemId AND ResidentialRoomId = @RoomId " +
									"ORDER BY CommentDateTime DESC";
					}

					using (var connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

			            using (var command = new SqliteCommand(selectStatement, connection))
			            {
			            	// Both statements use the same @RoomId and @InventoryItemId names, so
			            	// this one binding serves either branch.
			            	command.Parameters.AddWithValue("RoomId", roomId);
							command.Parameters.AddWithValue("InventoryItemId", inventoryItemId);

			                using (var reader = command.ExecuteReader())
			                {
			                    var studentComments = StudentCommentFactory.ParseList(reader);

			                    reader.Close();

			                    // Returning from inside the using blocks disposes the reader, the
			                    // command and the connection, so no explicit connection Close is
			                    // needed.
			                    return studentComments;
			                }
			            }
			        }
			    }
			    catch
			    {
			        if (attempt == 3) {  throw new SqliteException();}
					Thread.Sleep(500);
			    }
			}

			return new List<StudentComment>();
		}
	}
}
