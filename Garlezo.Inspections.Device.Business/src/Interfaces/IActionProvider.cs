/*
 * Declares lookups of inventory item actions by their own id, by residential or communal room, or
 * by inventory item, plus creating a custom action and reading the highest action id in use.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IActionProvider
    {
        InventoryItemAction GetById(int inventoryItemActionId);

        Collection<InventoryItemAction> GetByResidentialRoomId(int residentialRoomId);

        Collection<InventoryItemAction> GetByCommunalRoomId(int communalRoomId);

        Collection<InventoryItemAction> GetByInventoryItemId(int inventoryItemId);

        void CreateCustomAction(string actionName, int inventoryItemId, int inventoryItemActionId);

        int GetMaxId();
    }
}
