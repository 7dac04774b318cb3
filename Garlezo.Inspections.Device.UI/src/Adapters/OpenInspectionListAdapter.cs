/*
 * Shows open reviews as rows with the student name, student ID, room name and block. The
 * constructor stores the activity and calls PopulateReviews, which fetches the open inspections
 * matching the filter from a review provider and sorts them into the reviews list. That list is
 * built only once, so a new filter or sort needs a new adapter. Count, GetView and
 * GetItemAtPosition all read this list, while GetItem and GetItemId only return the position.
 * Every row gets the same green background.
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
    public class OpenInspectionListAdapter : BaseAdapter
    {
        Activity context;
        List<Review> reviews;

        public OpenInspectionListAdapter(Activity context, string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            this.context = context;
            // The reviews list is assigned only in PopulateReviews. It must be filled before the
            // list view reads Count or asks for rows.
            PopulateReviews(filter, orderBy, sortDirection);
        }

        public override int Count
        {
            get { return reviews.Count; }
        }

        /// <summary>
        /// Returns the position, not the Review; callers use GetItemAtPosition for the entity.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public Review GetItemAtPosition(int position)
        {
            return reviews[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = reviews[position];

            // A recycled row can be reused because all four text fields and the background are set
            // again on every call, so no stale values remain.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.OpenInspection, parent, false);

            var nameView = view.FindViewById<TextView>(Resource.Id.name);
            var studentIdView = view.FindViewById<TextView>(Resource.Id.studentId);
            var roomNoView = view.FindViewById<TextView>(Resource.Id.roomNo);
            var blockView = view.FindViewById<TextView>(Resource.Id.block);

            // Every field is read through item.Room, so a review whose Room is null would throw
            // here.
            nameView.SetText(item.Room.StudentName, TextView.BufferType.Normal);
            studentIdView.SetText(item.Room.StudentId, TextView.BufferType.Normal);
            roomNoView.SetText(item.Room.Name, TextView.BufferType.Normal);
            blockView.SetText(item.Room.Block, TextView.BufferType.Normal);
            // A fixed green with no striping, unlike the other lists.
            view.SetBackgroundColor(Color.Rgb(186, 224, 112));

            return view;
        }

        private void PopulateReviews(string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            IReviewProvider provider = new ReviewProvider();
            var results = provider.GetOpenInspections(filter);

            // The sort order picks the key, and the direction picks OrderBy or OrderByDescending.
            // Any direction other than Asc sorts descending. Equal keys keep the provider's order,
            // because OrderBy is a stable sort.
            switch (orderBy)
            {
                case SortOrder.StudentName:
                    this.reviews = sortDirection == SortDirection.Asc ? 
                        results.OrderBy(x => x.Room.StudentName).ToList() : 
                        results.OrderByDescending(x => x.Room.StudentName).ToList();
                    break;
                // Room sorts by DisplayOrder, not by the Name text shown in the row, so room
                // numbers appear in display order rather than alphabetical order.
                case SortOrder.Room:
                    this.reviews = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.Room.DisplayOrder).ToList() :
                        results.OrderByDescending(x => x.Room.DisplayOrder).ToList();
                    break;
                case SortOrder.Block:
                    this.reviews = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.Room.Block).ToList() :
                        results.OrderByDescending(x => x.Room.Block).ToList();
                    break;
                // Other SortOrder values, such as SubBlock or Area, fall back to sorting by
                // student name, the same as the StudentName case.
                default:
                    this.reviews = sortDirection == SortDirection.Asc ?
                        results.OrderBy(x => x.Room.StudentName).ToList() :
                        results.OrderByDescending(x => x.Room.StudentName).ToList();
                    break;
            }
        }
    }
}
