/*
 * Holds a charge's plain fields with no computed total, plus a review Guid and a synced flag.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class ChargeBasicDetails
	{
		public decimal Amount { get; set; }

		public string Description { get; set; }

		public Guid Id { get; set; }

		public bool IsSynced { get; set; }

		public string Name { get; set; }

		public int Quantity { get; set; }

		public Guid ReviewId { get; set; }
	}
}
