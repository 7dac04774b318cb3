/*
 * Inserts, updates, lists and deletes condition notes for inventory items by forwarding each call
 * to a connector passed into the constructor, so the data layer can be replaced behind
 * IInventoryItemConditionNoteConnector.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Interfaces;
using System;
using System.Collections.Generic;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class InventoryItemConditionNoteProvider : IInventoryItemConditionNoteProvider
    {
        private readonly IInventoryItemConditionNoteConnector connector;
        /// <summary>
        /// The connector is stored without a null check and every method calls it, so a non-null
        /// connector must be supplied.
        /// </summary>
        public InventoryItemConditionNoteProvider(IInventoryItemConditionNoteConnector connector)
        {
            this.connector = connector;
        }

        public void InsertConditionNote(InventoryItemConditionNote conditionNote)
        {
            connector.InsertConditionNote(conditionNote);
        }

        public void UpdateConditionNote(InventoryItemConditionNote conditionNote)
        {
            connector.UpdateConditionNote(conditionNote);
        }

        public List<InventoryItemConditionNote> GetByRoomRoomTypeAndInventoryItemId(int roomId, RoomType roomType, int inventoryItemId)
        {
            return connector.GetByRoomRoomTypeAndInventoryItemId(roomId, roomType, inventoryItemId);
        }

        public void Delete(Guid conditionNoteId)
        {
            connector.Delete(conditionNoteId);
        }
    }
}
