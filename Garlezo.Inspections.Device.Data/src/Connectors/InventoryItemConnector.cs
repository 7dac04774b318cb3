/*
 * Reads a room's inventory items from the local SQLite database. It returns the room template's
 * items, each with a condition id, either adjusted by the room's Included and Excluded exception
 * rows or resolved against review history; it also builds a count text and looks up an item's
 * template item. Every method is static, opens its own connection from the ConnectionString it
 * inherits through DataConnector, and runs inside the same retry loop. That loop makes up to four
 * attempts, sleeps 500 ms after each of the first three failures, and throws a new parameterless
 * SqliteException after the fourth. InventoryItemFactory turns the rows into entities, and no
 * state is kept between calls.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Garlezo.Inspections.Device.Data.Connectors.Base;
using Garlezo.Inspections.Device.Data.Factories;
using Garlezo.Inspections.Device.Domain.Entities;
using Mono.Data.Sqlite;
using System.Threading;

namespace Garlezo.Inspections.Device.Data.Connectors
{
    /// <summary>
    /// The class declares no fields, so two calls share nothing but the inherited connection string
    /// and the database it names; every result is a new collection or value built inside the call.
    /// </summary>
    public class InventoryItemConnector : DataConnector
    {
        /// <summary>
        /// Items come from the room's template, then 'Included' exceptions are appended, then
        /// 'Excluded' exceptions are removed; this order means an item both included and excluded
        /// ends up removed.
        /// </summary>
        public static Collection<InventoryItem> GetByCommunalRoomId(int communalRoomId)
        {
            // Items with no condition row for this room default to condition id 1 through ifnull.
            var sql = "SELECT ifnull(iic.conditionId, 1) as InventoryItemConditionId, " +
            "ii.inventoryItemId AS InventoryItemID, " +
                       "iti.inventoryTemplateItemID AS InventoryTemplateItemID, " +
                       "ii.name AS InventoryItemName, " +
                       "ii.description AS InventoryItemDescription " +
                "FROM      InventoryItem ii " +
                "JOIN InventoryTemplateItem iti ON ii.inventoryItemId = iti.inventoryItemId " +
                "JOIN InventoryTemplateCommunalRoom itcr ON itcr.inventoryTemplateId = iti.inventoryTemplateId " +
                "LEFT JOIN InventoryItemCondition iic ON ii.inventoryItemId = iic.inventoryItemId AND iic.communalRoomId = @communalRoomId " +
                "WHERE itcr.communalRoomId = @communalRoomId " +
                "ORDER BY iti.sequenceNumber";

            // This inclusion query has no ORDER BY, so included items are appended after the
            // template items in whatever order SQLite returns them, not by sequence number.
            var exceptionSqlAdded =
                "SELECT ii.inventoryItemId AS InventoryItemID, " +
                        "ii.name AS InventoryItemName, " +
                        "ii.description AS InventoryItemDescription " +
                "FROM    RoomInventoryItemException riie " +
                "INNER JOIN " +
                        " InventoryItem ii ON ii.inventoryItemId = riie.InventoryItemId " +
                "WHERE riie.communalRoomId = @communalRoomId AND riie.ExceptionType = 'Included'";

            // Only the InventoryItemID of each excluded row is used later; the name and
            // description columns are read by the factory but play no part in the removal.
            var exceptionSqlRemoved =
                "SELECT ii.inventoryItemId AS InventoryItemID, " +
                        "ii.name AS InventoryItemName, " +
                        "ii.description AS InventoryItemDescription " +
                "FROM    RoomInventoryItemException riie " +
                "INNER JOIN " +
                        " InventoryItem ii ON ii.inventoryItemId = riie.InventoryItemId " +
                "WHERE riie.communalRoomId = @communalRoomId AND riie.ExceptionType = 'Excluded'";

            // All three queries run on one connection inside a single attempt, so a failure in the
            // inclusion or exclusion query throws away the partial list and the next attempt
            // starts again from the template query.
            for (int attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    // A fresh connection is opened on every attempt, and the using block disposes
                    // it when an exception leaves the block, so a failed attempt does not leave a
                    // connection open.
                    using (var connection = new SqliteConnection(ConnectionString))
                    {
                        connection.Open();

                        // Assigned by the template query, extended in place by inclusions, then
                        // replaced by a filtered copy in the exclusion step; the returned
                        // collection is that copy.
                        Collection<InventoryItem> items;
                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // The name differs in case from @communalRoomId in the SQL; the query
                            // relies on SQLite parameter names matching without regard to case.
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            // The reader is fully consumed by the factory before the next command
                            // runs on the same connection.
                            using (var reader = command.ExecuteReader())
                            {
                                items = InventoryItemFactory.ParseList(reader);
                                reader.Close();
                            }
                        }

                        // Inclusion must run before exclusion for the documented rule that
                        // exclusion wins; swapping the two blocks would let an included item
                        // survive its own exclusion.
                        using (var command = new SqliteCommand(exceptionSqlAdded, connection))
                        {
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                var itemsAdded = InventoryItemFactory.ParseList(reader);
                                reader.Close();                                

                                foreach (var itemAdded in itemsAdded)
                                {
                                    // Contains uses InventoryItem equality, which is defined
                                    // outside this file; unlike the removal step below, it is not
                                    // an explicit comparison of InventoryItemID.
                                    if (!items.Contains(itemAdded))
                                    {
                                        // Added items come from a query without a condition or
                                        // template item column, so they carry whatever defaults
                                        // the factory assigns for those.
                                        items.Add(itemAdded);
                                    }                                        
                                }
                            }
                        }


                        // The exclusion step reads the whole exclusion list first and only then
                        // filters, so an item excluded more than once is still removed just once.
                        using (var command = new SqliteCommand(exceptionSqlRemoved, connection))
                        {
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                var itemRemovals = InventoryItemFactory.ParseList(reader);
                                reader.Close();                                

                                // Removal compares InventoryItemID only, so an excluded item is
                                // dropped even if it was also added by a template or an inclusion.
                                items = new Collection<InventoryItem>(items.Where(item => !itemRemovals.Select(removals => removals.InventoryItemID).Contains(item.InventoryItemID)).ToList());
                            }
                        }
                        // Success returns from inside the try, so this method needs no break after
                        // the catch, unlike the void connectors.
                        connection.Close();
                        return items;
                    }
                }
                catch
                {
                    // Attempts are numbered 0 to 3, so this is the fourth and last failure.
                    if (attempt == 3)
                    {
                        // The caught exception is discarded here, so its message and type never
                        // reach the caller.
                        throw new SqliteException();
                    }
                    // The pause blocks the calling thread; on a UI thread each failed attempt
                    // freezes it for half a second.
                    Thread.Sleep(500);
                    continue;
                }
            }
            // Each loop pass either returns in the try or, on the last attempt, throws in the
            // catch, so the loop never finishes normally and this empty collection is never
            // returned.
            return new Collection<InventoryItem>();
        }

        /// <summary>
        /// Same template, then include, then exclude sequence as the communal lookup, keyed on the
        /// residential room column.
        /// </summary>
        public static Collection<InventoryItem> GetByResidentialRoomId(int residentialRoomId)
        {
            // Same shape as the communal template query: one row per template item of the room's
            // template, ordered by sequence number, with condition id 1 when the item has no
            // condition row for this residential room.
            var sql = "SELECT ifnull(iic.conditionId, 1) as InventoryItemConditionId, " +
            "ii.inventoryItemId AS InventoryItemID, " +
                       "iti.inventoryTemplateItemID AS InventoryTemplateItemID, " +
                       "ii.name AS InventoryItemName, " +
                       "ii.description AS InventoryItemDescription " +
                "FROM InventoryItem ii " +
                "JOIN InventoryTemplateItem iti ON ii.inventoryItemId = iti.inventoryItemId " +
                "JOIN InventoryTemplateResidentialRoom itrr ON itrr.inventoryTemplateId = iti.inventoryTemplateId " +
                "LEFT JOIN InventoryItemCondition iic ON ii.inventoryItemId = iic.inventoryItemId AND iic.residentialRoomId = @residentialRoomId " +
                "WHERE itrr.residentialRoomId =  @residentialRoomId " +
                "ORDER BY iti.sequenceNumber";

            // The room filter appears both in the join and in the WHERE clause; the two filters
            // are equivalent, so the result is the same as filtering once.
            var exceptionSqlAdded =
                "SELECT ii.inventoryItemId AS InventoryItemID, " +
                        "ii.name AS InventoryItemName, " +
                        "ii.description AS InventoryItemDescription " +
                "FROM    RoomInventoryItemException riie " +
                "INNER JOIN " +
                        " InventoryItem ii ON ii.inventoryItemId = riie.InventoryItemId AND riie.ResidentialRoomId = @ResidentialRoomId " +
                "WHERE riie.ResidentialRoomId = @ResidentialRoomId AND riie.ExceptionType = 'Included'";

            // Excluded residential rows; as with inclusions, the room filter is repeated in the
            // join and the WHERE clause.
            var exceptionSqlRemoved =
                "SELECT ii.inventoryItemId AS InventoryItemID, " +
                        "ii.name AS InventoryItemName, " +
                        "ii.description AS InventoryItemDescription " +
                "FROM    RoomInventoryItemException riie " +
                "INNER JOIN " +
                        " InventoryItem ii ON ii.inventoryItemId = riie.InventoryItemId AND riie.ResidentialRoomId = @ResidentialRoomId " +
                "WHERE riie.ResidentialRoomId = @ResidentialRoomId AND riie.ExceptionType = 'Excluded'";

            // Same four-attempt loop; all three queries are rerun together on each attempt.
            for (int attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {

                        connection.Open();

                        Collection<InventoryItem> items;
                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // One bound value serves both @residentialRoomId and
                            // @ResidentialRoomId in the three queries, since the names differ only
                            // in case.
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                items = InventoryItemFactory.ParseList(reader);
                                reader.Close();
                            }
                        }

                        // Included residential items are appended after the ordered template
                        // items.
                        using (var command = new SqliteCommand(exceptionSqlAdded, connection))
                        {
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                var itemsAdded = InventoryItemFactory.ParseList(reader);
                                reader.Close();

                                foreach (var itemAdded in itemsAdded)
                                {
                                    // Relies on InventoryItem equality as defined elsewhere, so
                                    // whether a template item and an included item with the same
                                    // id count as duplicates depends on that definition.
                                    if (!items.Contains(itemAdded))
                                    {
                                        items.Add(itemAdded);
                                    }
                                }
                            }
                        }

                        // Exclusion runs last, so it overrides both the template and any
                        // inclusion.
                        using (var command = new SqliteCommand(exceptionSqlRemoved, connection))
                        {
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            using (var reader = command.ExecuteReader())
                            {
                                var itemRemovals = InventoryItemFactory.ParseList(reader);
                                reader.Close();
                                
                                // Example: template items 5, 7 and 9, an inclusion of 11 and an
                                // exclusion of 7 give 5, 9, 11; an exclusion of an id that is not
                                // in the list changes nothing.
                                items = new Collection<InventoryItem>(items.Where(item => !itemRemovals.Select(removals => removals.InventoryItemID).Contains(item.InventoryItemID)).ToList());
                            }
                        }

                        connection.Close();
                        return items;
                    }
                }
                catch (System.Exception)
                {
                    // Fourth failure of the residential lookup; the catch names System.Exception
                    // but behaves like the bare catch in the other methods.
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    continue;
                }
            }
            // Not reached through the loop, for the same reason as in the communal lookup.
            return new Collection<InventoryItem>();
        }

        /// <summary>
        /// Condition comes from the room's history row for the current review, else for the
        /// previous review, else the room's current condition, else 1. This lookup applies no room
        /// inclusions or exclusions.
        /// </summary>
        public static Collection<InventoryItem> GetByResidentialRoomIdAndReview(int residentialRoomId, System.Guid currentReviewId, System.Guid previousReviewId)
        {
            // The join's subquery picks the current review's id when a history row for this item,
            // room and current review exists, else the previous review's id. Example: an item with
            // history only for the previous review joins that row and takes its newConditionId; an
            // item with no history leaves iich null, so the WHERE clause's IFNULL substitutes
            // @currentReviewId, which is in the list, and the row is kept with the current
            // condition or 1.
            const string sql = "SELECT ifnull(ifnull(iich.newConditionId,  iic.conditionId), 1) as InventoryItemConditionId, " +
                                            "ii.inventoryItemId AS InventoryItemID, " +
                                            "iti.inventoryTemplateItemID AS InventoryTemplateItemID, " +
                                            "ii.name AS InventoryItemName, " +
                                            "ii.description AS InventoryItemDescription " +

                                "FROM InventoryItem ii " +

                                "JOIN InventoryTemplateItem iti " +
                                "ON ii.inventoryItemId = iti.inventoryItemId " +

                                "JOIN InventoryTemplateResidentialRoom itrr " +
                                "ON itrr.inventoryTemplateId = iti.inventoryTemplateId " +

                                "LEFT JOIN InventoryItemConditionHistory iich " +
                                "ON ii.inventoryItemId = iich.inventoryItemId AND iich.residentialRoomId = @residentialRoomId " +
                                "AND iich.reviewId = IFNULL((SELECT reviewId FROM InventoryItemConditionHistory WHERE inventoryItemId = ii.inventoryItemId AND residentialRoomId = @residentialRoomId AND reviewId = @reviewId0), @reviewId1) " +

                                "LEFT JOIN InventoryItemCondition iic " +
                                "ON ii.inventoryItemId = iic.inventoryItemId AND iic.residentialRoomId = @residentialRoomId " +

                                "WHERE itrr.residentialRoomId = @residentialRoomId " +
                                "AND IFNULL(iich.reviewId, @currentReviewId) IN (@reviewId0, @reviewId1) " +
                                "ORDER BY iti.sequenceNumber";

            // The list order fixes the parameter names: index 0 is the current review and index 1
            // the previous, matching @reviewId0 and @reviewId1 in the SQL.
            var reviewList = new Collection<string>();
            // Current review first: this fills @reviewId0, the id the subquery tries before
            // falling back to @reviewId1.
            reviewList.Add(currentReviewId.ToString());
            reviewList.Add(previousReviewId.ToString());

            // Same retry loop as the other lookups; the query is rerun in full on each attempt.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {

                        connection.Open();

                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // Binds every use of @residentialRoomId, including the one inside the
                            // correlated subquery.
                            command.Parameters.AddWithValue("ResidentialRoomId", residentialRoomId);
                            // Bound as a string like the review list, so an item with no history
                            // row matches through the IFNULL comparison.
                            command.Parameters.AddWithValue("CurrentReviewId", currentReviewId.ToString());
                            // Binds ReviewId0 and ReviewId1; the loop bound comes from the list,
                            // which always holds exactly two ids here.
                            for (var index = 0; index < reviewList.Count; index++)
                            {
                                command.Parameters.AddWithValue("ReviewId" + index, reviewList[index]);
                            }

                            // The connection is not closed explicitly on this path; leaving the
                            // using blocks on return disposes it.
                            using (var reader = command.ExecuteReader())
                            {
                                var items = InventoryItemFactory.ParseList(reader);
                                reader.Close();
                                // The factory's list is returned in sequence-number order, with no
                                // inclusion or exclusion step applied.
                                return items;
                            }
                        }
                    }
                }
                catch
                {
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    continue;
                }

            }
            // Unreachable through the loop, which either returns or throws on its last attempt.
            return new Collection<InventoryItem>();
        }

        /// <summary>
        /// Like the residential review lookup, keyed on the communal room column; items with no
        /// history for either review still appear with their current condition.
        /// </summary>
        public static Collection<InventoryItem> GetByCommunalRoomIdAndReview(int communalRoomId, System.Guid currentReviewId, System.Guid previousReviewId)
        {
            // The same review-resolution query as the residential one, with every room filter and
            // the subquery switched to communalRoomId and the communal template table.
            const string sql = "SELECT ifnull(ifnull(iich.newConditionId,  iic.conditionId), 1) as InventoryItemConditionId, " +
                                            "ii.inventoryItemId AS InventoryItemID, " +
                                            "iti.inventoryTemplateItemID AS InventoryTemplateItemID, " +
                                            "ii.name AS InventoryItemName, " +
                                            "ii.description AS InventoryItemDescription " +
                                "FROM InventoryItem ii " +

                                "JOIN InventoryTemplateItem iti " +
                                "ON ii.inventoryItemId = iti.inventoryItemId " +

                                "JOIN InventoryTemplateCommunalRoom itcr " +
                                "ON itcr.inventoryTemplateId = iti.inventoryTemplateId " +

                                "LEFT JOIN InventoryItemConditionHistory iich " +
                                "ON ii.inventoryItemId = iich.inventoryItemId AND iich.communalRoomId = @communalRoomId " +
                                "AND iich.reviewId = IFNULL((SELECT reviewId FROM InventoryItemConditionHistory WHERE inventoryItemId = ii.inventoryItemId AND communalRoomId = @communalRoomId AND reviewId = @reviewId0), @reviewId1) " +

                                "LEFT JOIN InventoryItemCondition iic " +
                                "ON ii.inventoryItemId = iic.inventoryItemId AND iic.communalRoomId = @communalRoomId " +

                                "WHERE itcr.communalRoomId = @communalRoomId " +
                                "AND IFNULL(iich.reviewId, @currentReviewId) IN (@reviewId0, @reviewId1) " +
                                "ORDER BY iti.sequenceNumber";

            // Order matters: the first entry binds @reviewId0 and is preferred by the subquery,
            // the second is the fallback.
            var reviewList = new Collection<string>();
            reviewList.Add(currentReviewId.ToString());
            reviewList.Add(previousReviewId.ToString());

            // Up to four attempts; each one rebinds all parameters on a new command.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {

                        connection.Open();

                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // Covers every @communalRoomId in the query, including the subquery.
                            command.Parameters.AddWithValue("CommunalRoomId", communalRoomId);
                            // Without this value, items with no history row would fail the IN test
                            // and drop out of the result.
                            command.Parameters.AddWithValue("CurrentReviewId", currentReviewId.ToString());
                            for (var index = 0; index < reviewList.Count; index++)
                            {
                                // Parameter names ReviewId0 and ReviewId1 must match @reviewId0
                                // and @reviewId1 in the SQL.
                                command.Parameters.AddWithValue("ReviewId" + index, reviewList[index]);
                            }

                            using (var reader = command.ExecuteReader())
                            {
                                var items = InventoryItemFactory.ParseList(reader);
                                reader.Close();
                                // The factory's list is returned as is, so no inclusion or
                                // exclusion rows affect the result.
                                return items;
                            }
                        }
                    }
                }
                catch
                {
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    Thread.Sleep(500);
                    continue;
                }
            }
            // Not reached through the loop's normal paths.
            return new Collection<InventoryItem>();
        }

        /// <summary>
        /// The three queries are combined with UNION, which removes duplicate values, and are
        /// ordered highest first, so the factory presumably reads the largest count.
        /// </summary>
        public static string GetNumberInRoomString(int roomId, int inventoryTemplateItemId, int inventoryItemId, string itemName, bool shortOnly)
        {
            // The same roomId is tested against both the residential and the communal column of
            // the exception table, so an exception row for either kind of room with that numeric
            // id can contribute a count alongside the template's own value.
            const string sql = "SELECT NumberInRoom FROM InventoryTemplateItem " +
            "WHERE InventoryTemplateItemId=@InventoryTemplateId AND InventoryItemId=@InventoryItemId " +
            "UNION " +
            "SELECT NumberInRoom FROM RoomInventoryItemException " +
            "WHERE ResidentialRoomId=@RoomId AND InventoryItemId=@InventoryItemId " +
            "UNION " +
            "SELECT NumberInRoom FROM RoomInventoryItemException " +
            "WHERE CommunalRoomId=@RoomId AND InventoryItemId=@InventoryItemId " +
            "ORDER BY 1 DESC";

            // A count lookup failing four times throws, so a caller building display text gets an
            // exception rather than an empty string.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {

                        connection.Open();

                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // The parameter is named InventoryTemplateId but carries the template
                            // item id and is compared with InventoryTemplateItemId.
                            command.Parameters.AddWithValue("InventoryTemplateId", inventoryTemplateItemId);
                            command.Parameters.AddWithValue("InventoryItemId", inventoryItemId);
                            // A single value serves both exception branches of the UNION.
                            command.Parameters.AddWithValue("RoomId", roomId);

                            using (var reader = command.ExecuteReader())
                            {
                                // The factory's ParseString, defined elsewhere, decides which of
                                // the sorted rows becomes the count.
                                var number = InventoryItemFactory.ParseString(reader);
                                reader.Close();
                                // An empty or null count gives an empty string, so callers can
                                // append the result without checking for it.
                                if (string.IsNullOrEmpty(number))
                                {
                                    // An empty result gives no prefix or label, not even a space.
                                    return string.Empty;
                                }
                                // Short form gives " (3)" for a count of 3; long form gives
                                // "Number of 'Chair' in this room: 3" for an item named Chair.
                                return shortOnly ? string.Format(" ({0})", number) : string.Format("Number of '{0}' in this room: {1}", itemName, number);
                            }
                        }
                    }
                }
                catch
                {
                    // The last failed attempt discards the original error and throws a new one.
                    if (attempt == 3)
                    {
                        throw new SqliteException();
                    }
                    // Each retry pauses the caller for 500 ms before reopening the connection.
                    Thread.Sleep(500);
                    continue;
                }
            }
            // Not reached through the loop, which returns or throws on every path.
            return string.Empty;
        }

        /// <summary>
        /// Returns the template item and item name for an item in a room's template, or whatever
        /// the factory gives when no row matches. Any roomType other than Residential uses the
        /// communal tables.
        /// </summary>
        public static Domain.Entities.InventoryTemplateItem GetTemplateId(int roomId, Domain.Enums.RoomType roomType, int inventoryItemId)
        {

            // The join to InventoryItem matches on the parameter, not on an ITI column, but the
            // WHERE clause also requires ITI.InventoryItemId to equal that parameter, so the name
            // returned always belongs to the same item as the template item id.
            var sql = roomType == Domain.Enums.RoomType.Residential ? 
                                    "SELECT ITI.InventoryTemplateItemId, II.Name FROM InventoryTemplateResidentialRoom ITRR " +
                                    "INNER JOIN InventoryTemplateItem ITI ON ITI.InventoryTemplateId = ITRR.InventoryTemplateId " +
                                    "INNER JOIN InventoryItem II ON II.InventoryItemId=@InventoryItemId " +
                                    "WHERE ITRR.ResidentialRoomId=@RoomId AND ITI.InventoryItemId=@InventoryItemId"
                                    : 
                                    "SELECT ITI.InventoryTemplateItemId, II.Name FROM InventoryTemplateCommunalRoom ITCR " +
                                    "INNER JOIN InventoryTemplateItem ITI ON ITI.InventoryTemplateId = ITCR.InventoryTemplateId " +
                                    "INNER JOIN InventoryItem II ON II.InventoryItemId=@InventoryItemId " +
                                    "WHERE ITCR.CommunalRoomId=@RoomId AND ITI.InventoryItemId=@InventoryItemId";

            // The query text is chosen once before the loop and reused unchanged by every attempt.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                try
                {
                    using (var connection = new SqliteConnection(ConnectionString))
                    {

                        connection.Open();

                        using (var command = new SqliteCommand(sql, connection))
                        {
                            // roomId is matched against either ResidentialRoomId or
                            // CommunalRoomId, depending on which query was chosen.
                            command.Parameters.AddWithValue("RoomId", roomId);
                            // Binds both uses of @InventoryItemId: the join to InventoryItem and
                            // the template item filter.
                            command.Parameters.AddWithValue("InventoryItemId", inventoryItemId);                            

                            using (var reader = command.ExecuteReader())
                            {
                                // The selected template item id and name are what the factory
                                // receives; what it returns when the reader is empty is decided
                                // there.
                                var itemDetails = InventoryItemFactory.ParseInventoryTemplateItemId(reader);
                                reader.Close();
                               
                                return itemDetails;
                            }
                        }
                    }
                }
                catch
                {
                    // Fourth failure of the template item lookup.
                    if (attempt == 3)
                    {
                        // The caller receives a SqliteException with no inner exception, whatever
                        // the original failure was.
                        throw new SqliteException();
                    }
                    // Fixed half-second delay, with no increase between attempts.
                    Thread.Sleep(500);
                    continue;
                }
            }
            // Only reached if the loop ends without returning or throwing, which the retry logic
            // does not normally allow.
            return null;
        }
    }
}
