/*
 * Loads blocks from the local SQLite database: either the top-level blocks of an area or the
 * children of one parent block. GetBlocks chooses the area filter from parentId and passes the
 * rows to BlockFactory.ParseList. It retries the whole read up to four times, pausing 500 ms
 * between tries.
 */
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using Java.Lang;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    public class BlockConnector : DataConnector
    {
        public static List<Block> GetBlocks(int areaId, int parentId)
        {
            List<Block> result = new List<Block>();

            int counter = 0;

            while (counter < 4)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        const string sqlQuery = "SELECT blockId, parentId, areaId, name FROM Block WHERE areaId=@AreaId AND parentId=@ParentId";

                        using (var sqlCommand = new SqliteCommand(sqlQuery, connection))
                        {
                            // The area id only filters top-level blocks. parentId 0 with areaId 7
                            // matches rows with areaId 7 and parentId 0, while parentId 12 matches
                            // rows with areaId 0 and parentId 12, whatever areaId was passed.
                            sqlCommand.Parameters.AddWithValue("@AreaId", (parentId == 0) ? areaId : 0);
                            sqlCommand.Parameters.AddWithValue("@ParentId", parentId);

                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                result = BlockFactory.ParseList(reader);
                                reader.Close();
                            }
                        }

                        connection.Close();
                    }
                    // Stops retrying once a read succeeds.
                    break;
                }
                catch
                {
                    // The fourth failed attempt throws a new SqliteException.
                    if (counter == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    counter++;
                }
            }

            return result;
        }
    }
}
