/*
 * Maps SQLite reader rows onto CommunalRoom entities in two shapes: ParseList fills the id, name,
 * room group and residential room, while ParseBasicList reads only CommunalRoomID and Name. Parse
 * and ParseBasic return a new empty CommunalRoom when the reader has no rows, and otherwise the
 * first mapped row after reading through the whole result.
 */
using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;

using System;
using System.Collections.ObjectModel;
using System.Data.Common;

namespace Garlezo.Inspections.Device.Data.Factories
{
	public class CommunalRoomFactory
	{
		public static CommunalRoom Parse(SqliteDataReader dataReader)
		{
			if (dataReader.HasRows == false)
			{
				return new CommunalRoom();
			}

			return ParseList(dataReader)[0];
		}
		public static Collection<CommunalRoom> ParseList(SqliteDataReader dataReader)
		{
			var communalRooms = new Collection<CommunalRoom>();

			while (dataReader.Read())
			{
				// ResidentialRoomID is set to -1 when GetOrdinal returns -1 for that column.
				var communalRoom = new CommunalRoom
				{
					Id = Convert.ToInt32(dataReader["CommunalRoomID"]),
					Name = Convert.ToString(dataReader["Name"]),
					RoomGroupID = Convert.ToInt32(dataReader["RoomGroupID"]),
					ResidentialRoomID = (dataReader.GetOrdinal("ResidentialRoomID") != -1 ? Convert.ToInt32(dataReader["ResidentialRoomID"]) : -1)
					
				};
				communalRooms.Add(communalRoom);
			}

			return communalRooms;
		}
		
		public static CommunalRoom ParseBasic(SqliteDataReader dataReader)
		{
			if (dataReader.HasRows == false)
			{
				return new CommunalRoom();
			}


   
			return ParseBasicList(dataReader)[0];
		}
		/// <summary>
		/// Leaves RoomGroupID and ResidentialRoomID at their defaults, so the query needs to return
		/// only CommunalRoomID and Name.
		/// </summary>
		public static Collection<CommunalRoom> ParseBasicList(SqliteDataReader dataReader)
		{
			var communalRooms = new Collection<CommunalRoom>();

			while (dataReader.Read())
			{
				var communalRoom = new CommunalRoom
				{
					Id = Convert.ToInt32(dataReader["CommunalRoomID"]),
					Name = Convert.ToString(dataReader["Name"]),
					
				};
				communalRooms.Add(communalRoom);
			}

			return communalRooms;
		}
	}
}
