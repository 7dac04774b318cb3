/*
 * Serves room queries by passing each call unchanged to the static RoomConnector, with no logic or
 * caching added here. The filter-taking members return room lists for ad hoc inspection and for
 * due, overdue and pre-arrival states (due, done and open). The filter string goes to the
 * connector as given, and its meaning is set there.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Providers
{
    /// <summary>
    /// Keeps no fields; every member is a one-line call to the connector, so results depend
    /// entirely on RoomConnector.
    /// </summary>
    public class RoomProvider : IRoomProvider
    {
        public Room GetById(int roomId)
        {
            return RoomConnector.GetById(roomId);
        }

        /// <summary>
        /// Needs both a residential and a communal room id and returns the connector's int count
        /// for that group.
        /// </summary>
        public int GetNumberOfRoomsInCommunalRoomGroup(int residentialRoomId, int communalRoomId)
        {
            return RoomConnector.GetNumberOfRoomsInCommunalRoomGroup(residentialRoomId, communalRoomId);
        }

        /// <summary>
        /// Rooms offered for ad hoc inspection, narrowed by the caller's filter text.
        /// </summary>
        public List<Room> GetForAdHocInspectionFiltered(string filter)
        {
            return RoomConnector.GetForAdHocInspectionFiltered(filter);
        }

        public List<Room> GetDueInspections(string filter)
        {
            return RoomConnector.GetDueInspections(filter);
        }

        public List<Room> GetOverdueInspections(string filter)
        {
            return RoomConnector.GetOverdueInspections(filter);
        }

        public List<Room> GetDuePreArrivalInspections(string filter)
        {
            return RoomConnector.GetDuePreArrivalInspections(filter);
        }

        /// <summary>
        /// Sits beside GetById; which related data each of the two loads is decided inside
        /// RoomConnector.
        /// </summary>
        public Room GetRoomOnlyById(int roomId)
        {
            return RoomConnector.GetRoomOnlyById(roomId);
        }

        public List<Room> GetDonePreArrivalInspections(string filter)
        {
            return RoomConnector.GetDonePreArrivalInspections(filter);
        }

        public List<Room> GetOpenPreArrivalInspections(string filter)
        {
            return RoomConnector.GetOpenPreArrivalInspections(filter);
        }

    }
}
