/*
 * Lists the earlier inspection reviews of one residential room. The constructor loads the reviews
 * and the room once from their providers. Every row is labelled with that single room's name and
 * the review's inspection name, plus the review start date. GetItemAtPosition returns the typed
 * Review, while GetItem and GetItemId return only the position.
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
    public class PreviousInspectionsListAdapterRoom : BaseAdapter
    {
        private Activity context;
        private List<Review> reviews;
        private Room room;

        public PreviousInspectionsListAdapterRoom(Activity context, int residentialRoomId)
        {
            this.context = context;

            IReviewProvider reviewProvider = new ReviewProvider();
            IRoomProvider roomProvider = new RoomProvider();

            this.reviews = reviewProvider.GetPreviousByResidentialRoomId(residentialRoomId);
            // Fetched once because every row shows the same room name.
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
            // Reuses the recycled row when the list passes one; otherwise it inflates the shared
            // student item layout.
            View view = (convertView ?? context.LayoutInflater.Inflate(Resource.Layout.PreviousInspectionsItemStudent, parent, false)) as LinearLayout;

            TextView inspectionTypeTextView = (TextView)view.FindViewById(Resource.Id.PreviousInspectionsInspectionTypeName);
            TextView startDateTextView = (TextView)view.FindViewById(Resource.Id.PreviousInspectionsInspectionName);

            inspectionTypeTextView.SetText(this.room.Name + " - " + review.InspectionName, TextView.BufferType.Normal);
            // ToShortDateString follows the device's current culture, so the date format varies by
            // locale.
            startDateTextView.SetText(review.StartDate.ToShortDateString(), TextView.BufferType.Normal);

            // The stripe is set on every call so recycled rows lose their earlier colour: even
            // positions are white and odd ones light grey.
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
