/*
 * Holds a template item id and an inventory item name.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class InventoryTemplateItem
	{
		public string InventoryItemName { get; set; }

		public int TemplateItemId { get; set; }
	}
}
