/*
 * Sends task and charge operations from the business layer to the static TaskConnector and
 * ChargeConnector. The RoomType argument, and for some reads the inspection type id, selects the
 * residential or communal connector method. Filtered reads start from a new empty collection and
 * replace it only when a branch matches, so an unmatched case gives back an empty collection.
 * Removal calls two connectors in a fixed order. The class has no fields, so calls share no state.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Providers
{
    /// <summary>
    /// Provider for review tasks; it routes calls to TaskConnector by room type and removes charges
    /// together with their tasks.
    /// </summary>
    public class TaskProvider : ITaskProvider
    {
        /// <summary>
        /// Every room type except Communal, including any value added later, is stored against the
        /// residential review.
        /// </summary>
        public Guid AddTaskToReview(Guid reviewId, int? inventoryItemActionId, string description, string title, int? taskinventoryItemId, RoomType roomType, int roomID, bool createBackOfficeTask)
        {
            if (roomType != RoomType.Communal)
            {
                // The connector takes title before description, the reverse of this method's
                // parameters, so the two strings swap places here. roomID is passed as the
                // residential room id in this branch and as the communal room id in the else
                // branch.
                return TaskConnector.AddToResidentialReview(reviewId, inventoryItemActionId, title, taskinventoryItemId, description, roomID, createBackOfficeTask);
            }
            else
            {
                return TaskConnector.AddToCommunalRoomReview(reviewId, inventoryItemActionId, title, taskinventoryItemId, description, roomID, createBackOfficeTask);
            }
        }

        public void EditTaskForReview(Guid taskId, Guid reviewId, string description, string title, int? taskInventoryItemID, bool createBackOfficeTask)
        {
            // title again comes before description in the connector call. taskId selects the task,
            // and reviewId is forwarded with it.
            TaskConnector.EditForReview(taskId, reviewId, title, description, taskInventoryItemID, createBackOfficeTask);
        }

        public Garlezo.Inspections.Device.Domain.Entities.Task GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(int inventoryItemActionId, Guid reviewId, int communalRoomId)
        {
            // The lookup uses only the action id, the review id and the communal room id. No
            // inventory item id is passed, whatever the method name suggests.
            return TaskConnector.GetByActionIdReviewIdInventoryItemIdAndCommunalRoomId(inventoryItemActionId, reviewId, communalRoomId);
        }

        public Garlezo.Inspections.Device.Domain.Entities.Task GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(int inventoryItemActionId, Guid reviewId, int residentialRoomId)
        {
            return TaskConnector.GetByActionIdReviewIdInventoryItemIdAndResidentialRoomId(inventoryItemActionId, reviewId, residentialRoomId);
        }

        /// <summary>
        /// The charge is removed before its task so that no charge row is left pointing at a task
        /// that no longer exists.
        /// </summary>
        public void RemoveByTaskId(Guid taskId)
        {
            // The charge is looked up by the task's id. If this call throws, the exception stops
            // the method before the task removal below runs, so the task stays in place.
            ChargeConnector.RemoveChargeEntry(taskId);
            TaskConnector.RemoveByTaskId(taskId);
        }
       
        /// <summary>
        /// An ad hoc inspection (type 3) never loads custom actions and gets an empty collection instead.
        /// </summary>
        public Collection<Garlezo.Inspections.Device.Domain.Entities.Task> GetCustomActionByCommunalRoom(Guid reviewId, int roomId, int inspectionId, int inspectionTypeId)
        {
            Collection<Garlezo.Inspections.Device.Domain.Entities.Task> tasks = new Collection<Domain.Entities.Task>();

            // Any other value, including one with no matching enum member, reaches the connector.
            // For example, an inspectionTypeId of 1 loads tasks for that review, room and
            // inspection. The AdHoc value returns the empty collection created above.
            if (inspectionTypeId != (int)Inspection.InspectionTypes.AdHoc)
            {
                tasks = TaskConnector.GetCustomActionByCommunalRoom(reviewId, roomId, inspectionId);
            }

            return tasks;
        }

        /// <summary>
        /// A room type that is neither residential nor communal gets an empty collection, never
        /// null.
        /// </summary>
        public Collection<Garlezo.Inspections.Device.Domain.Entities.Task> GetAdhocByReviewAndRoomId(Guid reviewId, RoomType roomType, int roomId)
        {
            Collection<Garlezo.Inspections.Device.Domain.Entities.Task> tasks = new Collection<Domain.Entities.Task>();

            if (roomType == RoomType.Residential)
            {
                // roomId is read as a residential room id here and as a communal room id in the
                // next branch, so the same number can point to different rooms depending on
                // roomType.
                tasks = TaskConnector.GetAdhocByReviewIdAndResidentialRoomId(reviewId, roomId);
            }
            else if (roomType == RoomType.Communal)
            {
                tasks = TaskConnector.GetAdhocByReviewIdAndCommunalRoomId(reviewId, roomId);
            }
            return tasks;
        }

        public Garlezo.Inspections.Device.Domain.Entities.Task GetByTaskId(Guid taskId)
        {
            return TaskConnector.GetByTaskId(taskId);
        }

        public bool CommunalTaskExists(Guid reviewId, int communalRoomId, int inventoryItemActionId)
        {
            return TaskConnector.CommunalTaskExists(reviewId, communalRoomId, inventoryItemActionId);
        }

        public Collection<Garlezo.Inspections.Device.Domain.Entities.Task> GetMostRecentTasks(int communalRoomId, int inspectionId, System.Guid lastReviewId)
        {
            // Only a communal room id is accepted. lastReviewId is passed on as given, and this
            // layer does not check it against the room or the inspection.
            return TaskConnector.GetMostRecentTasks(communalRoomId, inspectionId, lastReviewId);
        }

        public bool HasReviewResidentialRoomInventoryItemTask(Guid reviewId, int residentialRoomId, int inventoryItemID)
        {
            // The residential check takes an inventory item id. The communal check below takes an
            // inventory item action id instead, so the two are not interchangeable.
            return TaskConnector.HasReviewResidentialRoomInventoryItemTask(reviewId, residentialRoomId, inventoryItemID);
        }

        public bool HasReviewCommunalRoomInventoryItemTask(Guid reviewId, int communalRoomId, int inventoryItemActionId)
        {
            return TaskConnector.HasReviewCommunalRoomInventoryItemTask(reviewId, communalRoomId, inventoryItemActionId);
        }

        public Collection<Garlezo.Inspections.Device.Domain.Entities.Task> GetAllForSyncHash(string syncConnectionString)
        {
            return TaskConnector.GetAllForSyncHash(syncConnectionString);
        }
        /// <summary>
        /// Outstanding tasks are loaded only for inspection type 2; every other type gets an empty
        /// collection.
        /// </summary>
        public Collection<Garlezo.Inspections.Device.Domain.Entities.Task> GetOutStandingTasks(int roomid, int inspectionTypeId, RoomType roomType)
        {
            Collection<Garlezo.Inspections.Device.Domain.Entities.Task> tasks = new Collection<Domain.Entities.Task>();

            // Both tests must pass for tasks to load. For example, type 2 with a Communal room
            // reads that room's outstanding tasks, while type 2 with any room type other than
            // Residential or Communal keeps the empty collection.
            if (inspectionTypeId == 2)
            {
                if (roomType== RoomType.Residential)
                {
                    tasks = TaskConnector.GetResidentialRoomOutStandingTasks(roomid);
                }
                else if (roomType == RoomType.Communal)
                {
                    tasks = TaskConnector.GetCommunalRoomOutStandingTasks(roomid);
                }
            }
            return tasks;
        }
    }
}
