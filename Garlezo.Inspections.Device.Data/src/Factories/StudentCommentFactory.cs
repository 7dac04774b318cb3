/*
 * Maps SqliteDataReader rows to StudentComment entities. Parse gives the first row's comment, or a
 * new empty StudentComment when there are no rows, and ParseList builds one entity per row.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Factories
{
    using Domain = Garlezo.Inspections.Device.Domain.Entities;

    internal class StudentCommentFactory
    {
        public static Domain.StudentComment Parse(SqliteDataReader dataReader)
        {
            if (dataReader.HasRows == false)
            {
                return new Domain.StudentComment();
            }
            // ParseList reads all rows before the first one is taken, leaving the reader at its
            // end.
            return ParseList(dataReader)[0];
        }

        public static List<Domain.StudentComment> ParseList(SqliteDataReader dataReader)
        {
            var studentCommentList = new List<Domain.StudentComment>();

            while (dataReader.Read())
            {
                // Every integer and date column must be non-NULL, because Convert on a DBNull
                // value throws InvalidCastException. Comment and CommentBy instead become empty
                // strings for NULL.
                var studentComment = new Domain.StudentComment
                {
                    InventoryItemId = Convert.ToInt32(dataReader["InventoryItemId"]),
                    ResidentialRoomId = Convert.ToInt32(dataReader["ResidentialRoomId"]),
                    CommunalRoomId = Convert.ToInt32(dataReader["CommunalRoomId"]),
                    Comment = Convert.ToString(dataReader["Comment"]),
                    CommentDateTime = Convert.ToDateTime(dataReader["CommentDateTime"]),
                    CreatedByKxStudentID = Convert.ToInt32(dataReader["CreatedByKxStudentID"]),
                    CreatedByUserID = Convert.ToInt32(dataReader["CreatedByUserID"]),
                    CommentBy = Convert.ToString(dataReader["CommentBy"])
                };

                studentCommentList.Add(studentComment);
            }

            return studentCommentList;
        }
    }
}
