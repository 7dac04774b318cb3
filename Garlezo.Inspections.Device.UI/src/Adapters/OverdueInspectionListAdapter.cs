/*
 * Lists overdue rooms using the OpenInspection row layout, with the student name, student ID, room
 * name and block. The constructor calls PopulateRooms, which fetches the overdue rooms matching
 * the filter from a room provider and sorts them by the chosen key and direction. That list is set
 * once and then read by Count, GetView and GetItemAtPosition. Each row starts red and turns green
 * when the room has a non-empty ReviewId. GetItem and GetItemId return only the position.
 */
using System;
using System.Collections.Generic;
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
using System.Linq;
using Android.Telephony;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class OverdueInspectionListAdapter : BaseAdapter
    {
        Activity context;
        List<Room> rooms;

        public OverdueInspectionListAdapter(Activity context, string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            this.context = context;
            // The rooms list is filled only by this call, so Count and GetView depend on it.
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

        public Room GetItemAtPosition(int position)
        {
            return rooms[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = rooms[position];

            // Reuses the OpenInspection layout, so the same view ids, such as name and studentId,
            // must exist in it.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.OpenInspection, parent, false);

            var nameView = view.FindViewById<TextView>(Resource.Id.name);
            var studentIdView = view.FindViewById<TextView>(Resource.Id.studentId);
            var roomNoView = view.FindViewById<TextView>(Resource.Id.roomNo);
            var blockView = view.FindViewById<TextView>(Resource.Id.block);

            nameView.SetText(item.StudentName, TextView.BufferType.Normal);
            studentIdView.SetText(item.StudentId, TextView.BufferType.Normal);
            roomNoView.SetText(item.Name, TextView.BufferType.Normal);
            blockView.SetText(item.Block, TextView.BufferType.Normal);
            // Red is always set first, so a recycled row that was green is reset before the check
            // below.
            view.SetBackgroundColor(Color.Rgb(235, 108, 118));

            // A room whose ReviewId is Guid.Empty stays red, and any other value turns it green.
            if (item.ReviewId != Guid.Empty)
            {
                view.SetBackgroundColor(Color.Rgb(186, 224, 112));
            }

            return view;
        }

        private void PopulateRooms(string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            IRoomProvider provider = new RoomProvider();
            var results = provider.GetOverdueInspections(filter);

            // The key follows the sort order, and any direction other than Asc sorts descending.
            // Equal keys keep the provider's order, because OrderBy is a stable sort.
            switch (orderBy)
            {
                case SortOrder.StudentName:
                    this.rooms = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.StudentName).ToList() :
                        results.OrderByDescending(x => x.StudentName).ToList();
                    break;
                // Room sorts by DisplayOrder, not by the Name shown in the row.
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
                // Values such as SubBlock or Area fall back to sorting by student name, the same
                // as the StudentName case.
                default:
                    this.rooms = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.StudentName).ToList() :
                        results.OrderByDescending(x => x.StudentName).ToList();
                    break;
            }
        }
    }
}
