/*
 * Holds an integer id and a name, with no logic.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class InspectionType
	{
		public int Id { get; set; }

		public string Name { get; set; }
	}
}
