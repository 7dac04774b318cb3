/*
 * Holds a user with an integer id, a Guid, a name and a user name.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class User
	{
		public Guid Guid { get; set; }

		public int Id { get; set; }

		public string Name { get; set; }

		public string UserName { get; set; }
	}
}
