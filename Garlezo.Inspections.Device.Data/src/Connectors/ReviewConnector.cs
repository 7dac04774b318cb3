/*
 * Stores and queries inspection reviews, and the to-do, task and inventory rows tied to them, in a
 * local SQLite database. Every method is static and runs its SQL on a fresh connection inside a
 * loop of four attempts. It sleeps 500 ms after each of the first three failures and then throws a
 * new exception, a SqliteException everywhere except SetupAndCompletePendingReview. The catches
 * accept any exception type, so a failure in Guid.Parse or ReviewFactory is retried like a
 * database error. A review is opened by SetupNewReview, edited by the note and tenant methods,
 * closed by SetAsCompleted and SetToDoAsCompleted, or discarded by ClearReview.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Connectors
{
	/// <summary>
	/// Holds no state of its own. Every method except GetFullDetailsForSyncHash connects through
	/// the ConnectionString inherited from DataConnector, so each call uses whatever database that
	/// value names at the moment of the call.
	/// </summary>
	public class ReviewConnector : DataConnector
	{
		/// <summary>
		/// Creates an open review for one inspection and allocation, links the matching
		/// InspectionsToDo row to it and returns the new review id. If the fourth attempt fails, a
		/// SqliteException is thrown; Guid.Empty is not returned in that case.
		/// </summary>
		public static Guid SetupNewReview(DateTime startDate, int inspectionId, int allocationId, int inspectedByUserId, 
			bool isAdHocInspection, int residentialRoomId, int academicYearId)
		{
			var ret = Guid.Empty;

			// Attempts 0, 1 and 2 that fail fall into the filtered catch and wait; attempt 3 has
			// no retry left and goes to the second catch. The worst case is three 500 ms waits,
			// about 1.5 seconds, before the caller sees the exception.
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						// The new Review starts open, not completed, unsynced, and with no tenant
						// present. Only the id, dates and keys come from the caller. Both statements
						// share a transaction, so a failed attempt leaves no Review row behind.
						using (SqliteTransaction transaction = connection.BeginTransaction())
						using (SqliteCommand command = new SqliteCommand("INSERT INTO Review (reviewId, startDate, inspectionId, allocationId, isCompleted, isOpen, isAdHoc, tennantPresent, inspectedByUserId, isSynced, residentialRoomid, academicYearId) " +
										"VALUES (@reviewId, @startDate, @inspectionId, @allocationId, 0, 1, @isAdHocInspection, 0, @inspectedByUserId, 0, @residentialRoomid, @academicYearId);", connection))
						{
							// The id is generated inside the attempt, so each retry inserts under
							// a fresh Guid, and only the id of the attempt that commits is
							// returned.
							ret = Guid.NewGuid();

							// The Guid is bound as its text form, the same form that every lookup
							// in this class passes as reviewId.ToString().
							command.Parameters.AddWithValue("ReviewId", ret.ToString());
							command.Parameters.AddWithValue("StartDate", startDate);
							command.Parameters.AddWithValue("InspectionId", inspectionId);
							command.Parameters.AddWithValue("AllocationId", allocationId);
							// The ad-hoc flag is bound as the string "1" or "0", the same way the
							// UPDATE below and SetupAndCompletePendingReview store it.
							command.Parameters.AddWithValue("IsAdhocInspection", isAdHocInspection ? "1" : "0");
							command.Parameters.AddWithValue("InspectedByUserId", inspectedByUserId);
							command.Parameters.AddWithValue("residentialRoomid", residentialRoomId);
							command.Parameters.AddWithValue("academicYearId", academicYearId);
							command.ExecuteNonQuery();
							// Clearing the parameters lets the same command, still on this
							// connection and transaction, carry the second statement without the
							// insert's values left attached.
							command.Parameters.Clear();
							// Points the to-do row for this inspection and allocation at the new
							// review and marks it open, which is what makes GetOpenInspections
							// list it. If no to-do row matches, nothing changes and the review
							// insert is still committed.
							command.CommandText = "UPDATE InspectionsToDo SET IsOpen=@IsOpen, ReviewId=@ReviewId, StartDate=@StartDate, IsAdhoc=@IsAdhoc WHERE InspectionId=@InspectionId AND AllocationId=@AllocationId";
							command.Parameters.AddWithValue("@IsOpen", 1);
							command.Parameters.AddWithValue("@ReviewId", ret.ToString());
							command.Parameters.AddWithValue("@StartDate", startDate);
							command.Parameters.AddWithValue("@IsAdhoc", isAdHocInspection ? "1" : "0");
							command.Parameters.AddWithValue("InspectionId", inspectionId);
							command.Parameters.AddWithValue("AllocationId", allocationId);
							command.ExecuteNonQuery();
							// The return comes only after the commit, so the caller never receives
							// an id whose row was rolled back.
							transaction.Commit();
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					// Reached only when the fourth attempt fails. The new exception is built
					// without the original one, so callers see only that the database call failed.
					throw new SqliteException();
				}
			}
			return ret;
		}

		/// <summary>
		/// Lists completed reviews whose student name, student id, room name or block name contains
		/// the filter, newest completion first, limited to rooms in blocks with Selected = 1. The
		/// filter is wrapped as %filter% without trimming. "smith" matches "Smithson" and
		/// "Goldsmith", since SQLite LIKE ignores ASCII case, but " smith" with a leading space
		/// only matches text that contains the space. A null filter interpolates to "%%", which
		/// matches any non-null value.
		/// </summary>
		public static List<Review> GetCompletedReviewsFiltered(string filter)
		{
			string filterString = $"%{filter}%";

			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{

						List<Domain.Entities.Review> ret;
						connection.Open();

						// A missing forename or surname is replaced with placeholder text, so
						// StudentName is never NULL and the filter can still match a row that
						// lacks one name part. The WHERE clause refers to the output aliases, so
						// renaming an alias means changing the filter too.
						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT " +
							"a.allocationId AS AllocationID, r.residentialRoomId AS ResidentialRoomID, " +
							"r.name AS RoomName, b.name AS BlockName, r.DisplayOrder AS DisplayOrder, " +
							"IFNULL(s.forename, 'Mr/Mrs') || ' ' || IFNULL(s.surname, 'no surname') AS StudentName, " +
							"s.KxStudentId AS KxStudentId, s.StudentId AS StudentId, " +
							"Review.isOpen AS IsOpen, Review.reviewId As ReviewID, Review.inspectionId AS InspectionID, Review.startDate AS StartDate, r.DisplayOrder AS DisplayOrder " +
							"FROM   Application a JOIN   ResidentialRoom r ON a.residentialRoomId = r.residentialRoomId " +
							"JOIN   Block b ON b.blockId = r.blockId  AND b.Selected = 1 " +
							"JOIN   Student s ON a.KxStudentId = s.KxStudentId " +
							"JOIN Review ON Review.allocationId = a.allocationId " +
							"WHERE Review.isCompleted = 1 AND (StudentName LIKE @filter OR StudentId LIKE @filter OR RoomName LIKE @filter OR BlockName LIKE @filter) " +
							"ORDER BY completedDate DESC", connection))
						{
							// Bound once; the same named value serves all four @filter occurrences
							// in the statement.
							cmdSelect.Parameters.AddWithValue("filter", filterString);

							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.ParseList(dataReader);
								dataReader.Close();
							}
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return new List<Review>();
		}

		/// <summary>
		/// Returns the ids of every completed review, skipping any row whose id text equals the
		/// text of Guid.Empty.
		/// </summary>
		public static List<Guid> GetCompletedReviewIds()
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					// The list is created inside the try, so a retry starts from an empty list
					// instead of appending to rows read by a failed attempt.
					List<Guid> ret = new List<Guid>();
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();
						using (SqliteCommand command = new SqliteCommand("select reviewId from Review where isCompleted = 1", connection))
						{
							using (var dataReader = command.ExecuteReader())
							{
								while (dataReader.Read())
								{
									var reviewId = dataReader["ReviewId"].ToString();

									// Compared as text before parsing. Text that is not a valid
									// Guid makes Guid.Parse throw, and the retry loop treats that
									// like a database failure: three more full reads, then a
									// SqliteException.
									if (reviewId != Guid.Empty.ToString())
									{
										ret.Add(Guid.Parse(Convert.ToString(dataReader["ReviewID"])));
									}
								}
								dataReader.Close();
							}
						}
						connection.Close();
					}
					return ret;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return new List<Guid>();
		}

		/// <summary>
		/// Loads one review by id, with its room, block, student, inspection and academic year
		/// details, through ReviewFactory.Parse. Unlike the filtered list, this query does not
		/// require the block to be Selected and does not check whether the review is completed.
		/// </summary>
		public static Review GetById(Guid reviewId)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						Review ret;
						connection.Open();

						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT   a.allocationId AS AllocationID, " +
		 "r.residentialRoomId AS ResidentialRoomID, r.name AS RoomName, b.name AS BlockName, r.DisplayOrder AS DisplayOrder, " +
		 "IFNULL(s.forename, 'Mr/Mrs') || ' ' || IFNULL(s.surname, 'no surname') AS StudentName, " +
		 "s.KxStudentId AS KxStudentId, s.StudentId AS StudentId, " +
		 "Review.isOpen AS IsOpen, Review.reviewId As ReviewID, Review.inspectionId AS InspectionID, Review.startDate AS StartDate, " +
		 "Review.operationalNotes AS OperationalNotes, Review.summaryNotes AS SummaryNotes, i.academicYearId AS AcademicYearID, i.name AS InspectionName, ay.name AS AcademicYearName, " +
		 "Review.tennantPresent AS TenantPresent, Review.isCompleted AS IsCompleted, Review.inspectedByUserId AS InspectedByUserID, r.DisplayOrder AS DisplayOrder " +
		"FROM   Application a JOIN ResidentialRoom r ON a.residentialRoomId = r.residentialRoomId " +
		"JOIN Block b ON b.blockId = r.blockId " +
		"JOIN Student s ON a.KxStudentId = s.KxStudentId " +
		"JOIN Inspection i ON Review.inspectionId = i.inspectionId " +
		"JOIN AcademicYear ay ON ay.academicYearId = i.academicYearId " +
		"LEFT JOIN Review ON Review.allocationId = a.allocationId " +
		"WHERE Review.reviewId = @reviewId", connection))
						{
							cmdSelect.Parameters.AddWithValue("ReviewId", reviewId.ToString());

							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.Parse(dataReader);
								dataReader.Close();
							}
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the most recently completed, non-ad-hoc review for inspectionId among all rooms
		/// that share a room group with residentialRoomId, the room itself included. For example,
		/// if room 7 belongs to groups 2 and 5, reviews from rooms in either group qualify, and
		/// only the one with the latest completedDate is returned.
		/// </summary>
		public static Review GetLastReviewInRoomGroup(int residentialRoomId, int inspectionId)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						Review ret;
						connection.Open();

						// The derived table RGSPECIAL holds the room groups of the given room, and
						// joining rg to it keeps only rows in those groups. Because every join is
						// inner, a review drops out if its inspector has no User row, and a room
						// that belongs to no group yields no result at all.
						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT " +
						"a.allocationId AS AllocationID, r.residentialRoomId AS ResidentialRoomID, " +
						"r.name AS RoomName, b.name AS BlockName, r.DisplayOrder AS DisplayOrder, " +
						"IFNULL(s.forename, 'Mr/Mrs') || ' ' || IFNULL(s.surname, 'no surname') AS StudentName, " +
						"s.KxStudentId AS KxStudentId, s.studentId AS StudentId, " +
						"Review.isOpen AS IsOpen, Review.reviewId As ReviewID, Review.inspectionId AS InspectionID, Review.startDate AS StartDate, Review.operationalNotes AS OperationalNotes, Review.summaryNotes AS SummaryNotes, i.academicYearId AS AcademicYearID, i.name AS InspectionName, ay.name AS AcademicYearName, " +
						"Review.tennantPresent AS TenantPresent, Review.isCompleted AS IsCompleted, Review.inspectedByUserId AS InspectedByUserID, User.userName AS InspectedByName " +
						"FROM   Application a JOIN ResidentialRoom r ON a.residentialRoomId = r.residentialRoomId " +
						"JOIN RoomGroupResidentialRoom rgrr ON r.residentialRoomId = rgrr.residentialRoomId " +
						"JOIN RoomGroup rg ON rgrr.roomGroupId = rg.roomGroupId " +
						"JOIN Block b ON b.blockId = r.blockId " +
						"JOIN Student s ON a.KxStudentId = s.KxStudentId " +
						"JOIN Inspection i ON Review.inspectionId = i.inspectionId " +
						"JOIN AcademicYear ay ON ay.academicYearId = i.academicYearId " +
						"JOIN Review ON Review.allocationId = a.allocationId " +
						"JOIN User ON Review.inspectedByUserId = User.userId " +
						"JOIN (SELECT rgspecial.roomGroupId AS RoomGroupID FROM RoomGroupResidentialRoom rgspecial WHERE rgspecial.residentialRoomId = @ResidentialRoomID) RGSPECIAL ON RGSPECIAL.roomGroupId = rg.roomGroupId " +
						"WHERE Review.isCompleted = 1 AND Review.InspectionId = @InspectionId AND Review.IsAdhoc = 0 ORDER BY Review.completedDate DESC LIMIT 1", connection))
						{
							cmdSelect.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
							cmdSelect.Parameters.AddWithValue("InspectionId", inspectionId);

							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.Parse(dataReader);
								dataReader.Close();
							}
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return null;
		}

		/// <summary>
		/// Overwrites both note fields of one review and leaves the sync flag as it is. A reviewId
		/// with no matching row updates nothing and raises no error.
		/// </summary>
		public static void SaveNotes(Guid reviewId, string operationalNotes, string summaryNotes)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();
						using (SqliteCommand cmdUpdate = new SqliteCommand("UPDATE Review SET operationalNotes = @operationalNotes, summaryNotes = @summaryNotes WHERE reviewId = @reviewId", connection))
						{
							cmdUpdate.Parameters.AddWithValue("OperationalNotes", operationalNotes);
							cmdUpdate.Parameters.AddWithValue("SummaryNotes", summaryNotes);
							cmdUpdate.Parameters.AddWithValue("ReviewId", reviewId.ToString());
							cmdUpdate.ExecuteNonQuery();
						}
						connection.Close();
					}
					// break leaves the retry loop after a successful attempt; without it the
					// update would run again on every remaining pass.
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
		}

		/// <summary>
		/// Runs the same note update as SaveNotes but also sets isSynced to 0 in the same
		/// statement, so the notes and the flag always change together.
		/// </summary>
		public static void SaveNotesWithReviewSync(Guid reviewId, string operationalNotes, string summaryNotes)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand cmdUpdate = new SqliteCommand("UPDATE Review SET operationalNotes = @operationalNotes, summaryNotes = @summaryNotes, isSynced = @isSynced WHERE reviewId = @reviewId", connection))
						{
							cmdUpdate.Parameters.AddWithValue("OperationalNotes", operationalNotes);
							cmdUpdate.Parameters.AddWithValue("SummaryNotes", summaryNotes);
							cmdUpdate.Parameters.AddWithValue("ReviewId", reviewId.ToString());
							cmdUpdate.Parameters.AddWithValue("isSynced", 0);
							cmdUpdate.ExecuteNonQuery();
						}
						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
		}

		/// <summary>
		/// Closes the to-do row that SetupNewReview linked to this review by setting IsCompleted to
		/// 1 and IsOpen to 0, which drops it from GetOpenInspections. The Review row itself is left
		/// to SetAsCompleted.
		/// </summary>
		public static void SetToDoAsCompleted(Guid reviewId)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand cmdUpdate = new SqliteCommand("UPDATE InspectionsToDo SET IsCompleted=@IsCompleted, IsOpen=@IsOpen WHERE ReviewId=@ReviewId", connection))
						{
							cmdUpdate.Parameters.Add(new SqliteParameter("isCompleted", 1));
							// The cast to object makes the constructor take 0 as the parameter's
							// value. A bare literal 0 converts implicitly to any enum, so it would
							// pick the overload that takes a DbType instead.
							cmdUpdate.Parameters.Add(new SqliteParameter("isOpen", (object)0));
							cmdUpdate.Parameters.AddWithValue("@ReviewID", reviewId.ToString());
							cmdUpdate.ExecuteNonQuery();
						}
						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
		}

		/// <summary>
		/// Writes completion state to the Review row, then records the allocation and inspection
		/// pair in AllocationInspection. The two steps use separate connections and retry loops
		/// with no shared transaction. If the first step runs out of retries, the method throws
		/// before the second step runs. If the second step fails, the Review update stays in place.
		/// isCompleted, isOpen and isSynced are taken from the arguments, so passing false writes
		/// 0. The defaults give isOpen 0, isSynced 0 and empty pendingNotes.
		/// </summary>
		public static void SetAsCompleted(Guid reviewId, int allocationId, int inspectionId, bool isCompleted, DateTime completedDate, string pendingNotes = "", bool isOpen = false, bool isSynced = false, bool isAdHoc = false)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand cmdUpdate = new SqliteCommand("UPDATE Review SET isCompleted = @isCompleted, isOpen = @isOpen, isSynced = @isSynced, pendingNotes = @pendingNotes, completedDate = @completedDate WHERE reviewId = @reviewId", connection))
						{
							cmdUpdate.Parameters.AddWithValue("reviewId", reviewId.ToString());
							// Booleans are stored as the integers 1 and 0 in this statement.
							cmdUpdate.Parameters.Add(new SqliteParameter("isCompleted", isCompleted ? 1 : 0));
							cmdUpdate.Parameters.Add(new SqliteParameter("isOpen", isOpen ? 1 : 0));
							cmdUpdate.Parameters.Add(new SqliteParameter("isSynced", isSynced ? 1 : 0));
							cmdUpdate.Parameters.AddWithValue("completedDate", completedDate);
							cmdUpdate.Parameters.AddWithValue("pendingNotes", pendingNotes);
							cmdUpdate.ExecuteNonQuery();
						}
						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}

			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						// INSERT … SELECT … WHERE NOT EXISTS adds the pair only when it is absent.
						// Calling SetAsCompleted twice for allocation 12 and inspection 3 still
						// leaves a single (12, 3) row.
						using (SqliteCommand cmdInsert = new SqliteCommand("INSERT INTO AllocationInspection (AllocationId, InspectionId) SELECT @AllocationId, @InspectionId WHERE NOT EXISTS (SELECT * FROM AllocationInspection WHERE AllocationId = @AllocationId AND InspectionId = @InspectionId)", connection))
						{
							cmdInsert.Parameters.AddWithValue("allocationId", allocationId);
							cmdInsert.Parameters.AddWithValue("inspectionId", inspectionId);
							cmdInsert.ExecuteNonQuery();
						}
						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
		}

		/// <summary>
		/// Discards a review in four steps, each with its own connection and retry loop. It
		/// soft-deletes the Review and resets its to-do row, deletes its Task rows, deletes its
		/// InventoryItemConditionHistory rows, and marks its InventoryItemConditionNote rows
		/// deleted and unsynced. No transaction spans the steps, so if a later step fails after its
		/// retries, the earlier ones stay applied.
		/// </summary>
		public static void ClearReview(Guid reviewId)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						// The inspection and allocation ids are read first because the to-do row
						// is keyed by them, not by reviewId.
						using (SqliteCommand command = new SqliteCommand("SELECT InspectionId, AllocationId FROM Review WHERE reviewId = @ReviewId", connection))
						{
							command.Parameters.AddWithValue("reviewId", reviewId.ToString());

							using (var dataReader = command.ExecuteReader())
							{
								// If no review has this id, both updates are skipped, but the
								// three later steps still run against reviewId.
								if (dataReader.HasRows)
								{
									dataReader.Read();

									var inspectionId = Convert.ToInt32(dataReader["InspectionId"]);
									var allocationId = Convert.ToInt32(dataReader["AllocationId"]);

									// Closed before the command is reused, so the updates run with
									// no reader left open on this connection.
									dataReader.Close();
									command.Parameters.Clear();
									// The Review row is kept and flagged with isDeleted = 1, while
									// its tasks and condition history are removed outright further
									// down.
									command.CommandText = "UPDATE Review SET isDeleted=@IsDeleted, isOpen=@IsOpen, isSynced=@IsSynced WHERE reviewId=@ReviewId";
									command.Parameters.AddWithValue("@IsDeleted", 1);
									command.Parameters.AddWithValue("@IsOpen", 0);
									command.Parameters.AddWithValue("@IsSynced", 0);
									command.Parameters.AddWithValue("@reviewId", reviewId.ToString());
									command.ExecuteNonQuery();
									command.Parameters.Clear();
									// Unlinks the to-do row by setting IsOpen to 0, ReviewId to
									// Guid.Empty and StartDate to a fixed literal, which
									// overwrites the columns SetupNewReview filled. IsCompleted is
									// not touched here.
									command.CommandText = "UPDATE InspectionsToDo SET IsOpen=@IsOpen, ReviewId=@ReviewId, StartDate=@StartDate WHERE InspectionId=@InspectionId AND AllocationId=@allocationId";
									command.Parameters.AddWithValue("@IsOpen", 0);
									command.Parameters.AddWithValue("@ReviewId", Guid.Empty);
									command.Parameters.AddWithValue("@StartDate", "1899-12-30 00:00:00");
									command.Parameters.AddWithValue("@inspectionId", inspectionId);
									command.Parameters.AddWithValue("@allocationId", allocationId);
									command.ExecuteNonQuery();
								}
								dataReader.Close();
							}
						}

						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}

			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand command = new SqliteCommand("DELETE FROM Task WHERE reviewId = @reviewId", connection))
						{
							command.Parameters.AddWithValue("reviewId", reviewId.ToString());
							command.ExecuteNonQuery();
						}

						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}

			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand command = new SqliteCommand("DELETE FROM InventoryItemConditionHistory WHERE reviewId = @reviewId", connection))
						{
							command.Parameters.AddWithValue("reviewId", reviewId.ToString());
							command.ExecuteNonQuery();
						}

						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}

			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						// Condition notes are only flagged, with IsDeleted 1 and IsSynced 0,
						// unlike the history rows in the previous step, which are removed.
						using (SqliteCommand command = new SqliteCommand("UPDATE InventoryItemConditionNote SET IsDeleted = 1, IsSynced = 0 WHERE reviewId = @ReviewId", connection))
						{
							command.Parameters.AddWithValue("ReviewId", reviewId.ToString());
							command.ExecuteNonQuery();
						}

						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
		}

		/// <summary>
		/// Returns every review held for any allocation in the room, oldest start first, whatever
		/// its completed, open or deleted state. The room is matched through Application, not
		/// through Review.residentialRoomId.
		/// </summary>
		public static List<Review> GetPreviousByResidentialRoomId(int residentialRoomId)
		{
			for (var loop = 0; loop < 4; loop++)
			{
				try
				{
					using (var connection = new SqliteConnection(ConnectionString))
					{
						List<Review> ret;

						connection.Open();

						using (var cmdSelect = new SqliteCommand(
							"SELECT R.ReviewId, R.InspectionId, R.StartDate, R.TennantPresent AS TenantPresent, " +
							"R.isAdhoc, R.OperationalNotes, R.SummaryNotes, I.AcademicYearId, I.Name AS InspectionName, R.InspectedByUserId " +
							"FROM Review R INNER JOIN Inspection I ON R.InspectionId = I.InspectionId INNER JOIN Application A ON A.allocationId = R.allocationId WHERE A.ResidentialRoomId = @ResidentialRoomId " +
							"ORDER BY R.StartDate ASC", connection))
						{
							cmdSelect.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);

							using (var dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.ParseList(dataReader);

								dataReader.Close();
							}
						}

						connection.Close();

						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return new List<Review>();
		}

		/// <summary>
		/// Narrows the room history to one student's completed reviews. IFNULL makes a NULL
		/// IsCompleted count as 0, so such rows are excluded. studentId is compared to
		/// Student.StudentId, not KxStudentId.
		/// </summary>
		public static List<Review> GetPreviousByResidentialRoomIdAndStudentId(int residentialRoomId, string studentId)
		{
			for (var loop = 0; loop < 4; loop++)
			{
				try
				{
					using (var connection = new SqliteConnection(ConnectionString))
					{
						List<Review> ret;

						connection.Open();

						using (var cmdSelect = new SqliteCommand(
							"SELECT R.ReviewId, R.InspectionId, R.StartDate, R.TennantPresent AS TenantPresent, " +
							"R.isAdhoc, R.OperationalNotes, R.SummaryNotes, I.AcademicYearId, I.Name AS InspectionName, R.InspectedByUserId " +
							"FROM Review R INNER JOIN Inspection I ON R.InspectionId = I.InspectionId INNER JOIN Application A ON A.allocationId = R.allocationId INNER JOIN Student S ON S.kxStudentId = A.kxStudentId WHERE A.ResidentialRoomId = @ResidentialRoomId AND S.StudentId = @StudentId " +
							"AND IFNULL(R.IsCompleted, 0) = 1 ORDER BY R.StartDate ASC", connection))
						{
							cmdSelect.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
							cmdSelect.Parameters.AddWithValue("StudentId", studentId);

							using (var dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.ParseList(dataReader);

								dataReader.Close();
							}
						}

						connection.Close();

						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return new List<Review>();
		}

		/// <summary>
		/// Returns every completed review for one student across all rooms, oldest first. It adds
		/// room, block and student-name columns that the room-scoped queries leave out, because
		/// here the room can differ from row to row.
		/// </summary>
		public static List<Review> GetPreviousByStudentId(string studentId)
		{
			for (var loop = 0; loop < 4; loop++)
			{
				try
				{
					using (var connection = new SqliteConnection(ConnectionString))
					{
						List<Review> ret;

						connection.Open();

						using (var cmdSelect = new SqliteCommand(
							"SELECT " +
							"RR.ResidentialRoomId AS ResidentialRoomId, RR.Name AS RoomName, B.Name AS BlockName, RR.DisplayOrder AS DisplayOrder, " +
							"A.KxStudentId AS KxStudentId, S.StudentId, IFNULL(s.forename, 'Mr/Mrs') || ' ' || IFNULL(s.surname, 'no surname') AS StudentName, " +
							"R.ReviewId, R.InspectionId, R.StartDate, R.TennantPresent AS TenantPresent, " +
							"R.isAdhoc, R.OperationalNotes, R.SummaryNotes, I.AcademicYearId, I.Name AS InspectionName, R.InspectedByUserId " +
							"FROM Review R " +
							"INNER JOIN Inspection I ON R.InspectionId = I.InspectionId " +
							"INNER JOIN Application A ON A.allocationId = R.allocationId " +
							"INNER JOIN Student S ON S.kxStudentId = A.kxStudentId " +
							"INNER JOIN ResidentialRoom RR ON RR.ResidentialRoomId = A.ResidentialRoomId " +
							"INNER JOIN Block B ON B.BlockId = RR.BlockId " +
							"WHERE S.StudentId = @StudentId AND IFNULL(R.IsCompleted, 0) = 1 ORDER BY R.StartDate ASC", connection))
						{
							cmdSelect.Parameters.AddWithValue("StudentId", studentId);

							using (var dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.ParseList(dataReader);

								dataReader.Close();
							}
						}

						connection.Close();

						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return new List<Review>();
		}

		/// <summary>
		/// Sets the tenant-present flag and stores the signature text on the review in one
		/// statement; isSynced is not changed.
		/// </summary>
		public static void SetAsTenantPresent(Guid reviewId, string signature)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand cmdUpdate = new SqliteCommand("UPDATE Review SET TennantPresent = 1, signatureData = @signature WHERE ReviewId = @ReviewId", connection))
						{
							cmdUpdate.Parameters.AddWithValue("ReviewId", reviewId.ToString());
							cmdUpdate.Parameters.AddWithValue("signature", signature);
							cmdUpdate.ExecuteNonQuery();
						}
						connection.Close();
					}
					break;
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
		}

		/// <summary>
		/// Lists open, uncompleted inspections from InspectionsToDo, not Review, sorted by student
		/// name. The filter is trimmed before being wrapped, so "  B12 " becomes "%B12%". Trim runs
		/// before the retry loop, so a null filter throws NullReferenceException at once instead of
		/// a SqliteException.
		/// </summary>
		public static List<Review> GetOpenInspections(string filter)
		{
			var filterString = string.Format("%{0}%", filter.Trim());

			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT InspectionId, AllocationId, ResidentialRoomId, RoomName, DisplayOrder, BlockName, StudentName, KxStudentId, StudentId, SubBlockId, BlockId, IsOverDue, IsOpen, InspectionName, OperationalNotes, SummaryNotes, StartDate, TenantPresent, AcademicYearId, IsAdhoc, ReviewId FROM InspectionsToDo WHERE IsOpen=1 AND IsCompleted=0 AND (StudentName LIKE @filter OR StudentId LIKE @filter OR RoomName LIKE @filter OR BlockName LIKE @filter) ORDER BY StudentName;", connection))
						{
							cmdSelect.Parameters.AddWithValue("filter", filterString);

							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								var ret = ReviewFactory.ParseList(dataReader);

								dataReader.Close();
								// The connection is closed inside the reader's using block so that
								// the method can return from there.
								connection.Close();
								return ret;
							}
						}
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return new List<Review>();
		}

		/// <summary>
		/// Reads every Review row, with no filter on completion, deletion or sync state. It reads
		/// from the database named by syncConnectionString rather than the inherited
		/// ConnectionString, so the caller chooses the file.
		/// </summary>
		public static List<ReviewFullDetails> GetFullDetailsForSyncHash(string syncConnectionString)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(syncConnectionString))
					{
						connection.Open();
						List<ReviewFullDetails> ret;

						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT reviewId AS ReviewID, " +
									"startDate AS StartDate, " +
									"inspectionId AS InspectionId, " +
									"allocationId AS AllocationId, " +
									"tennantPresent AS TenantPresent, " +
									"operationalNotes AS OperationalNotes, " +
									"summaryNotes as SummaryNotes, " +
									"isCompleted AS IsCompleted, " +
									"isOpen AS IsOpen, " +
									"isAdhoc AS IsAdhoc, " +
									"isSynced AS IsSynced, " +
									"pendingNotes AS PendingNotes, " +
									"inspectedByUserId AS InspectedByUserId, " +
									"completedDate AS CompletedDate " +
									"FROM Review", connection))
						{
							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.ParseListOfFullDetails(dataReader);

								dataReader.Close();
							}
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return new List<ReviewFullDetails>();
		}

		/// <summary>
		/// Loads a review by id with room, block, inspection and academic year details but no
		/// student. The allocation, KxStudentId and StudentId columns are filled with -1 and
		/// StudentName with NULL, giving the same column set as GetById for ReviewFactory.Parse.
		/// The room is matched through Review.residentialRoomId, not through an allocation.
		/// </summary>
		public static Review GetReviewOnlyById(Guid reviewId)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						Review ret;
						connection.Open();

						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT " +
		 "-1 AS AllocationID, r.residentialRoomId AS ResidentialRoomID, " +
		 "r.name AS RoomName, b.name AS BlockName, r.DisplayOrder AS DisplayOrder, " +
		 "NULL AS StudentName, -1 AS KxStudentId, " +
		 "-1 AS StudentId, " +
		 "Review.isOpen AS IsOpen, Review.reviewId As ReviewID, Review.inspectionId AS InspectionID, Review.startDate AS StartDate, " +
		 "Review.operationalNotes AS OperationalNotes, Review.summaryNotes AS SummaryNotes, i.academicYearId AS AcademicYearID, i.name AS InspectionName, ay.name AS AcademicYearName, " +
		 "Review.tennantPresent AS TenantPresent, Review.isCompleted AS IsCompleted, Review.inspectedByUserId AS InspectedByUserID, r.DisplayOrder AS DisplayOrder " +
		"FROM  ResidentialRoom r " +
		"JOIN Block b ON b.blockId = r.blockId " +
		"JOIN Inspection i ON Review.inspectionId = i.inspectionId " +
		"JOIN AcademicYear ay ON ay.academicYearId = i.academicYearId " +
		"LEFT JOIN Review ON Review.reviewId = @reviewId AND Review.residentialRoomId = r.residentialRoomId", connection))
						{
							cmdSelect.Parameters.AddWithValue("ReviewId", reviewId.ToString());

							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.Parse(dataReader);
								dataReader.Close();
							}
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return null;
		}

		/// <summary>
		/// Room-only counterpart of GetLastReviewInRoomGroup. Review is joined on its own
		/// residentialRoomId instead of through Application, so reviews are found without an
		/// allocation or student, using the same -1 and NULL placeholders as GetReviewOnlyById. The
		/// group, completion, inspection, ad-hoc and latest-completedDate rules are the same.
		/// </summary>
		public static Review GetLastReviewOnlyInRoomGroup(int residentialRoomId, int inspectionId)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						Review ret;
						connection.Open();

						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT " +
						"-1 AS AllocationID, r.residentialRoomId AS ResidentialRoomID, " +
						"r.name AS RoomName, b.name AS BlockName, r.DisplayOrder AS DisplayOrder, " +
						"NULL AS StudentName, -1 AS KxStudentId, " +
						"-1 AS StudentId, " +
						"Review.isOpen AS IsOpen, Review.reviewId As ReviewID, Review.inspectionId AS InspectionID, Review.startDate AS StartDate, Review.operationalNotes AS OperationalNotes, Review.summaryNotes AS SummaryNotes, i.academicYearId AS AcademicYearID, i.name AS InspectionName, ay.name AS AcademicYearName, " +
						"Review.tennantPresent AS TenantPresent, Review.isCompleted AS IsCompleted, Review.inspectedByUserId AS InspectedByUserID, User.userName AS InspectedByName " +
						"FROM   ResidentialRoom r " +
						"JOIN RoomGroupResidentialRoom rgrr ON r.residentialRoomId = rgrr.residentialRoomId " +
						"JOIN RoomGroup rg ON rgrr.roomGroupId = rg.roomGroupId " +
						"JOIN Block b ON b.blockId = r.blockId " +
						"JOIN Inspection i ON Review.inspectionId = i.inspectionId " +
						"JOIN AcademicYear ay ON ay.academicYearId = i.academicYearId " +
						"JOIN Review ON Review.residentialRoomId = r.residentialRoomId " +
						"JOIN User ON Review.inspectedByUserId = User.userId " +
						"JOIN (SELECT rgspecial.roomGroupId AS RoomGroupID FROM RoomGroupResidentialRoom rgspecial WHERE rgspecial.residentialRoomId = @ResidentialRoomID) RGSPECIAL ON RGSPECIAL.roomGroupId = rg.roomGroupId " +
						"WHERE Review.isCompleted = 1 AND Review.InspectionId = @InspectionId AND Review.IsAdhoc = 0 ORDER BY Review.completedDate DESC LIMIT 1", connection))
						{
							cmdSelect.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
							cmdSelect.Parameters.AddWithValue("InspectionId", inspectionId);

							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								ret = ReviewFactory.Parse(dataReader);
								dataReader.Close();
							}
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return null;
		}

		/// <summary>
		/// Resolves a review's inspection type id through Inspection and InspectionType, and
		/// returns 0 when the review has no matching row.
		/// </summary>
		public static int GetInspectionTypeIdByReviewId(Guid reviewId)
		{
			var ret = 0;

			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						using (SqliteCommand cmdSelect = new SqliteCommand("SELECT IT.inspectionTypeId FROM Review RV INNER JOIN Inspection I ON RV.InspectionID = I.InspectionID INNER JOIN  InspectionType IT ON I.inspectionTypeId = IT.inspectionTypeId " +
							 "WHERE RV.ReviewID = @reviewId", connection))
						{
							cmdSelect.Parameters.AddWithValue("reviewId", reviewId.ToString());

							using (SqliteDataReader dataReader = cmdSelect.ExecuteReader())
							{
								dataReader.Read();

								ret = dataReader.HasRows ? Convert.ToInt32(dataReader["inspectionTypeId"]) : 0;

								dataReader.Close();
							}
						}
						connection.Close();
						return ret;
					}
				}
				catch when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch
				{
					throw new SqliteException();
				}
			}
			return ret;
		}

		/// <summary>
		/// Creates one already-completed, closed review for each InspectionToDo in the list and
		/// marks each matching to-do row completed and closed, all in one transaction. Every pair
		/// of statements commits, or on any failure the rollback removes them all. An empty list
		/// commits an empty transaction and changes nothing. A retry repeats the whole batch with
		/// new ids.
		/// </summary>
		public static void SetupAndCompletePendingReview(List<InspectionToDo> inspections, int inspectedByUserId, DateTime startDate)
		{
			for (int loop = 0; loop < 4; loop++)
			{
				try
				{
					var reviewId = Guid.Empty;

					using (SqliteConnection connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();
						using (SqliteTransaction transaction = connection.BeginTransaction())
						{
							try
							{
								using (SqliteCommand command = new SqliteCommand(connection))
								{
									foreach (var inspection in inspections)
									{
										// Unlike SetupNewReview, the row is inserted with
										// isCompleted 1 and isOpen 0, and the ad-hoc flag is
										// always "0".
										command.CommandText = @"INSERT INTO Review(reviewId, startDate, inspectionId, allocationId, isCompleted, isOpen, isAdHoc, tennantPresent, inspectedByUserId, isSynced, residentialRoomid, academicYearId) VALUES(@reviewId, @startDate, @inspectionId, @allocationId, 1, 0, @isAdHocInspection, 0, @inspectedByUserId, 0, @residentialRoomid, @academicYearId);";
										reviewId = Guid.NewGuid();
										command.Parameters.AddWithValue("ReviewId", reviewId.ToString());
										command.Parameters.AddWithValue("StartDate", startDate);
										command.Parameters.AddWithValue("InspectionId", inspection.Id);
										command.Parameters.AddWithValue("AllocationId", inspection.AllocationId);
										command.Parameters.AddWithValue("IsAdhocInspection", "0");
										command.Parameters.AddWithValue("InspectedByUserId", inspectedByUserId);
										command.Parameters.AddWithValue("residentialRoomid", inspection.ResidentialRoomId);
										command.Parameters.AddWithValue("academicYearId", inspection.AcademicYearId);
										command.ExecuteNonQuery();
										// Cleared after each statement because one command carries
										// both statements for every item in the list. Otherwise
										// the values would pile up across iterations.
										command.Parameters.Clear();
										command.CommandText =
											"UPDATE InspectionsToDo SET IsOpen=@IsOpen, isCompleted=@isCompleted, ReviewId=@ReviewId, StartDate=@StartDate, IsAdhoc=@IsAdhoc WHERE InspectionId=@InspectionId AND AllocationId=@AllocationId;";
										command.Parameters.AddWithValue("isCompleted", 1);
										command.Parameters.AddWithValue("isOpen", 0);
										command.Parameters.AddWithValue("ReviewID", reviewId.ToString());
										command.Parameters.AddWithValue("StartDate", startDate);
										command.Parameters.AddWithValue("IsAdhoc", "0");
										command.Parameters.AddWithValue("InspectionId", inspection.Id);
										command.Parameters.AddWithValue("AllocationId", inspection.AllocationId);
										command.ExecuteNonQuery();
										command.Parameters.Clear();
									}
								}
							}
							catch (Exception e)
							{
								// The rollback runs before the exception leaves the transaction's
								// using block, so no review from this attempt survives into the
								// retry.
								transaction.Rollback();
								throw new Exception(e.Message);
							}

							transaction.Commit();
						}

						connection.Close();
					}
					break;
				}
				catch (Exception) when (loop != 3)
				{
					Thread.Sleep(500);
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message);
				}
			}
		}
	}
}
