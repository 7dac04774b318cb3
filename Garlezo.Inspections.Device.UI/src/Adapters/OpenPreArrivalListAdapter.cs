/*
 * Lists rooms for pre-arrival inspections, showing the room name, block, sub-block and area. The
 * constructor calls PopulateRooms, which fetches the rooms matching the filter from a room
 * provider and sorts them by the chosen key and direction. That list is set once and then read by
 * Count, GetView and GetItemAtPosition. GetView stripes the rows white and grey, then turns open
 * rooms green. GetItem and GetItemId return only the position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Android.Text;
using Android.Text.Style;
using Garlezo.Inspections.Device.Domain.Enums;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class OpenPreArrivalListAdapter : BaseAdapter
    {
        readonly Activity context;
        List<Room> rooms;

        public OpenPreArrivalListAdapter(Activity context, string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            this.context = context;
            // The rooms list is assigned only inside PopulateRooms, so it has to run before the
            // adapter is bound to a list.
            PopulateRooms(filter, orderBy, sortDirection);
        }

        public override int Count
        {
            get { return rooms.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// This is the way to get the Room for a tapped row, since GetItem returns only the
        /// position.
        /// </summary>
        public Room GetItemAtPosition(int position)
        {
            return rooms[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = rooms[position];

            // A recycled row is reused. The four texts and the background are rewritten below, so
            // nothing from the earlier row remains.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.OpenPreArrival, parent, false);

            var roomNoView = view.FindViewById<TextView>(Resource.Id.roomNo);
            var blockView = view.FindViewById<TextView>(Resource.Id.block);
            var subBlockView = view.FindViewById<TextView>(Resource.Id.subBlock);
            var areaView = view.FindViewById<TextView>(Resource.Id.area);

            roomNoView.SetText(item.Name, TextView.BufferType.Normal);
            blockView.SetText(item.Block, TextView.BufferType.Normal);
            subBlockView.SetText(item.SubBlock, TextView.BufferType.Normal);
            areaView.SetText(item.Area, TextView.BufferType.Normal);

            // The stripe is always applied first, so a recycled row that was green loses that
            // colour unless this room is also open.
            view.SetBackgroundColor(position % 2 == 0 ? Color.White : Color.Rgb(239,239,239));

            // Open rooms override the stripe. For example, an open room at position 2 goes white
            // and then green, while a closed room at position 3 stays grey.
            if (item.IsOpen)
            {
                view.SetBackgroundColor(Color.Rgb(186, 224, 112));
            }

            return view;
        }

        private void PopulateRooms(string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            IRoomProvider provider = new RoomProvider();
            var results = provider.GetOpenPreArrivalInspections(filter);

            // The direction picks OrderBy or OrderByDescending, and anything other than Asc means
            // descending. String keys use the default comparer, so null values sort first when
            // ascending.
            switch (orderBy)
            {
                // Room sorts by DisplayOrder, not by the Name text shown in the row.
                case SortOrder.Room:
                    this.rooms = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.DisplayOrder).ToList() :
                        results.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;
                case SortOrder.Block:
                    this.rooms = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.Block).ToList() :
                        results.OrderByDescending(x => x.Block).ToList();
                    break;
                case SortOrder.SubBlock:
                    this.rooms = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.SubBlock).ToList() :
                        results.OrderByDescending(x => x.SubBlock).ToList();
                    break;
                case SortOrder.Area:
                    this.rooms = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.Area).ToList() :
                        results.OrderByDescending(x => x.Area).ToList();
                    break;
                // Any other value, including StudentName, falls back to DisplayOrder, the same as
                // the Room case.
                default:
                    this.rooms = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.DisplayOrder).ToList() :
                        results.OrderByDescending(x => x.DisplayOrder).ToList();
                    break;
            }
        }
    }
}
