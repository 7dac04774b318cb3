/*
 * Builds the list rows for picking an inspection for a room, as an Android list adapter. The
 * constructor loads the room's inspections from an inspection provider and then appends the
 * academic year's ad hoc inspections, so the room's items always come first. GetView inflates a
 * row or reuses one, shows the inspection name and stripes the rows. GetItem and GetItemId only
 * return the position, so callers get the Inspection through GetItemAtPosition.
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

namespace Garlezo.Inspections.Device.UI.Adapters
{
    public class InspectionTypeListAdapter : BaseAdapter
    {
        Activity context;
        List<Inspection> inspections;

        public InspectionTypeListAdapter(Activity context, 
                                         Room room,
                                         int academicYearId)
        {
            this.context = context;
            IInspectionProvider provider = new InspectionProvider();
            // The list is filled once, here, and Count, GetView and GetItemAtPosition all index
            // into it, so it must be set before the list view asks for rows.
            this.inspections = provider.GetInspectionsForAdhoc(room);
            // AddRange adds to the end without removing anything, so an inspection returned by
            // both calls would appear twice.
            this.inspections.AddRange(provider.GetAdhocInspectionsByAcademicYear(academicYearId));
        }

        public override int Count
        {
            get { return inspections.Count; }
        }

        /// <summary>
        /// Returns the boxed position rather than the entity; use GetItemAtPosition to get the
        /// Inspection.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return position;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public Inspection GetItemAtPosition(int position)
        {
            return inspections[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = inspections[position];

            // A recycled row is reused as is, which works because every row has the same layout
            // and the name and background are reset on each call.
            var view = convertView ?? context.LayoutInflater.Inflate(Resource.Layout.InspectionType, parent, false);

            view.FindViewById<TextView>(Resource.Id.name)
                .SetText(item.Name, TextView.BufferType.Normal);

            // Even positions are white and odd ones light grey, so position 3 is grey. Both
            // branches set a colour, so a recycled row never keeps its old stripe.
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
    }
}
