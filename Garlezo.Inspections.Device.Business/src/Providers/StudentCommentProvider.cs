/*
 * Returns student comments for one inventory item in one room by passing the call to
 * StudentCommentConnector. roomType tells the connector whether roomId is residential or communal.
 */
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Data.Connectors;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using System.Collections.Generic;

namespace Garlezo.Inspections.Device.Business.Providers
{
    public class StudentCommentProvider : IStudentCommentProvider
    {
        public List<StudentComment> GetStudentCommentByRoomAndInventoryItemId(int roomId, RoomType roomType, int inventoryItemId)
        {
            return StudentCommentConnector.GetStudentCommentByRoomAndInventoryItemId(roomId, roomType, inventoryItemId);
        }
        
    }
}
