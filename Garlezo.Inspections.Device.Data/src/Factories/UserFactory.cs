/*
 * Maps SqliteDataReader rows to User entities. Parse returns the first row's user, or a new empty
 * User when the reader has no rows, and ParseList returns an empty list for a null reader.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Factories
{
    using Domain = Garlezo.Inspections.Device.Domain.Entities;

    internal class UserFactory
    {
        public static Domain.User Parse(SqliteDataReader dataReader)
        {
            if (!dataReader.HasRows)
                return new Domain.User();

            return ParseList(dataReader)[0];
        }

        public static List<Domain.User> ParseList(SqliteDataReader dataReader)
        {
            var userList = new List<Domain.User>();

            if (dataReader != null)
            {
                while (dataReader.Read())
                {
                    var user = new Domain.User();

                    user.Id = Convert.ToInt32(dataReader["UserID"]);
                    user.UserName = Convert.ToString(dataReader["UserName"]);
                    user.Name = Convert.ToString(dataReader["Name"]);
                    // userIdentifier must hold GUID text; NULL reads as an empty string, and
                    // Guid.Parse then throws FormatException.
                    user.Guid = Guid.Parse(dataReader["userIdentifier"].ToString());
                    userList.Add(user);
                }
            }

            return userList;
        }
    }
}
