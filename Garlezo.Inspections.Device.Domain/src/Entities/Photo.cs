/*
 * Carries one photo's image, thumbnail, caption and the ids linking it to a review, item or room,
 * with equality and hashing based on Id alone.
 */
using System;

namespace Garlezo.Inspections.Device.Domain.Entities
{
	/// <summary>
	/// 	A photo that can either be attached to
	/// 	an inventory item or a section of a report.
	/// </summary>
	public class Photo
	{
		public Guid Id { get; set; }

		public Guid ReviewId { get; set; }

		public int InventoryItemId { get; set; }

		public int ResidentialRoomId { get; set; }

		public int CommunalRoomId { get; set; }

		public int DisplayOrder { get; set; }

		public DateTime Timestamp { get; set; }

		public string FileName { get; set; }

		public string Caption { get; set; }

		public byte[] Thumbnail { get; set; }

		///<summary>
		/// 	JPEG image.
		///</summary>
		public byte[] Image { get; set; }

		public static bool operator ==(Photo object1, Photo object2)
		{
			// object.Equals settles nulls and identical references first, so two nulls are equal
			// and a photo never equals null, then calls the Equals(object) override.
			return Equals(object1, object2);
		}

		public static bool operator !=(Photo object1, Photo object2)
		{
			return !Equals(object1, object2);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			if (!(obj is Photo))
			{
				return false;
			}

			return Equals((Photo)obj);
		}

		public bool Equals(Photo other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Captions, images and other fields are ignored: two instances sharing an Id are
			// equal, matching GetHashCode.
			return Id == other.Id;
		}
	}
}
