/*
 * Builds the rows of a list of rooms due a pre-arrival inspection. The constructor fetches the
 * rooms from a RoomProvider for the given filter once and sorts them into the rooms field. Count,
 * GetItemAtPosition and GetView all read that list by position and never refresh it, so a new
 * filter or sort needs a new adapter. GetView fills one row per room and reuses the recycled view
 * when the list supplies one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Views;
using Garlezo.Inspections.Device.Domain.Entities;
using Android.Graphics;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class DuePreArrivalListAdapter : BaseAdapter
    {
        private readonly Activity context;
        /// <summary>
        /// Set only by PopulateRooms during construction; positions index into it, so callers must
        /// stay between 0 and Count minus one.
        /// </summary>
        private List<Room> rooms;

        public DuePreArrivalListAdapter(Activity context, string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            this.context = context;
            this.PopulateRooms(filter, orderBy, sortDirection);
        }

        public override int Count
        {
            get
            {
                return this.rooms.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns the position itself rather than the room; callers that want the room use
            // GetItemAtPosition.
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public Room GetItemAtPosition(int position)
        {
            return this.rooms[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Room room = this.rooms[position];
            LinearLayout view = (LinearLayout)(convertView ?? context.LayoutInflater.Inflate(Resource.Layout.DuePreArrivalItem, parent, false));

            TextView nameTextView = (TextView)view.FindViewById(Resource.Id.DuePreArrivalItemRoomNumber);
            TextView blockTextView = (TextView)view.FindViewById(Resource.Id.DuePreArrivalItemBlockName);
            TextView subBlockTextView = (TextView)view.FindViewById(Resource.Id.DuePreArrivalItemSubBlockName);
            TextView areaTextView = (TextView)view.FindViewById(Resource.Id.DuePreArrivalItemAreaName);

            nameTextView.SetText(room.Name, TextView.BufferType.Normal);
            blockTextView.SetText(room.Block, TextView.BufferType.Normal);
            subBlockTextView.SetText(room.SubBlock, TextView.BufferType.Normal);
            areaTextView.SetText(room.Area, TextView.BufferType.Normal);

            // Every call sets the background, so a recycled row never keeps a colour from its
            // earlier position: position 0 is white and position 3 is light grey.
            view.SetBackgroundColor(position % 2 == 0 ? Color.White : Color.Rgb(239, 239, 239));

            // An open room overrides the stripe with green whatever its position.
            if (room.IsOpen)
            {
                view.SetBackgroundColor(Color.Rgb(186, 224, 112));
            }

            return view;
        }

        private void PopulateRooms(string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            IRoomProvider roomProvider = new RoomProvider();
            List<Room> dueRooms = roomProvider.GetDuePreArrivalInspections(filter);

            // Any direction other than Asc sorts descending. LINQ ordering is stable, so rooms
            // with equal keys keep the order the provider returned.
            switch (orderBy)
            {
                case SortOrder.Room:
                    this.rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.DisplayOrder).ToList() : dueRooms.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;
                case SortOrder.Block:
                    this.rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.Block).ToList() : dueRooms.OrderByDescending(x => x.Block).ToList();
                    break;
                case SortOrder.SubBlock:
                    this.rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.SubBlock).ToList() : dueRooms.OrderByDescending(x => x.SubBlock).ToList();
                    break;
                case SortOrder.Area:
                    this.rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.Area).ToList() : dueRooms.OrderByDescending(x => x.Area).ToList();
                    break;
                // Unknown sort orders fall back to the same DisplayOrder sort as Room.
                default:
                    this.rooms = sortDirection == SortDirection.Asc ? dueRooms.OrderBy(x => x.DisplayOrder).ToList() : dueRooms.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;
            }
        }
    }
}
