/*
 * Declares inspection lookups by id, by academic year (by date with an ad hoc flag, previous ones,
 * or ad hoc only) and for a room. Also declares a pre-arrival validity check and the to-do items
 * for an allocation id.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IInspectionProvider
    {
        Inspection GetByID(int inspectionID);

        List<Inspection> GetInspectionByAcademicYearAndDate(int academicYearId, bool adhoc);

        List<Inspection> GetPreviousInspectionsByAcademicYearAndInspections(int academicYearId);

        List<Inspection> GetAdhocInspectionsByAcademicYear(int academicYearId);

        List<Inspection> GetInspectionsForAdhoc(Room room);

        bool IsValidPreArrivalInspection();

        List<InspectionToDo> GetInspectionToDoByAllocationId(int allocationId);
    }
}
