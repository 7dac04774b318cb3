/*
 * Fetches inspection records and lists through the static InspectionConnector, keyed by academic
 * year, room or allocation. Only GetInspectionByAcademicYearAndDate makes a choice of its own,
 * picking between two connector queries by its adhoc flag.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class InspectionProvider : IInspectionProvider
    {
        public Inspection GetByID(int inspectionID)
        {
            return InspectionConnector.GetById(inspectionID);
        }

        /// <summary>
        /// When adhoc is false the not-adhoc query runs; when true the general query runs, with the
        /// same academic year id passed to either.
        /// </summary>
        public List<Inspection> GetInspectionByAcademicYearAndDate(int academicYearId, bool adhoc)
        {
            if (!adhoc)
            {
                return InspectionConnector.GetInspectionByAcademicYearAndDateNotAdhoc(academicYearId);
            }

            return InspectionConnector.GetInspectionByAcademicYearAndDate(academicYearId);
        }

        public List<Inspection> GetPreviousInspectionsByAcademicYearAndInspections(int academicYearId)
        {
            return InspectionConnector.GetPreviousInspectionsByAcademicYearAndInspections(academicYearId);
        }
        
        public List<Inspection> GetAdhocInspectionsByAcademicYear(int academicYearId)
        {
            return InspectionConnector.GetAdhocInspectionsByAcademicYear(academicYearId);
        }

        public List<Inspection> GetInspectionsForAdhoc(Room room)
        {
            return InspectionConnector.GetInspectionsForAdhoc(room);
        }

        /// <summary>
        /// Takes no arguments, so the connector decides the result from stored data alone.
        /// </summary>
        public bool IsValidPreArrivalInspection()
        {
            return InspectionConnector.IsValidPreArrivalInspection();
        }

        public List<InspectionToDo> GetInspectionToDoByAllocationId(int allocationId)
        {
            return InspectionConnector.GetInspectionToDoByAllocationId(allocationId);
        }
    }
}
