/*
 * Builds three SQLite query strings for tasks, each assembled with a StringBuilder on first access
 * and cached in a static field for later reads. GetMostRecentTasks lists the open tasks of a given
 * review for one communal room, joining optional action, charge and room-link data. The other two
 * fetch the task and charge for one inventory item action in a review, scoped to a communal or a
 * residential room. Callers bind the named parameters each query uses: @CommunalRoomId or
 * @ResidentialRoomId, plus @LastReviewId, or @inventoryItemActionId with @ReviewID.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace Garlezo.Inspections.Device.Data.Scripts
{
	static class ScriptResources
	{
		
		/// <summary>
		/// Cache for the built query; null until the getter first runs, after which the getter
		/// returns it without rebuilding.
		/// </summary>
		static string getMostRecentTasks;			
		internal static string GetMostRecentTasks{
			get { 
				if (string.IsNullOrEmpty (getMostRecentTasks)) {
					var sb = new System.Text.StringBuilder ();
					sb.AppendLine ("SELECT");
					sb.AppendLine ("    T.taskId AS TaskID,");
					sb.AppendLine ("    T.name AS TaskName,");
					sb.AppendLine ("    T.description AS TaskDescription,");
					sb.AppendLine ("    A.name AS ActionName,");
					sb.AppendLine ("    AII.defaultMinCharge AS ActionMinCharge,");
					sb.AppendLine ("    AII.defaultMaxCharge AS ActionMaxCharge,");
					// Charge is left-joined, so a task without a charge row yields -1 here, 1 for
					// Quantity and 0 for ActualAmount.
					sb.AppendLine ("    IFNULL(C.amount, -1)  AS ChargeAmount,");
					sb.AppendLine ("    T.inventoryItemActionId AS InventoryItemActionId,");
					sb.AppendLine ("\t   T.createBackOfficeTask AS CreateBackOfficeTask,");
					// Echoes the bound room id as a column, so each row carries communalRoomId
					// even for a task with no CommunalRoomTask link.
					sb.AppendLine ("\t   @CommunalRoomId AS communalRoomId,");
					sb.AppendLine ("    IFNULL(c.Quantity, 1) AS Quantity,");
					sb.AppendLine ("    IFNULL(c.ActualAmount, 0) AS ActualAmount");
					sb.AppendLine ("FROM");
					sb.AppendLine ("    Task AS T");
					sb.AppendLine ("INNER JOIN");
					sb.AppendLine ("    Review AS R");
					sb.AppendLine ("        ON R.ReviewId = T.ReviewId");
					// Left joins keep tasks that lack an action, charge or room link; the columns
					// from the missing side come back null.
					sb.AppendLine ("LEFT OUTER JOIN");
					sb.AppendLine ("    ActionInventoryItem AS AII");
					sb.AppendLine ("        ON AII.inventoryItemActionId = T.inventoryItemActionId");
					sb.AppendLine ("LEFT OUTER JOIN");
					sb.AppendLine ("    Action AS A");
					sb.AppendLine ("        ON A.actionId = AII.actionId");
					sb.AppendLine ("LEFT OUTER JOIN");
					sb.AppendLine ("    Charge AS C");
					sb.AppendLine ("        ON C.TaskId = T.TaskId");
					sb.AppendLine ("LEFT OUTER JOIN");
					sb.AppendLine ("    CommunalRoomTask AS CRT");
					sb.AppendLine ("        ON CRT.TaskId = T.TaskId");
					sb.AppendLine ("WHERE");
					// Keeps only actions on inventory items in this room's inventory template. A
					// task without an action makes AII.InventoryItemActionId null and is kept, so
					// the later test decides on it.
					sb.AppendLine ("    (AII.InventoryItemActionId IS NULL OR AII.InventoryItemActionId IN");
					sb.AppendLine ("    (");
					sb.AppendLine ("        SELECT");
					sb.AppendLine ("            AI.InventoryItemActionId");
					sb.AppendLine ("        FROM");
					sb.AppendLine ("            InventoryTemplateCommunalRoom AS ITCR");
					sb.AppendLine ("        INNER JOIN");
					sb.AppendLine ("            InventoryTemplateItem AS ITI");
					sb.AppendLine ("                ON ITI.inventoryTemplateId = ITCR.inventoryTemplateId");
					sb.AppendLine ("        INNER JOIN");
					sb.AppendLine ("            ActionInventoryItem AS AI");
					sb.AppendLine ("                ON AI.inventoryItemId = ITI.inventoryItemId");
					sb.AppendLine ("        WHERE");
					sb.AppendLine ("            ITCR.CommunalRoomId = @CommunalRoomId");
					sb.AppendLine ("    ))");
					sb.AppendLine ("AND");
					// A task counts for this room when CommunalRoomTask links it to the bound
					// room, or when it has no inventory item action (null or -1). Example: a task
					// whose InventoryItemActionId is null passes even with no CRT row or a CRT row
					// for another room.
					sb.AppendLine ("    (CRT.CommunalRoomId = @CommunalRoomId OR(IFNULL(T.InventoryItemActionId, -1) = -1))");
					sb.AppendLine ("AND");
					sb.AppendLine ("    T.reviewId = @LastReviewId");
					sb.AppendLine ("AND");
					// Only tasks not yet completed are returned.
					sb.AppendLine ("    T.completedDate IS NULL");
					sb.AppendLine ();
				
					getMostRecentTasks = sb.ToString ();
				}
				
				return getMostRecentTasks;
			}
		}
				
		/// <summary>
		/// Cached query text, built once in the same way as the one above.
		/// </summary>
		static string getTaskByActionIdReviewIdInventoryItemIdAndCommunalRoomId;
		internal static string GetTaskByActionIdReviewIdInventoryItemIdAndCommunalRoomId {
			get { 
				// Rebuilds only while the cached field is null or empty; after the first call the
				// same string is returned.
				if (string.IsNullOrEmpty (getTaskByActionIdReviewIdInventoryItemIdAndCommunalRoomId)) {
					var sb = new System.Text.StringBuilder ();
					
					sb.AppendLine ("SELECT");
					// t.TaskId has no alias, so the column comes back named TaskId; SQLite aliases
					// are case-insensitive, so t and T name the same table.
					sb.AppendLine ("    t.TaskId,");
					sb.AppendLine ("    T.name AS TaskName,");
					sb.AppendLine ("    T.description AS TaskDescription,");
					sb.AppendLine ("    T.inventoryItemActionId AS InventoryItemActionId,");
					// ActionName is taken from the task's own name here, since this query joins no
					// Action table.
					sb.AppendLine ("    T.Name AS ActionName,");
					sb.AppendLine ("    C.Amount AS ChargeAmount,");
					sb.AppendLine ("    T.CreateBackOfficeTask,");
					sb.AppendLine ("    C.Quantity AS Quantity,");
					sb.AppendLine ("    C.ActualAmount AS ActualAmount");
					sb.AppendLine ("FROM");
					sb.AppendLine ("    Task T");
					// With inner joins, a task is returned only when it is linked to the bound
					// communal room and has at least one Charge row; otherwise the result is
					// empty.
					sb.AppendLine ("INNER JOIN");
					sb.AppendLine ("    CommunalRoomTask AS CRT");
					sb.AppendLine ("        ON");
					sb.AppendLine ("            CRT.TaskId = T.TaskId");
					sb.AppendLine ("        AND");
					sb.AppendLine ("            CRT.CommunalRoomId = @CommunalRoomId");
					sb.AppendLine ("INNER JOIN");
					sb.AppendLine ("    Review R");
					sb.AppendLine ("        ON t.reviewId = R.reviewId");
					sb.AppendLine ("INNER JOIN");
					sb.AppendLine ("    Charge C");
					sb.AppendLine ("        ON C.taskId = T.TaskId");
					sb.AppendLine ("WHERE");
					sb.AppendLine ("    T.inventoryItemActionId = @inventoryItemActionId");
					sb.AppendLine ("AND");
					sb.AppendLine ("    R.reviewId = @ReviewID");
					getTaskByActionIdReviewIdInventoryItemIdAndCommunalRoomId = sb.ToString ();
				}
				return getTaskByActionIdReviewIdInventoryItemIdAndCommunalRoomId;
			}
		}
		
		static string getTaskByActionIdReviewIdInventoryItemIdAndResidentialRoomId;
		internal static string GetTaskByActionIdReviewIdInventoryItemIdAndResidentialRoomId {
			get { 
				if (string.IsNullOrEmpty (getTaskByActionIdReviewIdInventoryItemIdAndResidentialRoomId)) {
					var sb = new System.Text.StringBuilder ();
					
					sb.AppendLine ("SELECT");
					sb.AppendLine ("    t.TaskId,");
					sb.AppendLine ("    T.name AS TaskName,");
					sb.AppendLine ("    T.description AS TaskDescription,");
					sb.AppendLine ("    T.inventoryItemActionId AS InventoryItemActionId,");
					sb.AppendLine ("    T.Name AS ActionName,");
					sb.AppendLine ("    C.Amount AS ChargeAmount,");
					sb.AppendLine ("    T.CreateBackOfficeTask,");
					sb.AppendLine ("    C.Quantity AS Quantity,");
					sb.AppendLine ("    C.ActualAmount AS ActualAmount");
					sb.AppendLine ("FROM");
					sb.AppendLine ("    Task T");
					// A task matches only if ResidentialRoomTask links it to the bound residential
					// room.
					sb.AppendLine ("INNER JOIN");
					sb.AppendLine ("    ResidentialRoomTask AS RRT");
					sb.AppendLine ("        ON");
					sb.AppendLine ("            RRT.TaskId = T.TaskId");
					sb.AppendLine ("        AND");
					sb.AppendLine ("            RRT.ResidentialRoomId = @ResidentialRoomId");
					sb.AppendLine ("INNER JOIN");
					sb.AppendLine ("    Review R");
					sb.AppendLine ("        ON t.reviewId = R.reviewId");
					sb.AppendLine ("INNER JOIN");
					sb.AppendLine ("    Charge C");
					sb.AppendLine ("        ON C.taskId = T.TaskId");
					sb.AppendLine ("WHERE");
					sb.AppendLine ("    T.inventoryItemActionId = @inventoryItemActionId");
					sb.AppendLine ("AND");
					sb.AppendLine ("    R.reviewId = @ReviewID");
					getTaskByActionIdReviewIdInventoryItemIdAndResidentialRoomId = sb.ToString ();
				}
				return getTaskByActionIdReviewIdInventoryItemIdAndResidentialRoomId;
			}
		}
	}
}
