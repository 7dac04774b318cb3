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
		/// 4, the room-only pre-arrival type: InspectionSave, InspectionReviewReview and NewAction
		/// load the review without its student.
		/// </summary>
		PreArrival = 4
	}
}
