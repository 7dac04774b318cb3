/*
 * Shows, for one review, each inventory item whose condition changed, with its old and new
 * condition names. The constructor fetches the conditions once through a ConditionProvider and
 * keeps them, so showing another review needs a new adapter. Count and GetView both read that
 * stored collection. For each row GetView builds a new ViewHolder, which finds the row's three
 * text views, stores itself in the row's Tag, and copies in the condition at that position.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Widget;
using Android.Views;
using Garlezo.Inspections.Device.Domain.Entities;
using Garlezo.Inspections.Device.Business.Interfaces;
using Garlezo.Inspections.Device.Business.Providers;
using Android.Graphics;

namespace Garlezo.Inspections.Device.UI.Adapters
{
    /// <summary>
    /// Lists the inventory condition changes recorded for one review.
    /// </summary>
    public class PreviousInspectionListAdapterConditionChanges : BaseAdapter
    {
        /// <summary>
        /// Filled once in the constructor and indexed directly by position in Bind, so valid
        /// positions run from zero to its count minus one.
        /// </summary>
        private Collection<Condition> conditionsList;

        private Activity context;

        public PreviousInspectionListAdapterConditionChanges(Activity context, Guid reviewId)
        {
            this.context = context;

            IConditionProvider conditionProvider = new ConditionProvider();
            // Runs during construction so that Count can be read before the adapter is attached to
            // a list; if this is null, Count throws.
            conditionsList = conditionProvider.GetConditionsByReviewId(reviewId);
        }

        public override int Count
        {
            get
            {
                return conditionsList.Count;
            }
        }

        /// <summary>
        /// Returns the position, not the condition; Bind reads the condition from conditionsList
        /// itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A fresh row is inflated each time; convertView is not reused.
            var view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.PreviousInspectionConditionChangesItem, parent, false);

            var viewHolder = new ViewHolder();

            viewHolder.Initialize(view);

            view.Tag = viewHolder;

            viewHolder.Bind(conditionsList, position);

            // Alternating stripe: even positions white, odd light grey.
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

        private class ViewHolder : Java.Lang.Object
        {
            private TextView itemName;
            private TextView previousCondition;
            private TextView updatedCondition;

            public void Initialize(View view)
            {
                itemName = (TextView)view.FindViewById(Resource.Id.PreviousInspectionConditionChangesItemName);
                previousCondition = (TextView)view.FindViewById(Resource.Id.PreviousInspectionConditionChangesItemPreviousCondition);
                updatedCondition = (TextView)view.FindViewById(Resource.Id.PreviousInspectionConditionChangesItemUpdatedCondition);
            }

            /// <summary>
            /// Copies the three names of the condition at position straight into the text views,
            /// with no formatting and no fallback for empty names.
            /// </summary>
            public void Bind(Collection<Condition> conditionsList, int position)
            {
                var condition = conditionsList[position];

                itemName.Text = condition.InventoryItemName;
                previousCondition.Text = condition.OldConditionName;
                updatedCondition.Text = condition.NewConditionName;
            }
        }
    }
}
