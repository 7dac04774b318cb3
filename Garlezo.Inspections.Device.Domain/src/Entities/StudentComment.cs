/*
 * Holds a comment text with its author name and time, the creating user and student ids, and item
 * and room ids.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class StudentComment
	{
		public string Comment { get; set; }

		public string CommentBy { get; set; }

		public DateTime CommentDateTime { get; set; }

		public int CommunalRoomId { get; set; }

		public int CreatedByKxStudentID { get; set; }

		public int CreatedByUserID { get; set; }

		public int InventoryItemId { get; set; }

		public int ResidentialRoomId { get; set; }
	}
}
