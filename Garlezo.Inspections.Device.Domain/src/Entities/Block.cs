/*
 * Holds a named block with an integer id, an area id and a parent id.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Block
	{
		public int AreaId { get; set; }

		public int Id { get; set; }

		public string Name { get; set; }

		public int ParentId { get; set; }
	}
}
