/*
 * Holds a named room with its own id, a residential room id and a room group id, and item and
 * action collections that stay null until they are set.
 */
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class CommunalRoom
	{
		public Collection<InventoryItemAction> Actions { get; set; }

		public int Id { get; set; }

		public Collection<InventoryItem> InventoryItems { get; set; }

		public string Name { get; set; }

		public int ResidentialRoomID { get; set; }

		public int RoomGroupID { get; set; }
	}
}
