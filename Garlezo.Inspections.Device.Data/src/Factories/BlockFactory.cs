/*
 * Maps block rows from a SQLite reader into Block objects. Parse returns the first row that
 * ParseList builds, after reading the whole result. ParseList returns an empty list when the
 * reader has nothing left to read.
 */
using Garlezo.Inspections.Device.Domain.Entities;

using Mono.Data.Sqlite;

using System;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Data.Factories
{
    /// <summary>
    /// Turns block rows into entities. An empty reader gives a new, empty Block.
    /// </summary>
    static class BlockFactory
    {

        public static Block Parse(SqliteDataReader dataReader)
        {
            if (dataReader.HasRows == false)
            {
                return new Block();
            }

            return ParseList(dataReader)[0];
        }

        public static List<Block> ParseList(SqliteDataReader dataReader)
        {
            var blocks = new List<Block>();

            while (dataReader.Read())
            {
                // parentId is converted directly like the other columns, so each row must carry a
                // value for it.
                var block = new Block
                {
                    Id = Convert.ToInt32(dataReader["blockId"]),
                    Name = Convert.ToString(dataReader["Name"]),
                    AreaId = Convert.ToInt32(dataReader["areaId"]),
                    ParentId = Convert.ToInt32(dataReader["parentId"])
                };

                blocks.Add(block);
            }

            return blocks;
        }
    }
}
