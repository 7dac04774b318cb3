/*
 * Builds the list of inventory items a room shows during an inspection, passing every database
 * read to the static InventoryItemConnector. GetByRoomIdAndReviewId is the core: it loads the
 * room's full item list and, when the review has rows for that room, copies each matching review
 * row's condition onto the room item. GetByRoomIdAndReviewIdWithNumberUsed calls it and builds new
 * item objects whose names get a numbering suffix from the connector. GetInventoryItemNumberInRoom
 * works out the room type from which id is positive before asking the connector for that suffix.
 * The class keeps no fields.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class InventoryItemProvider : IInventoryItemProvider
    {
        /// <summary>
        /// Returns every item in the room, taking ConditionID from the review rows wherever an item
        /// id matches. Communal rooms use the communal connector calls, and every other RoomType
        /// value falls through to the residential branch. Example: room items 1, 2 and 3 plus one
        /// review row for item 2 with condition 5 give items 1, 2 and 3, with item 2 showing
        /// condition 5.
        /// </summary>
        public Collection<InventoryItem> GetByRoomIdAndReviewId(int roomId, RoomType roomType, Guid currentReviewId, Guid previousReviewId)
        {
            // Filled only in the merge branches; the else branches replace it with the connector's
            // own collection.
            Collection<InventoryItem> inventoryItems = new Collection<InventoryItem>();

            // is room communal
            if (roomType == RoomType.Communal)
            {
                // get inventory items for current review
                Collection<InventoryItem> communalInventoryItemsForReview = InventoryItemConnector.GetByCommunalRoomIdAndReview(roomId, currentReviewId, previousReviewId);
                // Merge only when the review has rows for this room; with none there is nothing to
                // override, so the plain room list is returned.
                if (communalInventoryItemsForReview.Count > 0)
                {
                    // get all inventory items for room
                    Collection<InventoryItem> communalInventoryItems = InventoryItemConnector.GetByCommunalRoomId(roomId);

                    // for all communal inventory items
                    for (int i = 0; i < communalInventoryItems.Count; i++)
                    {
                        // Each room item is added exactly once and in the room list's order.
                        // Review rows for items not in the room are ignored. If several review
                        // rows share an item id, the last one wins because the loop keeps
                        // overwriting.
                        InventoryItem inventoryItemToAdd = communalInventoryItems[i];
                        // for all communal inventory items for review
                        foreach (InventoryItem communalInventoryItem in communalInventoryItemsForReview)
                        {
                            // check if inventory item matches
                            if (communalInventoryItem.InventoryItemID == communalInventoryItems[i].InventoryItemID)
                            {
                                // override condition - the task overrides this condition for display purposes
                                inventoryItemToAdd.ConditionID = communalInventoryItem.ConditionID;
                            }
                        }
                        //add to the collection
                        inventoryItems.Add(inventoryItemToAdd);
                    }
                }
                else
                {
                    // just return the inventory items for the room
                    inventoryItems = InventoryItemConnector.GetByCommunalRoomId(roomId);
                }
            }
            else
            {
                // get inventory items for current room review
                Collection<InventoryItem> residentialInventoryItemsForReview = InventoryItemConnector.GetByResidentialRoomIdAndReview(roomId, currentReviewId, previousReviewId);
                // Same merge as the communal branch, but using the residential queries.
                if (residentialInventoryItemsForReview.Count > 0)
                {
                    // get all inventory items for room
                    Collection<InventoryItem> residentialInventoryItems = InventoryItemConnector.GetByResidentialRoomId(roomId);

                    // for all residential inventory items
                    for (int i = 0; i < residentialInventoryItems.Count; i++)
                    {
                        // As above, review rows only change ConditionID and never add or remove
                        // items.
                        InventoryItem inventoryItemToAdd = residentialInventoryItems[i];
                        // for all residential inventory items for review
                        foreach (InventoryItem residentialInventoryItem in residentialInventoryItemsForReview)
                        {
                            // check if inventory item matches
                            if (residentialInventoryItem.InventoryItemID == residentialInventoryItems[i].InventoryItemID)
                            {
                                // override condition - the task overrides this condition for display purposes
                                inventoryItemToAdd.ConditionID = residentialInventoryItem.ConditionID;
                            }
                        }
                        //add to the collection
                        inventoryItems.Add(inventoryItemToAdd);
                    }
                }
                else
                {
                    // just return the inventory items for the room
                    inventoryItems = InventoryItemConnector.GetByResidentialRoomId(roomId);
                }
            }

            // Items come back in the order of the room list, or of the connector's list when no
            // merge happened.
            return inventoryItems;
        }

        /// <summary>
        /// Plain read with no review merge, so conditions are exactly as the connector returns
        /// them.
        /// </summary>
        public Collection<InventoryItem> GetByResidentialRoomId(int roomId)
        {
            return InventoryItemConnector.GetByResidentialRoomId(roomId);
        }

        /// <summary>
        /// Communal counterpart of the residential read, also with no review merge.
        /// </summary>
        public Collection<InventoryItem> GetByCommunalRoomId(int roomId)
        {
            return InventoryItemConnector.GetByCommunalRoomId(roomId);
        }

        /// <summary>
        /// Builds fresh InventoryItem objects instead of changing the merged ones. Only the
        /// properties listed in the initializer are copied, so any other property keeps its default
        /// in the result.
        /// </summary>
        public Collection<InventoryItem> GetByRoomIdAndReviewIdWithNumberUsed(int roomId, RoomType roomType, Guid currentReviewId, Guid previousReviewId)
        {
            Collection<InventoryItem> items = GetByRoomIdAndReviewId(roomId, roomType, currentReviewId, previousReviewId);

            Collection<InventoryItem> result = new Collection<InventoryItem>();
            // One connector call per item for the name suffix, so the number of queries grows with
            // the item count.
            foreach(InventoryItem item in items)
            {
                // The trailing true passed to GetNumberInRoomString differs from the false in
                // GetInventoryItemNumberInRoom; what the flag does is decided inside the
                // connector.
                InventoryItem addItem = new InventoryItem
                {
                    InventoryItemActionId = item.InventoryItemActionId,
                    ConditionID = item.ConditionID,
                    Description = item.Description,
                    InventoryItemID = item.InventoryItemID,
                    InventoryTemplateItemID = item.InventoryTemplateItemID,
                    Name = item.Name + InventoryItemConnector.GetNumberInRoomString(roomId, item.InventoryTemplateItemID, item.InventoryItemID, item.Name, true),
                    OriginalConditionID = item.OriginalConditionID,
                    TaskId = item.TaskId
                };
                result.Add(addItem);
            }
            return result;
        }

        public string GetInventoryItemNumberInRoom(int residentialRoomId, int communalRoomId, int inventoryItemId)
        {
            // A positive residential id wins; otherwise the communal id is used. For example, (12,
            // 7) selects residential room 12 and (0, 7) selects communal room 7.
            int roomId = (residentialRoomId > 0) ? residentialRoomId : communalRoomId;
            // Uses the same test as the line above, so roomId and roomType always describe the
            // same kind of room.
            RoomType roomType = (residentialRoomId > 0) ? Domain.Enums.RoomType.Residential : Domain.Enums.RoomType.Communal;
            // The template item id and item name come from this lookup, not from the caller.
            InventoryTemplateItem item = InventoryItemConnector.GetTemplateId(roomId, roomType, inventoryItemId);

            // Passes false where GetByRoomIdAndReviewIdWithNumberUsed passes true, and returns
            // only the suffix string, not the item name.
            return InventoryItemConnector.GetNumberInRoomString(roomId, item.TemplateItemId, inventoryItemId, item.InventoryItemName, false);
        }
    }
}
