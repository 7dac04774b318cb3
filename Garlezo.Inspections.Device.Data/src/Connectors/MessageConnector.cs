/*
 * Reads the active, non-deleted messages from the main inspections database and turns the rows
 * into Message objects through MessageFactory. Each attempt opens and disposes its own connection,
 * and a failed attempt is retried after a short pause.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    using System;
    using System.Threading;
    using Mono.Data.Sqlite;

    public class MessageConnector : DataConnector
    {
        #region Instance members


        /// <summary>
        /// Fetches the list of Message
        /// </summary>
        /// <returns>List of Message</returns>
        public static List<Message> Get()
        {
            // An attempt runs with retryCount 0, 1, 2 and 3. A failure at 3 rethrows the original
            // exception, so there are at most four attempts and three 500 ms pauses, about 1.5 s
            // of waiting in all.
            int retryCount = 0;

            while (retryCount < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        string sql = "SELECT messageId, activationDate, expirationDate, title, text, deleted "
                            + "FROM Message "
                            + "WHERE DELETED = 0 AND ACTIVATIONDATE <= @ActivationDate AND EXPIRATIONDATE >= @ExpirationDate ";

                        // Both bounds are yyyy-MM-dd strings with no time part. The activation
                        // bound is tomorrow's date, so a message that activates tomorrow is
                        // already returned, and a message that expires today is still returned.
                        string tomorrowDate = DateTime.Now.AddDays(1).Date.ToString("yyyy-MM-dd");
                        string todayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");

                        using (var getMessagesCommand = new SqliteCommand(sql, connection))
                        {
                            getMessagesCommand.Parameters.AddWithValue("ActivationDate", tomorrowDate);
                            getMessagesCommand.Parameters.AddWithValue("ExpirationDate", todayDate);

                            using (var reader = getMessagesCommand.ExecuteReader())
                            {
                                // ParseList reads from the open reader, so it has to run before
                                // the reader and the connection are disposed by the using blocks.
                                var list = MessageFactory.ParseList(reader);
                                reader.Close();
                                return list;
                            }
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

            return new List<Message>();
        }
        #endregion
    }
}
