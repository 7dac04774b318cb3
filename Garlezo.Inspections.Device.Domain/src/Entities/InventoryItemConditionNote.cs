/*
 * Holds a note with a Guid id, a review Guid, item and room ids, the creating user id and date,
 * and a published flag.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class InventoryItemConditionNote
	{
		public int CommunalRoomId { get; set; }

		public DateTime CreationDate { get; set; }

		public int CreationUser { get; set; }

		public Guid Id { get; set; }

		public int InventoryItemId { get; set; }

		public string Note { get; set; }

		public bool Published { get; set; }

		public int ResidentialRoomId { get; set; }

		public Guid ReviewId { get; set; }
	}
}
