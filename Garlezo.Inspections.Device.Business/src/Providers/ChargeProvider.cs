/*
 * Manages charge records tied to a task and a review, delegating reads and writes to the static
 * ChargeConnector. Only EditChargeEntry adds logic of its own: it checks whether a charge already
 * exists for the task and review, then either updates or inserts, so callers can use it for both
 * cases.
 */
using System;
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class ChargeProvider: IChargeProvider
    {
        public void CreateChargeEntry(Guid taskId, string title, string description, decimal amount, int quantity, Guid reviewId)
        {
            ChargeConnector.CreateChargeEntry(taskId, title, description, amount, quantity, reviewId);
        }

        public Charge GetByActionIdAndReviewId(int inventoryItemActionId, Guid reviewId)
        {
            return ChargeConnector.GetByActionIdAndReviewId(inventoryItemActionId, reviewId);
        }

        public Charge GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(int inventoryItemActionId, Guid reviewId, int residentialRoomId)
        {
            return ChargeConnector.GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(inventoryItemActionId, reviewId, residentialRoomId);
        }

        public Charge GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(int inventoryItemActionId, Guid reviewId, int communalRoomId)
        {
            return ChargeConnector.GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(inventoryItemActionId, reviewId, communalRoomId);
        }

        /// <summary>
        /// Works as insert-or-update keyed on task id and review id: a task with no charge yet in
        /// that review gets a new entry with these values, and a second call with the same pair
        /// edits that entry instead. The check and the write are separate connector calls.
        /// </summary>
        public void EditChargeEntry(Guid taskId, string title, string description, decimal amount, int quantity, Guid reviewId)
        {
            if (ChargeConnector.HasChargeEntry(taskId, reviewId))
            {
                ChargeConnector.EditChargeEntry(taskId, title, description, amount, quantity, reviewId);
            }
            else
            {
                ChargeConnector.CreateChargeEntry(taskId, title, description, amount, quantity, reviewId);
            }
        }

        public Collection<Charge> GetChargesByReviewIdAndResidentialRoomID(Guid reviewID, int residentialRoomId, int inspectionId, int inspectionTypeId)
        {
            return ChargeConnector.GetChargesByReviewIdAndResidentialRoomID(reviewID, residentialRoomId, inspectionId, inspectionTypeId);
        }

        /// <summary>
        /// Reads from the database named by the given connection string, which DatabaseProvider
        /// points at the sync copy when building its hash.
        /// </summary>
        public Collection<ChargeBasicDetails> GetAllForSyncHash(string syncConnectionString)
        {
            return ChargeConnector.GetAllForSyncHash(syncConnectionString);
        }
    }
}
