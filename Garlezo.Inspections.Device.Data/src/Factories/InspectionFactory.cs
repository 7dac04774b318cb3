/*
 * Maps inspection rows from a SQLite reader into Inspection objects and attaches an InspectionType
 * when the row carries one. ParseList reads every remaining row. Parse returns a new Inspection
 * when there are no rows; otherwise it reads them all and returns the first parsed row.
 */
using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;

using System;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Data.Factories
{
    /// <summary>
    /// Turns inspection rows into entities. An empty reader gives a new, empty Inspection.
    /// </summary>
    class InspectionFactory
    {

        public static Inspection Parse(SqliteDataReader dataReader)
        {
            if (dataReader.HasRows == false)
            {
                return new Inspection();
            }

            return ParseList(dataReader)[0];
        }

        public static List<Inspection> ParseList(SqliteDataReader dataReader)
        {
            var inspections = new List<Inspection>();

            while (dataReader.Read() == true)
            {
                // Empty endDate or startDate values stay null instead of becoming a default date,
                // so an unset date can be told apart from a real one. Non-empty values are parsed
                // from their text with Convert.ToDateTime. inspectionId and name are always read.
                var inspection = new Inspection
                {
                    Id = Convert.ToInt32(dataReader["inspectionId"]),
                    EndDate = string.IsNullOrEmpty(dataReader["endDate"].ToString()) ? (DateTime?)null : Convert.ToDateTime(dataReader["endDate"].ToString()),
                    StartDate = string.IsNullOrEmpty(dataReader["startDate"].ToString()) ? (DateTime?)null : Convert.ToDateTime(dataReader["startDate"].ToString()),
                    Name = dataReader["name"].ToString()
                };

                // A type is attached only when the row has a non-empty inspectionTypeId. Otherwise
                // InspectionType keeps its default value.
                if (dataReader.HasColumn("inspectionTypeId") == true && !string.IsNullOrEmpty(dataReader["inspectionTypeId"].ToString()))
                {
                    // inspectionTypeName is read only here, so a query without a type id need not
                    // select it.
                    inspection.InspectionType = new InspectionType
                    {
                        Id = Convert.ToInt32(dataReader["inspectionTypeId"]),
                        Name = dataReader["inspectionTypeName"].ToString()
                    };
                }
                    
                inspections.Add(inspection);
            }

            return inspections;
        }
    }
}
