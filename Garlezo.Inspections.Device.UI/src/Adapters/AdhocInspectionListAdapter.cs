/*
 * Builds the rows of the ad-hoc tab. The constructor asks RoomProvider for the rooms matching the
 * filter, and PopulateRooms sorts them into the rooms list, which GetView and GetItemAtPosition
 * index by list position. The list is never reloaded, so a new filter or sort needs a new adapter.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    /// <summary>
    /// Lists the rooms that can have an ad-hoc inspection, filtered and sorted once when the
    /// adapter is built. It reuses the open inspection row layout (name, studentId, roomNo and
    /// block).
    /// </summary>
    public class AdhocInspectionListAdapter : BaseAdapter
    {
        private readonly Activity context;
        /// <summary>
        /// Every branch of PopulateRooms assigns this, so it is set once the constructor returns.
        /// </summary>
        private List<Room> rooms;

        public AdhocInspectionListAdapter(Activity context, string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            this.context = context;
            PopulateRooms(filter, orderBy, sortDirection);
        }

        public override int Count => rooms.Count;

        /// <summary>
        /// Returns the position, not the room; callers that need the Room use GetItemAtPosition.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) { return position; }

        public override long GetItemId(int position) { return position; }

        public Room GetItemAtPosition(int position)
        {
            // Position must lie in 0 to Count - 1, or the list indexer throws.
            return rooms[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var room = rooms[position];

            // A recycled row keeps its old texts and colour until the lines below overwrite them,
            // and every branch below sets a background, so no stale colour is left.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.OpenInspection, parent, false);

            var nameView = view.FindViewById<TextView>(Resource.Id.name);
            var studentIdView = view.FindViewById<TextView>(Resource.Id.studentId);
            var roomNoView = view.FindViewById<TextView>(Resource.Id.roomNo);
            var blockView = view.FindViewById<TextView>(Resource.Id.block);

            nameView.SetText(room.StudentName, TextView.BufferType.Normal);
            studentIdView.SetText(room.StudentId, TextView.BufferType.Normal);
            roomNoView.SetText(room.Name, TextView.BufferType.Normal);
            blockView.SetText(room.Block, TextView.BufferType.Normal);

            // A room with an open ad-hoc review is green; the others are striped.
            if (room.IsOpen)
            {
                view.SetBackgroundColor(Color.Rgb(186, 224, 112));
            }
            else if (position % 2 == 0)
            {
                view.SetBackgroundColor(Color.White);
            }
            else
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            return view;
        }

        /// <summary>
        /// Unknown sort orders fall back to student name. Room order uses DisplayOrder rather than
        /// the room name.
        /// </summary>
        private void PopulateRooms(string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            IRoomProvider roomProvider = new RoomProvider();
            var results = roomProvider.GetForAdHocInspectionFiltered(filter);

            switch (orderBy)
            {
                case SortOrder.Room:
                    // Any direction other than Asc sorts descending; with DisplayOrder 3, 1, 2,
                    // Asc gives 1, 2, 3 and Desc gives 3, 2, 1.
                    rooms = sortDirection == SortDirection.Asc ? results.OrderBy(x => x.DisplayOrder).ToList() : results.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;
                case SortOrder.Block:
                    rooms = sortDirection == SortDirection.Asc ? results.OrderBy(x => x.Block).ToList() : results.OrderByDescending(x => x.Block).ToList();
                    break;
                // SubBlock and Area also land here and sort by student name.
                default:
                    rooms = sortDirection == SortDirection.Asc ? results.OrderBy(x => x.StudentName).ToList() : results.OrderByDescending(x => x.StudentName).ToList();
                    break;
            }
        }
    }
}
