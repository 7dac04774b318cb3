/*
 * Packages the device database for sync: it copies the main database file to a sync file, reads
 * the copy as a Base64 string and computes an MD5 hash over a text digest of reviews, tasks,
 * charges and conditions read through a connection to that copy. GenerateDataForSyncHashing builds
 * the digest through the review, task, charge and condition providers, each given the same
 * connection string. The two path properties name the main and images databases in the app's
 * personal folder, and the existence checks test those paths.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.OS;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class DatabaseProvider : IDatabaseProvider
    {
        public string DatabaseName => Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Personal), "Inspections.s3db");
        public string ImagesDatabaseName => Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Personal), "Inspections-Images.s3db");

        public void StripDataForSync()
        {
            DatabaseConnector.StripDataForSync();
        }

        /// <summary>
        /// Fields are appended in a fixed order with no separators: all reviews, then tasks,
        /// charges and conditions. Dates use the invariant culture and the dd/MM/yyyy HH:mm
        /// pattern, so the text does not vary with device culture and changes below one minute
        /// leave it unchanged; booleans append as True or False, and charge amounts use invariant
        /// decimal formatting.
        /// </summary>
        public string GenerateDataForSyncHashing(string syncConnectionString)
        {
            var stringToHash = new StringBuilder();

            var reviewProvider = new ReviewProvider();

            var reviews = reviewProvider.GetFullDetailsForSyncHash(syncConnectionString);

            foreach (Domain.Entities.ReviewFullDetails review in reviews)
            {
                stringToHash.Append(review.Id);
                stringToHash.Append(review.StartDate.ToString("dd/MM/yyyy HH:mm",System.Globalization.CultureInfo.InvariantCulture));
                stringToHash.Append(review.OperationalNotes);
                stringToHash.Append(review.SummaryNotes);
                stringToHash.Append(review.PendingNotes);
                stringToHash.Append(review.IsOpen.ToString());
                stringToHash.Append(review.IsAdHoc.ToString());
                stringToHash.Append(review.IsCompleted.ToString());
                stringToHash.Append(review.IsSynced.ToString());
                stringToHash.Append(review.CompletedDate.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture));
            }

            var taskProvider = new TaskProvider();

            var allTasks = taskProvider.GetAllForSyncHash(syncConnectionString);

            foreach (Domain.Entities.Task task in allTasks)
            {
                stringToHash.Append(task.Id);
                stringToHash.Append(task.Title);
                stringToHash.Append(task.Description);
                stringToHash.Append(Convert.ToString(task.InventoryItemActionId));
            }

            var chargeProvider = new ChargeProvider();

            var charges = chargeProvider.GetAllForSyncHash(syncConnectionString);


            foreach (Domain.Entities.ChargeBasicDetails charge in charges)
            {
                stringToHash.Append(charge.Id);
                stringToHash.Append(charge.Description);
                stringToHash.Append(charge.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                stringToHash.Append(Convert.ToString(charge.Quantity));
                stringToHash.Append(Convert.ToString(charge.ReviewId));
            }

            var conditionProvider = new ConditionProvider();

            var conditions = conditionProvider.GetConditionsForSyncHash(syncConnectionString);

            foreach (Domain.Entities.Condition c in conditions)
            {
                stringToHash.Append(Convert.ToString(c.InventoryItemID));
                stringToHash.Append(Convert.ToString(c.NewConditionID));
                stringToHash.Append(Convert.ToString(c.OldConditionID));
                stringToHash.Append(Convert.ToString(c.ResidentialRoomID));
                stringToHash.Append(Convert.ToString(c.CommunalRoomID));
                stringToHash.Append(c.ConditionNote);
            }

            return stringToHash.ToString();
        }

        /// <summary>
        /// Returns the copied file as Base64 and sets databaseHash to the MD5 of the digest; a
        /// missing database or an empty copy yields an empty string and an empty hash array.
        /// </summary>
        public string PrepareDatabase(out byte[] databaseHash)
        {
            try
            {
                var databasePath = Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Personal), "Inspections.s3db"); 
                var filePath = Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Personal), "InspectionsForSync.s3db");

                if (File.Exists(databasePath))
                {
                    // Overwrites any earlier sync copy, so each call starts from the current
                    // database file.
                    File.Copy(databasePath, filePath, true);

                    var provider = new DatabaseProvider ();

                    // Stripping runs after the copy is made and before the copy is read and
                    // hashed.
                    provider.StripDataForSync();

                    using var fileStream = new FileStream(filePath, FileMode.Open);

                    if (fileStream.Length == 0)
                    {
                        databaseHash = new byte[0];
                        return string.Empty;
                    }

                    var data = new byte[fileStream.Length];

                    fileStream.Read(data, 0, Convert.ToInt32(fileStream.Length));
                    fileStream.Close();

                    var result = System.Convert.ToBase64String(data);

                    var calculator = MD5.Create();

                    // The digest is read from the sync file, not the main database, through a
                    // pooled connection string built from its path.
                    var stringToHash = provider.GenerateDataForSyncHashing($"Data Source={filePath}" + "; Pooling=True;Max Pool Size=100;");

                    // Allocates two bytes per char and block-copies the UTF-16 code units in the
                    // machine's byte order; for example a digest of 10 chars gives 20 bytes to
                    // hash.
                    var hashToByte = new byte[stringToHash.Length * sizeof(char)];
                    System.Buffer.BlockCopy(stringToHash.ToCharArray(), 0, hashToByte, 0, hashToByte.Length);

                    databaseHash = calculator.ComputeHash(hashToByte);
                    return result;
                }
                else
                {
                    databaseHash = new byte[0];
                    return string.Empty;
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
        
        /// <summary>
        /// Checks the full path built by DatabaseName in the personal folder.
        /// </summary>
        public bool DoesDatabaseExist()
        {
            return DatabaseConnector.DoesDatabaseExist(DatabaseName);
        }

        public bool DoesImagesDatabaseExist()
        {
            return DatabaseConnector.DoesDatabaseExist(ImagesDatabaseName);
        }
    }
}
