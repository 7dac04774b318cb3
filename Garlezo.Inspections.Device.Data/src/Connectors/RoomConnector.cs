/*
 * Reads room rows from a local SQLite database for the inspection screens. It covers single rooms
 * by id, rooms searched by a text filter for the ad hoc, due, overdue and pre-arrival lists, and a
 * count of the rooms that share a communal room group. Every method opens its own connection, runs
 * one parameterised SELECT and hands the reader to RoomFactory, which turns the rows into Room
 * objects or a count. No state is kept between calls, so the methods can be called in any order.
 * Each method retries up to four times, half a second apart, and after the fourth failure throws a
 * new SqliteException in place of the caught one.
 */
namespace Garlezo.Inspections.Device.Data.Connectors
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using Base;
	using Domain.Entities;
	using Factories;
	using Mono.Data.Sqlite;

	/// <summary>
	/// All members are static and every method repeats the same retry block, so a change to the
	/// attempt count or the delay has to be made in each method.
	/// </summary>
	public class RoomConnector : DataConnector
	{
		/// <summary>
		/// Gets the Room, with its allocation and student, for a single room id.
		/// BlockName and BlockId are actually the name of the highest level Block. i.e. parent of the subblock otherwise the block itself
		/// </summary>
		/// <returns>The Room for a single room id.</returns>
		/// <param name="roomId">Room Id</param>
		public static Room GetById(int roomId)
        {
            // Attempts run from 0 to 3, and a failure on attempts 0, 1 or 2 waits 500 ms and tries
            // again, so a call that keeps failing sleeps about 1.5 s in total before it throws.
            for (var attempt = 0; attempt < 4; attempt++)
            {
			    try
			    {
			    	Room room;
			        // A fresh connection is opened on each attempt, so a retry never reuses a
			        // connection left behind by a failed one.
			        using (var connection = new SqliteConnection(ConnectionString))
			        {
			            connection.Open();

			            // Because the joins to Application and Student are inner joins, a room
			            // with no application yields no row, and GetRoomOnlyById covers that case.
			            // Missing names fall back to placeholders: a NULL forename with the
			            // surname Smith gives 'Mr/Mrs Smith'.
			            using (var command = new SqliteCommand("SELECT a.allocationId AS AllocationID, " +
			                                                   "r.residentialRoomId AS ResidentialRoomID, " +
			                                                   "r.name AS RoomName, " +
			                                                   "b.name AS BlockName, " +
			                                                   "IFNULL(s.forename, 'Mr/Mrs') || ' ' || IFNULL(s.surname, 'no surname') AS StudentName, " +
			                                                   "s.KxStudentId AS KxStudentId, " +
			                                                   "s.StudentId AS StudentId, " +
			                                                   "r.DisplayOrder AS DisplayOrder " +
			                                                   "FROM   Application a " +
			                                                   "JOIN   ResidentialRoom r ON a.residentialRoomId = r.residentialRoomId " +
			                                                   "JOIN   Block b ON b.blockId = r.blockId " +
			                                                   "JOIN   Student s ON a.KxStudentId = s.KxStudentId " +
			                                                   "WHERE r.residentialRoomId = @residentialRoomId;", connection))
			            {
			                command.Parameters.AddWithValue("ResidentialRoomId", roomId);

			                using (var reader = command.ExecuteReader())
			                {
			                    // RoomFactory.Parse decides what a reader with zero rows or
			                    // several rows becomes; several rows occur when more than one
			                    // application points at the room.
			                    room = RoomFactory.Parse(reader);

			                    reader.Close();
			                }
			            }

			            connection.Close();
			        }

					return room;
			    }
			    catch 
			    {
			        // The caught exception is discarded here, so callers receive a bare
			        // SqliteException without the original message.
			        if (attempt == 3) { throw new SqliteException();}
                    Thread.Sleep(500);
            	}
            }

            return default(Room);
        }

		/// <summary>
		/// Gets all of the Rooms at a site by filter (StudentName, StudentId, RoomName and BlockName) by adhoc
		/// BlockName and BlockId are actually the name of the highest level Block. i.e. parent of the subblock otherwise the block itself
		/// </summary>
		/// <returns>All Rooms.</returns>
		/// <param name="filter">Filter.</param>
		public static List<Room> GetForAdHocInspectionFiltered(string filter)
		{
			// The filter is not trimmed, unlike in GetDueInspections. A null filter concatenates
			// as empty and gives '%%', which matches every non-null value.
			var filterString = "%" + filter + "%";
			for (var attempt = 0; attempt < 4; attempt++)
			{
		        try
		        {
		        	List<Room> rooms;
		            using (var connection = new SqliteConnection(ConnectionString))
		            {
		                connection.Open();

			            // check for open review fields
			            const string selectStatement = @"SELECT IFNULL(RV.InspectionId, -1) AS InspectionId, A.AllocationId AS AllocationId, 
								R.ResidentialRoomId AS ResidentialRoomId, R.Name AS RoomName, R.DisplayOrder AS DisplayOrder, B.Name AS BlockName, 
								IFNULL(s.forename, 'Mr/Mrs') || ' ' || IFNULL(s.surname, 'no surname') AS StudentName, S.KxStudentId AS KxStudentId, S.StudentId AS StudentId, RV.ReviewId, RV.IsOpen 
							FROM   Application AS A 
							INNER JOIN   ResidentialRoom AS R ON A.ResidentialRoomId = R.residentialRoomId 
							INNER JOIN  Block AS B ON B.BlockId = R.BlockId AND B.Selected = 1 
							INNER JOIN   Student AS S ON A.KxStudentId = S.KxStudentId 
							LEFT OUTER JOIN Review AS RV ON RV.AllocationId = A.AllocationId AND RV.IsAdHoc = 1 AND RV.IsCompleted = 0 AND RV.IsOpen = 1
				WHERE A.AllocationId not in (SELECT AllocationId FROM InspectionsToDO where A.allocationId in (SELECT   a.allocationId AS AllocationID FROM   Application a) 
				AND inspectionTypeId = 2 AND a.CheckedOutDate IS NOT NULL) 
				AND (StudentName LIKE @filter OR StudentId LIKE @filter OR RoomName LIKE @filter OR BlockName LIKE @filter) 
				ORDER BY StudentName";
				
		                using (var command = new SqliteCommand(selectStatement, connection))
		                {
		                    command.Parameters.AddWithValue("filter", filterString);

		                    using (var reader = command.ExecuteReader())
		                    {
		                        rooms = RoomFactory.ParseList(reader);

		                        reader.Close();
		                    }
		                }

		                connection.Close();
		            }

		            return rooms;
				}
				catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);	
				}
			}

			return new List<Room>();
		}

		/// <summary>
		/// Counts the rooms in room groups that both contain residentialRoomId and are linked to
		/// communalRoomId. The self-join on rgrr2 gives one row per room of each such group. For
		/// example, a group holding rooms 10, 11 and 12 and linked to communal room 7 gives 3 for
		/// (10, 7). If room 10 belonged to two such groups, the rooms of both groups would be added
		/// together. COUNT returns 0 when no group matches.
		/// </summary>
		public static int GetNumberOfRoomsInCommunalRoomGroup(int residentialRoomId, int communalRoomId)
		{
			// The count stays 0 until a successful read replaces it.
			var number = 0;

			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					using (var connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						const string selectStatement = @"SELECT COUNT(RR.ResidentialRoomId) FROM ResidentialRoom rr " +
						                         "JOIN RoomGroupResidentialRoom rgrr ON rr.residentialRoomId = rgrr.residentialRoomId " +
						                         "JOIN RoomGroupCommunalRoom rgcr ON rgrr.roomGroupId = rgcr.roomGroupId " +
						                         "LEFT JOIN RoomGroupResidentialRoom rgrr2 ON rgrr.roomGroupId = rgrr2.roomGroupId " +
						                         "WHERE rgrr.roomGroupId = rgrr2.roomGroupId " +
						                         "AND rgrr.residentialRoomId = @residentialRoomId " +
						                         "and rgcr.communalRoomId =@communalRoomId ";

						using (var command = new SqliteCommand(selectStatement, connection))
						{
							command.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
							command.Parameters.AddWithValue("communalRoomId", communalRoomId);

							using (var reader = command.ExecuteReader())
							{
								number = RoomFactory.ParseCount(reader);

								reader.Close();
							}
						}

						connection.Close();
					}

					return number;
				}
				catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);
				}
			}

			return number;
		}

		/// <summary>
		/// Gets all of the Rooms at a site due for an inspection by filter (StudentName, StudentId, RoomName and BlockName)
		/// BlockName and BlockId are actually the name of the highest level Block. i.e. parent of the subblock otherwise the block itself
		/// </summary>
		/// <returns>All Rooms due for Inspection.</returns>
		/// <param name="filter">Filter.</param>
		public static List<Room> GetDueInspections(string filter)
		{
			// Trim runs before the retry loop, so a null filter throws NullReferenceException at
			// once and is never retried. Surrounding spaces are dropped, so ' 12 ' searches for
			// '%12%'.
			var filterString = string.Format("%{0}%", filter.Trim());
			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					using (var connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						// InspectionsToDo already carries the composed StudentName and block
						// columns, so no joins are needed. IsOverDue = 0 separates this list from
						// GetOverdueInspections, and both lists leave out completed rows.
						const string selectStatement = @"SELECT InspectionId, 
								AllocationId, 
								ResidentialRoomId, 
								RoomName, 
								DisplayOrder, 
								BlockName, 
								StudentName, 
								KxStudentId, 
								StudentId, 
								SubBlockId, 
								BlockId, 
								IsOverDue, 
								IsOpen, 
								ReviewId 
							FROM InspectionsToDo 
							WHERE IsOverDue=0 
							AND IsCompleted=0 
							AND (StudentName LIKE @filter 
								OR StudentId LIKE @filter 
								OR RoomName LIKE @filter 
								OR BlockName LIKE @filter) 
							ORDER BY StudentName;";

						using (var command = new SqliteCommand(selectStatement, connection))
						{
							command.Parameters.AddWithValue("filter", filterString);

							using (var reader = command.ExecuteReader())
							{
								var rooms = RoomFactory.ParseList(reader);

								reader.Close();

								// Returning inside the using blocks disposes the reader, the
								// command and the connection on the way out, which replaces the
								// explicit Close calls used in the other methods.
								return rooms;
							}
						}
					}
				}
				catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);
				}
			}

			return new List<Room>();
		}

		/// <summary>
		/// Gets all of the Rooms at a site overdue for an inspection by filter (StudentName, StudentId, RoomName and BlockName)
		/// BlockName and BlockId are actually the name of the highest level Block. i.e. parent of the subblock otherwise the block itself
		/// </summary>
		/// <returns>All Rooms overdue for Inspection.</returns>
		/// <param name="filter">Filter.</param>
		public static List<Room> GetOverdueInspections(string filter)
		{
			// Trimming and null handling are the same as in GetDueInspections.
			var filterString = string.Format("%{0}%", filter.Trim());
			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					using (var connection = new SqliteConnection(ConnectionString))
					{
						connection.Open();

						// This query differs from the one in GetDueInspections only in IsOverDue =
						// 1, so a row whose IsOverDue is neither 0 nor 1 appears in neither list.
						const string selectStatement = @"SELECT InspectionId, 
								AllocationId, 
								ResidentialRoomId, 
								RoomName, 
								DisplayOrder, 
								BlockName, 
								StudentName, 
								KxStudentId, 
								StudentId, 
								SubBlockId, 
								BlockId, 
								IsOverDue, 
								IsOpen, 
								ReviewId
							FROM InspectionsToDo 
							WHERE IsOverDue=1 
							AND IsCompleted=0 
							AND (StudentName LIKE @filter 
								OR StudentId LIKE @filter 
								OR RoomName LIKE @filter 
								OR BlockName LIKE @filter) 
							ORDER BY StudentName;";

						using (var command = new SqliteCommand(selectStatement, connection))
						{
							command.Parameters.AddWithValue("filter", filterString);

							using (var reader = command.ExecuteReader())
							{
								var rooms = RoomFactory.ParseList(reader);

								reader.Close();

								return rooms;
							}
						}
					}
				}
				catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);
				}
			}

			return new List<Room>();
		}

		// Due and Open Pre-Arrival inspections
		/// <summary>Gets the pre-arrival inspections that are due or open for a site by filter.</summary>
		/// <returns>The pre-arrival inspections that are due or open for a site.</returns>
		/// <remarks>The subblock is only taken into account for sorting</remarks>
		/// <param name="filter">Filter.</param>
		public static List<Room> GetDuePreArrivalInspections(string filter)
		{
			// The filter is not trimmed, and a null filter becomes '%%'.
			var filterString = "%" + filter + "%";
			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					List<Room> rooms;

					using (var connection = new SqliteConnection(ConnectionString))
				    {
				        connection.Open();

				        // check for open and incomplete review entries.
						const string selectStatement = @"SELECT IFNULL(I.inspectionId, -1) AS InspectionId, R.ResidentialRoomId AS ResidentialRoomId, R.Name AS RoomName, R.DisplayOrder AS DisplayOrder, 
                            B.Name AS BlockName, SB.Name AS SubBlockName, A.name AS Area, RV.IsOpen AS IsOpen, RV.reviewId As ReviewID
                            FROM  ResidentialRoom AS R  
                            INNER JOIN Block AS B ON B.BlockId = R.BlockId AND B.Selected = 1 
                            INNER JOIN Area AS A ON B.AreaID = A.AreaID
                            LEFT OUTER JOIN Block AS SB on R.SubBlockId = SB.BlockId 
                            LEFT OUTER JOIN Inspection I ON I.InspectionTypeID = 4 
                            LEFT OUTER JOIN Review AS RV ON RV.ResidentialRoomId = R.ResidentialRoomId And RV.academicYearId = (SELECT
																							AY.AcademicYearID 
																							FROM 
																								AcademicYear AS AY 
																							WHERE 
																								AY.EndDate > DATE() 
																							ORDER BY 
																								AY.EndDate ASC
																							Limit 1)
			                WHERE (RV.isCompleted = 0 OR RV.isCompleted IS NULL)
                            AND (RoomName LIKE @filter OR BlockName LIKE @filter OR SubBlockName LIKE @filter OR Area LIKE @filter)
			                ORDER BY RoomName";

	                    using (var command = new SqliteCommand(selectStatement, connection))
			            {
			            	command.Parameters.AddWithValue("filter", filterString);

			                using (var reader = command.ExecuteReader())
			                {
			                    rooms = RoomFactory.ParseList(reader);

			                    reader.Close();
			                }
			            }

				        connection.Close();
					}
					return rooms;
	            }
	            catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);
				}
			}

			return new List<Room>();
		}

		public static Room GetRoomOnlyById(int roomId)
		{
			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					Room room;
				    using (var connection = new SqliteConnection(ConnectionString))
				    {
				        connection.Open();

			            // The columns match GetById, with -1 for the allocation and student ids
			            // and NULL for StudentName, so RoomFactory.Parse can read a room that has
			            // no application or student.
			            using (var command = new SqliteCommand("SELECT -1 AS AllocationID, " +
			                                                   "r.residentialRoomId AS ResidentialRoomID, " +
			                                                   "r.name AS RoomName, " +
			                                                   "b.name AS BlockName, " +
			                                                   "NULL AS StudentName, " +
			                                                   "-1 AS KxStudentId, " +
			                                                   "-1 AS StudentId, " +
			                                                   "r.DisplayOrder AS DisplayOrder " +
			                                                   "FROM   ResidentialRoom r " +
			                                                   "JOIN   Block b ON b.blockId = r.blockId " +
			                                                   "WHERE r.residentialRoomId = @residentialRoomId;", connection))
			            {
			                command.Parameters.AddWithValue("ResidentialRoomId", roomId);

			                using (var reader = command.ExecuteReader())
			                {
			                    room = RoomFactory.Parse(reader);

			                    reader.Close();
			                }
			            }

				        connection.Close();
					}

					return room;
				}
				catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);
				}
			}

			return default(Room);
		}

		// Done Pre-Arrival inspections
		/// <summary>Gets the pre-arrival inspections that are completed for a site by filter.</summary>
		/// <returns>The pre-arrival inspections that are completed for a site.</returns>
		/// <remarks>The subblock is only taken into account for sorting</remarks>
		/// <param name="filter">Filter.</param>
		public static List<Room> GetDonePreArrivalInspections(string filter)
		{
			// The filter is not trimmed, and a null filter becomes '%%'.
			var filterString = "%" + filter + "%";
			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					List<Room> rooms;

					using (var connection = new SqliteConnection(ConnectionString))
				    {
				        connection.Open();

				        // check for completed review entries.
						var selectStatement = @"SELECT IFNULL(I.inspectionId, -1) AS InspectionId, R.ResidentialRoomId AS ResidentialRoomId, R.Name AS RoomName, R.DisplayOrder AS DisplayOrder, 
                            B.Name AS BlockName, SB.Name AS SubBlockName, A.name AS Area, RV.isOpen AS IsOpen, RV.reviewId As ReviewID, RV.startDate AS StartDate
                            FROM  Review RV
                            INNER JOIN ResidentialRoom AS R ON R.ResidentialRoomId = RV.ResidentialRoomId
                            INNER JOIN Inspection I ON RV.InspectionID = I.InspectionID 
                            INNER JOIN Block AS B ON B.BlockId = R.BlockId AND B.Selected = 1 
                            INNER JOIN Area AS A ON B.AreaID = A.AreaID
                            LEFT OUTER JOIN Block AS SB on R.SubBlockId = SB.BlockId ";

						// The base statement ends with a space, so the appended WHERE stays a
						// separate token. Inspection type 4 with isCompleted = 1 selects the
						// completed reviews.
						selectStatement +=@"WHERE I.InspectionTypeID = 4 AND RV.isCompleted = 1 AND (RoomName LIKE @filter OR BlockName LIKE @filter OR SubBlockName LIKE @filter OR Area LIKE @filter) ORDER BY RoomName";

	                  using (var command = new SqliteCommand(selectStatement, connection))
			            {
			            	command.Parameters.AddWithValue("filter", filterString);

			                using (var reader = command.ExecuteReader())
			                {
			                    rooms = RoomFactory.ParseList(reader);

			                    reader.Close();
			                }
			            }

				        connection.Close();
					}
					return rooms;
	            }
	            catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);
				}
			}

			return new List<Room>();
		}

		// Open Pre-Arrival inspections
		/// <summary>Gets the pre-arrival inspections that are open for a site by filter.</summary>
		/// <returns>The pre-arrival inspections that are open for a site.</returns>
		/// <remarks>The subblock is only taken into account for sorting</remarks>
		/// <param name="filter">Filter.</param>
		public static List<Room> GetOpenPreArrivalInspections(string filter)
		{
			var filterString = "%" + filter + "%";
			for (var attempt = 0; attempt < 4; attempt++)
			{
				try
				{
					List<Room> rooms;

					using (var connection = new SqliteConnection(ConnectionString))
				    {
				        connection.Open();

				        // check for open and incomplete review entries.
						var selectStatement = @"SELECT IFNULL(I.inspectionId, -1) AS InspectionId, R.ResidentialRoomId AS ResidentialRoomId, R.Name AS RoomName, R.DisplayOrder AS DisplayOrder, 
                            B.Name AS BlockName, SB.Name AS SubBlockName, A.name AS Area, RV.isOpen AS IsOpen, RV.reviewId As ReviewID, RV.startDate AS StartDate
                            FROM  Review RV
                            INNER JOIN ResidentialRoom AS R ON R.ResidentialRoomId = RV.ResidentialRoomId
                            INNER JOIN Inspection I ON RV.InspectionID = I.InspectionID 
                            INNER JOIN Block AS B ON B.BlockId = R.BlockId AND B.Selected = 1 
                            INNER JOIN Area AS A ON B.AreaID = A.AreaID
                            LEFT OUTER JOIN Block AS SB on R.SubBlockId = SB.BlockId ";

						// The base query is the same as in GetDonePreArrivalInspections, filtered
						// to open, incomplete reviews of inspection type 4. A completed review
						// never appears here, even if its IsOpen is still 1.
						selectStatement +=@"WHERE I.InspectionTypeID = 4 AND RV.IsOpen=1 AND RV.IsCompleted=0 AND (RoomName LIKE @filter OR BlockName LIKE @filter OR SubBlockName LIKE @filter OR Area LIKE @filter) ORDER BY RoomName";

	                  using (var command = new SqliteCommand(selectStatement, connection))
			            {
			            	command.Parameters.AddWithValue("filter", filterString);

			                using (var reader = command.ExecuteReader())
			                {
			                    rooms = RoomFactory.ParseList(reader);

			                    reader.Close();
			                }
			            }

				        connection.Close();
					}
					return rooms;
	            }
	            catch
				{
				    if (attempt == 3) { throw new SqliteException();}
					Thread.Sleep(500);
				}
			}

			return new List<Room>();
		}
}
}
