namespace Garlezo.Inspections.Device.Business.Cache
{
	/// <summary>
	/// Inspection type codes the edit screen branches on.
	/// </summary>
	public enum InspectionTypeCode
	{
		/// <summary>
		/// 4, the room-only pre-arrival type: InspectionReviewEdit loads the review without its
		/// student under this code.
		/// </summary>
		PreArrival = 4
	}
}
