/*
 * Declares one lookup of the student comments for an inventory item in a room.
 */
using System.Collections.Generic;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.Business.Interfaces
{
    public interface IStudentCommentProvider
    {
        /// <summary>
        /// RoomType is passed alongside roomId, so the int id is read together with its kind of
        /// room.
        /// </summary>
        List<StudentComment> GetStudentCommentByRoomAndInventoryItemId(int roomId, RoomType roomType,
            int inventoryItemId);
    }
}
