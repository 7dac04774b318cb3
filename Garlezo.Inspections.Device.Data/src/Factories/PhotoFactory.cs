/*
 * Converts SQLite photo rows into Photo objects, carrying both the thumbnail and the full image
 * bytes. ParseList fills every field for each row, and Parse returns its first photo or an empty
 * one. ParsePhoto fills only the id, time, file name and image fields, and ParsePhotoItemId fills
 * only the ids from the first row. Most conversions use a fixed en-GB culture, so dates and
 * numbers are read the same whatever the device's culture.
 */
using System;
using System.Collections.ObjectModel;
using Mono.Data.Sqlite;
using Garlezo.Inspections.Device.Domain.Entities;
using System.Globalization;

namespace Garlezo.Inspections.Device.Data.Factories
{
	internal class PhotoFactory
	{
        public static Photo Parse(SqliteDataReader dataReader){
            // Avoids indexing an empty collection; no rows give a new Photo.
            if (!dataReader.HasRows){
                return new Photo();
            }

            return ParseList(dataReader)[0];
        }

	    public static Collection<Photo> ParseList(SqliteDataReader dataReader)
		{
			var photos = new Collection<Photo>();
			while (dataReader.Read())
			{
				var photo = new Photo();
				photo.Id = System.Guid.Parse(System.Convert.ToString(dataReader["photoId"],new CultureInfo("en-GB", false)));
                photo.ReviewId = System.Guid.Parse(System.Convert.ToString(dataReader["reviewId"], new CultureInfo("en-GB", false)));
                photo.Timestamp = System.Convert.ToDateTime(dataReader["timeStamp"], new CultureInfo("en-GB", false));
                photo.InventoryItemId = System.Convert.ToInt32(dataReader["inventoryItemId"], new CultureInfo("en-GB", false));
                // The room ids and caption are set only when not NULL, so a NULL leaves the value
                // the new Photo was created with.
                if (!dataReader.IsDBNull(dataReader.GetOrdinal("residentialRoomId")))
                {
                    photo.ResidentialRoomId = System.Convert.ToInt32(dataReader["residentialRoomId"], new CultureInfo("en-GB", false));
                }
                if (!dataReader.IsDBNull(dataReader.GetOrdinal("communalRoomId")))
                {
                    photo.CommunalRoomId = System.Convert.ToInt32(dataReader["communalRoomId"], new CultureInfo("en-GB", false));
                }
                photo.FileName = System.Convert.ToString(dataReader["fileName"], new CultureInfo("en-GB", false));
                if (!dataReader.IsDBNull(dataReader.GetOrdinal("caption")))
                {
                    photo.Caption = System.Convert.ToString(dataReader["caption"], new CultureInfo("en-GB", false));
                }
                photo.DisplayOrder = System.Convert.ToInt32(dataReader["order"], new CultureInfo("en-GB", false));
                // The blob columns are cast straight to byte[], so a NULL thumbnail or photo makes
                // the cast throw and stops the whole list.
                photo.Thumbnail = (byte[])dataReader["thumbnail"];
                photo.Image = (byte[])dataReader["photo"];

				photos.Add(photo);
			}
			return photos;
		}

        public static Photo ParsePhoto(SqliteDataReader dataReader)
        {
            var photo = new Photo();
            // Each row overwrites the same object, so with several rows the returned photo holds
            // the values of the last one; with no rows it is a new, empty Photo.
            while (dataReader.Read())
            {                
                photo.Id = System.Guid.Parse(System.Convert.ToString(dataReader["photoId"], new CultureInfo("en-GB", false)));
                photo.Timestamp = System.Convert.ToDateTime(dataReader["timeStamp"], new CultureInfo("en-GB", false));
                photo.FileName = System.Convert.ToString(dataReader["fileName"], new CultureInfo("en-GB", false));
                photo.Thumbnail = (byte[])dataReader["thumbnail"];
                photo.Image = (byte[])dataReader["photo"];                
            }
            return photo;
        }

        public static string ParseString(SqliteDataReader dataReader){
            if(dataReader.HasRows && dataReader.HasColumn("NumberInRoom")){
                int numberInRoom = System.Convert.ToInt32(dataReader["NumberInRoom"]);
                // 1 or less gives an empty string and only larger counts are shown, so 4 gives "4"
                // and 0 gives "".
                if(numberInRoom <= 1){
                    return string.Empty;
                }
                else{
                    return numberInRoom.ToString(new CultureInfo("en-GB", false));
                }
            }
            return string.Empty;
        }

        public static Photo ParsePhotoItemId(SqliteDataReader dataReader)
        {
            Photo photo = new Photo();

            if(!dataReader.HasRows){
                return photo;
            }

            // Only the first row is read, and only the photo, review and item ids are set on the
            // returned photo.
            dataReader.Read();

            photo.Id = System.Guid.Parse(System.Convert.ToString(dataReader["photoId"]));
            photo.ReviewId = System.Guid.Parse(System.Convert.ToString(dataReader["reviewId"]));

            photo.InventoryItemId =  System.Convert.ToInt32(dataReader["inventoryItemId"]);

            return photo;
        }
	}
}
