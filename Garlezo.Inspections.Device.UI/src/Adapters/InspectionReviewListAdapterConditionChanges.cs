/*
 * Lists the condition changes recorded for one review, loaded once when the adapter is built. For
 * each row, GetView inflates the row layout, a ViewHolder looks up its three text views and fills
 * them from the condition at that position, and the row is then shaded by whether its position is
 * even or odd. GetItem and GetItemId both hand back the position itself rather than a Condition.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garlezo.Inspections.Device.Business.Providers;
using Garlezo.Inspections.Device.Domain.Entities;
using System;
using System.Collections.ObjectModel;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    /// <summary>
    /// Adapter for the review list of items whose condition changed, showing the old and new
    /// condition.
    /// </summary>
    public class InspectionReviewListAdapterConditionChanges : BaseAdapter
    {
        private Collection<Condition> conditionsList;
        private Activity context;

        public InspectionReviewListAdapterConditionChanges(Activity context, Guid reviewId)
        {
            this.context = context;
            var conditionProvider = new ConditionProvider();
            // Fetched only here, so conditions added for the review afterwards appear only in a
            // new adapter. Count and Bind read this collection directly, so it has to be non-null.
            conditionsList = conditionProvider.GetConditionsByReviewId(reviewId);
        }

        override public int Count
        {
            get { return conditionsList.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Callers get the index, not the Condition, and must look it up in the list
            // themselves.
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Builds a new row for each position without reusing convertView.
            LinearLayout view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.InspectionReviewConditionListItem, parent, false);
            var holder = new ViewHolder();
            holder.Initialize(view);
            view.Tag = holder;
            holder.Bind(conditionsList, position);

            // Alternating white and light grey rows match the charges list.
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

        class ViewHolder : Java.Lang.Object
        {
            TextView itemName;
            TextView previousCondition;
            TextView updatedCondition;

            /// <summary>
            /// Must run before Bind, which writes into the views found here.
            /// </summary>
            public void Initialize(View view)
            {
                this.itemName = (TextView)view.FindViewById(Resource.Id.item_name);
                this.previousCondition = (TextView)view.FindViewById(Resource.Id.previous_condition);
                this.updatedCondition = (TextView)view.FindViewById(Resource.Id.updated_condition);
            }

            public void Bind(Collection<Condition> conditionsList, int position)
            {
                // The position has to lie between zero and Count minus one, which is the range the
                // list view asks for.
                var condition = conditionsList[position];

                this.itemName.Text = condition.InventoryItemName;
                this.previousCondition.Text = condition.OldConditionName;
                this.updatedCondition.Text = condition.NewConditionName;
            }
        }
    }
}
