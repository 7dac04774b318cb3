/*
 * Builds Task entities from SqliteDataReader rows for several query shapes. ParseList maps the
 * full set of task columns and falls back to defaults for NULL or absent optional columns. Parse
 * returns only the first task, or a new empty Task. ParseGuid extracts only TaskId, and
 * ParseListOfBasicTaskInfo maps just the id, name, description and action id.
 */
using System;
using System.Collections.ObjectModel;
using Mono.Data.Sqlite;

namespace Garlezo.Inspections.Device.Data.Factories
{
    using Domain = Garlezo.Inspections.Device.Domain.Entities;

    internal class TaskFactory
    {
        public static Domain.Task Parse(SqliteDataReader dataReader)
        {
            if (!dataReader.HasRows)
                return new Domain.Task();

            return ParseList(dataReader)[0];
        }

        public static Collection<Domain.Task> ParseList(SqliteDataReader dataReader)
        {
            var taskList = new Collection<Domain.Task>();

            while (dataReader.Read())
            {
                var task = new Domain.Task();

                // TaskId is read as text and parsed, so a NULL or malformed value throws
                // FormatException.
                task.Id = Guid.Parse(dataReader["TaskId"].ToString());
                task.Title = dataReader["TaskName"].ToString();
                task.Description = Convert.ToString(dataReader["TaskDescription"]);
                // NULL maps to -1: a DBNull reads as an empty string and gives -1, while 42 gives
                // 42.
                task.InventoryItemActionId = String.IsNullOrEmpty(dataReader["InventoryItemActionId"].ToString()) ? -1 : Convert.ToInt32(dataReader["InventoryItemActionId"]);
                task.ActionName = String.IsNullOrEmpty(dataReader["ActionName"].ToString()) ? String.Empty : dataReader["ActionName"].ToString();

                // ChargeAmount is converted from its text using the current culture; NULL gives 0.
                task.Amount = !String.IsNullOrEmpty(dataReader["ChargeAmount"].ToString()) ? Convert.ToDecimal(dataReader["ChargeAmount"].ToString()) : 0;

                // Null when HasColumn reports the column missing or the value is NULL, so queries
                // without this column still parse.
                task.InventoryItemID = dataReader.HasColumn("TaskInventoryItemID") && !String.IsNullOrEmpty(dataReader["TaskInventoryItemID"].ToString()) ? Convert.ToInt32(dataReader["TaskInventoryItemID"].ToString()) : (int?)null;

                // True only when the text is exactly "True"; "true", "1" or NULL all give false.
                task.CreateBackOfficeTask = dataReader.GetOrdinal("CreateBackOfficeTask") != -1 &&
                                            !String.IsNullOrEmpty(
                                                dataReader["CreateBackOfficeTask"].ToString()) &&
                                            dataReader["CreateBackOfficeTask"].ToString() == "True";

                // Quantity defaults to 1 when the column is absent or NULL.
                task.Quantity = dataReader.GetOrdinal("Quantity") != -1 && !String.IsNullOrEmpty(dataReader["Quantity"].ToString())
                    ? Convert.ToInt32(dataReader["Quantity"].ToString())
                    : 1;

                taskList.Add(task);
            }
            return taskList;
        }

        /// <summary>
        /// Keeps the TaskId of the last row read, or Guid.Empty when there are no rows. The value
        /// is cast directly, so the column must come back as a Guid object, not text.
        /// </summary>
        public static Guid ParseGuid(SqliteDataReader dataReader)
        {
            System.Guid taskId = new Guid();
            while (dataReader.Read())
            {
                taskId = (System.Guid)dataReader["TaskId"];
            }
            return taskId;
        }

        public static Collection<Domain.Task> ParseListOfBasicTaskInfo(SqliteDataReader dataReader)
        {
            var taskList = new Collection<Domain.Task>();

            while (dataReader.Read())
            {
                // Fields other than the four set below keep whatever the Task constructor gives
                // them.
                var task = new Domain.Task();

                task.Id = Guid.Parse(dataReader["TaskId"].ToString());
                task.Title = dataReader["TaskName"].ToString();
                task.Description = Convert.ToString(dataReader["TaskDescription"]);
                task.InventoryItemActionId = String.IsNullOrEmpty(dataReader["InventoryItemActionId"].ToString()) ? -1 : Convert.ToInt32(dataReader["InventoryItemActionId"]);

                taskList.Add(task);
            }
            return taskList;
        }
    }
}
