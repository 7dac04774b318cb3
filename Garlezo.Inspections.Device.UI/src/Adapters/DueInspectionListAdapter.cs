using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    /// <summary>
    /// Lists the due rooms, filtered and sorted once when the adapter is built. A new filter or
    /// sort order needs a new adapter.
    /// </summary>
    public class DueInspectionListAdapter : BaseAdapter
    {
        private readonly Activity context;
        private List<Room>              rooms;

        public DueInspectionListAdapter(Activity context, string filter, SortOrder orderBy,
                                        SortDirection sortDirection)
        {
            this.context = context;
            // Fills rooms before Count is first read, so the list is never null once the adapter
            // is constructed.
            PopulateRooms(filter, orderBy, sortDirection);
        }

        public override int Count => rooms.Count;

        /// <summary>
        /// Returns the position rather than the room. Use GetItemAtPosition to get the Room.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) { return position; }

        public override long GetItemId(int position) { return position; }

        public Room GetItemAtPosition(int position)
        {
            return rooms[position];
        }

        /// <summary>
        ///     Get a room based on the position in the list.
        /// </summary>
        /// <param name="position">The position of the room in the list.</param>
        /// <param name="convertView">Object being inflated.</param>
        /// <param name="parent">Type of object being inflated to</param>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var room = rooms[position];

            // Get the view for the item at the provided position
            var view = (LinearLayout)(convertView ?? context.LayoutInflater.Inflate(Resource.Layout.listitem_dueInspection, parent, false));

            // Assocciate the component with the user interface
            var studentName    = view.FindViewById<TextView>(Resource.Id.listitem_dueInspection_studentNameTextView);
            var studentId      = view.FindViewById<TextView>(Resource.Id.listitem_dueInspection_studentIdTextView);
            var roomName       = view.FindViewById<TextView>(Resource.Id.listitem_dueInspection_roomTextView);
            var blockTextView  = view.FindViewById<TextView>(Resource.Id.listitem_dueInspection_blockTextView);

            // Set text value of controls with data
            studentName.SetText(room.StudentName, TextView.BufferType.Normal);
            studentId.SetText(room.StudentId, TextView.BufferType.Normal);
            roomName.SetText(room.Name, TextView.BufferType.Normal);
            blockTextView.SetText(room.Block, TextView.BufferType.Normal);
            if (room.IsOverDue)
            {
                view.SetBackgroundColor(Color.Rgb(217, 67, 79));
            }
            else if (position % 2 == 0)
            {
                view.SetBackgroundColor(Color.White);
            }
            else
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            // This runs after the overdue check, so an open room shows green even when it is also
            // overdue.
            if (room.IsOpen)
            {
                view.SetBackgroundColor(Color.Rgb(186, 224, 112));
            }

            return view;
        }

        /// <summary>
        ///     Populate the rooms list with inspections that are due.
        /// </summary>
        /// <param name="filter">A filter such as student id or block.</param>
        /// <param name="orderBy">The order to sort by.</param>
        /// <param name="sortDirection">The way to sort</param>
        private void PopulateRooms(string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            IRoomProvider roomProvider = new RoomProvider();
            var           dueRooms       = roomProvider.GetDueInspections(filter);

            switch (orderBy)
            {
                case SortOrder.StudentName:
                    rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.StudentName).ToList() : dueRooms.OrderByDescending(x => x.StudentName).ToList();
                    break;
                case SortOrder.Room:
                    // Room order uses DisplayOrder rather than the room name.
                    rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.DisplayOrder).ToList() : dueRooms.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;
                case SortOrder.Block:
                    rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.Block).ToList() : dueRooms.OrderByDescending(x => x.Block).ToList();
                    break;
                // An unknown sort order falls back to sorting by student name.
                default:
                    rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.StudentName).ToList() : dueRooms.OrderByDescending(x => x.StudentName).ToList();
                    break;
            }
        }
    }
}
