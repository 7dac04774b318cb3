/*
 * Declares listing the communal rooms linked to a residential room, and fetching one communal room
 * by room, inspection, current and last review ids and a first-load flag.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface ICommunalRoomProvider
    {
        Collection<CommunalRoom> GetByResidentialRoomId(int residentialRoomId);

        CommunalRoom GetById(int communalRoomId, int residentialRoomId, int inspectionId, bool isFirstTimeLoad, System.Guid reviewId, System.Guid lastReviewId);
    }
}
