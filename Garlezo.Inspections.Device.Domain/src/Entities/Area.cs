/*
 * Holds a named area with an integer id and a site id.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Area
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public int SiteId { get; set; }
	}
}
