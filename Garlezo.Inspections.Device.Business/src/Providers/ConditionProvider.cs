/*
 * Records each inventory item's condition change per review, and later copies a review's final
 * conditions onto the rooms so they persist beyond it. Writes, deletes and lookups pick the
 * communal or residential tables by room type, and all data access goes through static
 * ConditionConnector calls. PersistConditionData walks a room group: the residential room first,
 * then each communal room listed by the communal room provider, upserting each item's newest
 * condition. The only state held is that provider, used just to list the group's communal rooms.
 */
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.Business.Providers
{
    /// <summary>
    /// Records condition changes per review and copies the final conditions onto the rooms
    /// themselves so later reviews start from them.
    /// </summary>
    public class ConditionProvider : IConditionProvider
    {
        /// <summary>
        /// Used only by PersistConditionData to list the communal rooms that share a residential
        /// room.
        /// </summary>
        private readonly ICommunalRoomProvider communalRoomProvider;

        public ConditionProvider()
        {
            // CommunalRoomProvider builds its own action, charge, inventory, review and task
            // providers, so creating this class creates those too.
            communalRoomProvider = new CommunalRoomProvider();
        }

        public Collection<Condition> GetConditions()
        {
            return ConditionConnector.ConditionGetAll();
        }

        /// <summary>
        /// Any room type other than Communal is written to the residential table.
        /// </summary>
        public void CreateInventoryItemConditionHistory(
            RoomType roomType,
            int roomID,
            System.Guid reviewID,
            int inventoryItemID,
            int oldConditionID,
            int newConditionID)
        {
            if (roomType == RoomType.Communal)
            {
                // These per-review rows are the input that
                // PersistInventoryItemConditionForFutureReviews later reads back by review id.
                ConditionConnector.InsertCommunalReviewInventoryItemConditionNotSynced(
                    roomID,
                    reviewID,
                    inventoryItemID,
                    oldConditionID,
                    newConditionID);
            }
            else
            {
                ConditionConnector.InsertResidentialReviewInventoryItemConditionNotSynced(
                    roomID,
                    reviewID,
                    inventoryItemID,
                    oldConditionID,
                    newConditionID);
            }
        }

        public void DeleteInventoryItemConditionHistory(
            RoomType roomType,
            int roomID,
            System.Guid reviewID,
            int inventoryItemID)
        {
            // Uses the same room-type split as creation, so pass the same room type used when the
            // row was written or the other table is searched.
            if (roomType == RoomType.Communal)
            {
                ConditionConnector.DeleteCommunalReviewInventoryItemCondition(
                    roomID,
                    reviewID,
                    inventoryItemID);
            }
            else
            {
                ConditionConnector.DeleteResidentialReviewInventoryItemCondition(
                    roomID,
                    reviewID,
                    inventoryItemID);
            }
        }

        /// <summary>
        /// Non-communal room types fall through to the residential lookup.
        /// </summary>
        public int GetInventoryItemUpdatedCondition(
            RoomType roomType,
            int roomId,
            System.Guid reviewId,
            int inventoryItemId)
        {
            if (roomType == RoomType.Communal)
            {
                return ConditionConnector.GetCommunalInventoryItemUpdatedCondition(
                    roomId,
                    reviewId,
                    inventoryItemId);
            }

            // Reached for Residential and any other non-Communal room type.
            return ConditionConnector.GetResidentialInventoryItemUpdatedCondition(
                    roomId,
                    reviewId,
                    inventoryItemId);
        }

        public Collection<Condition> GetConditionsByReviewId(System.Guid reviewID)
        {
            return ConditionConnector.GetConditionsByReviewId(reviewID);
        }

        /// <summary>
        /// Residential room first, then every communal room in its room group, all from the same
        /// review.
        /// </summary>
        public void PersistConditionData(System.Guid reviewId, int residentialRoomId)
        {
            PersistInventoryItemConditionForFutureReviews(
                reviewId,
                RoomType.Residential,
                residentialRoomId);

            // If the group has no communal rooms, only the residential room's conditions are
            // persisted.
            var communalRoomsInRoomGroupStubs =
                communalRoomProvider.GetByResidentialRoomId(residentialRoomId);

            foreach (CommunalRoom room in communalRoomsInRoomGroupStubs)
            {
                // Each call reloads every condition in the review and filters it again, so a group
                // with three communal rooms reads the same review four times.
                PersistInventoryItemConditionForFutureReviews(
                    reviewId,
                    RoomType.Communal,
                    room.Id);
            }
        }

        public void SaveConditionNote(InventoryItem item, RoomType roomType, int roomId, string note)
        {
            // The room type is passed through unchanged; choosing a table is left to the
            // connector.
            ConditionConnector.SaveConditionNote(item, roomType, roomId, note);
        }

        public Condition GetByInventoryItemIdRoomId(int inventoryItemId, RoomType roomType, int roomId)
        {
            return ConditionConnector.GetByInventoryItemIdRoomId(inventoryItemId, roomType, roomId);
        }

        public Collection<Condition> GetConditionsForSyncHash(string syncConnectionString)
        {
            // Takes a connection string so the sync fingerprint can be built from the stripped
            // sync copy rather than from the live database.
            return ConditionConnector.GetConditionsForSyncHash(syncConnectionString);
        }

        /// <summary>
        /// Reads every condition recorded in the review and keeps only those for this room, then
        /// upserts each item's new condition: update if one exists, insert otherwise.
        /// </summary>
        private void PersistInventoryItemConditionForFutureReviews(
            System.Guid reviewId,
            RoomType roomType,
            int roomID)
        {
            var conditions = ConditionConnector.GetConditionsByReviewId(reviewId);

            // The split here is inverted compared with the public methods: any room type other
            // than Residential takes the communal branch.
            if (roomType == RoomType.Residential)
            {
                // If a review holds several rows for one item, the last row read wins, because
                // each one overwrites the previous.
                foreach (Condition condition in conditions)
                {
                    // Rows with another residential room id, or rows for communal rooms, are
                    // skipped here. For example, if review rows for room 12 set item 7 to
                    // condition 2 and then to 3, item 7 ends at 3.
                    if (condition.ResidentialRoomID == roomID)
                    {
                        // The existence check runs per row, so a second row for the same item
                        // updates the one just inserted instead of adding another.
                        if (ConditionConnector.ResidentialInventoryItemHasCondition(roomID, condition.InventoryItemID))
                        {
                            ConditionConnector.UpdateResidentialInventoryItemCondition(
                                roomID,
                                condition.InventoryItemID,
                                condition.NewConditionID);
                        }
                        else {
                            ConditionConnector.InsertResidentialInventoryItemCondition(
                                roomID,
                                condition.InventoryItemID,
                                condition.NewConditionID);
                        }

                    }
                }
            }
            else {

                foreach (Condition condition in conditions)
                {
                    // Only rows whose CommunalRoomID matches are used, so residential rows from
                    // the same review are ignored.
                    if (condition.CommunalRoomID == roomID)
                    {
                        if (ConditionConnector.CommunalInventoryItemHasCondition(roomID, condition.InventoryItemID))
                        {
                            ConditionConnector.UpdateCommunalInventoryItemCondition(
                                roomID,
                                condition.InventoryItemID,
                                condition.NewConditionID);
                        }
                        else
                        {
                            ConditionConnector.InsertCommunalInventoryItemCondition(
                                roomID,
                                condition.InventoryItemID,
                                condition.NewConditionID);
                        }

                    }
                }
            }
        }
    }
}
