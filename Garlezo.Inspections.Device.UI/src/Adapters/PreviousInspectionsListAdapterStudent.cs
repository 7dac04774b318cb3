/*
 * Lists the earlier inspection reviews of one student across rooms. The constructor loads them
 * once from a ReviewProvider. Unlike the room-based lists, it takes each row's room name from the
 * review's own Room, so rows can name different rooms. GetView reuses recycled rows, writes the
 * room and inspection names and the start date, and stripes the background.
 */
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Views;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Android.Graphics;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class PreviousInspectionsListAdapterStudent : BaseAdapter
    {
        private Activity context;
        private List<Review> reviews;

        public PreviousInspectionsListAdapterStudent(Activity context, string studentId)
        {
            this.context = context;

            IReviewProvider reviewProvider = new ReviewProvider();

            // Count, GetItemAtPosition and GetView all index this list, so positions run from 0 to
            // its count minus one.
            this.reviews = reviewProvider.GetPreviousByStudentId(studentId);
        }

        public override int Count
        {
            get
            {
                return this.reviews.Count;
            }
        }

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
            return this.reviews[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Review review = this.reviews[position];
            View view = (convertView ?? context.LayoutInflater.Inflate(Resource.Layout.PreviousInspectionsItemStudent, parent, false)) as LinearLayout;

            TextView inspectionTypeTextView = (TextView)view.FindViewById(Resource.Id.PreviousInspectionsInspectionTypeName);
            TextView startDateTextView = (TextView)view.FindViewById(Resource.Id.PreviousInspectionsInspectionName);

            // Reads Room from each review, so each review needs its Room set.
            inspectionTypeTextView.SetText(review.Room.Name + " - " + review.InspectionName, TextView.BufferType.Normal);
            startDateTextView.SetText(review.StartDate.ToShortDateString(), TextView.BufferType.Normal);

            // Reset on every call: even positions are white and odd ones light grey.
            if ((position % 2) == 0)
            {
                view.SetBackgroundColor(Color.White);
            }
            else
            {
                view.SetBackgroundColor(Color.Rgb(239, 239, 239));
            }

            return view;
        }
    }
}
