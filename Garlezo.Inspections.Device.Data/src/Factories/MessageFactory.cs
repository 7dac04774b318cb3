/*
 * Turns SqliteDataReader rows into Message entities. Parse returns the first row's message, or a
 * new empty Message when the reader has no rows.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Factories
{
    using Domain = Garlezo.Inspections.Device.Domain.Entities;

    internal class MessageFactory
    {
        public static Domain.Message Parse(SqliteDataReader dataReader)
        {
            if (!dataReader.HasRows)
                return new Domain.Message();

            // ParseList reads every remaining row, so the reader is consumed to its end even
            // though only the first message is kept.
            return ParseList(dataReader)[0];
        }

        public static List<Domain.Message> ParseList(SqliteDataReader dataReader)
        {
            var messageList = new List<Domain.Message>();

            // A null reader yields an empty list.
            if (dataReader != null)
            {
                while (dataReader.Read())
                {
                    var message = new Domain.Message();

                    message.Id = Convert.ToInt32(dataReader["messageId"]);
                    message.ActivationDate = Convert.ToDateTime(dataReader["ActivationDate"]);
                    message.ExpirationDate = Convert.ToDateTime(dataReader["ExpirationDate"]);
                    // Title and Text become empty strings for NULL values, because DBNull.ToString
                    // returns an empty string.
                    message.Title = dataReader["Title"].ToString();
                    message.Text = dataReader["Text"].ToString();
                    // Deleted is parsed from its text, so "True" or "false" work, while "1" or
                    // NULL (read as an empty string) raise a FormatException.
                    message.Deleted = Convert.ToBoolean(dataReader["Deleted"].ToString());
                    messageList.Add(message);
                }
            }
            
            return messageList;
        }
    }
}
