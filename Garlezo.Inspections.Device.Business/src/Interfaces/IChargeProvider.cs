/*
 * Declares creating, editing and finding charge entries. Create and edit take the same task id,
 * title, description, amount, quantity and review id. Single-charge lookups pair an action id with
 * a review id, optionally narrowed to a residential or communal room id.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IChargeProvider
    {
        void CreateChargeEntry(Guid taskId, string title, string description, decimal amount, int quantity, Guid reviewId);

        Charge GetByActionIdAndReviewId(int inventoryItemActionId, System.Guid reviewId);

        Charge GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(int inventoryItemActionId, System.Guid reviewId, int residentialRoomId);

        Charge GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(int inventoryItemActionId, System.Guid reviewId, int communalRoomId);

        void EditChargeEntry(Guid taskId, string title, string description, decimal amount, int quantity, Guid reviewId);

        Collection<Charge> GetChargesByReviewIdAndResidentialRoomID(Guid reviewID, int residentialRoomId, int inspectionId, int inspectionTypeId);

        /// <summary>
        /// Unlike the other members, this takes an explicit connection string and returns
        /// ChargeBasicDetails rather than Charge.
        /// </summary>
        Collection<ChargeBasicDetails> GetAllForSyncHash(string connectionString);
    }
}
