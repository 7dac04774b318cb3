/*
 * Holds a charge with a Guid id, name, description, amount summary text, unit amount and quantity.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Charge
	{
		public decimal Amount { get; set; }

		public string AmountSummary { get; set; }

		public string Description { get; set; }

		public Guid Id { get; set; }

		public string Name { get; set; }

		public int Quantity { get; set; }

		/// <summary>
		/// The amount for the whole quantity.
		/// </summary>
		public decimal Total
		{
			// Total is worked out on every read and never stored; an amount of 2.50 and a quantity
			// of 4 give 10.00.
			get { return Amount * Quantity; }
		}
	}
}
