/*
 * Holds an item action's names, details and task text, with decimal default minimum and maximum
 * charges that nothing checks against each other.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class InventoryItemAction
	{
		public decimal DefaultMaxCharge { get; set; }

		public decimal DefaultMinCharge { get; set; }

		public string Details { get; set; }

		public int InventoryItemActionId { get; set; }

		public int InventoryItemID { get; set; }

		public string Name { get; set; }

		public string TaskDescription { get; set; }
	}
}
