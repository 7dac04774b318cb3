/*
 * Turns SQLite room rows into Room objects, either as a basic list of ids or as a full list with
 * student, review and inspection details, and also reads a single count. ParseList reads every
 * row; Parse returns its first room, or a new one when there are no rows. Most missing ids fall
 * back to -1, so callers can treat -1 as an absent value.
 */
using System;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System.Data;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Data.Factories
{
	internal class RoomFactory
	{
		public static Room Parse(SqliteDataReader dataReader)
		{
			if(!dataReader.HasRows){
				return new Room();
			}

			return ParseList(dataReader)[0];
		}

		public static int ParseCount(SqliteDataReader dataReader)
		{
			int count = 0;
            while (dataReader.Read())
            {
				// Reads column 0 of every row and keeps the last one, so a single COUNT row of 12
				// gives 12 and no rows give 0.
				count = System.Convert.ToInt32(dataReader[0]);
			}

			return count;
		}

        /// <summary>
        /// Parses the basic list of rooms
        /// </summary>
        /// <returns>The basic list.</returns>
        /// <param name="dataReader">Data reader.</param>
        public static List<Room> ParseBasicList(SqliteDataReader dataReader)
        {
			var roomList = new List<Room>();

            while (dataReader.Read())
            {
				// The null checks go by position 0 to 3 while the values are read by name, so the
				// query must select ResidentialRoomID, BlockID, SubBlockID and TypeID in that
				// order for each -1 fallback to match its own column.
				Room room = new Room()
				{
					Id = dataReader.IsDBNull(0) ? -1 : System.Convert.ToInt32(dataReader["ResidentialRoomID"]),
					BlockId = dataReader.IsDBNull(1) ? -1 : System.Convert.ToInt32(dataReader["BlockID"]),
					SubBlockId = dataReader.IsDBNull(2) ? -1 : System.Convert.ToInt32(dataReader["SubBlockID"]),
					TypeId = dataReader.IsDBNull(3) ? -1 : System.Convert.ToInt32(dataReader["TypeID"])
				};
                roomList.Add(room);
            }

            return roomList;
        }

		/// <summary>
		/// ResidentialRoomId, BlockName, RoomName and DisplayOrder must be present, and
		/// ResidentialRoomId and DisplayOrder non-null.
		/// The other columns fall back to -1, empty text, false or the default Guid.
		/// </summary>
		public static List<Room> ParseList(SqliteDataReader dataReader){
			var roomList = new List<Room>();
			while (dataReader.Read())
			{
				Room room = new Room();
				room.AllocationId = dataReader.GetOrdinal("AllocationID") != -1 && !string.IsNullOrEmpty(dataReader["AllocationID"].ToString()) ? System.Convert.ToInt32(dataReader["AllocationID"]) : -1;
				room.Id = System.Convert.ToInt32(dataReader["ResidentialRoomId"]);
                room.Block = dataReader["BlockName"].ToString();
                room.Name = dataReader["RoomName"].ToString();
                // DisplayOrder goes through ToString, so a NULL becomes an empty string and
                // Convert.ToInt32 throws a FormatException.
                room.DisplayOrder = System.Convert.ToInt32(dataReader["DisplayOrder"].ToString());
				room.StudentName = dataReader.GetOrdinal("StudentName") != -1 && !string.IsNullOrEmpty(dataReader["StudentName"].ToString()) ? dataReader["StudentName"].ToString() : string.Empty;
				room.KxStudentId = dataReader.GetOrdinal("KxStudentId") != -1 && !string.IsNullOrEmpty(dataReader["KxStudentId"].ToString()) ? System.Convert.ToInt32(dataReader["KxStudentId"]) : -1;
				room.StudentId = dataReader.GetOrdinal("StudentId") != -1 && !string.IsNullOrEmpty(dataReader["StudentId"].ToString()) ? dataReader["StudentId"].ToString() : string.Empty;
				// Only the text "true", in any letter case, counts here, so "True" gives true
				// while "1" gives false; IsAdHoc and IsOverDue below use the opposite rule and
				// accept only "1".
				room.IsOpen = dataReader.GetOrdinal("IsOpen") != -1 && !string.IsNullOrEmpty(dataReader["IsOpen"].ToString()) && dataReader["IsOpen"].ToString().ToLower() == "true" ? true : false;
				// An empty or NULL review id leaves Guid.Empty; a non-empty value that isn't a
				// Guid makes Guid.Parse throw.
				room.ReviewId = dataReader.GetOrdinal("ReviewID") != -1 && string.IsNullOrEmpty(System.Convert.ToString(dataReader["ReviewID"])) == false ? System.Guid.Parse(System.Convert.ToString(dataReader["ReviewID"])) : default(System.Guid);
				room.InspectionId = dataReader.GetOrdinal("InspectionID") != -1 && !string.IsNullOrEmpty(dataReader["InspectionID"].ToString()) ? System.Convert.ToInt32(dataReader["InspectionID"]) : -1;
				room.IsAdHoc = dataReader.GetOrdinal("IsAdHoc") != -1 && !string.IsNullOrEmpty(dataReader["IsAdHoc"].ToString()) ? dataReader["IsAdHoc"].ToString() == "1" ? true : false : false;
				room.IsOverDue = dataReader.GetOrdinal("IsOverDue") != -1 && !string.IsNullOrEmpty(dataReader["IsOverDue"].ToString()) ? dataReader["IsOverDue"].ToString() == "1" ? true : false : false;
				room.SubBlock = dataReader.GetOrdinal("SubBlockName") != -1 && !string.IsNullOrEmpty(dataReader["SubBlockName"].ToString()) ? dataReader["SubBlockName"].ToString() : string.Empty;
				room.Area = dataReader.GetOrdinal("Area") != -1 && !string.IsNullOrEmpty(dataReader["Area"].ToString()) ? dataReader["Area"].ToString() : string.Empty;
				// A NULL SubBlockId keeps its default and TypeId is still read; if either fails
				// to convert, the rest keep their previous values.
				try {
					room.SubBlockId = string.IsNullOrEmpty(dataReader["SubBlockId"].ToString()) ? room.SubBlockId : System.Convert.ToInt32(dataReader["SubBlockId"].ToString());
					room.TypeId = System.Convert.ToInt32(dataReader["TypeId"].ToString());
				} catch (Exception) {
					//just in case one of them is null
				}
				roomList.Add(room);
			}
            return roomList;
		}
	}
}
