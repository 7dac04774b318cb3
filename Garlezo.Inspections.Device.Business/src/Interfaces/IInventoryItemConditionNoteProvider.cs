/*
 * Declares insert, update and delete of inventory item condition notes, and reading every note for
 * one item in one room. RoomType says how roomId is read, and deletion takes the note's Guid id.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IInventoryItemConditionNoteProvider
    {
        void InsertConditionNote(InventoryItemConditionNote conditionNote);

        void UpdateConditionNote(InventoryItemConditionNote conditionNote);

        List<InventoryItemConditionNote> GetByRoomRoomTypeAndInventoryItemId(int roomId, RoomType roomType, int inventoryItemId);

        void Delete(Guid conditionNoteId);
    }
}
