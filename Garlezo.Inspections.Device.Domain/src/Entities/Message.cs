/*
 * Holds a titled text with an id, activation and expiry dates and a deleted flag.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	public class Message
	{
		public DateTime ActivationDate { get; set; }

		public bool Deleted { get; set; }

		public DateTime ExpirationDate { get; set; }

		public int Id { get; set; }

		public string Text { get; set; }

		public string Title { get; set; }
	}
}
