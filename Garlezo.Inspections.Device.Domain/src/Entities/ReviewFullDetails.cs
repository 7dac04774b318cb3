/*
 * Holds a review's full state: Guid id, inspection and inspector ids, start and completed dates,
 * three kinds of notes, and open, completed, synced, ad hoc and tenant flags, but no Room or
 * names.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class ReviewFullDetails
	{
		public DateTime CompletedDate { get; set; }

		public Guid Id { get; set; }

		public int InspectedByUserID { get; set; }

		public int InspectionID { get; set; }

		public bool IsAdHoc { get; set; }

		public bool IsCompleted { get; set; }

		public bool IsOpen { get; set; }

		public bool IsSynced { get; set; }

		public string OperationalNotes { get; set; }

		public string PendingNotes { get; set; }

		public DateTime StartDate { get; set; }

		public string SummaryNotes { get; set; }

		public bool TenantPresent { get; set; }
	}
}
