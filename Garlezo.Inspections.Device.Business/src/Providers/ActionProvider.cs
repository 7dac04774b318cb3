/*
 * Gives access to inventory-item actions through IActionProvider, each method forwarding its
 * arguments unchanged to the static ActionConnector and returning its result; no state is kept
 * between calls.
 */
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class ActionProvider : IActionProvider
    {
        public InventoryItemAction GetById(int inventoryItemActionId)
        {
            return ActionConnector.GetById(inventoryItemActionId);
        }

        public Collection<InventoryItemAction> GetByResidentialRoomId(int residentialRoomId)
        {
            return ActionConnector.GetByResidentialRoomId(residentialRoomId);
        }

        public Collection<InventoryItemAction> GetByCommunalRoomId(int communalRoomId)
        {
            return ActionConnector.GetByCommunalRoomId(communalRoomId);
        }

        public Collection<InventoryItemAction> GetByInventoryItemId(int inventoryItemId)
        {
            return ActionConnector.GetByInventoryItemId(inventoryItemId);
        }

        /// <summary>
        /// The new action's id comes from the caller, not from the connector, and no check for an
        /// existing action with that id is made here.
        /// </summary>
        public void CreateCustomAction(
            string actionName,
            int inventoryItemId,
            int inventoryItemActionId)
        {
            ActionConnector.CreateCustomAction(
                actionName,
                inventoryItemId,
                inventoryItemActionId);
        }

        /// <summary>
        /// Returns the connector's highest action id as is.
        /// </summary>
        public int GetMaxId()
        {
            return ActionConnector.GetMaxId();
        }

    }
}
