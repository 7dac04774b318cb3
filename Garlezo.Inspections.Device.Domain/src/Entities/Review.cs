/*
 * Holds a review's header: Guid id, inspection id and name, inspector id and name, academic year
 * as text, start date, notes, ad hoc and tenant flags, and a Room that stays null until set.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Review
	{
		public string AcademicYear { get; set; }

		public Guid Id { get; set; }

		public string InspectedByName { get; set; }

		public int InspectedByUserID { get; set; }

		public int InspectionID { get; set; }

		public string InspectionName { get; set; }

		public bool IsAdHoc { get; set; }

		public string OperationalNotes { get; set; }

		public Room Room { get; set; }

		public DateTime StartDate { get; set; }

		public string SummaryNotes { get; set; }

		public bool TenantPresent { get; set; }
	}
}
