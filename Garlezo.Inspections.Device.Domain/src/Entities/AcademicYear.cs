/*
 * Holds a named academic year with an integer id and start and end dates.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class AcademicYear
	{
		public DateTime End { get; set; }

		public int Id { get; set; }

		public string Name { get; set; }

		public DateTime Start { get; set; }
	}
}
