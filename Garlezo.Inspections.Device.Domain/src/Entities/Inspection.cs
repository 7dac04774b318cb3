using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Inspection
	{
		public DateTime? EndDate { get; set; }

		public int Id { get; set; }

		public InspectionType InspectionType { get; set; }

		public string Name { get; set; }

		public DateTime? StartDate { get; set; }

		/// <summary>
		/// Inspection type ids that the screens branch on.
		/// </summary>
		public enum InspectionTypes
		{
			/// <summary>
			/// 3, the ad hoc type: InspectionReviewStatic passes it as SetupNewReview's ad hoc
			/// flag, and InspectionConnector's ad hoc queries select inspectionTypeId = 3.
			/// </summary>
			AdHoc = 3,

			/// <summary>
			/// 4, the room-only pre-arrival type: InspectionReviewStatic starts it without an
			/// allocation, as RoomConnector's pre-arrival queries select inspectionTypeId = 4.
			/// </summary>
			PreArrival = 4
		}
	}
}
