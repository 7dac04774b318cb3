/*
 * Reads and writes photo rows in SQLite databases, and wraps each operation in the same retry
 * loop. Each attempt opens a fresh connection, up to four attempts are made with a 500 ms pause
 * between them, and the fourth failure throws a new SqliteException in place of the caught one.
 * Instance methods and UpdatePhotoSynced use ConnectionStringForImages from the DataConnector
 * base, while the two static sync readers take a connection string from the caller. Reads hand
 * their data readers to PhotoFactory.ParseList, and writes bind values through parameters, with
 * Guids stored as text. UpdatePhotoSynced deletes the given photos by id and then runs VACUUM.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Data.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading;
using System.Linq;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    public class InventoryPhotoConnector : DataConnector, IInventoryPhotoConnector
    {
        /// <summary>
        /// Deletes the rows whose photoId matches any photo in the collection, then vacuums the
        /// database, and returns the affected-row count SQLite reports for the DELETE.
        /// </summary>
        public static int UpdatePhotoSynced(Collection<Photo> photos)
        {
            var iRetryCount = 0;
            var iRet = 0;

            // Builds one placeholder per photo before any connection is opened, so two photos give
            // "@photoId0,@photoId1". A null collection throws here, outside the retry loop, and an
            // empty one yields an empty IN list.
            var photoIds = string.Join(",", photos.Select((p, i) => "@photoId" + i));

            while (iRetryCount < 4)
            {
                try
                {
                    // Each attempt opens its own connection, so a retry starts on a new connection
                    // rather than one left by the failed attempt.
                    using (var conn = new SqliteConnection(ConnectionStringForImages))
                    {
                        conn.Open();

                        using (var c = new SqliteCommand("DELETE FROM photo WHERE photoId IN (@photoIds)", conn))
                        {
                            // The text given to the constructor is replaced here so the IN list
                            // holds the generated placeholders, because a single @photoIds
                            // parameter would bind the whole list as one string value.
                            c.CommandText = "DELETE FROM photo WHERE photoId IN (" + photoIds + ")";
                            var index = 0;
                            // The index counts up in the same order as the Select above, so each
                            // "@photoIdN" in the text gets exactly one bound value, the photo's
                            // Guid as text.
                            foreach (var photo in photos)
                                c.Parameters.AddWithValue("@photoId" + index++, photo.Id.ToString());
                            // The count is kept before VACUUM runs. If the VACUUM then fails, the
                            // retry repeats the DELETE, so the counts of the attempts are added.
                            iRet += c.ExecuteNonQuery();
                        }

                        // De-fragment the database.
                        using (var c = new SqliteCommand(conn))
                        {
                            // VACUUM rebuilds the database file to return the space freed by the
                            // deleted image rows, and it runs as its own statement after the
                            // DELETE has finished.
                            c.CommandText = "VACUUM";
                            c.ExecuteNonQuery();
                        }

                        conn.Close();
                    }
                 }
                catch (System.Exception)
                {
                    // Attempts are numbered 0 to 3, and only the failure of attempt 3 escapes, as
                    // a new SqliteException, so the caller never receives the original error.
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
                // Reached only when the attempt finished without throwing, because the catch
                // block's continue skips it.
                break;
            }
            return iRet;
        }

        /// <summary>
        /// Reads every row of the Photo table from the database named by the caller's connection
        /// string. The fixed column list includes order and isSynced but not caption.
        /// </summary>
        public static Collection<Photo> GetAllForSyncHash(string syncConnectionString)
        {
            var iRetryCount = 0;

            while (iRetryCount < 4)
            {
                try
                {
                    Collection<Photo> photos;
                    using (var conn = new SqliteConnection(syncConnectionString))
                    {
                        conn.Open();

                        using (var c = new SqliteCommand("SELECT P.photoId, P.reviewId, P.residentialRoomId, P.communalRoomId, P.inventoryItemId, P.timeStamp, P.fileName, P.thumbnail, P.photo, p.[order], p.isSynced FROM Photo P", conn))
                        using (var r = c.ExecuteReader())
                        {
                            photos = PhotoFactory.ParseList(r);
                            r.Close();
                        }

                        conn.Close();
                    }
                    // Returning from inside the try ends the loop on the first successful read,
                    // and a failed read retries with a new connection.
                    return photos;
                }
                catch
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
            }
            return new Collection<Photo>();
        }

        /// <summary>
        /// Uses the same retry and parsing as GetAllForSyncHash but selects every column, so the
        /// columns ParseList receives depend on the schema of the database being read.
        /// </summary>
        public static Collection<Photo> GetAllForSync(string syncConnectionString)
        {
            var iRetryCount = 0;

            while (iRetryCount < 4)
            {
                try
                {
                    Collection<Photo> photos;
                    using (var conn = new SqliteConnection(syncConnectionString))
                    {
                        conn.Open();

                        using (var c = new SqliteCommand("SELECT * FROM photo P", conn))
                        using (var r = c.ExecuteReader())
                        {
                            photos = PhotoFactory.ParseList(r);
                            r.Close();
                        }

                        conn.Close();
                    }
                    return photos;
                }
                catch
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
            }
            return new Collection<Photo>();
        }

        /// <summary>
        /// Removes one photo by id. An id with no row deletes nothing and raises no error, and
        /// unlike UpdatePhotoSynced, no VACUUM follows.
        /// </summary>
        public void Delete(Guid photoId)
        {
            var iRetryCount = 0;

            while (iRetryCount < 4)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionStringForImages))
                    {
                        conn.Open();

                        using (var c = new SqliteCommand("DELETE FROM Photo WHERE photoId = @photoId", conn))
                        {
                            c.Parameters.AddWithValue("@photoId", photoId.ToString());
                            c.ExecuteNonQuery();
                        }

                        conn.Close();
                    }
                }
                catch
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Inserts a row for the photo under a newly generated Guid, not photo.Id. The new id is
        /// neither written back to photo nor returned.
        /// </summary>
        public void InsertInventoryItemImage(Photo photo)
        {
            int iRetryCount = 0;
            while (iRetryCount < 4)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionStringForImages))
                    {
                        conn.Open();
                        string sql = "INSERT INTO Photo (photoId, reviewId, inventoryItemId, residentialRoomId, communalRoomId, caption, timeStamp, fileName, thumbnail, photo, [order]) VALUES (@photoId, @reviewId, @inventoryItemId, @residentialRoomId, @communalRoomId, @caption, @timeStamp, @fileName, @thumbnail, @photo, @order)";
                        using (SqliteCommand command = new SqliteCommand(sql, conn))
                        {
                            command.Parameters.AddWithValue("photoId", System.Guid.NewGuid().ToString());
                            // The review id is stored as Guid text, which matches the text value
                            // GetPhotosByReview binds for its filter.
                            command.Parameters.AddWithValue("reviewId", photo.ReviewId.ToString());
                            command.Parameters.AddWithValue("inventoryItemId", photo.InventoryItemId);
                            command.Parameters.AddWithValue("residentialRoomId", photo.ResidentialRoomId);
                            command.Parameters.AddWithValue("communalRoomId", photo.CommunalRoomId);
                            command.Parameters.AddWithValue("Caption", photo.Caption);
                            command.Parameters.AddWithValue("timeStamp", photo.Timestamp);
                            command.Parameters.AddWithValue("fileName", photo.FileName);
                            command.Parameters.AddWithValue("thumbnail", photo.Thumbnail);
                            command.Parameters.AddWithValue("photo", photo.Image);
                            command.Parameters.AddWithValue("order", photo.DisplayOrder);

                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                }
                catch (Exception)
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Overwrites the image fields of the row matching photo.Id and leaves the review, room,
        /// caption and order columns as stored.
        /// </summary>
        public void UpdateInventoryItemImage(Photo photo)
        {
            int iRetryCount = 0;

            while (iRetryCount < 4)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionStringForImages))
                    {
                        conn.Open();
                        const string sql = "UPDATE Photo SET timeStamp = @timeStamp, fileName = @fileName, thumbnail = @thumbnail, photo = @photo, isSynced = @isSynced WHERE photoId = @photoId";
                        using (SqliteCommand command = new SqliteCommand(sql, conn))
                        {
                            command.Parameters.AddWithValue("timeStamp", photo.Timestamp);
                            command.Parameters.AddWithValue("fileName", photo.FileName);
                            command.Parameters.AddWithValue("thumbnail", photo.Thumbnail);
                            command.Parameters.AddWithValue("photo", photo.Image);
                            command.Parameters.AddWithValue("photoId", photo.Id.ToString());
                            // Every update writes 0 here, whatever the flag held before.
                            command.Parameters.AddWithValue("isSynced", 0);

                            command.ExecuteNonQuery();
                        }
                        conn.Close();
                    }
                }
                catch
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Returns all photos of one review. The list starts empty and is replaced by the parsed
        /// result, and neither caption nor isSynced is selected.
        /// </summary>
        public Collection<Photo> GetPhotosByReview(Guid reviewId)
        {
            int iRetryCount = 0;
            Collection<Photo> photos = new Collection<Photo>();

            while (iRetryCount < 4)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionStringForImages))
                    {
                        conn.Open();

                        using (SqliteCommand command = new SqliteCommand("SELECT P.photoId, P.reviewId, P.[order], P.inventoryItemId, P.residentialRoomId, P.communalRoomId, P.timeStamp, P.fileName, P.thumbnail, P.photo FROM Photo P WHERE P.reviewId = @reviewId", conn))
                        {
                            // The Guid is bound as text to match the form in which the insert
                            // writes reviewId.
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            using (var rdr = command.ExecuteReader())
                            {
                                photos = PhotoFactory.ParseList(rdr);
                                rdr.Close();
                            }
                        }
                        conn.Close();
                    }
                    return photos;
                }
                catch (Exception)
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
            }
            return photos;
        }

        /// <summary>
        /// Narrows GetPhotosByReview to one residential room, with the room id bound as an integer
        /// alongside the review's Guid text.
        /// </summary>
        public Collection<Photo> GetPhotosByReviewAndResidentialRoom(Guid reviewId, int residentialRoomId)
        {
            int iRetryCount = 0;
            Collection<Photo> photos = new Collection<Photo>();

            while (iRetryCount < 4)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionStringForImages))
                    {
                        conn.Open();

                        using (SqliteCommand command = new SqliteCommand("SELECT P.photoId, P.reviewId, P.[order], P.inventoryItemId, P.residentialRoomId, P.communalRoomId, P.timeStamp, P.fileName, P.thumbnail, P.photo FROM Photo P WHERE P.reviewId = @reviewId and P.residentialRoomId = @residentialRoomId", conn))
                        {
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("residentialRoomId", residentialRoomId);
                            using (var rdr = command.ExecuteReader())
                            {
                                photos = PhotoFactory.ParseList(rdr);
                                rdr.Close();
                            }
                        }
                        conn.Close();
                    }
                    return photos;
                }
                catch (Exception)
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
            }
            return photos;
        }

        /// <summary>
        /// Narrows GetPhotosByReview to one communal room, filtering on the communalRoomId column
        /// with an integer parameter.
        /// </summary>
        public Collection<Photo> GetPhotosByReviewAndCommunalRoom(Guid reviewId, int communalRoomId)
        {
            int iRetryCount = 0;
            Collection<Photo> photos = new Collection<Photo>();

            while (iRetryCount < 4)
            {
                try
                {
                    using (var conn = new SqliteConnection(ConnectionStringForImages))
                    {
                        conn.Open();

                        using (SqliteCommand command = new SqliteCommand("SELECT P.photoId, P.reviewId, P.[order], P.inventoryItemId, P.residentialRoomId, P.communalRoomId, P.timeStamp, P.fileName, P.thumbnail, P.photo FROM Photo P WHERE P.reviewId = @reviewId and P.communalRoomId = @communalRoomId", conn))
                        {
                            command.Parameters.AddWithValue("reviewId", reviewId.ToString());
                            command.Parameters.AddWithValue("communalRoomId", communalRoomId);
                            using (var rdr = command.ExecuteReader())
                            {
                                photos = PhotoFactory.ParseList(rdr);
                                rdr.Close();
                            }
                        }
                        conn.Close();
                    }
                    return photos;
                }
                catch (Exception)
                {
                    if (iRetryCount == 3)
                        throw new SqliteException();
                    Thread.Sleep(500);
                    iRetryCount++;
                    continue;
                }
            }
            return photos;
        }
    }
}
