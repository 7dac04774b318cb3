/*
 * Reads users from the main inspections database, either all of them sorted by name or one by id,
 * and maps the rows to User objects through UserFactory. It implements IUserConnector with
 * instance methods. Both methods open a new connection on each attempt and retry a failed attempt
 * after a pause.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Data.Interfaces;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Mono.Data.Sqlite;

    public class UserConnector : DataConnector, IUserConnector
    {
        #region Instance members

        /// <summary>
        /// Gets a list of all the users.
        /// </summary>
        /// <returns>List of User.</returns>
        public List<User> Get()
        {
            // There are at most four attempts with 500 ms between them. A failure on the fourth
            // attempt, when retryCount is 3, rethrows the original exception.
            int retryCount = 0;

            while (retryCount < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // COLLATE NOCASE makes the sort ignore letter case, so names that differ
                        // only in case sort next to each other instead of all uppercase names
                        // coming first.
                        using (var getUsersCommand = new SqliteCommand("SELECT userId AS UserID, userName AS UserName, name AS Name, userIdentifier AS UserIdentifier FROM User ORDER BY Name COLLATE NOCASE;", connection))
                        using (var reader = getUsersCommand.ExecuteReader())
                        {
                            var list = UserFactory.ParseList(reader);
                            reader.Close();
                            return list;
                        }
                    }
                }
                catch (Exception)
                {
                    if (retryCount == 3)
                    {
                        throw;
                    }

                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            return new List<User>();
        }

        /// <summary>
        /// Gets the object by the id.
        /// </summary>
        /// <param name="userId">Primary key of object.</param>
        /// <returns>User.</returns>
        public User GetById(int userId)
        {
            int retryCount = 0;

            while (retryCount < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // LIMIT 1 returns at most one row for the id, and UserFactory.Parse builds
                        // the result from that reader.
                        using (var getUsersCommand = new SqliteCommand("SELECT userId AS UserID, userName AS UserName, name AS Name, userIdentifier AS UserIdentifier FROM User WHERE userId = @UserId LIMIT 1;", connection))
                        {
                            getUsersCommand.Parameters.AddWithValue("UserId", userId);

                            using (var reader = getUsersCommand.ExecuteReader())
                            {
                                var result = UserFactory.Parse(reader);
                                reader.Close();
                                return result;
                            }
                        }
                    }
                }
                catch
                {
                    // On the fourth failure this throws a new SqliteException instead of
                    // rethrowing the caught one, so the caller does not receive the original
                    // message or stack trace.
                    if (retryCount == 3)
                    {
                        throw new SqliteException();
                    }

                    Thread.Sleep(500);
                    retryCount++;
                }
            }

            return default(User);
        }

        #endregion Instance members
    }
}
