/*
 * Maps to-do rows from a SQLite reader into InspectionToDo objects. Parse returns a new
 * InspectionToDo when there are no rows; otherwise it reads them all through ParseList and returns
 * the first.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;
using System;

namespace Garlezo.Inspections.Device.Data.Factories
{
	/// <summary>
	/// Turns to-do rows into InspectionToDo entities. An empty reader gives a new, empty
	/// InspectionToDo.
	/// </summary>
	public class InspectionToDoFactory
	{
		public static InspectionToDo Parse(SqliteDataReader dataReader)
        {
            if (dataReader.HasRows == false)
            {
				return new InspectionToDo();
            }

            return ParseList(dataReader)[0];
        }

        public static List<InspectionToDo> ParseList(SqliteDataReader dataReader)
        {
			var inspectionToDos = new List<InspectionToDo>();

            while (dataReader.Read() == true)
            {
				// Id is taken from the inspectionId column. All four columns are converted
				// directly with no null handling, so each must be present and non-null in every
				// row.
				var inspectionToDo = new InspectionToDo
                {
                    Id = Convert.ToInt32(dataReader["inspectionId"]),
                    ResidentialRoomId = Convert.ToInt32(dataReader["ResidentialRoomId"]),
                    AcademicYearId = Convert.ToInt32(dataReader["AcademicYearId"]),
                    AllocationId = Convert.ToInt32(dataReader["AllocationId"]),
                };

                inspectionToDos.Add(inspectionToDo);
            }
			return inspectionToDos;
        }
    }
}
