/*
 * Holds an integer id with academic year, allocation and residential room ids.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class InspectionToDo
	{
		public int AcademicYearId { get; set; }

		public int AllocationId { get; set; }

		public int Id { get; set; }

		public int ResidentialRoomId { get; set; }
	}
}
