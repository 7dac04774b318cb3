/*
 * Lists the earlier inspection reviews that match both one residential room and one student. The
 * constructor loads those reviews and the room once. Each row shows the room's name joined to the
 * review's inspection name with " - ", plus the review start date. Row views are recycled when the
 * list offers one, and GetItemAtPosition gives callers the typed Review behind a tapped position.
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
    public class PreviousInspectionsListAdapterRoomStudent : BaseAdapter
    {
        private Activity context;
        private List<Review> reviews;
        private Room room;

        public PreviousInspectionsListAdapterRoomStudent(Activity context, int residentialRoomId, string studentId)
        {
            this.context = context;

            IReviewProvider reviewProvider = new ReviewProvider();
            IRoomProvider roomProvider = new RoomProvider();

            // Count and every lookup depend on this list, which is never reloaded after
            // construction.
            this.reviews = reviewProvider.GetPreviousByResidentialRoomIdAndStudentId(residentialRoomId, studentId);
            this.room = roomProvider.GetById(residentialRoomId);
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

            // For room "12A" and inspection "Departure", the label reads "12A - Departure".
            inspectionTypeTextView.SetText(this.room.Name + " - " + review.InspectionName, TextView.BufferType.Normal);
            startDateTextView.SetText(review.StartDate.ToShortDateString(), TextView.BufferType.Normal);

            // Even positions get white and odd ones light grey. The colour is reset on each call
            // so recycled rows don't carry colour over.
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
