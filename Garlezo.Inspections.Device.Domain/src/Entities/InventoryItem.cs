/*
 * Holds an item's ids, name and description, its current and original condition ids, an item
 * action id and a task Guid.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class InventoryItem
	{
		public int ConditionID { get; set; }

		public string Description { get; set; }

		public int InventoryItemActionId { get; set; }

		public int InventoryItemID { get; set; }

		public int InventoryTemplateItemID { get; set; }

		public string Name { get; set; }

		public int OriginalConditionID { get; set; }

		public Guid TaskId { get; set; }
	}
}
