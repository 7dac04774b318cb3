/*
 * Stores, lists and deletes inventory photos and supports photo sync. Delete, the three listing
 * methods and the insert and update methods go through the connector passed to the constructor,
 * while the three sync methods call static InventoryPhotoConnector members and do not use that
 * field.
 */
using System;
using System.Collections.ObjectModel;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Data.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class PhotoProvider : IPhotoProvider
    {
        /// <summary>
        /// Assigned only by the constructor that takes a connector.
        /// </summary>
        private readonly IInventoryPhotoConnector photoConnector;

        public PhotoProvider()
        {
        }

        public PhotoProvider(IInventoryPhotoConnector connector)
        {
            photoConnector = connector;
        }

        public void Delete(Guid photoId)
        {
            photoConnector.Delete(photoId);
        }

        public Collection<Photo> GetPhotosByReviewAndCommunalRoom(Guid reviewId, int communalRoomId)
        {
            return photoConnector.GetPhotosByReviewAndCommunalRoom(reviewId, communalRoomId);
        }

        public Collection<Photo> GetPhotosByReviewAndResidentialRoom(Guid reviewId, int residentialRoomId)
        {
            return photoConnector.GetPhotosByReviewAndResidentialRoom(reviewId, residentialRoomId);
        }

        public Collection<Photo> GetPhotosByReviewID(Guid reviewId)
        {
            return photoConnector.GetPhotosByReview(reviewId);
        }

        public void InsertInventoryImage(Photo photo)
        {
            photoConnector.InsertInventoryItemImage(photo);
        }

        public void UpdateInventoryImage(Photo photo)
        {
            photoConnector.UpdateInventoryItemImage(photo);
        }

        /// <summary>
        /// Both sync reads use the connection string given, so they can target a database other
        /// than the main one, such as the sync copy.
        /// </summary>
        public Collection<Photo> GetAllForSyncHash(string syncConnectionString)
        {
            return InventoryPhotoConnector.GetAllForSyncHash(syncConnectionString);
        }

        public Collection<Photo> GetAllForSync(string syncConnectionString)
        {
            return InventoryPhotoConnector.GetAllForSync(syncConnectionString);
        }

        /// <summary>
        /// Passes the whole collection in one call and returns the connector's integer result
        /// unchanged.
        /// </summary>
        public int UpdatePhotoSynced(Collection<Photo> photos)
        {
            return InventoryPhotoConnector.UpdatePhotoSynced(photos);
        }
    }
}
