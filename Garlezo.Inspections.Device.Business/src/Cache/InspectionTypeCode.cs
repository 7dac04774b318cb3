namespace Garlezo.Inspections.Device.Business.Cache
{
	/// <summary>
	/// Inspection type codes the edit screen branches on.
	/// </summary>
	public enum InspectionTypeCode
	{
		/// <summary>
		/// 4: InspectionReviewEdit loads the review without its student under this code, the same
		/// branch InspectionCancel takes for inspectionTypeId == 4 (room-only inspections).
		/// </summary>
		ADHOC = 4
	}
}
