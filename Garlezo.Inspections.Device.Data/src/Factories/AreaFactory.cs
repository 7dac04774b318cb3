/*
 * Maps area rows from a SQLite reader into Area objects. Parse reads every row through ParseList
 * and keeps only the first.
 */
using System;
using System.Collections.Generic;


using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;


namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Turns area rows into entities. An empty reader gives a new, empty Area.
	/// </summary>
	static class AreaFactory
	{
		public static Area Parse(SqliteDataReader dataReader)
		{
			if (dataReader.HasRows == false)
			{
				return new Area();
			}

			return ParseList(dataReader)[0];
		}

		public static List<Area> ParseList(SqliteDataReader dataReader)
		{
			var areas = new List<Area>();

			while (dataReader.Read())
			{
				// Every column is required: areaId, Name and siteId are converted directly, with
				// no default for null values.
				var area = new Area
				{
					Id = Convert.ToInt32(dataReader["areaId"]),
					Name = Convert.ToString(dataReader["Name"]),
					SiteId = Convert.ToInt32(dataReader["siteId"])
				};

				areas.Add(area);
			}

			return areas;
		}
	}
}
