/*
 * Declares room lookups by int room id, and filtered room lists where each List<Room> method takes
 * a string filter.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IRoomProvider
    {
        Room GetById(int roomId);

        List<Room> GetForAdHocInspectionFiltered(string filter);

        /// <summary>
        /// Returns a count and needs both a residential and a communal room id rather than a single
        /// room id.
        /// </summary>
        int GetNumberOfRoomsInCommunalRoomGroup(int residentialRoomId, int communalRoomId);

        List<Room> GetDueInspections(string filter);

        List<Room> GetOverdueInspections(string filter);

        List<Room> GetDuePreArrivalInspections(string filter);

        Room GetRoomOnlyById(int roomId);

        List<Room> GetDonePreArrivalInspections(string filter);

        List<Room> GetOpenPreArrivalInspections(string filter);
    }
}
