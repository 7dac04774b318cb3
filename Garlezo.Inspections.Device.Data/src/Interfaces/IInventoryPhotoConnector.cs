/*
 * Declares the photo data operations: delete by Guid, insert and update of item images, and
 * lookups by review Guid, optionally narrowed to one residential or communal room id.
 */
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Data.Interfaces
{
    using System;
    using Domain.Entities;

    public interface IInventoryPhotoConnector
    {
        void Delete(Guid photoId);

        void InsertInventoryItemImage(Photo photo);

        void UpdateInventoryItemImage(Photo photo);

        Collection<Photo> GetPhotosByReview(Guid reviewId);

        Collection<Photo> GetPhotosByReviewAndResidentialRoom(Guid reviewId, int residentialRoomId);

        Collection<Photo> GetPhotosByReviewAndCommunalRoom(Guid reviewId, int communalRoomId);
    }
}
