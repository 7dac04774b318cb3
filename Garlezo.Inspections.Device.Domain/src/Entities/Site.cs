/*
 * Holds a named site with an id and a selective sync flag.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Site
	{
		public int Id { get; set; }

		public string Name { get; set; }

		public bool SelectiveSync { get; set; }
	}
}
