/*
 * Loads a communal room with its actions and inventory items and, on the first load for a review,
 * carries tasks and charges over from the last review done in the room group. GetById reads the
 * room, attaches its actions, optionally copies tasks, then attaches inventory items counted
 * against the current and last reviews. The copying uses the action, task, charge and review
 * providers that the constructor creates directly.
 */
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class CommunalRoomProvider : ICommunalRoomProvider
    {
        private readonly IActionProvider actionProvider;
        private readonly IChargeProvider chargeProvider;
        private readonly IInventoryItemProvider inventoryItemProvider;
        private readonly IReviewProvider reviewProvider;
        private readonly ITaskProvider taskProvider;

        /// <summary>
        /// Builds concrete providers itself, so these dependencies cannot be swapped through the
        /// constructor.
        /// </summary>
        public CommunalRoomProvider()
        {
            actionProvider = new ActionProvider();
            chargeProvider = new ChargeProvider();
            inventoryItemProvider = new InventoryItemProvider();
            reviewProvider = new ReviewProvider();
            taskProvider = new TaskProvider();
        }

        public Collection<CommunalRoom> GetByResidentialRoomId(int residentialRoomId)
        {
            return CommunalRoomConnector.GetByResidentialRoomId(residentialRoomId);
        }

        /// <summary>
        /// Both room ids go to the connector lookup; residentialRoomId and inspectionId also locate
        /// the last review in the room group; reviewId receives the copied tasks; lastReviewId is
        /// used only for the inventory item counts.
        /// </summary>
        public CommunalRoom GetById(
            int communalRoomId,
            int residentialRoomId,
            int inspectionId,
            bool isFirstTimeLoad,
            System.Guid reviewId,
            System.Guid lastReviewId)
        {
            var communalRoom = CommunalRoomConnector.CommunalRoomGetById(communalRoomId, residentialRoomId);

            communalRoom.Actions = actionProvider.GetByCommunalRoomId(communalRoom.Id);

            // Copying happens only when isFirstTimeLoad is true, so a load with it false adds no
            // tasks or charges.
            if (isFirstTimeLoad == true)
            {
                // Copy *only* the last tasks from the review that was performed last on this Room Group
                var lastReviewInRoomGroup = reviewProvider.GetLastReviewInRoomGroup(residentialRoomId, inspectionId);

                var lastActiveTasks = taskProvider.GetMostRecentTasks(communalRoom.Id, inspectionId, lastReviewInRoomGroup.Id);

                foreach (Task task in lastActiveTasks)
                {
                    // Tasks with action id 0 or -1 are skipped here; -1 marks ad hoc tasks, which
                    // the second loop copies. A task is added only if the current review has no
                    // communal task yet for this room and action, so the same action is not copied
                    // twice.
                    if (task.InventoryItemActionId != 0 && task.InventoryItemActionId != -1)
                        if (taskProvider.CommunalTaskExists(reviewId, communalRoomId, task.InventoryItemActionId) == false)
                        {
                            System.Guid taskId = taskProvider.AddTaskToReview
                            (
                                reviewId,
                                task.InventoryItemActionId,
                                task.Description,
                                task.Title,
                                task.InventoryItemID,
                                RoomType.Communal,
                                communalRoomId,
                                true
                            );
                            // An amount of -1 means the source task carried no charge, so none is
                            // created; otherwise the new charge keeps the source title,
                            // description, amount and quantity.
                            if (task.Amount != -1)
                                chargeProvider.CreateChargeEntry(taskId, task.Title, task.Description, task.Amount, task.Quantity, reviewId);
                        }
                }

                // Ad hoc tasks come back as stubs, so each one is reloaded by id before its
                // details are copied.
                var taskStubs = taskProvider.GetAdhocByReviewAndRoomId(lastReviewInRoomGroup.Id, RoomType.Communal, communalRoomId);
                var adhocTaskExists = taskProvider.CommunalTaskExists(reviewId, communalRoomId, -1);

                foreach (Task task in taskStubs)
                {
                    Task fullTaskDetails = taskProvider.GetByTaskId(task.Id);
                    // The existence check uses action id -1 for the whole room and is made before
                    // the copy, so every ad hoc task is copied unless this review already had one.
                    if (adhocTaskExists == false)
                    {
                        System.Guid taskId = taskProvider.AddTaskToReview
                        (
                            reviewId,
                            -1,
                            fullTaskDetails.Description,
                            fullTaskDetails.Title,
                            fullTaskDetails.InventoryItemID,
                            RoomType.Communal,
                            communalRoomId,
                            true
                        );
                        // Ad hoc charges are created with a quantity of 1, whatever quantity the
                        // source task held.
                        if (fullTaskDetails.Amount != -1)
                            chargeProvider.CreateChargeEntry(taskId, fullTaskDetails.Title, fullTaskDetails.Description, fullTaskDetails.Amount, 1, reviewId);
                    }
                }
            }

            // Runs on every load, after any copying, pairing the current review with lastReviewId
            // for the usage counts.
            communalRoom.InventoryItems = inventoryItemProvider.GetByRoomIdAndReviewIdWithNumberUsed(
                communalRoomId,
                RoomType.Communal,
                reviewId,
                lastReviewId
                );

            return communalRoom;
        }
    }
}
