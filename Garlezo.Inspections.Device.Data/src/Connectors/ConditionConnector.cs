using System;
using System.Threading;
using Mono.Data.Sqlite;
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;

namespace Garlezo.Inspections.Device.Data.Connectors
{
	public class ConditionConnector : DataConnector
	{
		#region Public/Protected Functions

		/// <summary>
		/// Gets a collection of all Conditions .
		/// </summary>
		/// <returns>The list of all Conditions .</returns>
		public static Collection<Condition> ConditionGetAll()
		{
			// This counts the attempts. Every attempt opens a new connection, so a failed attempt
			// leaves no half-open connection behind for the next one.
			var i = 0;

			while (i < 4)
			{
				try
				{
					// The collection is made fresh inside the try, so a failed attempt leaves
					// nothing over for the retry.
					var conditions = new Collection<Condition>();

					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						using (var theCommand = new SqliteCommand(@"SELECT conditionId AS CurrentConditionId,
                                                                        name AS CurrentConditionName
                                                                    FROM Condition", theConnection))
						{
							using (var theReader = theCommand.ExecuteReader())
							{
								// ConditionFactory.ParseList maps columns by the aliases in the
								// query above. Renaming an alias here changes what the factory
								// reads.
								conditions = ConditionFactory.ParseList(theReader);

								// The reader is closed before the connection, so the connection is
								// not closed while the reader still holds it.
								theReader.Close();
							}
						}

						theConnection.Close();
					}

					return conditions;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						// The exception from the last attempt is dropped, and callers receive a
						// new SqliteException instead. Each method makes at most four attempts,
						// with i running from 0 to 3. Between them it waits three times for 500
						// ms, which is 1.5 seconds of waiting before the failure is raised.
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;
				}
			}

			return new Collection<Condition>();
		}

		/// <summary>
		/// Inserts a residential review inventory item's condition history value.
		/// </summary>
		/// <param name="residentialRoomId">Residential room ID.</param>
		/// <param name="reviewId">The ID for the current review.</param>
		/// <param name="inventoryItemId">The inventory item's ID.</param>
		/// <param name="oldConditionId">The old condition ID of the inventory item.</param>
		/// <param name="newConditionId">The new condition ID of the inventory item.</param>
		public static void InsertResidentialReviewInventoryItemConditionNotSynced(int residentialRoomId, Guid reviewId, int inventoryItemId, int oldConditionId, int newConditionId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// Only the residential room column is filled and communalRoomId is written
						// as null, so the row is found only by residential lookups. isSynced
						// starts at 0 so the row is counted as not yet sent.
						using (var theCommand = new SqliteCommand(@"INSERT INTO InventoryItemConditionHistory
                    (residentialRoomId, communalRoomId, inventoryItemId, oldConditionId, newConditionId, reviewId, isSynced)
                    VALUES
                    (@residentialRoomId, null, @inventoryItemId, @oldConditionId, @newConditionId, @reviewId, 0)",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							// The review ID is stored as the Guid's default text form, lower-case
							// with hyphens. Any query on reviewId must pass the same ToString()
							// form, or it will not match.
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
							theCommand.Parameters.AddWithValue("oldConditionId", oldConditionId);
							theCommand.Parameters.AddWithValue("newConditionId", newConditionId);

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					// On failure, control returns to the loop test, and the same insert is
					// attempted again with the same values.
					continue;
				}

				// This is reached only after the command has run without error, and it ends the
				// retry loop.
				break;
			}
		}

		/// <summary>
		/// Inserts a communal review inventory item's condition history value.
		/// </summary>
		/// <param name="communalRoomId">Communal room ID.</param>
		/// <param name="reviewId">The ID for the current review.</param>
		/// <param name="inventoryItemId">The inventory item's ID.</param>
		/// <param name="oldConditionId">The old condition ID of the inventory item.</param>
		/// <param name="newConditionId">The new condition ID of the inventory item.</param>
		public static void InsertCommunalReviewInventoryItemConditionNotSynced(int communalRoomId, Guid reviewId, int inventoryItemId, int oldConditionId, int newConditionId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// Only the communal room column is filled and residentialRoomId is written
						// as null, so residential lookups never see this row. isSynced starts at
						// 0.
						using (var theCommand = new SqliteCommand(@"INSERT INTO InventoryItemConditionHistory
                    (residentialRoomId, communalRoomId, inventoryItemId, oldConditionId, newConditionId, reviewId, isSynced)
                    VALUES
                    (null, @communalRoomId, @inventoryItemId, @oldConditionId, @newConditionId, @reviewId, 0)",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("communalRoomId", communalRoomId);
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
							theCommand.Parameters.AddWithValue("oldConditionId", oldConditionId);
							theCommand.Parameters.AddWithValue("newConditionId", newConditionId);

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Deletes a review condition for a residential inventory item.
		/// </summary>
		/// <param name="residentialRoomId">Residential room ID.</param>
		/// <param name="reviewId">Review ID.</param>
		/// <param name="inventoryItemId">Inventory Item ID.</param>
		public static void DeleteResidentialReviewInventoryItemCondition(int residentialRoomId, Guid reviewId, int inventoryItemId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// All rows for this room, review and item are removed, including
						// duplicates. When none match, nothing happens and no error is raised.
						using (var theCommand = new SqliteCommand(@"DELETE FROM InventoryItemConditionHistory
                    WHERE residentialRoomId = @residentialRoomId AND reviewId = @reviewId AND inventoryItemId = @inventoryItemId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Deletes a review condition for a communal inventory item.
		/// </summary>
		/// <param name="communalRoomId">Communal Room ID.</param>
		/// <param name="reviewId">Review ID.</param>
		/// <param name="inventoryItemId">Inventory Item ID.</param>
		public static void DeleteCommunalReviewInventoryItemCondition(int communalRoomId, Guid reviewId, int inventoryItemId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// All matching rows for this communal room, review and item are removed.
						// When none match, nothing happens.
						using (var theCommand = new SqliteCommand(@"DELETE FROM InventoryItemConditionHistory
                    WHERE communalRoomId = @communalRoomId AND reviewId = @reviewId AND inventoryItemId = @inventoryItemId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("communalRoomId", communalRoomId);
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Gets the communal inventory items updated condition.
		/// </summary>
		/// <returns>The communal inventory items updated condition.</returns>
		/// <param name="communalRoomId">Communal room identifier.</param>
		/// <param name="reviewId">Review identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		public static int GetCommunalInventoryItemUpdatedCondition(int communalRoomId, Guid reviewId, int inventoryItemId)
		{
			// This stays 0 unless a query returns a value.
			var conditionId = 0;

			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						using (var theCommand = new SqliteCommand(@"SELECT newConditionId
                    FROM InventoryItemConditionHistory
                    WHERE communalRoomId = @CommunalRoomId AND inventoryItemId = @InventoryItemId AND reviewId = @ReviewId", theConnection))
						{
							theCommand.Parameters.AddWithValue("communalRoomId", communalRoomId);
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							// ExecuteScalar returns null when no history row matches, and
							// Convert.ToInt32(null) gives 0, so 0 means no change was recorded for
							// this review. If several rows match, only the first row's value is
							// returned.
							conditionId = Convert.ToInt32(theCommand.ExecuteScalar());
						}

						theConnection.Close();
					}

					return conditionId;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return conditionId;
		}

		/// <summary>
		/// Gets the residential inventory items updated condition.
		/// </summary>
		/// <returns>The residential inventory items updated condition.</returns>
		/// <param name="residentialRoomId">Residential room identifier.</param>
		/// <param name="reviewId">Review identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		public static int GetResidentialInventoryItemUpdatedCondition(int residentialRoomId, Guid reviewId, int inventoryItemId)
		{
			var conditionId = 0;

			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						using (var theCommand = new SqliteCommand(@"SELECT newConditionId
                    FROM InventoryItemConditionHistory
                    WHERE residentialRoomId = @ResidentialRoomId AND inventoryItemId = @InventoryItemId AND reviewId = @ReviewId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							// When no history row matches, the null result converts to 0. When
							// several rows match, the first row's newConditionId is used.
							conditionId = Convert.ToInt32(theCommand.ExecuteScalar());
						}

						theConnection.Close();
					}

					return conditionId;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return conditionId;
		}

		/// <summary>
		/// Get condition items based on the entered review ID.
		/// </summary>
		/// <returns>Collection of condition items.</returns>
		/// <param name="reviewId">The review ID.</param>
		public static Collection<Condition> GetConditionsByReviewId(Guid reviewId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					var conditions = new Collection<Condition>();

					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// The aliases match what ConditionFactory.ParseList reads. ConditionNote
						// is always returned as an empty string here. The two joins on Condition
						// keep only history rows whose old and new IDs both exist in Condition,
						// and the review filter keeps only rows for this review.
						using (var theCommand = new SqliteCommand(@"SELECT ii.inventoryItemId AS InventoryItemID,
                                                                        ii.name AS InventoryItemName,
                                                                        iich.oldConditionId AS OldConditionID,
                                                                        oldCondition.name AS OldConditionName,
                                                                        iich.newConditionId AS NewConditionID,
                                                                        newCondition.name AS NewConditionName,
																		iich.residentialRoomId AS ResidentialRoomID,
                                                                        iich.communalRoomId AS CommunalRoomID,
                                                                        '' AS ConditionNote
                                                                    FROM InventoryItem ii
                                                                        LEFT JOIN InventoryItemConditionHistory iich ON ii.inventoryItemId = iich.inventoryItemId
                                                                        JOIN Condition oldCondition ON iich.oldConditionId = oldCondition.conditionId
                                                                        JOIN Condition newCondition ON newCondition.conditionId = iich.newConditionId
                                                                    WHERE iich.reviewId = @reviewId", theConnection))
						{
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());

							using (var theReader = theCommand.ExecuteReader())
							{
								conditions = ConditionFactory.ParseList(theReader);

								theReader.Close();
							}
						}

						theConnection.Close();
					}

					return conditions;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return new Collection<Condition>();
		}

		/// <summary>
		/// Whether the review holds a condition for the inventory item in the residential room.
		/// </summary>
		/// <returns><c>true</c> if the review holds one, <c>false</c> otherwise.</returns>
		/// <param name="residentialRoomId">Residential room identifier.</param>
		/// <param name="reviewId">Review identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		public static bool ResidentialReviewInventoryItemHasCondition(int residentialRoomId, Guid reviewId, int inventoryItemId)
		{
			// This stays false unless the reader finds a matching row.
			var hasCondition = false;

			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// Only whether a row exists matters. The selected column is never read.
						using (var theCommand = new SqliteCommand(@"SELECT residentialRoomId
                    FROM InventoryItemConditionHistory
                    WHERE residentialRoomId = @residentialRoomId AND inventoryItemId = @inventoryItemId AND reviewId = @reviewId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							using (var theReader = theCommand.ExecuteReader())
							{
								// HasRows is true for one or more matching rows, so duplicate rows
								// still give true.
								if (theReader.HasRows)
								{
									hasCondition = true;
								}

								theReader.Close();
							}
						}

						theConnection.Close();
					}

					return hasCondition;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return hasCondition;
		}

		/// <summary>
		/// Whether the review holds a condition for the inventory item in the communal room.
		/// </summary>
		/// <returns><c>true</c> if the review holds one, <c>false</c> otherwise.</returns>
		/// <param name="communalRoomId">Communal room identifier.</param>
		/// <param name="reviewId">Review identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		public static bool CommunalReviewInventoryItemHasCondition(int communalRoomId, Guid reviewId, int inventoryItemId)
		{
			var hasCondition = false;

			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						using (var theCommand = new SqliteCommand(@" SELECT communalRoomId
                    FROM InventoryItemConditionHistory
                    WHERE communalRoomId = @communalRoomId AND inventoryItemId = @inventoryItemId AND reviewId = @reviewId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("communalRoomId", communalRoomId);
							theCommand.Parameters.AddWithValue("reviewId", reviewId.ToString());
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							using (var theReader = theCommand.ExecuteReader())
							{
								if (theReader.HasRows)
								{
									hasCondition = true;
								}

								theReader.Close();
							}
						}

						theConnection.Close();
					}

					return hasCondition;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return hasCondition;
		}

		/// <summary>
		/// Whether the inventory item in the communal room has a condition.
		/// </summary>
		/// <returns><c>true</c> if it has one, <c>false</c> otherwise.</returns>
		/// <param name="communalRoomId">Communal room identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		public static bool CommunalInventoryItemHasCondition(int communalRoomId, int inventoryItemId)
		{
			var hasCondition = false;

			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// This checks the current-condition table, InventoryItemCondition, not the
						// history table, and there is no review filter. It tells whether this room
						// and item already have a stored condition.
						using (var theCommand = new SqliteCommand(@"SELECT communalRoomId
                    FROM InventoryItemCondition
                    WHERE communalRoomId = @communalRoomId AND inventoryItemId = @inventoryItemId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("communalRoomId", communalRoomId);
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							using (var theReader = theCommand.ExecuteReader())
							{
								if (theReader.HasRows)
								{
									hasCondition = true;
								}

								theReader.Close();
							}
						}

						theConnection.Close();
					}

					return hasCondition;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return hasCondition;
		}

		/// <summary>
		/// Whether the inventory item in the residential room has a condition.
		/// </summary>
		/// <returns><c>true</c> if it has one, <c>false</c> otherwise.</returns>
		/// <param name="residentialRoomId">Residential room identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		public static bool ResidentialInventoryItemHasCondition(int residentialRoomId, int inventoryItemId)
		{
			var hasCondition = false;

			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// This checks InventoryItemCondition for this residential room and item,
						// regardless of review.
						using (var theCommand = new SqliteCommand(@"SELECT residentialRoomId
                    FROM InventoryItemCondition
                    WHERE residentialRoomId = @residentialRoomId AND inventoryItemId = @inventoryItemId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);

							using (var theReader = theCommand.ExecuteReader())
							{
								if (theReader.HasRows)
								{
									hasCondition = true;
								}

								theReader.Close();
							}
						}

						theConnection.Close();
					}

					return hasCondition;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return hasCondition;
		}

		/// <summary>
		/// Inserts the residential inventory items condition.
		/// </summary>
		/// <param name="residentialRoomId">Residential room identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		/// <param name="conditionId">Condition identifier.</param>
		public static void InsertResidentialInventoryItemCondition(int residentialRoomId, int inventoryItemId, int conditionId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// isSynced starts at 0 so the new row is picked up as unsynced. The room
						// column not named here is left to its table default.
						using (var theCommand = new SqliteCommand(@"INSERT INTO InventoryItemCondition 
                (inventoryItemId, residentialRoomId, conditionId, dateLastModified, isSynced)
                VALUES (@inventoryItemId, @residentialRoomId, @conditionId, @dateLastModified, 0)",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
							theCommand.Parameters.AddWithValue("conditionId", conditionId);
							// The timestamp is device local time, written as text in the form
							// 2024-03-07 14:05:09, with year-month-day order and a 24-hour clock.
							theCommand.Parameters.AddWithValue("dateLastModified", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Inserts the communal inventory items condition.
		/// </summary>
		/// <param name="communalRoomId">Communal room identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		/// <param name="conditionId">Condition identifier.</param>
		public static void InsertCommunalInventoryItemCondition(int communalRoomId, int inventoryItemId, int conditionId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						using (var theCommand = new SqliteCommand(@"INSERT INTO InventoryItemCondition 
                (inventoryItemId, communalRoomId, conditionId, dateLastModified, isSynced)
                VALUES (@inventoryItemId, @communalRoomId, @conditionId, @dateLastModified, 0)",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("communalRoomId", communalRoomId);
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
							theCommand.Parameters.AddWithValue("conditionId", conditionId);
							theCommand.Parameters.AddWithValue("dateLastModified", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Updates the communal inventory items condition.
		/// </summary>
		/// <param name="communalRoomId">Communal room identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		/// <param name="conditionId">Condition identifier.</param>
		public static void UpdateCommunalInventoryItemCondition(int communalRoomId, int inventoryItemId, int conditionId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// Every row for this communal room and item gets the new condition and
						// timestamp. If there is none, nothing changes and no error is raised.
						using (var theCommand = new SqliteCommand(@"UPDATE InventoryItemCondition
                SET conditionId = @conditionId, dateLastModified = @DateLastModified 
                WHERE communalRoomId = @communalRoomId AND inventoryItemId = @inventoryItemId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("communalRoomId", communalRoomId);
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
							theCommand.Parameters.AddWithValue("conditionId", conditionId);
							theCommand.Parameters.AddWithValue("DateLastModified", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Updates the residential inventory items condition.
		/// </summary>
		/// <param name="residentialRoomId">Residential room identifier.</param>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		/// <param name="conditionId">Condition identifier.</param>
		public static void UpdateResidentialInventoryItemCondition(int residentialRoomId, int inventoryItemId, int conditionId)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// Every row for this residential room and item is updated. If no row
						// exists, nothing changes, so the insert method is needed for a first
						// record.
						using (var theCommand = new SqliteCommand(@"UPDATE InventoryItemCondition
                SET conditionId = @conditionId, dateLastModified = @DateLastModified 
                WHERE residentialRoomId = @residentialRoomId AND inventoryItemId = @inventoryItemId",
						                                           theConnection))
						{
							theCommand.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							theCommand.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
							theCommand.Parameters.AddWithValue("conditionId", conditionId);
							theCommand.Parameters.AddWithValue("DateLastModified", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

							theCommand.ExecuteNonQuery();
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Saves the condition note.
		/// </summary>
		/// <param name="item">Item.</param>
		/// <param name="roomType">Room type.</param>
		/// <param name="roomId">Room identifier.</param>
		/// <param name="note">Note.</param>
		public static void SaveConditionNote(InventoryItem item, RoomType roomType, int roomId, string note)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// When the item's ConditionID is 1, a new InventoryItemCondition row is
						// inserted with condition 1 and the note. For any other value, only the
						// note of the existing row is changed, and the row is marked as not
						// synced.
						if (item.ConditionID == 1)
						{
							if (roomType == RoomType.Residential)
							{
								using (var theCommand = new SqliteCommand(@"INSERT INTO InventoryItemCondition 
                (InventoryItemId, ResidentialRoomId, ConditionId, DateLastModified, IsSynced, ConditionNote)
                VALUES (@InventoryItemId, @ResidentialRoomId, @ConditionId, @DateLastModified, 0, @ConditionNote)",
								                                           theConnection))
								{
									theCommand.Parameters.AddWithValue("InventoryItemId", item.InventoryItemID);
									theCommand.Parameters.AddWithValue("ResidentialRoomId", roomId);
									// The condition is written as the literal 1 rather than read
									// from the item. This branch is only reached when
									// item.ConditionID is 1, so the two agree.
									theCommand.Parameters.AddWithValue("ConditionId", 1);
									// The date is passed as a DateTime value, not the formatted
									// text the other inserts use.
									theCommand.Parameters.AddWithValue("DateLastModified", DateTime.Now);
									theCommand.Parameters.AddWithValue("ConditionNote", note);

									theCommand.ExecuteNonQuery();
								}
							}
							else
							{
								using (var theCommand = new SqliteCommand(@"INSERT INTO InventoryItemCondition 
                (InventoryItemId, CommunalRoomId, ConditionId, DateLastModified, IsSynced, ConditionNote)
                VALUES (@InventoryItemId, @CommunalRoomId, @ConditionId, @DateLastModified, 0, @ConditionNote)",
								                                           theConnection))
								{
									theCommand.Parameters.AddWithValue("InventoryItemId", item.InventoryItemID);
									theCommand.Parameters.AddWithValue("CommunalRoomId", roomId);
									theCommand.Parameters.AddWithValue("ConditionId", 1);
									theCommand.Parameters.AddWithValue("DateLastModified", DateTime.Now);
									theCommand.Parameters.AddWithValue("ConditionNote", note);

									theCommand.ExecuteNonQuery();
								}
							}
						}
						else
						{
							if (roomType == RoomType.Residential)
							{
								// If no row matches the item and room, this update changes nothing
								// and raises no error, so the note is not stored.
								using (var theCommand = new SqliteCommand(@"UPDATE InventoryItemCondition 
                SET ConditionNote = @ConditionNote, isSynced = 0
                WHERE InventoryItemId = @InventoryItemId AND ResidentialRoomId = @ResidentialRoomId", theConnection))
								{
									theCommand.Parameters.AddWithValue("InventoryItemId", item.InventoryItemID);
									theCommand.Parameters.AddWithValue("ResidentialRoomId", roomId);
									theCommand.Parameters.AddWithValue("ConditionNote", note);

									theCommand.ExecuteNonQuery();
								}
							}
							else
							{
								using (var theCommand = new SqliteCommand(@"UPDATE InventoryItemCondition 
                SET ConditionNote = @ConditionNote, isSynced = 0
                WHERE InventoryItemId = @InventoryItemId AND CommunalRoomId = @CommunalRoomId", theConnection))
								{
									theCommand.Parameters.AddWithValue("InventoryItemId", item.InventoryItemID);
									theCommand.Parameters.AddWithValue("CommunalRoomId", roomId);
									theCommand.Parameters.AddWithValue("ConditionNote", note);

									theCommand.ExecuteNonQuery();
								}
							}
						}

						theConnection.Close();
					}
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Returns a condition object, with the selected item's note and itemId.
		/// </summary>
		/// <returns>The by inventory item identifier room identifier.</returns>
		/// <param name="inventoryItemId">Inventory item identifier.</param>
		/// <param name="roomType">Room type.</param>
		/// <param name="roomId">Room identifier.</param>
		public static Condition GetByInventoryItemIdRoomId(int inventoryItemId, RoomType roomType, int roomId)
		{
			// This stays default(Condition) until a query has run and been parsed.
			Condition condition = default(Condition);

			var i = 0;

			while (i < 4)
			{
				try
				{
					using (var theConnection = new SqliteConnection(ConnectionString))
					{
						theConnection.Open();

						// Any room type other than Residential takes the communal branch.
						if (roomType == RoomType.Residential)
						{
							// The room filter sits in the LEFT JOIN, not the WHERE clause. The
							// item's row is therefore returned even when the room has no condition
							// row, with ConditionNote as null.
							using (var theCommand = new SqliteCommand(@"SELECT II.inventoryItemId AS InventoryItemID,
                                                                            II.name AS InventoryItemName,
                                                                            IIC.ConditionNote AS ConditionNote
                                                                        FROM InventoryItem II
                                                                            LEFT JOIN InventoryItemCondition IIC ON IIC.InventoryItemId = II.InventoryItemId AND IIC.ResidentialRoomId = @ResidentialRoomId
                                                                        WHERE II.InventoryItemId = @InventoryItemId", theConnection))
							{
								theCommand.Parameters.AddWithValue("InventoryItemId", inventoryItemId);
								theCommand.Parameters.AddWithValue("ResidentialRoomId", roomId);

								using (var theReader = theCommand.ExecuteReader())
								{
									// ConditionFactory.Parse reads the aliased columns
									// InventoryItemID, InventoryItemName and ConditionNote.
									condition = ConditionFactory.Parse(theReader);

									theReader.Close();
								}
							}
						}
						else
						{
							using (var theCommand = new SqliteCommand(@"SELECT II.inventoryItemId AS InventoryItemID,
                                                                            II.name AS InventoryItemName,
                                                                            IIC.ConditionNote AS ConditionNote
                                                                        FROM InventoryItem II
                                                                            LEFT JOIN InventoryItemCondition IIC ON IIC.InventoryItemId = II.InventoryItemId AND IIC.CommunalRoomId = @CommunalRoomId
                                                                        WHERE II.InventoryItemId = @InventoryItemId", theConnection))
							{
								theCommand.Parameters.AddWithValue("InventoryItemId", inventoryItemId);
								theCommand.Parameters.AddWithValue("CommunalRoomId", roomId);

								using (var theReader = theCommand.ExecuteReader())
								{
									condition = ConditionFactory.Parse(theReader);

									theReader.Close();
								}
							}
						}

						theConnection.Close();
					}

					return condition;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return condition;
		}

		/// <summary>
		/// Gets a collection of conditions for generating a sync hash.
		/// Because negative numbers do not need to be passed across we return 0 id's for areas which do not exist.
		/// For example if a condition was created in a residential room, the communal id's would be passed back as 0.
		/// </summary>
		/// <returns>Collection of conditions.</returns>
		/// <param name="syncConnectionString">Sync connection string.</param>
		public static Collection<Condition> GetConditionsForSyncHash(string syncConnectionString)
		{
			var i = 0;

			while (i < 4)
			{
				try
				{
					var conditions = new Collection<Condition>();

					// This reads from the connection string passed in, not the class's
					// ConnectionString, so the rows come from whichever database the caller names
					// for the sync.
					using (var theConnection = new SqliteConnection(syncConnectionString))
					{
						theConnection.Open();

						// IFNULL turns a missing room ID into 0, so every row carries two whole
						// numbers. A residential row for room 12 comes back as ResidentialRoomID
						// 12 and CommunalRoomID 0, and a communal row for room 5 as
						// ResidentialRoomID 0 and CommunalRoomID 5. The condition names come from
						// two separate joins on Condition, one for the old ID and one for the new.
						// There is no review filter, so every history row in that database is
						// returned.
						using (var theCommand = new SqliteCommand(@"SELECT ii.inventoryItemId AS InventoryItemID,
                                                                        ii.name AS InventoryItemName,
                                                                        iich.oldConditionId AS OldConditionID,
                                                                        oldCondition.name AS OldConditionName,
                                                                        iich.newConditionId AS NewConditionID,
                                                                        newCondition.name AS NewConditionName,
																		IFNULL(iich.residentialRoomId, 0) AS ResidentialRoomID,
                                                                        IFNULL(iich.communalRoomId, 0) AS CommunalRoomID,
                                                                        '' AS ConditionNote
                                                                    FROM InventoryItem ii
                                                                        LEFT JOIN InventoryItemConditionHistory iich ON ii.inventoryItemId = iich.inventoryItemId
                                                                        JOIN Condition oldCondition ON iich.oldConditionId = oldCondition.conditionId
                                                                        JOIN Condition newCondition ON newCondition.conditionId = iich.newConditionId", theConnection))
						{
							using (var theReader = theCommand.ExecuteReader())
							{
								conditions = ConditionFactory.ParseList(theReader);

								theReader.Close();
							}
						}

						theConnection.Close();
					}

					return conditions;
				}
				catch
				{
					// if we have tried this 4 times, throw the exception and fail
					if (i == 3)
					{
						throw new SqliteException();
					}

					// wait half a second then retry
					Thread.Sleep(500);

					// increment the number of retries
					i++;

					continue;
				}
			}

			return new Collection<Condition>();
		}

		#endregion
	}
}
