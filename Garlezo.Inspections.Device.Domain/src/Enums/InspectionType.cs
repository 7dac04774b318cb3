namespace Garlezo.Inspections.Device.Domain.Enums
{
	/// <summary>
	/// Inspection type ids (InspectionType.inspectionTypeId) that the screens branch on.
	/// </summary>
	public enum InspectionType
	{
		/// <summary>
		/// 1: InspectionConnector.GetInspectionToDoByAllocationId closes the pending type 1
		/// to-dos when an interim inspection completes.
		/// </summary>
		Interim = 1,

		/// <summary>
		/// 4, the room-only pre-arrival type: InspectionSave and InspectionReviewReview load the
		/// review without its student, as the literal 4 branches in InspectionCancel do.
		/// </summary>
		Laundry = 4,

		/// <summary>
		/// 4 as well: NewAction loads the review only, as the literal 4 branches do.
		/// </summary>
		Joinery = 4
	}
}
