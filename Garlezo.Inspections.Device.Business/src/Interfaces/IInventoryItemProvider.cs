/*
 * Declares inventory item reads for a room: plain reads by residential or communal room id, or
 * reads merged with review data by room type and current and previous review ids. The
 * WithNumberUsed variant returns items whose names carry a numbering suffix.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IInventoryItemProvider
    {
        Collection<InventoryItem> GetByRoomIdAndReviewId(int roomId, Domain.Enums.RoomType roomType, Guid currentReviewId, Guid previousReviewId);

        Collection<InventoryItem> GetByResidentialRoomId(int roomId);

        Collection<InventoryItem> GetByCommunalRoomId(int roomId);

        Collection<Domain.Entities.InventoryItem> GetByRoomIdAndReviewIdWithNumberUsed(int roomId, Domain.Enums.RoomType roomType, Guid currentReviewId, Guid previousReviewId);

        /// <summary>
        /// A positive residentialRoomId selects a residential room; otherwise communalRoomId is
        /// used.
        /// </summary>
        string GetInventoryItemNumberInRoom(int residentialRoomId, int communalRoomId, int inventoryItemId);
    }
}
