/*
 * Declares condition lookups and the tracking of per-item condition changes within a review. A
 * change is keyed by room type, room id, review id and inventory item id. The create, delete and
 * read members must be given the same four values to address one history record.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IConditionProvider
    {
        Collection<Condition> GetConditions();

        /// <summary>
        /// Stores both the old and the new condition id, so the value from before the change is
        /// kept alongside the new one.
        /// </summary>
        void CreateInventoryItemConditionHistory(RoomType roomType, int roomID, Guid reviewID, int inventoryItemID, int oldConditionID, int newConditionID);

        void DeleteInventoryItemConditionHistory(RoomType roomType, int roomID, Guid reviewID, int inventoryItemID);

        int GetInventoryItemUpdatedCondition(Domain.Enums.RoomType roomType, int roomId, Guid reviewId, int inventoryItemId);

        Collection<Condition> GetConditionsByReviewId(Guid reviewID);

        void PersistConditionData(Guid reviewId, int residentialRoomId);

        void SaveConditionNote(InventoryItem item, Domain.Enums.RoomType roomType, int roomId, string note);

        Condition GetByInventoryItemIdRoomId(int inventoryItemId, RoomType roomType, int roomId);

        /// <summary>
        /// Like the other sync-hash reads, this takes an explicit connection string.
        /// </summary>
        Collection<Condition> GetConditionsForSyncHash(string syncConnectionString);

    }
}
