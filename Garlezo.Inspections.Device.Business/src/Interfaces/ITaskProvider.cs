/*
 * Declares task operations tied to a review by Guid, with tasks themselves keyed by a Guid taskId.
 * Task here resolves to the domain entity from Domain.Entities, since System.Threading.Tasks is
 * not imported. Communal and residential rooms get separate lookup and existence methods, and list
 * results come back as Collection<Task>.
 */
using System;
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface ITaskProvider
    {
        /// <summary>
        /// Returns a Guid of the kind GetByTaskId, EditTaskForReview and RemoveByTaskId take as
        /// taskId; both item ids are nullable, so a task can be added without them.
        /// </summary>
        Guid AddTaskToReview(Guid reviewId, int? inventoryItemActionId, string description, string title,
            int? taskinventoryItemId, RoomType roomType, int roomID, bool createBackOfficeTask);

        /// <summary>
        /// Takes no room type, room id or action id, so this call has no way to pass new values for
        /// them.
        /// </summary>
        void EditTaskForReview(Guid taskId, Guid reviewId, string description, string title, int? taskInventoryItemID,
            bool createBackOfficeTask);

        /// <summary>
        /// Communal and residential lookups are split into two methods of the same shape instead of
        /// taking a RoomType.
        /// </summary>
        Task GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(int inventoryItemActionId, Guid reviewId,
            int communalRoomId);

        Task GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(int inventoryItemActionId, Guid reviewId,
            int residentialRoomId);

        void RemoveByTaskId(Guid taskId);

        Collection<Task> GetCustomActionByCommunalRoom(Guid reviewId, int roomId, int inspectionId,
            int inspectionTypeId);

        Collection<Task> GetAdhocByReviewAndRoomId(Guid reviewId, RoomType roomType, int roomId);

        Task GetByTaskId(Guid taskId);

        bool CommunalTaskExists(Guid reviewId, int communalRoomId, int inventoryItemActionId);

        Collection<Task> GetMostRecentTasks(int communalRoomId, int inspectionId, Guid lastReviewId);

        bool HasReviewResidentialRoomInventoryItemTask(Guid reviewId, int residentialRoomId, int inventoryItemID);

        bool HasReviewCommunalRoomInventoryItemTask(Guid reviewId, int communalRoomId, int inventoryItemID);

        /// <summary>
        /// As with the review sync hash, the caller supplies the connection string.
        /// </summary>
        Collection<Task> GetAllForSyncHash(string syncConnectionString);

        Collection<Task> GetOutStandingTasks(int communalRoomId, int inspectionTypeId, RoomType roomType);
    }
}
