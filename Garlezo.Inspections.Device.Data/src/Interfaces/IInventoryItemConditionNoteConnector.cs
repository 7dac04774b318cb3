/*
 * Declares the data operations for condition notes on inventory items: insert, update, delete by
 * Guid, and lookup by room id, room type and inventory item id together.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Data.Interfaces
{
    public interface IInventoryItemConditionNoteConnector
    {
        void InsertConditionNote(InventoryItemConditionNote conditionNote);

        void UpdateConditionNote(InventoryItemConditionNote conditionNote);

        List<InventoryItemConditionNote> GetByRoomRoomTypeAndInventoryItemId(int roomId, RoomType roomType, int inventoryItemId);

        void Delete(Guid conditionNoteId);

    }
}
