/*
 * Holds a room with area, block and sub block as text, block and sub block ids, student ids and
 * name, allocation, inspection, type and display order numbers, a review Guid, and open, overdue
 * and ad hoc flags.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Room
	{
		public int AllocationId { get; set; }

		public string Area { get; set; }

		public string Block { get; set; }

		public int BlockId { get; set; }

		public int DisplayOrder { get; set; }

		public int Id { get; set; }

		public int InspectionId { get; set; }

		public bool IsAdHoc { get; set; }

		public bool IsOpen { get; set; }

		public bool IsOverDue { get; set; }

		public int KxStudentId { get; set; }

		public string Name { get; set; }

		public Guid ReviewId { get; set; }

		public string StudentId { get; set; }

		public string StudentName { get; set; }

		public string SubBlock { get; set; }

		public int SubBlockId { get; set; }

		public int TypeId { get; set; }
	}
}
