/*
 * Turns rows from a SQLite reader into AcademicYear entities, reading the columns academicYearId,
 * name, startDate and endDate by name. Parse returns a default-constructed year when the reader
 * has no rows, and otherwise the first row mapped by ParseList.
 */
using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;

using System;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Data.Factories
{
	class AcademicYearFactory
	{
		public static AcademicYear Parse(SqliteDataReader dataReader)
		{
			if (dataReader.HasRows == false)
			{
				return new AcademicYear();
			}

			// ParseList reads every remaining row, so the reader is exhausted after Parse even
			// though only the first entity is kept.
			return ParseList(dataReader)[0];
		}


		public static List<AcademicYear> ParseList(SqliteDataReader dataReader)
		{
			var academicYears = new List<AcademicYear>();

			while (dataReader.Read())
			{
				var academicYear = new AcademicYear
				{
					Id = Convert.ToInt32(dataReader["academicYearId"]),
					Name = Convert.ToString(dataReader["name"]),
					Start = Convert.ToDateTime(dataReader["startDate"]),
					End = Convert.ToDateTime(dataReader["endDate"])
				};

				academicYears.Add(academicYear);
			}

			return academicYears;
		}
	}
}
