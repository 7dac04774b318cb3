/*
 * Shows completed inspection reviews in an Android list, one row per review. Each row has the
 * room's student name, student id, room name and block. Both constructors load the reviews
 * matching a text filter from ReviewProvider once. The second constructor then reorders them by a
 * chosen field and direction. GetItemAtPosition maps a tapped position back to its Review in the
 * same order the rows were drawn.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Garlezo.Inspections.Device.Business;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Domain.Enums;
using Garlezo.Inspections.Device.UI.Helpers;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class CompletedInspectionListAdapter
        : BaseAdapter
    {
        private readonly Activity context;
        /// <summary>
        /// Not readonly because sorting replaces the list with a new ordered copy.
        /// </summary>
        private List<Review> reviews;

        public CompletedInspectionListAdapter(Activity context, string filter)
        {
            this.context = context;

            IReviewProvider reviewProvider = new ReviewProvider();
            // This overload keeps the provider's order unchanged.
            reviews = reviewProvider.GetCompletedReviewsFiltered(filter);
        }

        public CompletedInspectionListAdapter(Activity context, string filter, SortOrder orderBy, SortDirection sortDirection)
        {
            this.context = context;

            IReviewProvider reviewProvider = new ReviewProvider();
            reviews = reviewProvider.GetCompletedReviewsFiltered(filter);
            // Sorting must follow the load because it reorders the list just fetched.
            OrderCompletedInspections(orderBy, sortDirection);
        }

        #region BaseAdapter impl

        public override int Count => reviews.Count;

        /// <summary>
        /// Gives back the position; the Review itself comes from GetItemAtPosition.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => position;

        public override long GetItemId(int position) => position;

        #endregion BaseAdapter impl
        
        public Review GetItemAtPosition(int position) => reviews[position];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var review = reviews[position];

            // Reuses the recycled row when one is passed, else inflates without attaching so the
            // list attaches it.
            var view = (LinearLayout)convertView ?? (LinearLayout)context.LayoutInflater.Inflate(
                    InspectionsConstants.Resource.Layout.inspection_status_item,
                    parent,
                    false);

            var txtStudentName = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.txtStudentName);
            var txtStudentId = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.txtStudentId);
            var txtRoomName = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblName);
            var txtBlock = view.FindViewById<TextView>(InspectionsConstants.Resource.Id.lblBlock);

            txtStudentName.SetText(review.Room.StudentName, TextView.BufferType.Normal);
            txtStudentId.SetText(review.Room.StudentId, TextView.BufferType.Normal);
            txtRoomName.SetText(review.Room.Name, TextView.BufferType.Normal);
            txtBlock.SetText(review.Room.Block, TextView.BufferType.Normal);

            // Colour is set on both branches because recycled rows keep the previous background.
            if (position % 2 == 0)
            {
                view.SetBackgroundColor(Color.White);
            }
            else
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            return view;
        }

        private void OrderCompletedInspections(SortOrder orderBy, SortDirection sortDirection)
        {
            // Any direction other than Asc sorts descending. OrderBy is stable, so ties keep the
            // provider's order. String keys compare with the default culture-aware comparer.
            switch (orderBy)
            {
                case SortOrder.StudentName:
                    reviews = sortDirection == SortDirection.Asc
                        ? reviews.OrderBy(x => x.Room.StudentName).ToList()
                        : reviews.OrderByDescending(x => x.Room.StudentName).ToList();
                    break;

                case SortOrder.Room:
                    // Rooms sort by DisplayOrder rather than by name.
                    reviews = sortDirection == SortDirection.Asc
                        ? reviews.OrderBy(x => x.Room.DisplayOrder).ToList()
                        : reviews.OrderByDescending(x => x.Room.DisplayOrder).ToList();
                    break;

                case SortOrder.Block:
                    reviews = sortDirection == SortDirection.Asc
                        ? reviews.OrderBy(x => x.Room.Block).ToList()
                        : reviews.OrderByDescending(x => x.Room.Block).ToList();
                    break;

                // Any unlisted SortOrder falls back to sorting by student name.
                default:
                    reviews = sortDirection == SortDirection.Asc
                        ? reviews.OrderBy(x => x.Room.StudentName).ToList()
                        : reviews.OrderByDescending(x => x.Room.StudentName).ToList();
                    break;
            }
        }
    }
}
