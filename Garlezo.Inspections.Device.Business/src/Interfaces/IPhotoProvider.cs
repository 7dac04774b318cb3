/*
 * Declares storage of inventory photos: insert, update, delete by Guid, and reads by review,
 * optionally narrowed to a residential or communal room.
 */
using Garlezo.Inspections.Device.Domain.Entities;
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IPhotoProvider
    {
        void InsertInventoryImage(Photo photo);

        void UpdateInventoryImage(Photo photo);

        /// <summary>
        /// Takes a batch of photos to mark as synced and returns an int.
        /// </summary>
        int UpdatePhotoSynced(Collection<Photo> photos);

        void Delete(Guid photoid);

        Collection<Photo> GetPhotosByReviewID(Guid reviewId);

        Collection<Photo> GetPhotosByReviewAndResidentialRoom(Guid reviewId, int residentialRoomId);

        Collection<Photo> GetPhotosByReviewAndCommunalRoom(Guid reviewId, int communalRoomId);

        /// <summary>
        /// Both sync reads take an explicit connection string.
        /// </summary>
        Collection<Photo> GetAllForSyncHash(string syncConnectionString);

        Collection<Photo> GetAllForSync(string syncConnectionString);
    }
}
