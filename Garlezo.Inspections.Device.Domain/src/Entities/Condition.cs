/*
 * Flat record that pairs an inventory item's id, name and description with old, current and new
 * condition ids and names, a condition note, and residential and communal room ids; it has no
 * logic.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Condition
	{
		public int CommunalRoomID { get; set; }

		public string ConditionNote { get; set; }

		public int CurrentConditionID { get; set; }

		public string CurrentConditionName { get; set; }

		public string InventoryItemDescription { get; set; }

		public int InventoryItemID { get; set; }

		public string InventoryItemName { get; set; }

		public int NewConditionID { get; set; }

		public string NewConditionName { get; set; }

		public int OldConditionID { get; set; }

		public string OldConditionName { get; set; }

		public int ResidentialRoomID { get; set; }
	}
}
