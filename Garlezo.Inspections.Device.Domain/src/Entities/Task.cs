/*
 * Holds a task with a title, description, action name and id, an optional item id, a unit amount,
 * a quantity and a computed total.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Task
	{
		public string ActionName { get; set; }

		public decimal Amount { get; set; }

		public bool CreateBackOfficeTask { get; set; }

		public string Description { get; set; }

		public Guid Id { get; set; }

		public int InventoryItemActionId { get; set; }

		public int? InventoryItemID { get; set; }

		public int Quantity { get; set; }

		public string Title { get; set; }

		/// <summary>
		/// The amount for the whole quantity.
		/// </summary>
		public decimal Total
		{
			// Total is worked out on each read; 12.00 times 3 gives 36.00, a quantity of zero
			// gives zero, and a negative quantity gives a negative total.
			get { return Amount * Quantity; }
		}
	}
}
